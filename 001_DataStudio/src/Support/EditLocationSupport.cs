using DataStudio.BusinessAccess;
using DataStudio.Models.Graphing;
using System.Collections.Generic;
using DataStudio.Models.LabelExplorer;

namespace DataStudio.Support
{
    /// <summary>
    /// Support logic for the <see cref="EditLocationModel"/>.
    /// </summary>
    public static class EditLocationSupport
    {
        /// <summary>
        /// The reference to the main <see cref="EditLocationModel"/>.
        /// </summary>
        public static readonly EditLocationModel Model = new EditLocationModel();

        /// <summary>
        /// Initialize the model with a list of segments.
        /// </summary>
        /// <param name="segmentModel">The segment.</param>
        public static void Initialize(SegmentModel segmentModel)
        {
            // Only one segment is relocated at a time, wrapped in a list to share the model shape
            // with AdjustSize.
            Model.SegmentModels = new List<SegmentModel>() { segmentModel };
            Model.CaptureLabelValueModels = new List<CaptureLabelValue>();
            Model.CaptureLabelValueResultModel = null;

            // The editable start and end begin at the segment's current sample range.
            Model.ResetStartEnd(segmentModel.StartSample, segmentModel.EndSample);
        }

        /// <summary>
        /// Initialize the model with a list of capture label values.
        /// </summary>
        /// <param name="captureLabelValue">The capture label value.</param>
        /// <param name="captureLabelValueResultModel">The results model from the label explorer.</param>
        public static void Initialize(CaptureLabelValue captureLabelValue, CaptureLabelValueResultModel captureLabelValueResultModel)
        {
            Model.SegmentModels = new List<SegmentModel>();
            Model.CaptureLabelValueModels = new List<CaptureLabelValue>() { captureLabelValue };
            Model.CaptureLabelValueResultModel = captureLabelValueResultModel;

            // Same reset as for a segment, using the capture sample sequence bounds.
            Model.ResetStartEnd(captureLabelValue.CaptureSampleSequenceStart, captureLabelValue.CaptureSampleSequenceEnd);
        }
    }
}
