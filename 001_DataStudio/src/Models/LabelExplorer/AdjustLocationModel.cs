/*
 * Shifts every selected segment, or every capture label value when no segments are selected, by
 * AdjustmentAmount samples, moving start and end together so each range keeps its length.
 */
using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Support;

namespace DataStudio.Models.LabelExplorer
{
    public class AdjustLocationModel : AdjustSegmentModel
    {
        private int adjustmentAmount;

        /// <summary>
        /// Amount the segments will be shifted by
        /// </summary>
        public int AdjustmentAmount
        {
            get => adjustmentAmount;
            set
            {
                adjustmentAmount = value;
                ErrorText = null; //reset error text

                OnPropertyChanged(nameof(AdjustmentAmount));
            }
        }

        public override List<SegmentAdjustDto> GetSegmentAdjustments()
        {
            var segmentAdjustments = new List<SegmentAdjustDto>();

            foreach (var segmentModel in SegmentModels)
            {
                // A negative amount moves the range earlier: for 100 to 150 and -30 the result is
                // 70 to 120. The base class's bounds checks reject any result outside the file.
                var newStartSample = segmentModel.StartSample + AdjustmentAmount;
                var newEndSample = segmentModel.EndSample + AdjustmentAmount;

                var segment = new SegmentAdjustDto
                {
                    SegmentModel = segmentModel,
                    NewStartSample = newStartSample,
                    NewEndSample = newEndSample,
                };
                segmentAdjustments.Add(segment);
            }

            return segmentAdjustments;
        }

        /// <summary>
        /// Applies the same shift to the stored capture sample positions; the base class calls this
        /// only when SegmentModels is empty.
        /// </summary>
        public override List<SegmentAdjustDto> GetCaptureLabelValueAdjustments()
        {
            var captureLabelValueAdjustments = new List<SegmentAdjustDto>();
            foreach (var captureLabelValue in CaptureLabelValueModels)
            {
                var newStartSample = captureLabelValue.CaptureSampleSequenceStart + AdjustmentAmount;
                var newEndSample = captureLabelValue.CaptureSampleSequenceEnd + AdjustmentAmount;

                var segment = new SegmentAdjustDto
                {
                    CaptureLabelValue = captureLabelValue,
                    NewStartSample = newStartSample,
                    NewEndSample = newEndSample,
                };
                captureLabelValueAdjustments.Add(segment);
            }

            return captureLabelValueAdjustments;
        }

        /// <summary>
        /// No rule of its own is needed, since a uniform shift cannot put start at or past end; the
        /// base class still checks the file bounds.
        /// </summary>
        public override bool RunCustomValidationRules()
        {
            return true;
        }
    }
}
