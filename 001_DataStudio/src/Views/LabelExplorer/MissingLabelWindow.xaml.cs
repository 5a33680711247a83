/*
 * Presents capture label values whose classification has no matching label in a knowledge pack,
 * using a MissingLabelModel as the data context. The user can auto-create labels named after the
 * missing values, open the project properties at the segment labels tab to add them, or follow a
 * link that opens the knowledge pack's model JSON path in the file explorer. Cancel closes only
 * after the user confirms.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.LabelExplorer;
using DataStudio.Properties;
using DataStudio.Support;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DataStudio.Views.LabelExplorer
{
    public partial class MissingLabelWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        public MissingLabelWindow(List<string> missingLabelValues, List<CaptureLabelValue> captureLabelValueResults, KnowledgePack knowledgePack)
        {
            MissingLabelModel model = new MissingLabelModel()
            {
                MissingLabelValues = missingLabelValues,
                CaptureLabelValueResults = captureLabelValueResults,
                SelectedKnowledgePack = knowledgePack,
            };

            // Set before InitializeComponent; every handler below reads the model back from
            // DataContext.
            this.DataContext = model;

            InitializeComponent();
        }

        // Confirm exit
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            string error = Properties.Resources.MessageConfirmCancel;
            var result = MessageBox.Show(error, Properties.Resources.TitleConfirmCancel, MessageBoxButton.YesNo, MessageBoxImage.Information);
            if (result == MessageBoxResult.Yes)
            {
                this.Close();
            }
        }

        // Create new labels with same name as missing label value 
        private void ButtonAutoCreate_Click(object sender, RoutedEventArgs e)
        {
            MissingLabelModel model = this.DataContext as MissingLabelModel;
            // The window closes only when auto-creation reports it finished.
            bool isFinished = model.AutoCreateMissingLabels();
            if (!isFinished)
            {
                return;
            }
            this.Close();
        }

        private async void ButtonOpenProjectProperties_Click(object sender, RoutedEventArgs e)
        {
            MissingLabelModel model = (this as FrameworkElement).DataContext as MissingLabelModel;

            // Passed as an action to OpenProjectPropertiesWindow; when invoked it reloads the
            // labels and recomputes which values still lack a label.
            var changeComboBox = new System.Action(() => {

                model.ReloadLabelsByClassificationName();
                model.ErrorMessage = null;
                // Missing values are the distinct classification names of results whose LabelValue
                // is still null; for example, results Walk(null), Walk(null) and Run(set) give the
                // list [Walk].
                model.MissingLabelValues = model
                    .CaptureLabelValueResults
                    .Where(c => c.LabelValue == null)
                    .Select(c => c.ClassificationName)
                    .Distinct()
                    .ToList();

                // With nothing left missing, the window closes itself.
                if (model.MissingLabelValues.Count == 0)
                {
                    this.Close();
                }

            });

            await MainWindowSupport.Model.ProjectPropertiesModel.OpenProjectPropertiesWindow(Models.ProjectProperties.ProjectPropertiesViewModel.Tab.SegmentLabels, changeComboBox);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            MissingLabelModel model = this.DataContext as MissingLabelModel;
            FileOperations.OpenInExplorer(model.SelectedKnowledgePack.ModelJsonPath);
        }
    }
}
