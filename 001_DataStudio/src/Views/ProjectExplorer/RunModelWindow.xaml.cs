/*
 * Runs a selected knowledge pack locally on the captures currently selected in the project
 * explorer, using the session chosen in a RunModelModel. The model is given as the DataContext.
 * Run or Return starts the run. Non-null results open a results window and then close this one.
 * Exceptions are logged and reported with a toast. Hyperlinks open session or knowledge pack
 * pickers, each starting from the current selection.
 */
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace DataStudio.Views.ProjectExplorer
{
  /// <summary>
  /// Interaction logic for RunModelWindow.xaml
  /// </summary>
  public partial class RunModelWindow : DataStudio.Common.Utilities.ChildWindowBase
  {
    public RunModelWindow(Models.LabelExplorer.RunModelModel model)
    {
      // Set before InitializeComponent so bindings resolve against the given model from the start.
      DataContext = model;
      InitializeComponent();
    }

    #region Event handlers
    private async void ButtonRunModel_Click(object sender, RoutedEventArgs e)
    {
      await MakeUpdates();
    }

    private void ButtonCancel_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
    #endregion

    #region events
    private async Task MakeUpdates()
    {
      var model = DataContext as Models.LabelExplorer.RunModelModel;
      BusinessAccess.Session session = model.SelectedSession;
      BusinessAccess.KnowledgePack knowledgePack = model.SelectedKnowledgePack;
      // The captures come from the project explorer's current selection, not from the window's
      // model.
      List<BusinessAccess.Capture> selectedCaptures = Support.ProjectExplorerSupport.Model.SelectedCaptureFiles;
      try
      {
        var results = Support.KnowledgePackSupport.RunLocalModel(session, knowledgePack, selectedCaptures);
        // Null results leave the window open without a message.
        if (results != null)
        {
          // Awaits the results window, so this window closes only after the user leaves it.
          _ = await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(Support.MainWindowSupport.CurrentWindow, new LabelExplorer.SaveKnowledgePackResultsWindow(session, results, knowledgePack), overlayFillBehavior: MahApps.Metro.SimpleChildWindow.ChildWindowManager.OverlayFillBehavior.FullWindow);
          this.Close();
        }
      }
      catch (Exception ex)
      {
        // Any exception is written to the event log, shown as a toast and sent to the server log,
        // and the window stays open.
        Support.LogManager.Error(ex.Message);
        Support.LogManager.ErrorToast("An exception occured running the model. See event log for details");
        Support.LogManager.ServerLog("RunLocalModel", ex);
      }
    }
    #endregion

    private async void ChildWindowBase_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
      switch (e.Key)
      {
        case System.Windows.Input.Key.Return: await MakeUpdates(); break;
        default: break;
      }
    }

    private async void Hyperlink_ChangeSession_Click(object sender, RoutedEventArgs e)
    {
      var model = DataContext as Models.LabelExplorer.RunModelModel;
      // Opens the session picker with the current session and RunModelWindow as origin, so the
      // picker can tell where it was opened from.
      _ = await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(Support.MainWindowSupport.CurrentWindow, new LabelExplorer.SelectSessionWindow(model.SelectedSession, DataStudio.Common.Utilities.Enumerations.WindowOrigin.RunModelWindow, true, null), overlayFillBehavior: MahApps.Metro.SimpleChildWindow.ChildWindowManager.OverlayFillBehavior.FullWindow);
    }

    private async void Hyperlink_ChangeKnowledgePack_Click(object sender, RoutedEventArgs e)
    {
      var model = DataContext as Models.LabelExplorer.RunModelModel;
      // The knowledge pack picker works the same way, starting from the selected knowledge pack.
      _ = await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(Support.MainWindowSupport.CurrentWindow, new LabelExplorer.SelectKnowledgePackWindow(model.SelectedKnowledgePack, DataStudio.Common.Utilities.Enumerations.WindowOrigin.RunModelWindow, null), overlayFillBehavior: MahApps.Metro.SimpleChildWindow.ChildWindowManager.OverlayFillBehavior.FullWindow);
    }
  }
}
