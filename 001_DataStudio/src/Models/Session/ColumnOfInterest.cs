/*
 * Represents one selectable input column, either a raw column or a transform result named after
 * its TransformInfo. A user change to the selection marks the session model as changed and
 * refreshes the stream input contracts of the session being edited. Saved selections are restored
 * through the load method without those side effects.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Models.Session
{
    public class ColumnOfInterest : ObservableContent
    {
        public ColumnOfInterest() { }
        public ColumnOfInterest(TransformInfo transformInfo)
        {
            ColumnName = transformInfo.TransformName;
            TransformInfo = transformInfo;
        }

        public string ColumnName { get; set; }
        public TransformInfo TransformInfo { get; set; }

        public bool IsAddNew { get; set; }
        public bool IsTransform => TransformInfo != null;

        public string ToolTip
        {
            get
            {
                if (IsTransform)
                {
                    return TransformInfo.InputColumnString;
                }

                return ColumnName;
            }
        }

        private bool isSelected = false;
        public bool IsSelected
        {
            get => isSelected;
            // Every assignment, even of an unchanged value, sets IsChanges and rebuilds the stream
            // contracts of the edited session; LoadSavedColumnSelection writes the field directly
            // to avoid this.
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
                SessionSupport.Model.IsChanges = true;
                SessionSupport.RefreshStreamInputContracts(SessionSupport.Model.SelectedEditSession);
            }
        }

        public void LoadSavedColumnSelection(bool isSelected)
        {
            this.isSelected = isSelected;
        }

        public ColumnOfInterest Copy()
        {
            // MemberwiseClone is shallow, so the copy shares the same TransformInfo instance but
            // has its own isSelected flag.
            return (ColumnOfInterest)MemberwiseClone();
        }
    }
}
