/*
 * Holds the view state of the compare-files window: the graph tracks and overview series shown,
 * the shared X range, the list of compared segment boxes and the one currently chosen. Choosing a
 * segment box drives most of the rest. It clears old selections, picks the capture, updates
 * segment statistics and raises notifications for the summary, range text and tooltip, all of
 * which are computed on read from the current box. Moving the X range rescales the heat-map range
 * of every spectrogram track in proportion. Filter state is read from the primary and secondary
 * label-explorer sessions.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using DataStudio.Views.ProjectExplorer;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace DataStudio.Models.ProjectExplorer
{
    using Capture = DataStudio.BusinessAccess.Capture;
    public class CompareFilesModel : ObservableContent
    {
        public ObservableCollection<GraphTrackModel> LiveGraphViewModels { get; } =
            new ObservableCollection<GraphTrackModel>();

        private ObservableCollection<IRenderableSeries> overviewTrackSeries;

        public ObservableCollection<IRenderableSeries> OverviewTrackSeries
        {
            get
            {
                // The collection is created on first read and recreated after null is assigned, so
                // the getter never returns null. The lazy path raises no change notification.
                return
                    overviewTrackSeries
                    ?? (
                    overviewTrackSeries = new ObservableCollection<IRenderableSeries>());
            }
            set
            {
                overviewTrackSeries = value;
                OnPropertyChanged("OverviewTrackSeries");
            }
        }

        private DoubleRange xVisibleRange;

        public DoubleRange XVisibleRange
        {
            get
            {
                return xVisibleRange;
            }
            set
            {
                // Equal ranges, compared by Equals, return early with no notification and no
                // heat-map update.
                if (Equals(xVisibleRange, value))
                {
                    return;
                }

                // Check for NaN values of MIN
                if (value != null && double.IsNaN(value.Min))
                {
                    return;
                }

                xVisibleRange = value;
                OnPropertyChanged("XVisibleRange");

                // Both ranges are needed here. The visible Min and Max are turned into fractions
                // of the limit's Max and applied to each spectrogram track's own heat-map X scale.
                // Example: limit Max 1000 and visible 250..500 give ratios 0.25 and 0.5, so a
                // track with HeatMapMaxXValue 200 gets a heat-map range of 50..100.
                if (xVisibleRange != null && XVisibleRangeLimit != null)
                {
                    double minRatio = xVisibleRange.Min / XVisibleRangeLimit.Max;
                    double maxRatio = xVisibleRange.Max / XVisibleRangeLimit.Max;

                    // Tracks are read from CompareFilesSupport.Model.LiveGraphViewModels and
                    // copied with ToList before their ranges are assigned.
                    List<GraphTrackModel> spectrogramTracks = CompareFilesSupport.Model.LiveGraphViewModels.Where(t => t.IsSpectrogramTrack).ToList();
                    foreach (var track in spectrogramTracks)
                    {
                        double maxHeatMapSample = track.HeatMapMaxXValue;
                        double heatMapMin = maxHeatMapSample * minRatio;
                        double heatMapMax = maxHeatMapSample * maxRatio;

                        track.XAxisVisibleRangeHeatMap = new DoubleRange(heatMapMin, heatMapMax);
                    }
                }
            }
        }

        private DoubleRange xVisibleRangeLimit;

        public DoubleRange XVisibleRangeLimit
        {
            get
            {
                return xVisibleRangeLimit;
            }
            set
            {
                xVisibleRangeLimit = value;
                OnPropertyChanged("XVisibleRangeLimit");
            }
        }

        private BindingList<SegmentBoxModel> comparedLabelList = new BindingList<SegmentBoxModel>();

        public BindingList<SegmentBoxModel> ComparedLabelList
        {
            get
            {
                return comparedLabelList;
            }
            set
            {
                comparedLabelList = value;
                OnPropertyChanged("ComparedLabelList");
            }
        }

        private SegmentBoxModel currentSegmentBoxModel;

        public SegmentBoxModel CurrentSegmentBoxModel
        {
            get
            {
                return currentSegmentBoxModel;
            }
            set
            {
                // The field is stored first. Then every selected entry in ComparedLabelList is
                // deselected, working on a ToList copy, so previous selections are cleared before
                // the new segment's boxes are selected.
                currentSegmentBoxModel = value;
                var unselectOverviewSegment =
                    ComparedLabelList.Where(c => c.IsSegmentSelected).ToList();
                foreach (var segment in unselectOverviewSegment)
                {
                    segment.IsSegmentSelected = false;
                }

                if (currentSegmentBoxModel != null)
                {
                    // CurrentCapture follows the chosen box, and a box without a CaptureLabelValue
                    // sets it to null. Clearing the selection leaves CurrentCapture unchanged.
                    CurrentCapture = currentSegmentBoxModel.CaptureLabelValue?.Capture;
                    currentSegmentBoxModel.SegmentModel.SelectSegmentBoxModels(true);
                }

                // This runs even when the selection is cleared, in which case it passes a null
                // segment model.
                SegmentStatisticsSupport.UpdateSegmentStatistics(currentSegmentBoxModel?.SegmentModel, true);

                // The other names are computed properties read from CurrentSegmentBoxModel, so
                // they are raised here to refresh along with it.
                OnPropertyChanged("CurrentSegmentBoxModel");
                OnPropertyChanged("ShowSegmentOverview");
                OnPropertyChanged("CompareFilesSummary");
                OnPropertyChanged("CurrentSegmentRange");
                OnPropertyChanged("CurrentSegmentRangeTooltip");
            }
        }

        public List<Sensor> Sensors { get; set; } = new List<Sensor>();

        public string CompareFilesSummary
        {
            get
            {
                string text = "";
                if (CurrentSegmentBoxModel != null)
                {
                    // Builds the segment number followed by " -", then each linked box's label
                    // value, ordered by label name, then trims trailing spaces, dashes and commas.
                    // Example: segment 3 with values a and b gives "3 - a, b," and then "3 - a,
                    // b". With no linked boxes the text is just "3".
                    var filter = String.Format("{0} -", CurrentSegmentBoxModel.SegmentModel.SegmentNumber);
                    var labels = "";
                    foreach (var model in CurrentSegmentBoxModel.SegmentModel.LinkedSegmentBoxModels.OrderBy(s => s.CaptureLabelValue.Name))
                    {
                        labels = labels + " " + model.CaptureLabelValue.Value + ",";
                    }
                    text = filter + labels;
                    text = text.TrimEnd(' ', '-', ',');
                    return text;
                }
                return text;
            }
        }

        Capture currentCapture = null;

        public Capture CurrentCapture
        {
            get
            {
                return currentCapture;
            }
            set
            {
                currentCapture = value;
                OnPropertyChanged("CurrentCapture");
            }
        }

        public string CurrentSegmentRange
        {
            get
            {
                String text = "";
                if (CurrentSegmentBoxModel != null)
                {
                    // The end sample is inclusive, hence the +1. Example: start 100 and end 199
                    // give "100 - 199 (100)". N0 adds the culture's group separators to larger
                    // numbers.
                    var sampleTotal = (CurrentSegmentBoxModel.CaptureLabelValue.CaptureSampleSequenceEnd + 1) -
                                    CurrentSegmentBoxModel.CaptureLabelValue.CaptureSampleSequenceStart;
                    text = CurrentSegmentBoxModel.CaptureLabelValue.CaptureSampleSequenceStart.ToString("N0") + " - " +
                           CurrentSegmentBoxModel.CaptureLabelValue.CaptureSampleSequenceEnd.ToString("N0")
                           + " (" + sampleTotal.ToString("N0") + ")";
                }
                return text;
            }
        }

        public string CurrentSegmentRangeTooltip
        {
            get
            {
                if (CurrentSegmentBoxModel != null)
                {
                    // The duration uses the segment model's sample bounds, with an inclusive end,
                    // and the capture's set sample rate. A null or non-positive rate returns null.
                    // Example: 500 samples at 250 per second is a two-second span.
                    var sampleTotal = (CurrentSegmentBoxModel.SegmentModel.EndSample + 1) -
                                      CurrentSegmentBoxModel.SegmentModel.StartSample;
                    if (CurrentCapture.SetSampleRate > 0)
                    {
                        var time = TimeSpan.FromSeconds((double)sampleTotal / CurrentCapture.SetSampleRate.Value);
                        return ObjectHelper.FormatTimeMilliseconds(time);
                    }
                }
                return null;
            }
        }

        public bool ShowSegmentOverview
        {
            get
            {
                return CurrentSegmentBoxModel != null;
            }
        }

        private CompareFilesWindow window;

        public CompareFilesWindow Window
        {
            get
            {
                return window;
            }
            set
            {
                window = value;
                // The state check runs after the field is assigned, so it sees the new window or
                // null.
                ProjectExplorerSupport.CheckChildWindowState();
                OnPropertyChanged("IsWindowOpen");
            }
        }

        public bool IsWindowOpen
        {
            get
            {
                return Window != null;
            }
        }

        public SegmentModel LastZoomedSegment { get; set; }

        public bool IsFilterEnabled
        {
            get
            {
                // True when either label-explorer session has filtering on. This property raises
                // no notification of its own.
                return LabelExplorerSupport.ModelPrimarySession.IsFilterEnabled ||
                    LabelExplorerSupport.ModelSecondarySession.IsFilterEnabled;
            }
        }

        public string SegmentFilterText
        {
            get
            {
                // Joins the filtered label values of both sessions, with duplicates removed by
                // Distinct, into one comma-separated string. The result is empty when neither
                // session has filtered values.
                var filteredLabelValues = LabelExplorerSupport.ModelPrimarySession.FilteredLabelValues.ToList();
                filteredLabelValues.AddRange(LabelExplorerSupport.ModelSecondarySession.FilteredLabelValues.ToList());
                filteredLabelValues = filteredLabelValues.Distinct().ToList();

                return string.Join(", ", filteredLabelValues.Select(c => c.Value).ToArray());
            }
        }
    }
}
