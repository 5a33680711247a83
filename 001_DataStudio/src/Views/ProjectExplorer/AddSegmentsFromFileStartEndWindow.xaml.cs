/*
 * Collects the input for adding segments with a given label value to a list of captures in a
 * session, keeping that input in the shared AddSegmentsFromFileStartEndSupport model. On Done or
 * Return, the model's validation rules run first. Valid input is turned into CaptureLabelValue
 * results, handed to EditSegmentSupport and applied. If applying fails, a Review Changes window
 * opens over the whole main window. If it succeeds, a server log is written. Closing the window
 * clears the model's ErrorText.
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
  /// Interaction logic for AddSegmentsFromFileStartEndWindow.xaml
  /// </summary>
  public partial class AddSegmentsFromFileStartEndWindow : DataStudio.Common.Utilities.ChildWindowBase
  {
    #region Constructor
    public AddSegmentsFromFileStartEndWindow(List<Capture> captures, Session session, LabelValue labelValue)
    {
      // Runs before InitializeComponent, so the shared support model already holds these values
      // when the XAML is loaded.
      Support.AddSegmentsFromFileStartEndSupport.Initialize(captures, session, labelValue);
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
      var isValid = Support.AddSegmentsFromFileStartEndSupport.Model.RunValidationRules();
      // Invalid input returns early and leaves the window open for corrections.
      if (!isValid) return;

      var session = Support.AddSegmentsFromFileStartEndSupport.Model.Session;
      List<CaptureLabelValue> captureLabelValues = Support.AddSegmentsFromFileStartEndSupport.SetupCaptureLabelValueResults();
      // Initialize must come before MakeChanges so the changes apply to this session and this
      // list.
      Support.EditSegmentSupport.Initialize(session, captureLabelValues);
      bool success = await Support.EditSegmentSupport.MakeChanges();
      // The review window gets the same session and list. This window waits for it and then
      // closes.
      if (success == false)
        await ChildWindowManager.ShowChildWindowAsync(Support.MainWindowSupport.CurrentWindow, new LabelExplorer.EditSegmentsWindow(session, captureLabelValues, "Review Changes"), overlayFillBehavior: ChildWindowManager.OverlayFillBehavior.FullWindow);
      else
      {
        int totalFiles = Support.AddSegmentsFromFileStartEndSupport.Model.Captures.Count;
        // With three captures producing five segments, total_files is 3 and total_segments is 5.
        // project_uuid is null when no project is current.
        Dictionary<string, object> params_log = new()
        {
          { "project_uuid", Support.ProjectExplorerSupport.Model.CurrentProject?.Uuid },
          { "total_files", totalFiles },
          { "total_segments", captureLabelValues.Count },
          { "action", DataStudio.Common.Utilities.Enumerations.LogSegmentUpdateAction.Add },
          { "window", DataStudio.Common.Utilities.Enumerations.LogSegmentUpdateWindow.ProjectExplorer },
          { "source", DataStudio.Common.Utilities.Enumerations.LogSegmentUpdateSource.FileStartEnd }
        };
        Support.LogManager.ServerLog(DataStudio.Common.Utilities.Enumerations.LogLevel.INFO, "update_segments", DataStudio.Common.Utilities.Enumerations.LogTag.None, JsonConvert.SerializeObject(params_log));
      }
      // Reached on both the review path and the logged path, but not after failed validation.
      Close();
    }

    private void ButtonDone_Click(object sender, RoutedEventArgs e)
    {
      MakeUpdates();
    }
    #endregion

    private void ChildWindowBase_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
      switch(e.Key)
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
      // Keeps a validation message in the shared model from outliving this dialog.
      Support.AddSegmentsFromFileStartEndSupport.Model.ErrorText = null;
    }
  }
}
