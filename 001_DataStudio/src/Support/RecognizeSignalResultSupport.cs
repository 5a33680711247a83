using System.Linq;
using System.Collections.Generic;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Models.LabelExplorer;


namespace DataStudio.Support
{
    public static class RecognizeSignalResultSupport
    {
        /// <summary>
        /// The model containing the properties to apply labels to captures in bulk.
        /// </summary>
        public static readonly CaptureLabelValueResultModel Model = new CaptureLabelValueResultModel();

        /// <summary>
        /// Maps the lists of captures and recognize results into proper CaptureLabelValue objects for obtaining all SegmentModels after to display in grid.
        /// We match the capture names and the labels.
        /// </summary>
        public static List<CaptureLabelValue> MapRecognizeResults(List<Capture> captures, Session session, List<LabelValue> labelValues, List<RecognizeSignalSegmentDao> recognizeSignalSegmentDaos)
        {
            // Inner join on capture name: a capture with no recognized segment yields nothing, and
            // one with several segments yields one entry per segment. The label join is a left
            // join, so a classification with no matching label value still produces an entry with
            // a null label value.
            var joinQuery =
                from capture in captures
                join recognizeSegment in recognizeSignalSegmentDaos on capture.NameWithExtension equals recognizeSegment.Capture
                join labelValue in labelValues on recognizeSegment.ClassificationName equals labelValue.Value into labelValueGroup
                from lv in labelValueGroup.DefaultIfEmpty()
                select new { capture, recognizeSegment, lv };

            var captureLabelValues = new List<CaptureLabelValue>();

            // The query is deferred and runs here, once, over the lists as they are at this point.
            foreach (var entry in joinQuery)
            {
                // When no label value matched, both the label and label value are null, but the
                // classification name is still kept on the result.
                CaptureLabelValue captureLabelValue =
                     new CaptureLabelValue(entry.capture, session, entry.lv?.Label, entry.lv, null)
                     {
                         CaptureSampleSequenceStart = entry.recognizeSegment.SegmentStart,
                         CaptureSampleSequenceEnd = entry.recognizeSegment.SegmentEnd,
                         ClassificationName = entry.recognizeSegment.ClassificationName
                     };

                captureLabelValues.Add(captureLabelValue);
            }

            return captureLabelValues;
        }
    }
}
