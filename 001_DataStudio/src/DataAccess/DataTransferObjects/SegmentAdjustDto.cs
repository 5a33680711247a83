/*
 * Bundles a capture label value and its segment model with the new start and end sample indexes to
 * apply.
 */
using DataStudio.BusinessAccess;
using DataStudio.Models.Graphing;

namespace DataStudio.DataAccess.DataTransferObjects
{
    public class SegmentAdjustDto
    {
        public CaptureLabelValue CaptureLabelValue { get; set; }

        public SegmentModel SegmentModel { get; set; }

        public int NewStartSample { get; set; }

        public int NewEndSample { get; set; }
    }
}
