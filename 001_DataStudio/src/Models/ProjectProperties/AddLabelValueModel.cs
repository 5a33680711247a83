/*
 * Drives the dialog that adds a value to a label: either a metadata value, or a segment label with
 * an annotation colour. InitializeModel must run first. It sets the label and creates the blank
 * LabelValue that AddLabelValue fills in. For segment labels it also hands that value to the
 * colour editor model, whose chosen colour is read back on save. AddLabelValue validates, saves,
 * adds the value to the label's list and reorders it. When IsCreateAnother is set, it then starts
 * a fresh blank value so the dialog can stay open.
 */
using System;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Models.ProjectProperties
{
    public class AddLabelValueModel : ObservableContent
    {
        private Label label;
        private string errorMessage;
        private string input;
        private bool isCreateAnother;
        public Label Label
        {
            get => label;
            set
            {
                label = value;
                Input = null;
                OnPropertyChanged("Label");
                OnPropertyChanged("Title");
            }
        }
        /// <summary>
        /// The pending value being built by the dialog; InitializeModel replaces it with a new
        /// object.
        /// </summary>
        public LabelValue LabelValue { get; set; }
        public string Title => 
            Label == null ? null :
            Label.IsMetadata ? "Add New Value" : "Add New Label";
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
                // Typing clears the previous error so it does not outlive the input that caused
                // it.
                ErrorMessage = null;
                OnPropertyChanged("Input");
            }
        }

        public bool IsCreateAnother
        {
            get => isCreateAnother;
            set
            {
                isCreateAnother = value;
                OnPropertyChanged("IsCreateAnother");
            }
        }
        private bool RunValidationRules(string valueToAdd, LabelValue labelValue)
        {
            ErrorMessage = ProjectPropertiesSupport.LabelValueNameValidation(valueToAdd, Label, labelValue);
            if (!String.IsNullOrEmpty(ErrorMessage))
                return false;
            return true;
        }
        /// <summary>
        /// The text and, for segment labels, the colour from the colour editor are written onto the
        /// pending LabelValue before validation, because the validation rules receive that object.
        /// When validation or the save fails, the method returns false and keeps the same pending
        /// object, so the user can correct the input and retry.
        /// </summary>
        public bool AddLabelValue(string valueToAdd)
        {
            LabelValue labelValue = LabelValue;
            labelValue.Value = valueToAdd;
            // The check uses the label the value was created with in InitializeModel, not the
            // Label property.
            if (!labelValue.Label.IsMetadata)
                labelValue.AnnotationColor = SolidColorBrushHelper.Load(EditLabelValueColorSupport.Model.SelectedColor.Value);
            if (!RunValidationRules(valueToAdd, labelValue))
                return false;
            var result = labelValue.Add();
            if (!result.Success)
            {
                result.PrintErrorToast("Could not add label");
                return false;
            }
            // The value is appended and then ReorderLabelValues rearranges the label's list, so
            // new entries do not simply stay at the end.
            Label.LabelValues.Add(labelValue);
            Label.ReorderLabelValues();
            if (Label.IsMetadata)
                LogManager.SuccessToast("Metadata added: " + valueToAdd);
            else
            {
                LogManager.SuccessToast("Label added: " + valueToAdd);
                CaptureDataSupport.RefreshLabelValueBindings();
            }
            // Re-initialising with the same label clears Input and creates a new LabelValue. The
            // object just saved is therefore not changed by the next add.
            if (IsCreateAnother)
                InitializeModel(label);
            return true;
        }
        public void InitializeModel(Label label)
        {
            Label = label;
            Input = null;
            // A segment label's blank value is passed to the colour editor, which assigns it a
            // colour if it has none.
            LabelValue labelValue = new LabelValue(label) { Value = "" };
            LabelValue = labelValue;
            if (!label.IsMetadata)
                EditLabelValueColorSupport.Model.LabelValue = labelValue;
        }
    }
}
