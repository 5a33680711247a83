/*
 * Moves the start and the end of each selected segment by two independent offsets, or of each
 * capture label value when no segments are selected, so a range can grow, shrink or slide. The
 * base class runs its bounds and ordering checks on the returned list before anything is written
 * back.
 */
using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Support;

namespace DataStudio.Models.LabelExplorer
{
    /// <summary>
    /// Model that adjusts the start and end locations of segments
    /// </summary>
    public class AdjustSizeModel : AdjustSegmentModel
    {
        private int startAdjustment;
        private int endAdjustment;

        /// <summary>
        /// How much to adjust the start location
        /// </summary>
        public int StartAdjustment
        {
            get => startAdjustment;
            set
            {
                startAdjustment = value;
                ErrorText = null; //reset error text

                OnPropertyChanged(nameof(StartAdjustment));
            }
        }

        /// <summary>
        /// How much to adjust the end location
        /// </summary>
        public int EndAdjustment
        {
            get => endAdjustment;
            set
            {
                endAdjustment = value;
                ErrorText = null; //reset error text

                OnPropertyChanged(nameof(EndAdjustment));
            }
        }

        public override List<SegmentAdjustDto> GetSegmentAdjustments()
        {
            var segmentAdjustments = new List<SegmentAdjustDto>();

            foreach (var segmentModel in SegmentModels)
            {
                // A positive StartAdjustment moves the start later and shortens the range. For 100
                // to 200 with StartAdjustment -10 and EndAdjustment 5, the result is 90 to 205.
                var newStartSample = segmentModel.StartSample + StartAdjustment;
                var newEndSample = segmentModel.EndSample + EndAdjustment;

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

        public override List<SegmentAdjustDto> GetCaptureLabelValueAdjustments()
        {
            var captureLabelValueAdjustments = new List<SegmentAdjustDto>();
            foreach (var captureLabelValue in CaptureLabelValueModels)
            {
                // Applies the same offsets to the stored capture sample positions; the base class
                // uses this only when SegmentModels is empty.
                var newStartSample = captureLabelValue.CaptureSampleSequenceStart + StartAdjustment;
                var newEndSample = captureLabelValue.CaptureSampleSequenceEnd + EndAdjustment;

                var segment = new SegmentAdjustDto
                {
                    CaptureLabelValue = captureLabelValue,
                    NewStartSample = newStartSample,
                    NewEndSample = newEndSample
                };
                captureLabelValueAdjustments.Add(segment);
            }

            return captureLabelValueAdjustments;
        }

        /// <summary>
        /// Always passes. An offset pair that would put start at or after end, such as
        /// StartAdjustment 60 on the range 100 to 150, is caught by the base class's ordering check
        /// instead.
        /// </summary>
        public override bool RunCustomValidationRules()
        {
            return true;
        }
    }
}
