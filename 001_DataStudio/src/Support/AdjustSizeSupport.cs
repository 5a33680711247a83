using DataStudio.BusinessAccess;
using DataStudio.Models.Graphing;
using System.Collections.Generic;
using DataStudio.Models.LabelExplorer;

namespace DataStudio.Support
{
    /// <summary>
    /// Support logic for the <see cref="AdjustSizeModel"/>.
    /// </summary>
    public static class AdjustSizeSupport
    {
        /// <summary>
        /// The reference to the main <see cref="AdjustSizeModel"/>.
        /// </summary>
        public static readonly AdjustSizeModel Model = new AdjustSizeModel();

        /// <summary>
        /// Initialize the model with a list of segments.
        /// </summary>
        /// <param name="segmentModels">The list of segments.</param>
        public static void Initialize(List<SegmentModel> segmentModels)
        {
            // Segment mode: the capture label value fields are reset so only one source is
            // populated at a time.
            Model.SegmentModels = segmentModels;
            Model.CaptureLabelValueModels = new List<CaptureLabelValue>();
            // Clearing the result model marks that no label explorer result needs updating in this
            // mode.
            Model.CaptureLabelValueResultModel = null;
            Model.ErrorText = null;
        }

        /// <summary>
        /// Initialize the model with a list of capture label values.
        /// </summary>
        /// <param name="captureLabelValues">The list of capture label values.</param>
        /// <param name="captureLabelValueResultModel">The results model from the label explorer.</param>
        public static void Initialize(List<CaptureLabelValue> captureLabelValues, CaptureLabelValueResultModel captureLabelValueResultModel)
        {
            // Capture label value mode: the segment list is emptied, so consumers should check
            // which list is non-empty.
            Model.SegmentModels = new List<SegmentModel>();
            Model.CaptureLabelValueModels = captureLabelValues;
            Model.CaptureLabelValueResultModel = captureLabelValueResultModel;
            // ErrorText is cleared on both paths so a message from an earlier dialog does not
            // carry over.
            Model.ErrorText = null;
        }
    }
}
