/*
 * A child window for picking label values for the selected segments. The constructor loads the
 * labels and installs a shared done-action that applies the picks, may refill the auto-add list,
 * and closes the window. The Done button runs that action, Clear only resets the picks, and the
 * hyperlink swaps this window for the project properties window.
 */
using System.Linq;
using System.Windows;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System.Windows.Controls;
using DataStudio.Models.LabelExplorer.SelectSegments;
using DataStudio.Models.LabelExplorer;

namespace DataStudio.Views.LabelExplorer
{
    /// <summary>
    /// Interaction logic for SelectLabelFromSelectedSegmentsWindow.xaml
    /// </summary>
    public partial class SelectLabelFromSelectedSegmentsWindow : ChildWindowBase
    {
        public SelectLabelFromSelectedSegmentsWindow()
        {
            this.InitializeComponent();

            LabelSelectSupport.LoadSelectedSegmentLabels();

            // The action is stored on LabelSelectSupport rather than in this window, so the Done
            // button calls it from there.
            LabelSelectSupport.UpdateLabelsAction = () => {                
                LabelExplorerSupport.Model.SelectedSessionModel.SelectLabelValues();
                // With "Auto add" on, the picked values label the segments added from now on.
                if (LabelExplorerSupport.Model.AutoAddSegmentLabel)
                {
                    // Clearing before AddRange replaces the list rather than appending, and the
                    // null filter leaves out labels with no value picked.
                    LabelExplorerSupport.Model.AutoAddSegmentLabels.Clear();
                    LabelExplorerSupport.Model.AutoAddSegmentLabels.AddRange(LabelSelectSupport.Model.AvailableSegmentLabelsList.Select(a => a.SelectedLabelValue).Where(v => v != null));
                }
                Close();                
            };

        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            foreach (var availableSegmentLabel in LabelSelectSupport.Model.AvailableSegmentLabelsList)
            {
                // Only resets the picks in the model; nothing is applied until the done-action
                // runs.
                availableSegmentLabel.SelectedLabelValue = null;
            }

        }

        private void SegmentLabelSelectDoneButton_Click(object sender, RoutedEventArgs e)
        {
            LabelSelectSupport.UpdateLabelsAction();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Close();

            // This local function is handed to the properties window, which opens on its segment
            // labels tab.
            void action() => LabelExplorerSupport.EditSegmentLabel();

            await MainWindowSupport.Model.ProjectPropertiesModel.OpenProjectPropertiesWindow(
                Models.ProjectProperties.ProjectPropertiesViewModel.Tab.SegmentLabels,
                action);
        }
    }
}
