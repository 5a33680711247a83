/*
 * Lets the user give selected segments or capture label values a new start and end sample. An
 * optional lock keeps the length fixed, so moving one end shifts the other. ResetStartEnd seeds
 * both positions and the lock size without notifications. The two adjustment methods turn the
 * current positions into one DTO per model. RunCustomValidationRules checks the positions against
 * the extracted range or the capture length, and writes any failure to ErrorText.
 */
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Support;
using System.Collections.Generic;
using System.Linq;

namespace DataStudio.Models.LabelExplorer
{

    public class EditLocationModel : AdjustSegmentModel
    {
        private int startLocation;
        private int endLocation;
        public int LockSize { get; set; }

        /// <summary>
        /// Writes the backing fields directly, so the lock does not shift anything and no change is
        /// announced. For example, start 100 and end 250 give LockSize 150.
        /// </summary>
        public void ResetStartEnd(int start, int end)
        {
            startLocation = start;
            endLocation = end;
            LockSize = endLocation - startLocation;
            ErrorText = null;
        }

        public int StartLocation
        {
            get
            {
                return startLocation;
            }
            set
            {
                startLocation = value;
                // With the lock on and LockSize 150, setting StartLocation to 300 moves
                // EndLocation to 450. Both properties are then announced.
                if (IsLockSegmentLength)
                {
                    endLocation = startLocation + LockSize;
                    OnPropertyChanged("EndLocation");
                }
                ErrorText = null;
                OnPropertyChanged("StartLocation");
            }
        }

        public int EndLocation
        {
            get
            {
                return endLocation;
            }
            set
            {
                endLocation = value;
                // This mirrors StartLocation: with LockSize 150, setting EndLocation to 450 moves
                // StartLocation back to 300.
                if (IsLockSegmentLength)
                {
                    startLocation = endLocation - LockSize;
                    OnPropertyChanged("StartLocation");
                }
                ErrorText = null;
                OnPropertyChanged("EndLocation");
            }
        }

        private bool isLockSegmentLength;
        public bool IsLockSegmentLength
        {
            get
            {
                return isLockSegmentLength;
            }
            set
            {
                isLockSegmentLength = value;
                // Turning the lock on captures the current length. Turning it off leaves LockSize
                // at its last value.
                if (isLockSegmentLength)
                {
                    LockSize = EndLocation - StartLocation;
                }
                OnPropertyChanged("IsLockSegmentLength");
            }
        }


        public override List<SegmentAdjustDto> GetSegmentAdjustments()
        {
            List<SegmentAdjustDto> dtos = new List<SegmentAdjustDto>();
            // Each segment gets the same absolute start and end. Offsets between the segments are
            // not kept.
            foreach (var segmentModel in SegmentModels)
            {
                var dto = new SegmentAdjustDto()
                {
                    SegmentModel = segmentModel, NewStartSample = StartLocation, NewEndSample = EndLocation
                };
                dtos.Add(dto);
            }

            return dtos;
        }

        public override List<SegmentAdjustDto> GetCaptureLabelValueAdjustments()
        {
            List<SegmentAdjustDto> dtos = new List<SegmentAdjustDto>();
            // Same as GetSegmentAdjustments, but the DTO carries the capture label value instead
            // of a segment model.
            foreach (var captureLabelValue in CaptureLabelValueModels)
            {
                var dto = new SegmentAdjustDto()
                {
                    CaptureLabelValue = captureLabelValue, NewStartSample = StartLocation, NewEndSample = EndLocation
                };
                dtos.Add(dto);
            }

            return dtos;
        }

        public override bool RunCustomValidationRules()
        {
            // start and end location has to be inside the extracted (or labeled) chunk of file data
            int firstTimeValue = 0, lastTimeValue = 0;
            // The bounds used: StartLocation must be at least firstTimeValue, EndLocation must be
            // below lastTimeValue, and EndLocation must be greater than StartLocation.
            if (SegmentModels.Count > 0)
            {
                // there are segments, we have to be within the extract
                firstTimeValue = MainWindowSupport.Extractor.FirstExtractedTimeValue;
                // The +1 lets the last extracted value itself pass the >= check below. If
                // LastExtractedTimeValue is 999, an end of 999 passes and 1000 fails.
                lastTimeValue = MainWindowSupport.Extractor.LastExtractedTimeValue + 1;
            }
            else
            {
                // there are no segments, we have to be within the entire capture
                var numberSamples = CaptureLabelValueModels.FirstOrDefault()?.Capture.NumberSamples;
                // Without segments the valid ends run from 0 to NumberSamples - 1. If there are no
                // capture label values, lastTimeValue is 0 and every end fails.
                lastTimeValue = numberSamples ?? 0;
            }

            if (this.StartLocation < firstTimeValue)
            {
                ErrorText = "Start location is outside of file bounds";
                return false;
            }

            if (this.EndLocation >= lastTimeValue)
            {
                ErrorText = "End location is outside of file bounds";
                return false;
            }

            var size = this.EndLocation - this.StartLocation;
            // Equal positions count as invalid, so a segment must span at least one sample.
            if (size <= 0)
            {
                ErrorText = "Start location must be less than end location";
                return false;
            }

            return true;
        }
    }
}
