/*
 * Turns a list of classification names into label values in the project's single segment label
 * group and points the captures carrying those names at the new values. AutoCreateMissingLabels
 * reports the first problem it meets through ErrorMessage, which IsError mirrors, and leaves only
 * the names it failed to create in MissingLabelValues. ReloadLabelsByClassificationName rebuilds
 * each capture's label, color and label value from the project's current label values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Models.LabelExplorer
{
    using KnowledgePack = DataStudio.BusinessAccess.KnowledgePack;
    public class MissingLabelModel : ObservableContent
    {
        private List<string> missingLabelValues = new List<string>();
        private string errorMessage;

        /// <summary>
        /// Captures that require label values
        /// </summary>
        public List<CaptureLabelValue> CaptureLabelValueResults { get; set; } = new List<CaptureLabelValue>();

        /// <summary>
        /// List of label names
        /// </summary>
        public List<string> MissingLabelValues
        {
            get => missingLabelValues;
            set
            {
                missingLabelValues = value;
                OnPropertyChanged(nameof(MissingLabelValues));
            }
        }

        /// <summary>
        /// An error message that will show if any label failed to be created
        /// </summary>
        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
                OnPropertyChanged(nameof(IsError));
            }
        }

        public bool IsError => !string.IsNullOrEmpty(ErrorMessage);

        public KnowledgePack SelectedKnowledgePack { get; set; }

        /// <summary>
        /// Create the missing labels automatically and update the captures
        /// </summary>
        /// <returns></returns>
        public bool AutoCreateMissingLabels()
        {
            // Clearing first means a successful run leaves no message from an earlier failed
            // attempt.
            ErrorMessage = null;

            //1. Prereqs - is there a label group, can only handle if one label group

            if (MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels.Count == 0)
            {
                // When the project has no segment label group, one is added automatically where
                // possible; only a null result ends the run here.
                var autoLabel = ProjectPropertiesSupport.AutoAddlabel();
                if (autoLabel == null)
                {
                    ErrorMessage = "Current project does not have a segment label group created. Add a segment label group to the current project properties.";
                    return false;
                }
            }
            var segmentLabels = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels;
            // New names are added to a single group, so a project with more than one group is
            // refused.
            if (segmentLabels.Count > 1)
            {
                ErrorMessage = "Cannot auto-create labels on projects that have multiple segment label groups.\n\n";
                return false;
            }
            var label = segmentLabels.FirstOrDefault();

            //See if any labels already exist.
            var existingLabelList = new List<Tuple<string, string>>();
            foreach (var missingLabelValue in MissingLabelValues)
            {
                // A case-insensitive hit means the project already holds this name, possibly with
                // different casing; Item2 keeps the project's spelling for the message.
                var existingLabel = label.LabelValues.FirstOrDefault(v => v.Value.Equals(missingLabelValue, StringComparison.OrdinalIgnoreCase));
                if (existingLabel != null)
                {
                    existingLabelList.Add(new Tuple<string, string>(missingLabelValue, existingLabel.Value));
                }
            }

            // One conflict gets a single-sentence message, while several get a header followed by
            // one line per name; either way nothing is created.
            if(existingLabelList.Count == 1)
            {

                var existingLabel = existingLabelList.First();
                ErrorMessage =
                    $"The label '{existingLabel.Item1}' already exists in current project as '{existingLabel.Item2}'. Update project properties to match lower and upper case characters.";
                return false;
            }
            if (existingLabelList.Count > 0)
            {
                ErrorMessage = $"The following labels already exist in the current project with mismatched characters. Update project properties to match lower and upper case characters.\n";
                foreach (var existingLabel in existingLabelList)
                {
                    ErrorMessage +=
                        $"\nKnowledge Pack Value: '{existingLabel.Item1}'. Project Value: '{existingLabel.Item2}'";
                }

                return false;
            }

            //2. Create the new Label Values
            var errorLabelList = MissingLabelValues.ToList();
            foreach (var missingLabelValue in MissingLabelValues)
            {
                var newLabelValue = ProjectPropertiesSupport.CreateLabelValue(label, missingLabelValue);
                if (newLabelValue != null)
                {
                    //3. Remove the Missing Label Errors
                    errorLabelList.Remove(missingLabelValue);

                    // Captures are matched to the new value ignoring case, so captures named
                    // 'Walk' and 'walk' both move to it.
                    var captureLabelValues = CaptureLabelValueResults.Where(c => c.ClassificationName.Equals(missingLabelValue, StringComparison.OrdinalIgnoreCase)).ToList();
                    foreach (var captureLabelValue in captureLabelValues)
                    {
                        captureLabelValue.UpdateLabelValue(newLabelValue, true);
                    }
                }
            }

            //4. Check Errors
            MissingLabelValues = errorLabelList;
            // Only the failed names stay listed, so after a partial success the user sees what is
            // left.
            if (MissingLabelValues.Count > 0)
            {
                ErrorMessage = $"There was an error creating one or more of the labels. See event log for details.\n";
                return false;
            }

            LogManager.SuccessToast("Labels created");
            return true;
        }

        /// <summary>
        /// Get the segment labels for captures that have classification names.
        /// </summary>
        public void ReloadLabelsByClassificationName()
        {

            var segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
            // This is a left outer join on exact string equality between ClassificationName and
            // the label Value, so a capture with no match still appears once, paired with null.
            var captureSegmentLabels = CaptureLabelValueResults.GroupJoin(segmentLabelValues,
                    captureLabelValue => captureLabelValue.ClassificationName,
                    labelValue => labelValue.Value,
                    (captureLabelValue, lv) => new { captureLabelValue, lv })
                .SelectMany(a => a.lv.DefaultIfEmpty(),
                    (a, labelValue) => new { a.captureLabelValue, labelValue });

            // Captures without a match get their label, color and label value set to null. If
            // several label values share one Value, a capture appears once per match and the last
            // one wins.
            foreach (var captureSegment in captureSegmentLabels)
            {
                captureSegment.captureLabelValue.Label = captureSegment.labelValue?.Label;
                captureSegment.captureLabelValue.AnnotationColor = captureSegment.labelValue?.AnnotationColor;
                captureSegment.captureLabelValue.LabelValue = captureSegment.labelValue;
            }
        }
    }
}
