using System.Collections.Generic;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.LabelExplorer;

namespace DataStudio.Support
{
    /// <summary>
    /// The support logic for the add segments from index feature.
    /// </summary>
    public static class AddSegmentsFromIndexSupport
    {
        /// <summary>
        /// The reference to the model containing all relevant information.
        /// </summary>
        public static readonly AddSegmentsFromIndexModel Model = new AddSegmentsFromIndexModel();

        /// <summary>
        /// Initialize the data in the model.
        /// </summary>
        /// <param name="captures">The list of captures that segment(s) are to be added to.</param>
        /// <param name="session">The session that segment(s) are to be added.</param>
        /// <param name="labelValue">The label chosen in the label explorer window.</param>
        public static void Initialize(List<Capture> captures, Session session, LabelValue labelValue)
        {
            Model.Captures = captures;
            Model.Session = session;
            Model.LabelValue = labelValue;
        }

        /// <summary>
        /// Used for creating the capture label values that are in use.
        /// </summary>
        public static List<CaptureLabelValue> SetupCaptureLabelValueResults()
        {
            var segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
            // Existing values for the captures and session are loaded first so the new entries are
            // added next to them in the returned list.
            var captureLabelValueResults = DatabaseSupport.GetCaptureLabelValues(Model.Captures, Model.Session, segmentLabelValues);
            foreach (var capture in Model.Captures)
            {
                // One new value per capture, all sharing the same start and end index from the
                // dialog.
                var captureLabelValueResult = new CaptureLabelValue(capture, Model.Session, Model.LabelValue.Label, Model.LabelValue)
                {
                    CaptureSampleSequenceStart = Model.StartIndex,
                    CaptureSampleSequenceEnd = Model.EndIndex
                };
                // UpdateCheck marks the new entries for a save-time check rather than a direct
                // insert.
                captureLabelValueResult.SetSaveStatus(SaveStatus.UpdateCheck);
                captureLabelValueResults.Add(captureLabelValueResult);
            }

            return captureLabelValueResults;
        }
    }
}
