/*
 * Models for a dialog that picks metadata values. Each AvailableMetadata pairs a Label with either
 * a chosen LabelValue or typed custom text. Setting a chosen value copies its text into
 * CustomValue, so one field always shows the current value. MetadataSelectModel.CreateCustomValues
 * then turns each non-dropdown entry's text back into a label value.
 */
using System.Collections.Generic;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Models.LabelExplorer.SelectMetadata
{
    public class MetadataSelectModel : ObservableContent
    {
        private List<AvailableMetadata> availableMetadataList = new List<AvailableMetadata>();

        public List<AvailableMetadata> AvailableMetadataList
        {
            get => availableMetadataList;
            set
            {
                availableMetadataList = value;
                OnPropertyChanged("AvailableMetadataList");
                OnPropertyChanged("HasMetadataLabels");
            }
        }

        /// <summary>
        /// Only reassigning the list re-raises this; adding items to the existing list does not.
        /// </summary>
        public bool HasMetadataLabels => AvailableMetadataList.Count > 0;

        /// <summary>
        /// Dropdown labels keep their selection. Non-blank text is validated first; on the first
        /// failure a toast is shown and false is returned, and labels before it stay updated. Blank
        /// text skips validation but is still passed to CreateCustomLabelValue.
        /// </summary>
        public bool CreateCustomValues()
        {
            foreach (var label in AvailableMetadataList)
            {
                if (label.Label.IsDropdown)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(label?.CustomValue?.Trim()))
                {
                    var customLabelValidation = ProjectPropertiesSupport.LabelValueValidation(label.CustomValue);
                    if (!string.IsNullOrEmpty(customLabelValidation))
                    {
                        LogManager.ErrorToast(customLabelValidation);
                        return false;
                    }
                }

                // Setting SelectedLabelValue also rewrites CustomValue from the created value's
                // Value.
                label.SelectedLabelValue = ProjectPropertiesSupport.CreateCustomLabelValue(label.Label, label.CustomValue);
            }
            return true;
        }
    }

    public class AvailableMetadata : ObservableContent
    {
        private LabelValue selectedLabelValue;

        public Label Label { get; set; }

        public LabelValue SelectedLabelValue
        {
            get => selectedLabelValue;
            set
            {
                selectedLabelValue = value;
                // A null selection clears the custom text.
                CustomValue = selectedLabelValue?.Value;
                OnPropertyChanged("SelectedLabelValue");
            }
        }

        private string customValue;

        public string CustomValue
        {
            get => customValue;
            set
            {
                customValue = value;
                OnPropertyChanged("CustomValue");
            }
        }

        public System.ComponentModel.BindingList<LabelValue> LabelValues { get; set; } =
            new System.ComponentModel.BindingList<LabelValue>();
    }
}
