/*
 * A bindable pairing of one Label with one LabelValue. Each setter stores the new value and then
 * raises a change notification under the property's own name, so bound views refresh.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;

namespace DataStudio.Models.ProjectExplorer
{
    public class CaptureFileMetadata : ObservableContent
    {
        public CaptureFileMetadata()
        {

        }

        Label label;
        public Label Label
        {
            get
            {
                return label;
            }
            set
            {
                label = value;
                OnPropertyChanged("Label");
            }
        }

        LabelValue labelValue;
        public LabelValue LabelValue
        {
            get
            {
                return labelValue;
            }
            set
            {
                labelValue = value;
                OnPropertyChanged("LabelValue");
            }
        }
    }
}
