/*
 * Shows recognition results as capture label values and saves them as segments. The constructor
 * loads the session, results and knowledge pack into the shared RecognizeSignalResultSupport.Model
 * before the XAML loads. The Closing handler clears that model, so its contents last only as long
 * as this window. Each handler reads the model back from DataContext as a
 * CaptureLabelValueResultModel. Done runs a chain of checks, and any of them can stop it without
 * saving or closing. Only after every check passes does it save the segments against the selected
 * captures and close.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;

namespace DataStudio.Views.LabelExplorer {
    using Session = DataStudio.BusinessAccess.Session;
    ///<inheritdoc cref="SelectGroupModelWindow"/>
    public partial class SaveKnowledgePackResultsWindow {

        ///<inheritdoc cref="SaveKnowledgePackResultsWindow"/>
        public SaveKnowledgePackResultsWindow(Session session, List<CaptureLabelValue> captureLabelValues, KnowledgePack knowledgePack = null) {
            // These are assigned before InitializeComponent, so the model already holds them when
            // the content is built.
            RecognizeSignalResultSupport.Model.SelectedSession = session;
            RecognizeSignalResultSupport.Model.CaptureLabelValueResults = captureLabelValues;
            RecognizeSignalResultSupport.Model.SelectedKnowledgePack = knowledgePack;
            InitializeComponent();
        }
        
        private void ButtonCancel_Click(object sender, RoutedEventArgs e) {
            CaptureLabelValueResultModel model = DataContext as CaptureLabelValueResultModel;
            // With no segments there is nothing to lose, so the window closes without asking.
            if(!model.HasSegments) {
                Close();
                return;
            }

            string message = Properties.Resources.MessageConfirmCancel;
            // Only Yes closes the window; No leaves it open with the results intact.
            var result = MessageBox.Show(message, Properties.Resources.TitleConfirmCancel, MessageBoxButton.YesNo, MessageBoxImage.Information);
            if(result == MessageBoxResult.Yes) {
                Close();
            }
        }

        private async void ButtonDone_Click(object sender, RoutedEventArgs e) {
            var model = DataContext as CaptureLabelValueResultModel;
            // A false result from the business rules ends the click here, and the window stays
            // open.
            bool isValid = model.RunBusinessRules(true);
            if(!isValid) {
                return;
            }

            // A true result returns at once, without saving or closing.
            bool continueToRemoveLabels = await model.CheckMissingProjectLabels();
            if(continueToRemoveLabels) {
                return;
            }

            // The captures are read at click time from the project explorer, and the same list
            // feeds both the segment-count check and the save.
            var selectedCaptures = ProjectExplorerSupport.Model.SelectedCaptureFiles;
            bool isSegmentsCountValid = model.CheckMaxSegmentsValid(selectedCaptures);
            if(!isSegmentsCountValid) {
                return;
            }

            var success = await model.AddCaptureLabelValueResults(selectedCaptures);
            if(!success) {
                // On failure the window stays open, and the View Details button opens the event
                // log that the toast refers to.
                LogManager.ErrorToast("Could not save segments. See event log for details");
                LogManager.ServerLog("SaveKnowledgePackResults");
                return;
            }

            Close();
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e) {
            // Every close goes through here, whether from Cancel, Done or the frame, so the shared
            // model is emptied for the next use.
            RecognizeSignalResultSupport.Model.Clear();
        }

        private async void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e) {
            CaptureLabelValueResultModel model = DataContext as CaptureLabelValueResultModel;
            // Every previewed key press is passed to the model, which decides what to do with it.
            await model.KeyEvent(e);
        }

        /// <summary>
        /// The rows selected in the list are the ones the keyboard shortcuts act on.
        /// </summary>
        private void ListViewResults_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            (DataContext as CaptureLabelValueResultModel).SelectedCaptureLabelValueResults = (sender as System.Windows.Controls.ListView).SelectedItems.Cast<CaptureLabelValue>().ToList();
        }

        private void Button_ViewDetails_Click(object sender, RoutedEventArgs e) {
            LogManager.Model.OpenEventLogWindow();
        }
    }
}
