/*
 * Holds the input for moving segments in a shared static Model, taken either from graph segments
 * or from capture label values. Whichever Initialize overload runs replaces the other kind of
 * input with an empty list or null and clears ErrorText.
 */
using DataStudio.DataAccess.Local;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.BusinessAccess;
using System.Collections.Generic;
using DataStudio.Common.Utilities.Enumerations;

namespace DataStudio.Support
{
    public static class AdjustLocationSupport
    {
        public static readonly AdjustLocationModel Model = new AdjustLocationModel();

        public static void Initialize(List<SegmentModel> segmentModels)
        {
            Model.SegmentModels = segmentModels;
            Model.CaptureLabelValueModels = new List<CaptureLabelValue>();
            Model.CaptureLabelValueResultModel = null;
            Model.ErrorText = null;
        }

        /// <summary>
        /// Used when the segments come from a result list rather than from the graph, so
        /// SegmentModels is left empty.
        /// </summary>
        public static void Initialize(List<CaptureLabelValue> captureLabelValues, CaptureLabelValueResultModel captureLabelValueResultModel)
        {
            Model.SegmentModels = new List<SegmentModel>();
            Model.CaptureLabelValueModels = captureLabelValues;
            Model.CaptureLabelValueResultModel = captureLabelValueResultModel;
            Model.ErrorText = null;
        }
    }
}
