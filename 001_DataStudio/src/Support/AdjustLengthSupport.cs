/*
 * Holds the input for adjusting segment length in a shared static Model, filled either from graph
 * segments or from capture label values with their result model. Each Initialize overload sets its
 * own input, resets the other to an empty list or null and clears ErrorText, so nothing carries
 * over from an earlier use.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using System.Collections.Generic;

namespace DataStudio.Support
{
    public static class AdjustLengthSupport
    {
        public static readonly AdjustLengthModel Model = new AdjustLengthModel();

        public static void Initialize(List<SegmentModel> segmentModels)
        {
            Model.SegmentModels = segmentModels;
            Model.CaptureLabelValueModels = new List<CaptureLabelValue>();
            Model.CaptureLabelValueResultModel = null;
            Model.ErrorText = null;
        }

        public static void Initialize(List<CaptureLabelValue> captureLabelValues, CaptureLabelValueResultModel captureLabelValueResultModel)
        {
            Model.SegmentModels = new List<SegmentModel>();
            Model.CaptureLabelValueModels = captureLabelValues;
            Model.CaptureLabelValueResultModel = captureLabelValueResultModel;
            Model.ErrorText = null;
        }
    }
}
