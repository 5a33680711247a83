/*
 * Dialog for adding segments with a label value to a list of captures in a session, driven by
 * shared state in AddSegmentsFromIndexSupport. The constructor initializes that state before the
 * XAML loads. Done or Return validates the model. It then builds CaptureLabelValue results and
 * applies them through EditSegmentSupport. If applying fails, the results are reopened in an
 * EditSegmentsWindow for review. If it succeeds, an update_segments INFO log is sent with source
 * FileIndex. Closing clears the model's ErrorText.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using Newtonsoft.Json;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.ProjectExplorer
{
  using Capture = DataStudio.BusinessAccess.Capture;
  using Session = DataStudio.BusinessAccess.Session;
  /// <summary>
  /// Interaction logic for AddSegmentsFromIndexWindow.xaml
  /// </summary>
  public partial class AddSegmentsFromIndexWindow : DataStudio.Common.Utilities.ChildWindowBase
  {
    #region Constructor
    public AddSegmentsFromIndexWindow(List<Capture> captures, Session session, LabelValue labelValue)
    {
      // Must run before InitializeComponent so the loaded XAML sees the initialized support model.
      Support.AddSegmentsFromIndexSupport.Initialize(captures, session, labelValue);
      InitializeComponent();
    }
    #endregion

    #region Event Handler
    private void ButtonCancel_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private async void MakeUpdates()
    {
      var isValid = Support.AddSegmentsFromIndexSupport.Model.RunValidationRules();
      // Failed validation keeps the window open and makes no changes.
      if (!isValid) return;

      var session = Support.AddSegmentsFromIndexSupport.Model.Session;
      List<CaptureLabelValue> captureLabelValues = Support.AddSegmentsFromIndexSupport.SetupCaptureLabelValueResults();
      // Sets the session and list that MakeChanges will apply.
      Support.EditSegmentSupport.Initialize(session, captureLabelValues);
      bool success = await Support.EditSegmentSupport.MakeChanges();
      // When applying fails, the user sees the same results in a Review Changes window. The dialog
      // closes once that window returns.
      if (success == false)
        await ChildWindowManager.ShowChildWindowAsync(Support.MainWindowSupport.CurrentWindow, new LabelExplorer.EditSegmentsWindow(session, captureLabelValues, "Review Changes"), overlayFillBehavior: ChildWindowManager.OverlayFillBehavior.FullWindow);
      else
      {
        int totalFiles = Support.AddSegmentsFromIndexSupport.Model.Captures.Count;
        // The log payload counts captures and built segments. For example, 4 files and 8 segments
        // gives total_files 4 and total_segments 8.
        Dictionary<string, object> params_log = new()
        {
          { "project_uuid", Support.ProjectExplorerSupport.Model.CurrentProject?.Uuid },
          { "total_files", totalFiles },
          { "total_segments", captureLabelValues.Count },
          { "action", DataStudio.Common.Utilities.Enumerations.LogSegmentUpdateAction.Add },
          { "window", DataStudio.Common.Utilities.Enumerations.LogSegmentUpdateWindow.ProjectExplorer },
          { "source", DataStudio.Common.Utilities.Enumerations.LogSegmentUpdateSource.FileIndex }
        };
        Support.LogManager.ServerLog(DataStudio.Common.Utilities.Enumerations.LogLevel.INFO, "update_segments", DataStudio.Common.Utilities.Enumerations.LogTag.None, JsonConvert.SerializeObject(params_log));
      }
      Close();
    }

    private void ButtonDone_Click(object sender, RoutedEventArgs e)
    {
      MakeUpdates();
    }

    private void ChildWindowBase_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Return: MakeUpdates(); break;
        default: break;
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      Support.LogManager.Model.OpenEventLogWindow();
    }

    private void ChildWindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Resets the shared error text so no message from this dialog remains in the model.
      Support.AddSegmentsFromIndexSupport.Model.ErrorText = null;
    }
    #endregion
  }
}
