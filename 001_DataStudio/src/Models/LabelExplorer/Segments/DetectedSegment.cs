/*
 * An observable segment whose bindable list of label metadata is created on first read, and which
 * can be cloned shallowly.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using System;
using System.ComponentModel;

namespace DataStudio.Models.LabelExplorer.Segments
{
    public class DetectedSegment : ObservableContent, ICloneable
    {
        private BindingList<MetadataDao> labelData;

        public BindingList<MetadataDao> LabelData
        {
            get => labelData ?? (labelData = new BindingList<MetadataDao>());
            set => labelData = value;
        }

        public object Clone()
        {
            // Shallow copy: once LabelData exists, the clone shares the same list instance.
            return MemberwiseClone();
        }
    }
}
