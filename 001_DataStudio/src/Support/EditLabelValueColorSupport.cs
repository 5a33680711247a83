using DataStudio.BusinessAccess;
using Xceed.Wpf.Toolkit;
using DataStudio.Models.ProjectProperties;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using DataStudio.Common.Utilities;
using DataStudio.Models.Capture;

namespace DataStudio.Support
{
    /// <summary>
    /// Business logic for manging the edit label value color window.
    /// </summary>
    public static class EditLabelValueColorSupport
    {
        /// <summary>
        /// Reference to the model that contains all relevant data to be presented in the view.
        /// </summary>
        public static readonly EditLabelValueColorModel Model = new EditLabelValueColorModel();

        /// <summary>
        /// The main business logic for updating the color of a <see cref="LabelValue"/>.
        /// </summary>
        public static void UpdateLabelValueColor()
        {
            // Model.SelectedColor is nullable; .Value throws if no color has been chosen, so this
            // must only run after a selection.
            Model.LabelValue.AnnotationColor = SolidColorBrushHelper.Load(Model.SelectedColor.Value);
            Model.LabelValue.Update();
            // Both refreshes come after Update so the label explorer and capture views rebind to
            // the saved color rather than the old one.
            LabelExplorerSupport.Model.RefreshLabelDataBinding();
            CaptureDataSupport.RefreshLabelValueBindings();
        }

        /// <summary>
        /// Check to see if the color selected matches one of the given standard colors and
        /// move it to the front if necessary.
        /// </summary>
        public static void CheckForStandardColor()
        {
            // Compares nullable colors, so a null SelectedColor matches no standard color and
            // nothing is reordered.
            var standardColor = Model.StandardColors.FirstOrDefault(c => c.Color == Model.SelectedColor);
            if(standardColor != null)
            {
                var standardColorMatches = Model.RecentColors.Where(c => c.Color == standardColor.Color).ToList();
                if(standardColorMatches.Count > 0)
                {
                    // The standard entry is inserted at the position of the first duplicate before
                    // the duplicates are removed, so it keeps that slot. Example: recent [A, S',
                    // B, S''] with S matching becomes [A, S, B].
                    int index = Model.RecentColors.IndexOf(standardColorMatches.FirstOrDefault());
                    Model.RecentColors.Insert(index, standardColor);
                    foreach (var match in standardColorMatches)
                    {
                        // Remove drops the matching instances, not the newly inserted standard
                        // entry, unless that entry itself was already in the recent list.
                        Model.RecentColors.Remove(match);
                    }
                }
            }
        }

        /// <summary>
        /// Find the first color on the stand color list that does not have a label attached,
        /// if none are found then pick a random color.
        /// </summary>
        public static SolidColorBrush FindAnnotationColor()
        {
            var availableColors = GetAvailableColors();
            return FindAnnotationColor(availableColors);
        }
        /// <summary>
        /// Consumes the first entry from the caller's list, so repeated calls with the same list
        /// hand out distinct colors until it runs out; after that every call returns a random color
        /// that may repeat.
        /// </summary>
        public static SolidColorBrush FindAnnotationColor(List<System.Windows.Media.Color?> availableColors)
        {
            if (availableColors.Count > 0)
            {
                Color firstColor = availableColors.First().Value;
                // Remove deletes only the first equal entry; a duplicated standard color would be
                // handed out again.
                availableColors.Remove(firstColor);
                return SolidColorBrushHelper.Load(firstColor);
            }
            else
            {
                Color randomColor = GraphSupport.GetRandomColor();
                return SolidColorBrushHelper.Load(randomColor);
            }
        }

        /// <summary>
        /// Returns standard colors in their listed order minus those already used by a segment
        /// label value; labels with no color project to null and match no standard color.
        /// </summary>
        public static List<System.Windows.Media.Color?> GetAvailableColors()
        {
            var segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
            var colorsAvailable = Model.StandardColors.Select(c => c.Color).ToList();
            var standardColors = colorsAvailable.Join(
                segmentLabelValues,
                standardColor => standardColor,
                segmentLabelValue => segmentLabelValue.AnnotationColor?.Color,
                (standardColor, segmentLabelValue) => standardColor).ToList();
            // Join yields a color once per label using it, so a color used twice is removed twice;
            // extra removals are no-ops.
            foreach (var standardColor in standardColors)
            {
                colorsAvailable.Remove(standardColor);
            }
            return colorsAvailable;
        }

        /// <summary>
        /// Starts from colors not used by label values, then also removes those used by unknown
        /// labels.
        /// </summary>
        public static List<System.Windows.Media.Color?> GetAvailableUnknownColors()
        {
            var colorsAvailable = GetAvailableColors();
            var standardColors = colorsAvailable.Join(
                CaptureDataSupport.Model.UnknownLabels,
                standardColor => standardColor,
                unknownLabel => new System.Windows.Media.Color?(unknownLabel.AnnotationColor.Color),
                (standardColor, unknownLabel) => standardColor).ToList();
            foreach (var standardColor in standardColors)
            {
                colorsAvailable.Remove(standardColor);
            }

            return colorsAvailable;
        }

        /// <summary>
        /// Go through all the label values that currently have no color, picking the first one
        /// from the standard list of colors that does not belong to another label.
        /// </summary>
        public static void UpdateLabelsWithoutColor()
        {
            // This query is lazy, but each pass calls FindAnnotationColor again, which rereads
            // label colors, so a color assigned in one iteration is excluded from the next.
            var labelsWithoutColor = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues.Where(l => l.AnnotationColor is null);
            foreach (var labelWithoutColor in labelsWithoutColor)
            {
                labelWithoutColor.AnnotationColor = FindAnnotationColor();
                labelWithoutColor.Update();
            }
        }

        public static void UpdateUnknownLabelColors()
        {
            // ToList takes a snapshot so items can be removed from UnknownLabels during the loop.
            foreach (var unknownLabel in CaptureDataSupport.Model.UnknownLabels.ToList())
            {
                // Unknown labels whose name now exists as a real label value are dropped so they
                // do not keep a separate color.
                if (MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues.Any(s=>s.Value==unknownLabel.ClassificationName))
                {
                    CaptureDataSupport.Model.UnknownLabels.Remove(unknownLabel);
                }
            }
            // One shared list is used so each remaining unknown label gets a different free color
            // until the list is exhausted.
            var availableColors = GetAvailableColors();
            foreach (var unknownLabel in CaptureDataSupport.Model.UnknownLabels)
            {
                unknownLabel.AnnotationColor = FindAnnotationColor(availableColors);
            }
        }

    }
}
