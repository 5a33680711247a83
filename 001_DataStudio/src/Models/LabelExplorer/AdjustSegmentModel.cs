using System.Collections.Generic;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.Graphing;
using DataStudio.Support;

namespace DataStudio.Models.LabelExplorer
{
    /// <summary>
    /// The base adjust segments model. All segment update logic starts here
    /// </summary>
    public abstract class AdjustSegmentModel : ObservableContent
    {
        private string errorText;

        /// <summary>
        /// Call this method to run any custom logic that needs to be ran.
        /// </summary>
        public abstract bool RunCustomValidationRules();
        
        /// <summary>
        /// Calling class needs to get the new segment adjustments
        /// </summary>
        /// <returns></returns>
        public abstract List<SegmentAdjustDto> GetSegmentAdjustments();

        /// <summary>
        /// Calling class needs to get the new capture label value adjustments
        /// </summary>
        /// <returns></returns>
        public abstract List<SegmentAdjustDto> GetCaptureLabelValueAdjustments();
        
        /// <summary>
        /// Segments to be adjusted
        /// </summary>
        public List<SegmentModel> SegmentModels { get; set; }

        /// <summary>
        /// Label Group Segments to be adjusted
        /// </summary>
        public List<CaptureLabelValue> CaptureLabelValueModels { get; set; }

        /// <summary>
        ///Current capture label value result model 
        /// </summary>
        public CaptureLabelValueResultModel CaptureLabelValueResultModel { get; set; }

        /// <summary>
        /// Checks capture label value moves against each capture's own sample count. Stops at the
        /// first failure and sets ErrorText.
        /// </summary>
        public bool RunCaptureLabelValueValidationRules(List<SegmentAdjustDto> captureLabelValues)
        {
            //Check that no captures go outside of the capture bounds
            var groupedCaptures = captureLabelValues.GroupBy(c =>
                c.CaptureLabelValue.Capture);
            foreach (var groupedCapture in groupedCaptures)
            {
                var capture = groupedCapture.Key;
                // Captures with dropped packets are rejected outright before any bounds are
                // checked.
                if (capture.HasDroppedPackets)
                {
                    ErrorText = "One or more files has dropped packets and cannot be used in bulk segment adjustments";
                    return false;
                }
                var firstCaptureValue = 0;
                var lastCaptureValue = capture.NumberSamples;

                var segmentAdjustments = groupedCapture.ToList();

                foreach (var captureLabelValue in segmentAdjustments)
                {
                    // Samples are indexed 0..NumberSamples-1, so an end equal to NumberSamples is
                    // out of range.
                    if (captureLabelValue.NewStartSample < firstCaptureValue
                        || captureLabelValue.NewEndSample >= lastCaptureValue)
                    {
                        ErrorText = "One or more segments would be outside of the file bounds";
                        return false;
                    }

                    // Start equal to end is also rejected, so every segment keeps at least two
                    // samples.
                    if (captureLabelValue.NewStartSample >= captureLabelValue.NewEndSample)
                    {
                        ErrorText = "One or more segments would have a start location that is greater than the end location";
                        return false;
                    }
                }
            }

            return true;
        }

        public string ErrorText
        {
            get => errorText;
            set
            {
                errorText = value; OnPropertyChanged(nameof(ErrorText));
                // IsError is derived from ErrorText, so both notifications are needed.
                OnPropertyChanged(nameof(IsError));
            }
        }

        public bool IsError =>
            !string.IsNullOrEmpty(ErrorText);


