/*
 * Holds the settings and results for applying labels from a session: an overlap percentage typed
 * as text, a flag for non-overlapping labels, the chosen label group and the capture label values
 * gathered for the run. The text setter checks the input. Only a valid entry updates both the
 * stored text and the numeric OverlapPercent. A rejected entry sets ErrorMessage and keeps the
 * earlier values. The label list is read from the project properties model, and Reset clears the
 * gathered results between runs.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System.Collections.Generic;

namespace DataStudio.Models.LabelExplorer
{
    public class ApplyLabelsFromSessionModel : ObservableContent
    {
        private string overlapPercentString = "50";
        public string OverlapPercentString
        {
            get
            {
                return overlapPercentString;
            }
            set
            {
                // The error is cleared first, so a valid entry removes a message left by an
                // earlier bad one.
                ErrorMessage = null;
                // A null value stays null here. TryParse then fails, and the message reads "'' is
                // not a valid number".
                string textAmount = value?.Trim();
                // Parsing uses the current culture. For example, " 75 " trims to "75" and parses
                // to 75, which is accepted, while "abc" fails.
                bool result = double.TryParse(textAmount, out double percent);
                if (!result)
                {
                    ErrorMessage = "'" + textAmount + "' is not a valid number";
                }
                else if (percent <= 0 || percent > 100)
                {
                    ErrorMessage = string.Format("'{0}' must be between 0 and 100", percent);
                }
                else
                {
                    // The text, the number and the notification change only on this branch. After
                    // a rejected entry the field still holds the last valid text.
                    overlapPercentString = textAmount;
                    OverlapPercent = percent;
                    OnPropertyChanged("OverlapPercentString");
                }
            }
        }

        /// <summary>
        /// Starts at 50 to match the default text. Setting it directly does not update
        /// OverlapPercentString.
        /// </summary>
        public double OverlapPercent { get; set; } = 50;

        private bool isSetNonOverlappingLabelsToEmpty = true;
        public bool IsSetNonOverlappingLabelsToEmpty
        {
            get
            {
                return isSetNonOverlappingLabelsToEmpty;
            }
            set
            {
                isSetNonOverlappingLabelsToEmpty = value;
                OnPropertyChanged("IsSetNonOverlappingLabelsToEmpty");
            }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public List<BusinessAccess.Label> SegmentLabels
        {
            // Read from the main window model on each get. This class raises no change
            // notification for it.
            get { return MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels; }
        }

        public bool HasMultipleSegmentLabels { get { return MainWindowSupport.Model.ProjectPropertiesModel.HasMultipleSegmentLabels; } }

        private BusinessAccess.Label selectedLabelGroup;
        public BusinessAccess.Label SelectedLabelGroup
        {
            get
            {
                return selectedLabelGroup;
            }
            set
            {
                selectedLabelGroup = value;
                OnPropertyChanged("SelectedLabelGroup");
            }
        }

        public List<BusinessAccess.CaptureLabelValue> CaptureLabelValues { get; set; } = new List<BusinessAccess.CaptureLabelValue>();
        public BusinessAccess.Session LastUsedSession { get; set; }
        public CaptureLabelValueResultModel CaptureLabelValueResultModel { get; set; }

        public int TotalMatches { get; set; }
        public int TotalNonMatches { get; set; }

        /// <summary>
        /// Only the result model and the gathered values are cleared. LastUsedSession, the totals
        /// and the overlap settings stay as they are.
        /// </summary>
        public void Reset()
        {
            CaptureLabelValueResultModel = null;
            CaptureLabelValues.Clear();
        }
    }
}
