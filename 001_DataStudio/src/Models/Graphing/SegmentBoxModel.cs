using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Models.Graphing
{
    /// <summary>
    /// One label of a segment as drawn on the graph. A segment with several labels has one box per
    /// label, all sharing the segment's location.
    /// </summary>
    public class SegmentBoxModel : ObservableContent
    {
        private bool isSegmentSelected;
        private bool isMouseEnter;

        public SegmentBoxModel(SegmentModel segmentModel, CaptureLabelValue captureLabelValue)
        {
            SegmentModel = segmentModel;
            CaptureLabelValue = captureLabelValue;
        }

        public SegmentModel SegmentModel { get; set; }

        public CaptureLabelValue CaptureLabelValue { get; set; }

        public bool IsSegmentSelected
        {
            get => isSegmentSelected;
            set
            {
                isSegmentSelected = value;
                OnPropertyChanged(nameof(IsSegmentSelected));
            }
        }

        /// <summary>
        /// Hover state of a selected box; at most one box has it at a time.
        /// </summary>
        public bool IsMouseEnter
        {
            get => isMouseEnter;
            set
            {
                isMouseEnter = value;
                OnPropertyChanged(nameof(IsMouseEnter));
            }
        }

        /// <summary>
        /// Opacity of the label fill, from the project's segment label transparency setting, in the
        /// same way as the live label opacity: 25 gives 0.25.
        /// </summary>
        public double LabelOpacity => LabelExplorerSupport.Model.SegmentLabelTransparency / 100.0;

        public void RefreshTransparency()
        {
            OnPropertyChanged(nameof(LabelOpacity));
        }
    }
}
