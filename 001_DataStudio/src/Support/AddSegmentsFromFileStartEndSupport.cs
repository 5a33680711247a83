/*
 * Builds the result list for adding one segment per capture from a start and end offset: the
 * existing capture label values are loaded from the database, then a new one is appended for every
 * capture. Initialize must run first, because SetupCaptureLabelValueResults reads the captures,
 * session and label value it stores in the shared static Model, together with the offset settings.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.LabelExplorer;
using System.Collections.Generic;

namespace DataStudio.Support
{
    public static class AddSegmentsFromFileStartEndSupport
    {
        public static readonly AddSegmentsFromFileStartEndModel Model = new AddSegmentsFromFileStartEndModel();

        public static void Initialize(List<Capture> captures, Session session, LabelValue labelValue)
        {
            Model.Captures = captures;
            Model.Session = session;
            Model.LabelValue = labelValue;
        }

        /// <summary>
        /// Setup the Capture Label Value Result model
        /// </summary>
        public static List<CaptureLabelValue> SetupCaptureLabelValueResults()
        {
            List<LabelValue> labelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;

            List<CaptureLabelValue> captureLabelValues = DatabaseSupport.GetCaptureLabelValues(Model.Captures, Model.Session, labelValues);

            // The start index is the same for every capture, while the end below depends on each
            // capture's own sample count, where a null NumberSamples counts as 0.
            int captureSampleSequenceStart = Model.IsStartEnabled ? Model.StartOffset : 0;

            foreach (Capture capture in Model.Captures)
            {
                int totalSamples = capture.NumberSamples.GetValueOrDefault();

                int captureSampleSequenceEnd = (Model.IsEndEnabled ? totalSamples - Model.EndOffset : totalSamples);

                // The end is stored inclusive, hence the minus one: with 1000 samples and both
                // offsets enabled, start 100 and end 50 give a segment from 100 to 949, and with
                // neither enabled it spans 0 to 999.
                CaptureLabelValue captureLabelValue = new CaptureLabelValue(capture, Model.Session, Model.LabelValue.Label, Model.LabelValue)
                {
                    CaptureSampleSequenceStart = captureSampleSequenceStart,
                    CaptureSampleSequenceEnd = captureSampleSequenceEnd - 1
                };

                captureLabelValue.SetSaveStatus(SaveStatus.UpdateCheck);

                captureLabelValues.Add(captureLabelValue);
            }

            return captureLabelValues;
        }
    }
}
