/*
 * Models for a dialog that picks segment labels. Each AvailableSegmentLabel holds a Label, its
 * possible values and the chosen one. SegmentLabelSelectModel holds the list and reports whether
 * any label has values to offer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.Support;

namespace DataStudio.Models.LabelExplorer.SelectSegments
{
    public class SegmentLabelSelectModel : ObservableContent
    {
        private List<AvailableSegmentLabel> availableSegmentLabelsList = new List<AvailableSegmentLabel>();

        public List<AvailableSegmentLabel> AvailableSegmentLabelsList
        {
            get => availableSegmentLabelsList;
            set
            {
                availableSegmentLabelsList = value;
                OnPropertyChanged("AvailableSegmentLabelsList");
                OnPropertyChanged("HasSegmentLabels");
            }
        }

        /// <summary>
        /// True when at least one label has one or more values; the scan does not stop early, and
        /// an empty list gives false. Changes inside LabelValues do not re-raise this.
        /// </summary>
        public bool HasSegmentLabels
        {
            get
            {
                bool hasSegmentLabels = false;
                foreach (var label in AvailableSegmentLabelsList)
                {
                    if (label.LabelValues.Count > 0)
                    {
                        hasSegmentLabels = true;
                    }
                }

                return hasSegmentLabels;
            }
        }

        private string textUpdateLabel;

        public string TextUpdateLabel
        {
            get => textUpdateLabel;
            set
            {
                textUpdateLabel = value;
                OnPropertyChanged("TextUpdateLabel");
            }
        }
    }

    public class AvailableSegmentLabel : ObservableContent
    {
        private LabelValue selectedLabelValue;

        public Label Label { get; set; }

        public LabelValue SelectedLabelValue
        {
            get => selectedLabelValue;
            set
            {
                selectedLabelValue = value;
                OnPropertyChanged("SelectedLabelValue");
            }
        }

        /// <summary>
        /// Read live from the project properties model; no change notification is raised here.
        /// </summary>
        public bool HasMultipleSegmentLabelGroups => MainWindowSupport.Model.ProjectPropertiesModel.HasMultipleSegmentLabels;

        public bool HasLabelValues => LabelValues.Count > 0;

        public BindingList<LabelValue> LabelValues { get; set; } = new BindingList<LabelValue>();
    }
}
