/*
 * Holds the choice between a dropdown type and a free-text type for a metadata label. Assigning
 * Label copies the label's current type into IsDropdown. The description text follows IsDropdown,
 * and the button caption follows IsNewLabel: "Next" for a new label, "Done" otherwise.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;

namespace DataStudio.Models.ProjectProperties
{
    public class EditLabelTypeModel : ObservableContent
    {
        private Label label;
        private bool isDropdown;
        private bool isNewLabel;
        public Label Label
        {
            get => label;
            set
            {
                label = value;
                // With no label the choice defaults to dropdown.
                IsDropdown = label == null || label.IsDropdown;
                OnPropertyChanged("Label");
                OnPropertyChanged("Message");
                // These are notified with Label, but their own values come from IsNewLabel, which
                // this setter does not change.
                OnPropertyChanged("IsNewLabel");
                OnPropertyChanged("PositiveButtonText");
            }
        }
        public string Message => Label == null ? null :
            "Select a metadata type for " + Label.Name;
        public string TypeDescriptor => IsDropdown ?
            "Dropdown:\nDefine a custom list of values to select from a dropdown" :
            "Text:\nEnter your metadata value through a text input box";
        public bool IsDropdown
        {
            get => isDropdown;
            set
            {
                isDropdown = value;
                OnPropertyChanged("IsDropdown");
                OnPropertyChanged("TypeDescriptor");
            }
        }
        public bool IsNewLabel
        {
            get => isNewLabel;
            set
            {
                isNewLabel = value;
                OnPropertyChanged("IsNewLabel");
                OnPropertyChanged("PositiveButtonText");
            }
        }
        public string PositiveButtonText => IsNewLabel ? " Next " : " Done ";
    }
}
