/*
 * Drives the dialog that creates a new label group or metadata label. A caller assigns Label,
 * which clears earlier input and errors. AddNewLabel then trims the typed name, validates it,
 * saves the label, adds it to the project properties label list and capture data, and selects it
 * as the current metadata or segment label. A failure leaves the error in ErrorMessage or shows an
 * error toast, and the method returns false.
 */
using System;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using DataStudio.Properties;

namespace DataStudio.Models.ProjectProperties
{
    public class AddLabelModel : ObservableContent
    {
        private Label label;
        private string errorMessage;
        private string input;
        public Label Label
        {
            get => label;
            set
            {
                label = value;
                ResetInputs();
                OnPropertyChanged("Label");
                OnPropertyChanged("Title");
            }
        }
        private void ResetInputs()
        {
            ErrorMessage = null;
            Input = null;
        }
        /// <summary>
        /// The title is null until a label is assigned and otherwise depends on whether that label
        /// is metadata.
        /// </summary>
        public string Title =>
            Label == null ? null :
            Label.IsMetadata ? "Add New Metadata" : "Create New Label Group";
        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("IsError");
            }
        }
        public bool IsError => ErrorMessage != null;
        public string Input
        {
            get => input;
            set
            {
                input = value;
                OnPropertyChanged("Input");
            }
        }
        /// <summary>
        /// The shared label rules run first, and any non-empty message they return stops the check.
        /// Metadata labels are also refused the default segment name in any letter case, so an
        /// upper-case spelling of the reserved name still fails.
        /// </summary>
        private bool RunValidationRules(string groupToAdd)
        {
            ErrorMessage = ProjectPropertiesSupport.LabelValidation(groupToAdd, Label);
            if (!String.IsNullOrEmpty(ErrorMessage))
                return false;

            if (Label.IsMetadata && groupToAdd.Equals(Resources.LabelDefaultSegmentName, StringComparison.OrdinalIgnoreCase))
            {
                ErrorMessage = Resources.LabelDefaultSegmentName + " is a reserved label name";
                return false;
            }
            return true;
        }
        public bool AddNewLabel()
        {
            // A null Input stays null and is passed to validation as is.
            string groupToAdd = Input?.Trim();
            if (!RunValidationRules(groupToAdd))
                return false;
            // The name is written onto the label before Add, so the saved record carries it. The
            // in-memory lists are only changed after a successful save, so a failed save leaves
            // them as they were.
            Label.Name = groupToAdd;
            var result = Label.Add();
            if (!result.Success)
            {
                result.PrintErrorToast("Could not add label");
                return false;
            }
            MainWindowSupport.Model.ProjectPropertiesModel.Labels.Add(Label);
            MainWindowSupport.Model.ProjectPropertiesModel.RefreshLabelBindings();
            CaptureDataSupport.AddCaptureLabel(Label);
            // A new metadata label also gets a column in the project explorer; a segment label
            // only becomes the selected segment label.
            if (Label.IsMetadata)
            {
                MainWindowSupport.Model.ProjectPropertiesModel.SelectedMetadataLabel = Label;
                ProjectExplorerSupport.NewLabelColumn(MainWindowSupport.Model.ProjectPropertiesModel.SelectedMetadataLabel);
            }
            else
                MainWindowSupport.Model.ProjectPropertiesModel.SelectedSegmentLabel = Label;
            return true;
        }
    }
}
