using System.Linq;
using System.Collections.Generic;
using DataStudio.BusinessAccess;
using DataStudio.Models.LabelExplorer.SelectSegments;
using System;


namespace DataStudio.Support
{
    /// <summary>
    /// Utility class for managing the SegmentLabelSelectWindow.
    /// </summary>
    public static class LabelSelectSupport
    {
        /// <summary>
        /// Model containing all the information required to load ChildWindow.
        /// </summary>
        public static readonly SegmentLabelSelectModel Model = new SegmentLabelSelectModel();


        /// <summary>
        /// Loads available labels for applying to segments, along with their corresponding selectable label values.
        /// </summary>
        public static void LoadSelectedSegmentLabels()
        {

            var availableSegmentLabels = new List<AvailableSegmentLabel>();

            // Distinct collapses several boxes that share one segment model, so selecting two
            // boxes of the same segment still counts as one segment. This query is lazy and is
            // re-evaluated on every Count call inside the loop.
            var selectedSegments = LabelExplorerSupport.Model.SelectedSessionModel.SegmentBoxModels.Where(s => s.IsSegmentSelected).Select(c => c.SegmentModel).Distinct();


            foreach (var label in MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels)
            {
                var availableSegmentLabel = new AvailableSegmentLabel()
                {
                    LabelValues = label.LabelValues,
                    Label = label,
                };

                // If one segment is selected, we select the label that corresponds to the segment.
                if (selectedSegments.Count() == 1)
                {
                    // The segment's own label value for this label is taken, whether or not its
                    // row is selected, since Done removes a label left without a value. The
                    // null-conditional skips entries that have no label.
                    var selectedLabelValue = selectedSegments.First().LinkedSegmentBoxModels.Select(b => b.CaptureLabelValue).FirstOrDefault(c => c.Label?.LocalId == label.LocalId);

                    if (selectedLabelValue != null)
                    {
                        availableSegmentLabel.SelectedLabelValue = selectedLabelValue.LabelValue;
                    }
                }

                availableSegmentLabels.Add(availableSegmentLabel);
            }


            // The whole list is replaced, not merged, so labels from an earlier load do not carry
            // over.
            Model.AvailableSegmentLabelsList = availableSegmentLabels;
        }

        /// <summary>
        /// Loads the available labels for applying to segments without selecting any label values.
        /// </summary>
        public static void LoadAvailableLabels()
        {
            var availableSegmentLabels = new List<AvailableSegmentLabel>();

            foreach (var label in MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels)
            {
                var availableSegmentLabel = new AvailableSegmentLabel()
                {
                    LabelValues = label.LabelValues,
                    Label = label,
                };

                availableSegmentLabels.Add(availableSegmentLabel);
            }


            // Unlike LoadSelectedSegmentLabels, the current selection is never consulted here.
            Model.AvailableSegmentLabelsList = availableSegmentLabels;
        }

        /// <summary>
        /// An action to be invoked after labels for segments are updated.
        /// </summary>
        public static Action UpdateLabelsAction { get; set; }
    }
}
