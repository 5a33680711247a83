/*
 * Pairs a project label with an optional file-name template item so that a capture screen can bind
 * a chosen value to it. A value can be picked from a list or typed as custom text. Either way it
 * ends up in SelectedSettingValue, which refreshes the capture file name and notifies both
 * properties.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Support;

namespace DataStudio.Models.Capture
{
    public class CaptureLabel : ObservableContent
    {
        public CaptureLabel(Label label, FileTemplateItemDto fileTemplateItem)
        {
            Label = label;
            FileTemplateItem = fileTemplateItem;
        }

        public Label Label { get; set; }

        private LabelValue selectedSettingValue;
        public LabelValue SelectedSettingValue
        {
            get { return selectedSettingValue; }
            set
            {
                selectedSettingValue = value;
                // The shared capture model's file name is refreshed on every assignment, including
                // when the same value is assigned again.
                CaptureDataSupport.Model.UpdateFileName();
                OnPropertyChanged(nameof(SelectedSettingValue));
                OnPropertyChanged(nameof(CustomValue));
            }
        }

        public FileTemplateItemDto FileTemplateItem { get; set; }

        public string CustomValue
        {
            get { return SelectedSettingValue?.Value ?? ""; }
            set
            {
                // Typed text is turned into a label value through the selected-value setter, so
                // typing also refreshes the file name.
                SelectedSettingValue = ProjectPropertiesSupport.CreateCustomLabelValue(Label, value);
                OnPropertyChanged(nameof(CustomValue));
            }
        }

        public bool HasFileTemplateItem => FileTemplateItem != null;
    }
}
