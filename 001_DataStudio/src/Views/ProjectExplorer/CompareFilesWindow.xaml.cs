/*
 * Code-behind for a child window that steps through compared segments and keeps the chart showing
 * the selected one. The Left and Right keys and the next and previous buttons move
 * CompareFilesSupport.Model.CurrentSegmentBoxModel among the entries of ComparedLabelList that
 * share the current segment's SegmentExplorerModel, wrapping round at either end. ScrollToSegment
 * then zooms only when that segment is not already fully inside the visible X range of the first
 * track surface. The constructor stores the window on the shared model, and closing resets that
 * model and refreshes the segment statistics for the label explorer's selected session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using SciChart.Charting.Visuals;

namespace DataStudio.Views.ProjectExplorer
{
    /// <summary>
    /// Interaction logic for CompareFilesWindow.xaml
    /// </summary>
    public partial class CompareFilesWindow
    {
        public CompareFilesWindow()
        {
            InitializeComponent();
            // Placed after InitializeComponent so the model receives a window whose XAML controls
            // already exist.
            CompareFilesSupport.Model.Window = this;
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // The statistics refresh after this reads
            // LabelExplorerSupport.Model.SelectedSessionModel and dereferences it, so a null
            // selected session would throw while the window closes.
            CompareFilesSupport.ResetModel();
            // Reset the segment statistics comparison section.
            SegmentStatisticsSupport.UpdateSegmentStatistics(LabelExplorerSupport.Model.SelectedSessionModel.CurrentSegmentModel, true);
        }

        private void ButtonNextSegment_Click(object sender, RoutedEventArgs e)
        {
            SelectNextSegment();
        }

        private void ButtonPreviousSegment_Click(object sender, RoutedEventArgs e)
        {
            SelectPreviousSegment();
        }

        #region <<<<<<<<<<<<<<<<<<<<< Private methods >>>>>>>>>>>>>>>>>>>>>>

        /// <summary>
        /// Marking the request handled stops the track from scrolling itself into view; the chart
        /// position is left to ScrollToSegment.
        /// </summary>
        private void Track_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            //No action
            e.Handled = true;
        }

        private void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown runs before child controls see the key, and KeyDown marks every key
            // handled, so no key press reaches the controls inside this window.
            KeyDown(e);
        }

        /// <summary>
        /// Does nothing when no segment is selected. Example: if the group holds numbers 1, 2 and 3
        /// and 3 is current, number 4 is not found, so the first entry in ComparedLabelList order
        /// is chosen, which need not be number 1.
        /// </summary>
        private void SelectNextSegment()
        {
            // Get current segment and label positions
            var currentSegmentBoxModel = CompareFilesSupport.Model.CurrentSegmentBoxModel;
            if (currentSegmentBoxModel == null) return;

            // Find current group segments
            var groupSegments = CompareFilesSupport.Model.ComparedLabelList
                .Where(c => c.SegmentModel.SegmentExplorerModel == currentSegmentBoxModel.SegmentModel.SegmentExplorerModel).ToList();
            // The group can be empty when the current box model's explorer model matches no entry
            // in ComparedLabelList.
            if (groupSegments.Count == 0) return;

            // Select next
            var nextSegmentNumber = currentSegmentBoxModel.SegmentModel.SegmentNumber + 1;

            // Matching is by exact SegmentNumber, so a gap in the numbering sends selection to the
            // wrap-around branch. With 1, 2 and 4, moving on from 2 goes back to the first entry.
            var segment = groupSegments.FirstOrDefault(c => c.SegmentModel.SegmentNumber == nextSegmentNumber);
            if (segment != null)
            {
                CompareFilesSupport.Model.CurrentSegmentBoxModel = segment;
            }
            else
            {
                // If next segment not found, return back to the first one.
                CompareFilesSupport.Model.CurrentSegmentBoxModel = groupSegments.First();
            }
            // Zoom to segment when scrolling between segments.
            ScrollToSegment();
        }

        /// <summary>
        /// Mirrors SelectNextSegment. Example: from number 1 it looks for 0, finds none, and
        /// selects the last entry in list order.
        /// </summary>
        private void SelectPreviousSegment()
        {
            // Get current segment and label positions
            var currentSegmentBoxModel = CompareFilesSupport.Model.CurrentSegmentBoxModel;
            if (currentSegmentBoxModel == null) return;

            // Find current group segments
            var groupSegments = CompareFilesSupport.Model.ComparedLabelList
                .Where(c => c.SegmentModel.SegmentExplorerModel == currentSegmentBoxModel.SegmentModel.SegmentExplorerModel).ToList();
            if (groupSegments.Count == 0) return;

            // Select previous
            var nextSegmentNumber = currentSegmentBoxModel.SegmentModel.SegmentNumber - 1;

            var segment = groupSegments.FirstOrDefault(c => c.SegmentModel.SegmentNumber == nextSegmentNumber);
            if (segment != null)
            {
                CompareFilesSupport.Model.CurrentSegmentBoxModel = segment;
            }
            else
            {
                // If previous segment not found, return back to the last one.
                CompareFilesSupport.Model.CurrentSegmentBoxModel = groupSegments.Last();
            }
            // Zoom to segment when scrolling between segments.
            ScrollToSegment();
        }

        /// <summary>
        /// Only Left and Right change the selection. Every key, including ones not handled here, is
        /// marked handled.
        /// </summary>
        public void KeyDown(KeyEventArgs e)
        {
            var key = e.Key;
            switch (key)
            {
                case Key.Left:
                    SelectPreviousSegment();
                    break;
                case Key.Right:
                    SelectNextSegment();
                    break;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Leaves the view unchanged when the whole segment is already visible. Example: with a
        /// visible range of 1000–5000, a segment at 1200–4800 returns early, while one at 4500–5200
        /// goes on to ZoomToSegment.
        /// </summary>
        public void ScrollToSegment()
        {
            var segment = CompareFilesSupport.Model.CurrentSegmentBoxModel;
            if (segment == null)
            {
                return;
            }

            var surfaces = new List<SciChartSurface>();
            // Collects the descendants of LiveGraphList named TrackSurface. Only the X axis of the
            // first surface found is tested.
            DataGridHelper.FindChildGroup(LiveGraphList, "TrackSurface", ref surfaces);
            var surface = surfaces.FirstOrDefault();
            if (surface == null)
            {
                return;
            }

            // VisibleRange Min and Max are untyped, so they are converted to double before being
            // compared with the sample positions.
            var visibleMin = Convert.ToDouble(surface.XAxis.VisibleRange.Min);
            var visibleMax = Convert.ToDouble(surface.XAxis.VisibleRange.Max);
            if (segment.SegmentModel.StartSample >= visibleMin && segment.SegmentModel.EndSample <= visibleMax)
            {
                return;
            }
            
            CompareFilesSupport.ZoomToSegment(segment.SegmentModel);
        }

        #endregion

        private void SciChartSurface_Loaded(object sender, RoutedEventArgs e)
        {
            var surface = (SciChartSurface)sender;
            var trackModel = surface.DataContext as Models.Graphing.GraphTrackModel;
            // Matches only when the DataContext is a GraphTrackModel whose ShowXAxisLabels is
            // true. Every other surface keeps the label setting it already has.
            if (trackModel is {ShowXAxisLabels: true})
            {
                surface.XAxis.DrawLabels = true;
            }
        }
    }
}
