/*
 * Tracks whether one label or metadata field takes part in the file-name template. Setting
 * UseSetting adds or removes a template item keyed by the label's local id. Metadata labels are
 * typed as Metadata and all others as Label.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Support;

namespace DataStudio.Models.Capture
{
    public class FileTemplateLabelSetting : ObservableContent
    {
        public FileTemplateLabelSetting(Label label, bool useSetting)
        {
            Label = label;
            // The constructor assigns the backing field directly, so creating a setting neither
            // adds nor removes a template item.
            this.useSetting = useSetting;
        }

        public Label Label { get; set; }

        private bool useSetting;
        public FileTemplateItemType ItemType
        {
            get
            {
                return Label.IsMetadata ? FileTemplateItemType.Metadata : FileTemplateItemType.Label;
            }
        }
        public bool UseSetting
        {
            get
            {
                return useSetting;
            }
            set
            {
                useSetting = value;
                if (useSetting)
                {
                    // Adding passes the label name along with the id, while removing needs only
                    // the type and id.
                    FileNameTemplateSupport.Model.AddFileTemplateItem(ItemType, Label.LocalId.ToString(), Label.Name);
                }
                else
                {
                    FileNameTemplateSupport.Model.RemoveFileTemplateItem(ItemType, Label.LocalId.ToString());
                }
            }
        }
    }
}
