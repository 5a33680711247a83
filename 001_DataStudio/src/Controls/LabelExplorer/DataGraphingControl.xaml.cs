/*
 * Handles mouse, scrollbar, menu and hyperlink events for a grid of chart tracks, where each row's
 * SciChartSurface is bound to a GraphTrackModel, and passes them on to that model or to the shared
 * GraphSupport and LabelExplorerSupport models. A right-button press and release store start and
 * end samples in GraphSupport.Model, and the bubbling mouse-up then turns that pair into a manual
 * segment on the clicked track. The zoom scrollbar maps its selection, measured in TICK_NUMBER
 * steps, onto the trimmed sensor window to set the shared x range, and then applies the same
 * fraction to each spectrogram heat map's own x scale. Menu items and hyperlinks either flip a
 * track setting, often followed by saving the track configuration, or open child windows that add,
 * edit or range a track at its index in LiveGraphViewModels.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using DataStudio.Views.LabelExplorer;
using MahApps.Metro.SimpleChildWindow;
using Newtonsoft.Json;
using SciChart.Charting.Visuals;
using SciChart.Data.Model;

namespace DataStudio.Controls.LabelExplorer
{
    public partial class DataGraphingControl
    {
        #region Constants

        /// <summary>
        /// Number of scrollbar steps that span the whole trimmed sensor window; a selected
        /// scrollbar value divided by this gives a fraction of that window.
        /// </summary>
        public const int TICK_NUMBER = 100000;

        #endregion

        #region Constructor

        public DataGraphingControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Events

        /// <summary>
        /// Records where a right-drag starts on the graph. A right-click on a segment box is handled
        /// by the box, so it starts no drag.
        /// </summary>
        private void SciChartSurface_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Stores -1 when the surface, visible range or width is unusable, which the mouse-up
            // handler treats as no recorded start.
            GraphSupport.Model.MouseLocationStart = GetMouseSample(sender as SciChartSurface, e);
        }

        /// <summary>
        /// Records where a right-drag ends, before the segment is added on mouse up.
        /// </summary>
        private void SciChartSurface_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A preview (tunnelling) event fires before the bubbling MouseRightButtonUp, so the
            // end sample is already stored when the segment handler reads it.
            GraphSupport.Model.MouseLocationEnd = GetMouseSample(sender as SciChartSurface, e);
        }

        /// <summary>
        /// The sample under the mouse, from its place across the surface in the visible range.
        /// </summary>
        private static long GetMouseSample(SciChartSurface surface, System.Windows.Input.MouseButtonEventArgs e)
        {
            var range = GraphSupport.Model.XVisibleRange;
            // Returns -1 instead of dividing by a zero width or reading a missing range.
            if (surface == null || range == null || surface.ActualWidth <= 0) return -1;
            // Linear map of the mouse x position onto the visible range, e.g. range 0..1000 on a
            // 500 px wide surface with the mouse at x = 125 gives 0 + 1000 * 125 / 500 = 250.
            return (long)Math.Round(range.Min + (range.Max - range.Min) * e.GetPosition(surface).X / surface.ActualWidth);
        }

        /// <summary>
        /// Turns the recorded right-drag into a manual segment on the track under the mouse,
        /// normalising the pair so start is at or before end.
        /// </summary>
        private void SciChartSurface_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // only add segments when having samples in selction
            var mouseLocationStart = GraphSupport.Model.MouseLocationStart;
            var mouseLocationEnd = GraphSupport.Model.MouseLocationEnd;
            // A value of -1 (no press recorded) or 0 stops here, so sample 0 can never start or
            // end a segment.
            if (mouseLocationStart <= 0 || mouseLocationEnd <= 0)
            {
                return;
            }

            // if two points the same, plot glyph with segment length width
            if (mouseLocationEnd == mouseLocationStart)
            {
                // A click without drag becomes a segment of the default length, e.g. start 500
                // with default length 200 gives 500..700.
                mouseLocationEnd = mouseLocationStart + LabelExplorerSupport.Model.GetDefaultSegmentLength();
            }

            // A drag from right to left gives end < start; swapping keeps AddAManualSegment
            // receiving the pair in ascending order.
            if (mouseLocationEnd < mouseLocationStart)
            { // swap to start -> end
                var temp = mouseLocationEnd;
                mouseLocationEnd = mouseLocationStart;
                mouseLocationStart = temp;
            }

            // add to live graph view model
            var model = (sender as SciChartSurface)?.DataContext as GraphTrackModel;
            model.SegmentExplorerModel.AddAManualSegment(mouseLocationStart, mouseLocationEnd);

            // Resetting both to -1 makes a later mouse-up without a fresh right press fail the
            // check above and add nothing.
            GraphSupport.Model.MouseLocationStart = -1;
            GraphSupport.Model.MouseLocationEnd = -1;
        }

        /// <summary>
        ///     Stores the datagridrow height as the track height
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridRow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var model = (sender as DataGridRow)?.DataContext as GraphTrackModel;
            if (model == null) return;
            // Keeps the track model's height in step with the row's rendered height whenever the
            // row resizes.
            model.Height = e.NewSize.Height;
        }
        /// <summary>
        /// save track configuration on header mouse up
        /// </summary>
        private void DataGridRowHeader_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // save track configuration
            GraphSupport.Model.SaveTrackConfiguration();
        }

        /// <summary>
        ///     Opens the track context menu at the mouse position
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Track_MenuClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // open the context menu (+ and - button to add/remove a timeseries track)
            ContextMenuHelper.OpenContextMenu(sender, PlacementMode.MousePoint);
        }

        /// <summary>
        ///     Updates the zoom from the scrollbar selection.  Ignores the event if the value change is due to a scroll
        ///     change.
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"></param>
        private void ZoomScrollbar_SelectedRangeChanged(object sender, SelectedRangeChangedEventArgs e)
        {
            // The trimmed sensor window in sensor ticks; the scrollbar selection is a fraction of
            // this window.
            double windowStart = LabelExplorerSupport.Model.TrimSensorStart;
            double windowEnd = LabelExplorerSupport.Model.TrimSensorEnd;
            double windowSizeInTicks = windowEnd - windowStart;

            if (e.SelectedRange != null)
            {
                // While a scroll change is in progress the selection change is dropped, so the
                // visible ranges are not set twice.
                if (LabelExplorerSupport.Model.IsScrollChange) return;

                //Convert the relative scrollbar ticks into a sensor ticks 
                double relativeStart = windowStart / MainWindowSupport.Extractor.LastExtractedTimeValue;
                double relativeEnd = windowEnd / MainWindowSupport.Extractor.LastExtractedTimeValue;

                double convertMin = Convert.ToDouble(e.SelectedRange.Min);
                double convertMax = Convert.ToDouble(e.SelectedRange.Max);

                // Example: window 1000..3000 (size 2000) and selection min 49999 give 1000 + 2000
                // * (50000 / 100000) = 2000; max 99999 gives 1000 + 2000 * 1.0 = 3000.
                double newActualMinValue = windowStart + (windowSizeInTicks * ((convertMin + 1) / TICK_NUMBER));
                double newActualMaxValue = windowStart + (windowSizeInTicks * ((convertMax + 1) / TICK_NUMBER));

                // climb to 1.0
                double relativeNewMin = convertMin / TICK_NUMBER;
                double relativeNewMax = convertMax / TICK_NUMBER;

                // The flag is true only while the shared and heat-map ranges are being assigned
                // and is cleared after the loop.
                LabelExplorerSupport.Model.IsClickChange = true;
                GraphSupport.Model.XVisibleRange = new DoubleRange(newActualMinValue, newActualMaxValue);

                var spectrogramTrackViewModels = GraphSupport.Model.LiveGraphViewModels.Where(t => t.IsSpectrogramTrack).ToList();
                // update all heatmaps
                foreach (var model in spectrogramTrackViewModels)
                {
                    // apply same visible range to all heatmaps
                    var scalefactor = model.HeatMapMaxXValue;
                    // Maps the window onto the heat map's own x scale, e.g. HeatMapMaxXValue 200
                    // with relative window 0.25..0.75 gives 50..150 and rangeScale 100, so a
                    // fraction of 0.49999 lands at about 100.
                    var convertedRelativeStart = scalefactor * relativeStart;
                    var convertedRelativeEnd = scalefactor * relativeEnd;
                    var rangeScale = convertedRelativeEnd - convertedRelativeStart;
                    var newConvertedMinValue = rangeScale * relativeNewMin + convertedRelativeStart;
                    var newConvertedMaxValue = rangeScale * relativeNewMax + convertedRelativeStart;
                    model.XAxisVisibleRangeHeatMap = new DoubleRange(newConvertedMinValue, newConvertedMaxValue);
                }

                LabelExplorerSupport.Model.IsClickChange = false;
            }
        }

        /// <summary>
        /// Update and surface model after it is connected to a trackmodel.
        /// </summary>
        private void SciChartSurface_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var surface = (SciChartSurface)sender;
            var model = surface.DataContext as GraphTrackModel;
            if (model != null)
            {
                // Gives the model a reference to its surface, which MenuItemShowXAxis_Click later
                // uses to reapply the tick label style.
                model.Surface = surface;
                model.Surface.XAxis.TickLabelStyle = model.GetXAxisTickStyle();
            }

            // The overview track is refreshed from this surface only while TrimOverview has no
            // parent surface.
            if (TrimOverview.ParentSurface == null)
                LabelExplorerSupport.Model.RefreshOverviewTrack(surface);
        }

        /// <summary>
        ///     Stores the current visible y range of a numeric axis in its track model.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumericAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            var axis = sender as NumericAxis;
            if (e.NewVisibleRange != null && axis != null)
            {
                var model = axis.DataContext as GraphTrackModel;
                if (model != null)
                {
                    // Saves the y range the axis currently shows; locking the y axis from the menu
                    // asks the model to update from its current range.
                    model.CurrentYRange = new DoubleRange(Convert.ToDouble(e.NewVisibleRange.Min), Convert.ToDouble(e.NewVisibleRange.Max));
                }

            }
        }

        /// <summary>
        /// disable requestbringintoview event
        /// </summary>
        private void Track_RequestBringIntoView(object sender, System.Windows.RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops it from bubbling further, so ancestors such as a
            // scroll viewer do not scroll to the track.
            e.Handled = true;
        }

        #endregion

        #region Menu buttons click
        private async void MenuItemUpdateTrackColumns_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            // OpenColumnSelectWindow
            await OpenColumnSelectWindow(model);
        }

        private async void MenuItemUpdateTransformSettings_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            int index = GraphSupport.Model.LiveGraphViewModels.IndexOf(model);
            // The settings window gets the track's own index, not index + 1 as when adding a
            // track.
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SpectrogramSettingsWindow(index, model, false), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void MenuItemShowSegments_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            // Calls HideSegments on the track; no configuration save follows, unlike the other
            // toggles.
            model.HideSegments();
        }

        private void MenuItemAddSegmentTrack_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is reset in the finally block, including on the early return when no
            // model is bound.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
                if (model == null) return;
                int index = GraphSupport.Model.LiveGraphViewModels.IndexOf(model);
                // The new segment track uses the shared sample rate and gets its segment source
                // before it is inserted at the clicked track's index.
                var newTrack = new GraphTrackModel(TrackType.Segments, GraphSupport.Model.SampleRate);
                newTrack.AddSegmentSource();
                GraphSupport.AddTimeSeriesTrack(index, newTrack);

            }
            finally
            {
                this.Cursor = null;
            }
        }

        private async void MenuItemAddTimeSeriesTrack_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            int index = GraphSupport.Model.LiveGraphViewModels.IndexOf(model);
            var newTrack = new GraphTrackModel(TrackType.TimeSeries, GraphSupport.Model.SampleRate);
            // New time series and spectrogram tracks are not added here; the column selection
            // window receives index + 1 and the new model to insert below the clicked track.
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new ColumnSelectWindow(index + 1, newTrack, true), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void MenuItemAddSpectrogramTrack_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            int index = GraphSupport.Model.LiveGraphViewModels.IndexOf(model);
            var newTrack = new GraphTrackModel(TrackType.Spectrogram,GraphSupport.Model.SampleRate);
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new ColumnSelectWindow(index + 1, newTrack, true), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void MenuItemShowLegend_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            // Each of these toggles flips one flag on the track model and then persists the whole
            // track configuration.
            model.IsLegendHidden = !model.IsLegendHidden;
            GraphSupport.Model.SaveTrackConfiguration();
        }

        private void MenuItemShowTimeSeries_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            model.IsTimeSeriesHidden = !model.IsTimeSeriesHidden;
            // Redraws at once so hiding or showing the series takes effect without waiting for
            // other updates.
            model.DrawTimeSeries();
            GraphSupport.Model.SaveTrackConfiguration();
        }

        private void MenuItemShowXAxis_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            model.ShowXAxisLabels = !model.ShowXAxisLabels;
            // The tick style depends on ShowXAxisLabels, so it is rebuilt after the flag flips.
            model.Surface.XAxis.TickLabelStyle = model.GetXAxisTickStyle();
            GraphSupport.Model.SaveTrackConfiguration();
        }

        #endregion Menu buttons click

        #region Hyperlink click

        private async void HyperlinkColumnSettings_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as Hyperlink)?.DataContext as GraphTrackModel;
            // A null model is accepted here because OpenColumnSelectWindow returns early on null.
            await OpenColumnSelectWindow(model);
        }

        private async void HyperlinkSpectrogramTrackSettings_Click(object sender, RoutedEventArgs e)
        {
            // open transform window for spectrogram track
            var model = (sender as Hyperlink)?.DataContext as GraphTrackModel;
            // The hyperlink opens the same spectrogram settings window as the menu item, at the
            // track's own index.
            int index = GraphSupport.Model.LiveGraphViewModels.IndexOf(model);
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SpectrogramSettingsWindow(index, model,false), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }


        private async Task OpenColumnSelectWindow(GraphTrackModel model)
        {
            if (model == null) return;
            int index = GraphSupport.Model.LiveGraphViewModels.IndexOf(model);
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new ColumnSelectWindow(index, model, false), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void MenuItemSetYAxisRange_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new YAxisRangeWindow(model), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void MenuItemLockYAxis_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            // The model updates its y axis from the current range only on the unlocked-to-locked
            // step, before the flag is flipped.
            if (!model.IsYAxisLockedTimeSeries)
            {
                model.UpdateYAxisFromCurrentRange();
            }
            model.IsYAxisLockedTimeSeries = !model.IsYAxisLockedTimeSeries;
            GraphSupport.Model.SaveTrackConfiguration();
        }

        public void MenuItemMoveTrackDown_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            GraphSupport.MoveTrackDown(model);
        }

        public void MenuItemMoveTrackUp_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;
            GraphSupport.MoveTrackUp(model);
        }
        public async void MenuItemRemoveTrack_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem)?.DataContext as GraphTrackModel;
            if (model == null) return;

            // A secondary session track is never removed directly; it goes away only by
            // unselecting the secondary session.
            if (model.IsSecondarySessionTrack)
            {
                // need to check if there are changed to label
                if (await LabelExplorerSupport.CheckForChanges() == false)
                    return;

                // ask user for unchecking secondary session
                await LabelExplorerSupport.UnselectSecondarySession();
                return;
            }
            GraphSupport.RemoveTrack(model);

        }

        private async void HyperLinkChangeSession_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as Hyperlink).DataContext as GraphTrackModel;

            // Chooses which session to change from the clicked track's kind: secondary tracks
            // change the secondary session, others the primary one.
            if (model.IsSecondarySessionTrack)
                await LabelExplorerSupport.ChangeSecondarySession(false);
            else
                await LabelExplorerSupport.ChangePrimarySession(false, WindowOrigin.Graph);

        }


        #endregion

        private void MenuItemSplitTrackColumns_Click(object sender, RoutedEventArgs e)
        {
            var model = (sender as MenuItem).DataContext as GraphTrackModel;

            // Hands the whole track model to GraphSupport, which splits its columns.
            GraphSupport.SplitTrackColumns(model);
        }
    }
}