        /// <summary>
        /// Run validation rules that ensure over adjustment is not allowed
        /// </summary>
        /// <returns></returns>
        public bool RunValidationRules(List<SegmentAdjustDto> segmentAdjustList)
        {
            // Graph segments are bounded by the extracted time range, inclusive at both ends,
            // unlike the per-capture check.
            var firstExtractedTimeValue =
                MainWindowSupport.Extractor.FirstExtractedTimeValue;
            var lastExtractedTimeValue = MainWindowSupport.Extractor.LastExtractedTimeValue;

            foreach (var segment in segmentAdjustList)
            {
                if (segment.NewStartSample < firstExtractedTimeValue
                    || segment.NewEndSample > lastExtractedTimeValue)
                {
                    ErrorText = "One or more segments would be outside of the file bounds";
                    return false;
                }

                if (segment.NewStartSample >= segment.NewEndSample)
                {
                    ErrorText = "One or more segments would have a start location that is greater than the end location";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Commit all segment adjustments
        /// </summary>
        /// <param name="segmentAdjustList"></param>
        public void UpdateGraphLocations(List<SegmentAdjustDto> segmentAdjustList)
        {
            foreach (var segmentAdjust in segmentAdjustList)
            {
                //Set the start and end
                //Set graph locations
                segmentAdjust.SegmentModel.ResetFileStatus();
                // IsEditSize is set to true around the two location assignments and back to false
                // after them.
                segmentAdjust.SegmentModel.IsEditSize = true;
                segmentAdjust.SegmentModel.GraphStartLocation = segmentAdjust.NewStartSample;
                segmentAdjust.SegmentModel.GraphEndLocation = segmentAdjust.NewEndSample;
                segmentAdjust.SegmentModel.IsEditSize = false;

                //Reload LV start and end
                foreach (var segmentBoxModel in segmentAdjust.SegmentModel.LinkedSegmentBoxModels)
                {
                    // Linked capture label values are reloaded so their trim matches the moved
                    // segment.
                    LabelExplorerSupport.Model.ReloadCaptureLabelValueTrim(segmentBoxModel.CaptureLabelValue);
                }
            }

            //Repositioned graph
            LabelExplorerSupport.Model.SelectedSessionModel.ReOrderSegmentsByStartSample();
        }

        /// <summary>
        /// Update all Capture Label Values
        /// </summary>
        /// <param name="segmentAdjustList"></param>
        public void UpdateCaptureLabelValues(List<SegmentAdjustDto> segmentAdjustList)
        {
            foreach (var segmentAdjust in segmentAdjustList)
            {
                //Set the start and end
                segmentAdjust.CaptureLabelValue.CaptureSampleSequenceStart =
                    segmentAdjust.NewStartSample;
                segmentAdjust.CaptureLabelValue.CaptureSampleSequenceEnd = segmentAdjust.NewEndSample;


                // Marks the value as changed so it will be saved.
                segmentAdjust.CaptureLabelValue.SetSaveStatus(Enumerations.SaveStatus.UpdateCheck);
            }
            // Business rules run once after all updates rather than once per value.
            CaptureLabelValueResultModel.RunBusinessRules(false);
        }

        /// <summary>
        /// Called by the service class that adjusts segments
        /// </summary>
        public bool RunSegmentAdjustments()
        {
            //Ensure we pass custom validation
            var result = RunCustomValidationRules();
            if (!result)
            {
                return false;
            }

            //Get the list
            var adjustedSegmentList = new List<SegmentAdjustDto>();
            // SegmentModels must not be null; an empty list selects the capture label value path.
            if (SegmentModels.Count > 0)
            {
                adjustedSegmentList = GetSegmentAdjustments();
            }
            else
            {
                adjustedSegmentList = GetCaptureLabelValueAdjustments();
            }

            //Adjust Graph or CaptureLabelValues
            if (SegmentModels.Count > 0)
            {

                var cleanedResult = RunValidationRules(adjustedSegmentList); //standard run validation rules
                if (!cleanedResult)
                {
                    return false;
                }

                //Finally update the graph
                UpdateGraphLocations(adjustedSegmentList);
            }
            else
            {
                var cleanedResult = RunCaptureLabelValueValidationRules(adjustedSegmentList); //nothing extra
                if (!cleanedResult)
                {
                    return false;
                }

                //Update the capture label values
                UpdateCaptureLabelValues(adjustedSegmentList);
            }

            return true;
        }
    }
}
