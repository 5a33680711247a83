/*
 * Resizes each selected segment to a fixed sample count held in Length, or each capture label
 * value when no segments are selected. It keeps the start, the end or the midpoint of each range
 * in place according to AnchorLocation. The three IsAnchor flags are the bound inputs that pick
 * the anchor, and the Length and anchor setters clear ErrorText so an old message disappears once
 * the user edits. The base class's RunSegmentAdjustments calls RunCustomValidationRules first,
 * then one of the two Get methods, then checks the bounds of the results before applying them.
 */
using System;
using System.Collections.Generic;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Support;

namespace DataStudio.Models.LabelExplorer
{
    /// <summary>
    /// The adjust length model
    /// </summary>
    public class AdjustLengthModel : AdjustSegmentModel
    {
        private int length;
        private bool isAnchorStart;
        /// <summary>
        /// Center is the starting anchor, which matches the default of anchorLocation below.
        /// </summary>
        private bool isAnchorCenter = true;
        private bool isAnchorEnd;

        private AnchorLocation anchorLocation = AnchorLocation.Center;

        /// <summary>
        /// The new length of the segment
        /// </summary>
        public int Length
        {
            get => length;
            set
            {
                length = value;
                ErrorText = null;
                OnPropertyChanged(nameof(Length));
            }
        }

        /// <summary>
        /// True or false if the location start will be anchored
        /// </summary>
        public bool IsAnchorStart
        {
            get => isAnchorStart;
            set
            {
                isAnchorStart = value;
                // Only a true value moves AnchorLocation; setting the flag false leaves the anchor
                // that was last chosen.
                if (isAnchorStart)
                {
                    AnchorLocation = AnchorLocation.Start;
                }

                OnPropertyChanged(nameof(IsAnchorStart));
            }
        }

        /// <summary>
        /// True or false if the location will be based on the center
        /// </summary>
        public bool IsAnchorCenter
        {
            get => isAnchorCenter;
            set
            {
                isAnchorCenter = value;
                if (isAnchorCenter)
                {
                    AnchorLocation = AnchorLocation.Center;
                }

                OnPropertyChanged(nameof(IsAnchorCenter));
            }
        }
        
        /// <summary>
        /// True or false if the location end will be anchored
        /// </summary>
        public bool IsAnchorEnd 
        {
            get => isAnchorEnd;
            set
            {
                isAnchorEnd = value;
                if (isAnchorEnd)
                {
                    AnchorLocation = AnchorLocation.End;
                }

                OnPropertyChanged(nameof(IsAnchorEnd));
            }
        }

        /// <summary>
        /// Both Get methods read this to pick which point of each range stays fixed; setting it
        /// clears any earlier validation message.
        /// </summary>
        public AnchorLocation AnchorLocation
        {
            get => anchorLocation;
            set
            {
                anchorLocation = value;
                ErrorText = null; //reset error
            }
        }

        public override List<SegmentAdjustDto> GetCaptureLabelValueAdjustments()
        {
            var captureLabelValueAdjustments = new List<SegmentAdjustDto>();
            // Ends are inclusive, so a span of Length samples ends Length-1 after its start. For
            // example, with Length 5, start anchoring at 100 gives 100 to 104, and end anchoring
            // at 200 gives 196 to 200.
            var adjustedLength = Length - 1;
            foreach (var captureLabelValue in CaptureLabelValueModels)
            {
                //Get the new locations
                double newStartSample = 0;
                double newEndSample = 0;
                switch (AnchorLocation)
                {
                    case AnchorLocation.Start:
                        newStartSample = captureLabelValue.CaptureSampleSequenceStart;
                        newEndSample = captureLabelValue.CaptureSampleSequenceStart + adjustedLength;
                        break;
                    case AnchorLocation.Center:
                        // The midpoint keeps its half sample. For 100 to 109 and Length 5, center
                        // is 104.5, start is floor(102.5)=102 and end is floor(106.5)=106, which
                        // is five samples. Flooring both edges keeps every result exactly Length
                        // samples long, whether the center and the half-length are whole or end in
                        // .5.
                        var center = (captureLabelValue.CaptureSampleSequenceEnd + captureLabelValue.CaptureSampleSequenceStart) / 2.0;
                        newStartSample = Math.Floor(center - adjustedLength / 2.0);
                        newEndSample = Math.Floor(center + adjustedLength / 2.0);
                        break;
                    case AnchorLocation.End:
                        newStartSample = captureLabelValue.CaptureSampleSequenceEnd - adjustedLength;
                        newEndSample = captureLabelValue.CaptureSampleSequenceEnd;
                        break;
                }

                // The casts lose nothing, because start and end anchoring add whole numbers and
                // center anchoring has already been floored.
                var segment = new SegmentAdjustDto
                {
                    CaptureLabelValue = captureLabelValue,
                    NewStartSample = (int)newStartSample,
                    NewEndSample = (int)newEndSample,
                };
                captureLabelValueAdjustments.Add(segment);
            }

            return captureLabelValueAdjustments;
        }
        /// <summary>
        /// Same arithmetic as GetCaptureLabelValueAdjustments, but it reads the graph segment's
        /// StartSample and EndSample; the base class uses this list when SegmentModels is not
        /// empty.
        /// </summary>
        public override List<SegmentAdjustDto> GetSegmentAdjustments()
        {
            var segmentAdjustments = new List<SegmentAdjustDto>();
            var adjustedLength = Length - 1;
            foreach (var segmentModel in SegmentModels)
            {
                //Get the new locations
                double newStartSample = 0;
                double newEndSample = 0;
                switch (AnchorLocation)
                {
                    case AnchorLocation.Start:
                        newStartSample = segmentModel.StartSample;
                        newEndSample = segmentModel.StartSample + adjustedLength;
                        break;
                    case AnchorLocation.Center:
                        var center = (segmentModel.EndSample + segmentModel.StartSample) / 2.0;
                        newStartSample = Math.Floor(center - adjustedLength / 2.0);
                        newEndSample = Math.Floor(center + adjustedLength / 2.0);
                        break;
                    case AnchorLocation.End:
                        newStartSample = segmentModel.EndSample - adjustedLength;
                        newEndSample = segmentModel.EndSample;
                        break;
                }

                var segment = new SegmentAdjustDto
                {
                    SegmentModel = segmentModel,
                    NewStartSample = (int) newStartSample,
                    NewEndSample = (int) newEndSample,
                };
                segmentAdjustments.Add(segment);
            }

            return segmentAdjustments;
        }

        public override bool RunCustomValidationRules()
        {
            // Length 1 would give adjustedLength 0 and a start equal to its end, which the base
            // rules reject anyway; catching it here gives a clearer message before any list is
            // built.
            if (Length <= 1)
            {
                ErrorText = "Length must be greater than 1";
                return false;
            }

            return true;
        }
    }
}
