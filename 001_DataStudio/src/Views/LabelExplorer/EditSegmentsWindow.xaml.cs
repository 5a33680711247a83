/*
 * Shows an editor for segment label values across a set of captures. The window keeps its state in
 * the shared static EditSegmentSupport model: the constructor fills it, the list selection and
 * title are stored in it, and the Closing handler clears it. Done asks the model to apply the
 * edits. If that succeeds, it counts the rows marked UpdateCheck and sends a server log entry
 * before closing. Key presses go to the model bound as the window's data context.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DataStudio.Views.LabelExplorer
{
    public partial class EditSegmentsWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        public EditSegmentsWindow(BusinessAccess.Session session, List<BusinessAccess.CaptureLabelValue> captureLabelValueResults, string title)
        {
            // Runs before InitializeComponent, so the shared model already holds the session's
            // results and the title when the window's content is created.
            EditSegmentSupport.Initialize(session, captureLabelValueResults);

            EditSegmentSupport.Model.TextTitle = title;
            this.InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            string message = Properties.Resources.MessageConfirmCancel;
            var result = MessageBox.Show(message, Properties.Resources.TitleConfirmCancel, MessageBoxButton.YesNo, MessageBoxImage.Information);
            if (result == MessageBoxResult.Yes)
            {
                this.Close();
            }
        }

        private async void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            // The window stays open when MakeChanges returns false, so the user can correct the
            // edits and press Done again.
            if (await EditSegmentSupport.MakeChanges())
            {
                List<BusinessAccess.CaptureLabelValue> updatedCaptureLabelValueResults = EditSegmentSupport.Model.CaptureLabelValueResults
                                                                            .Where(r => r.SaveStatus == Enumerations.SaveStatus.UpdateCheck)
                                                                            .ToList();
                // Nothing is logged when no row ended up marked UpdateCheck.
                if (updatedCaptureLabelValueResults.Count > 0)
                {
                    // Counts distinct captures rather than rows. For example, three updated
                    // segments from captures A, A and B give total_files 2 and total_segments 3.
                    int totalFiles = updatedCaptureLabelValueResults.Select(r => r.Capture.Uuid).Distinct().Count();
                    Dictionary<string, object> logData = new Dictionary<string, object> { { "project_uuid", ProjectExplorerSupport.Model.CurrentProject?.Uuid }, { "total_files", totalFiles }, { "total_segments", updatedCaptureLabelValueResults.Count }, { "action", LogSegmentUpdateAction.Update }, { "window", LogSegmentUpdateWindow.ProjectExplorer }, { "source", LogSegmentUpdateSource.BulkAdjust } };
                    LogManager.ServerLog(LogLevel.INFO, "update_segments", LogTag.None, JsonConvert.SerializeObject(logData));
                }
                this.Close();
            }
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close, whether from Cancel, Done or elsewhere, so the shared model
            // carries no results into the next use.
            EditSegmentSupport.Model.Clear();
        }

        private async void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var model = this.DataContext as Models.LabelExplorer.CaptureLabelValueResultModel;
            await model.KeyEvent(e);
        }

        private void ListViewResults_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Replaces the stored selection with a new list on every change, so the model always
            // matches the list view's current selection.
            EditSegmentSupport.Model.SelectedCaptureLabelValueResults = (sender as System.Windows.Controls.ListView).SelectedItems.Cast<BusinessAccess.CaptureLabelValue>().ToList();
        }

        private void Button_ViewDetails_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Model.OpenEventLogWindow();
        }
    }
}
