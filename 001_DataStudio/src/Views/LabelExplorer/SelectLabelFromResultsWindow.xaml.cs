/*
 * Lets the user pick a single label value and apply it to the result model passed in by the
 * caller. The constructor loads the available labels. It then points
 * LabelSelectSupport.UpdateLabelsAction at this window's method, so Done reaches it through the
 * support hook. The hyperlink closes this window and opens project properties on the segment
 * labels tab. It passes along a callback that remaps the model's label values and shows a new
 * instance of this window for the same model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.Models.LabelExplorer;
using DataStudio.Models.LabelExplorer.SelectSegments;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.LabelExplorer {
    ///<inheritdoc cref="SelectSessionWindow"/>
    public partial class SelectLabelFromResultsWindow {

        /// <summary>
        /// This is kept so that both the chosen label and the later remap apply to the caller's
        /// model.
        /// </summary>
        private CaptureLabelValueResultModel captureLabelValueResultModel;

        ///<inheritdoc cref="SelectSessionWindow"/>
        public SelectLabelFromResultsWindow(CaptureLabelValueResultModel captureLabelValueResultModel) : base() {
            InitializeComponent();
            this.captureLabelValueResultModel = captureLabelValueResultModel;
            LabelSelectSupport.LoadAvailableLabels();
            // The assignment replaces any earlier hook, so the most recently built window receives
            // Done.
            LabelSelectSupport.UpdateLabelsAction = () => UpdateLabelsAction();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        public void UpdateLabelsAction() {
            List<AvailableSegmentLabel> selectedLabels = LabelSelectSupport.Model.AvailableSegmentLabelsList.Where(a => a.SelectedLabelValue != null).ToList();
            // When more than one label has a selected value, a toast is shown and the window stays
            // open with nothing changed.
            if(selectedLabels.Count > 1) {
                LogManager.InfoToast("Only select one label");
                return;
            }

            ButtonDone.IsEnabled = false;
            Cursor = Cursors.Wait;
            try {
                // When no label is selected, the window closes without updating the model.
                if(selectedLabels.Count == 0) {
                    Close();
                    return;
                }

                AvailableSegmentLabel availableSegmentLabel = selectedLabels.First();
                captureLabelValueResultModel.UpdateLabel(availableSegmentLabel.SelectedLabelValue);
                
                Close();
            }
            finally {
                // This still runs after Close, on both the early-return path and the normal path.
                ButtonDone.IsEnabled = true;
                Cursor = null;
            }
        }        

        private void ButtonDone_Click(object sender, RoutedEventArgs e) {
            LabelSelectSupport.UpdateLabelsAction();
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e) {
            // This window closes first, before project properties opens.
            Close();

            // The callback remaps the model's label values and then reopens a fresh copy of this
            // window for the same model.
            async void Function() {
                captureLabelValueResultModel.RemapLabelValues();
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SelectLabelFromResultsWindow(captureLabelValueResultModel),
                                                              ChildWindowManager.OverlayFillBehavior.FullWindow);
            }
            await MainWindowSupport.Model.ProjectPropertiesModel.OpenProjectPropertiesWindow(Models.ProjectProperties.ProjectPropertiesViewModel.Tab.SegmentLabels, Function);
        }
    }
}
