/*
 * Handles mouse and context-menu input on one segment box in the compare-files chart, using the
 * shared CompareFilesSupport.Model as the link between handlers. A mouse press or an unselected
 * right-click stores this box as the current segment box. Double-click and "open in file" read
 * that shared value, not their own DataContext, so they depend on one of those handlers having run
 * first. Double-click zooms to the segment or back out. The statistics menu item closes, creates
 * or reloads the segment statistics summary.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Local;
using DataStudio.Models;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using DataStudio.Views.LabelExplorer;
using MahApps.Metro.SimpleChildWindow;
using SciChart.Core.Extensions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;

namespace DataStudio.Controls.Graphing
{
    /// <summary>
    /// Interaction logic for BoxAnnotationSegmentCompareFiles.xaml
    /// </summary>
    public partial class BoxAnnotationSegmentCompareFiles
    {
        public BoxAnnotationSegmentCompareFiles(SegmentBoxModel segmentBoxModel)
        {
            // The DataContext is set before InitializeComponent, so the XAML bindings find the
            // model when they are created.
            this.DataContext = segmentBoxModel;
            InitializeComponent();
        }

        private void BoxAnnotation_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var segmentBoxModel = this.DataContext as SegmentBoxModel;
            // This box becomes the current one for every later handler that reads the shared
            // model.
            CompareFilesSupport.Model.CurrentSegmentBoxModel = segmentBoxModel;
        }

        private void BoxAnnotation_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // This reads the shared current box and not this control's DataContext. It is null
            // until some box has been pressed.
            var segmentBoxModel = CompareFilesSupport.Model.CurrentSegmentBoxModel;
            if (segmentBoxModel == null)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Double-clicking the segment that is already zoomed zooms back out, so repeated
                // double-clicks toggle between the two states.
                if (CompareFilesSupport.Model.LastZoomedSegment == segmentBoxModel.SegmentModel)
                {
                    CompareFilesSupport.ZoomOut();
                }
                else
                {
                    CompareFilesSupport.ZoomToSegment(segmentBoxModel.SegmentModel);
                }
            }
        }

        private async void MenuItemOpenInFile_Click(object sender, RoutedEventArgs e)
        {
            // The capture label value comes from the shared current box, which the press or
            // right-click handler set.
            var captureLabelValue = CompareFilesSupport.Model.CurrentSegmentBoxModel.CaptureLabelValue;
            var captureLabelValueEntity = DatabaseSupport.GetCaptureLabelValueEntity(captureLabelValue);

            LogManager.Info("Opening file '" + captureLabelValue.Capture.NameWithExtension + "'...");
            var wasFileOpened = await ProjectExplorerSupport.OpenCaptureByCaptureLabelValue(captureLabelValueEntity);
            if (wasFileOpened)
            {
                // After the open succeeds, the toast reports the first box linked to the label
                // explorer's current segment. If there is none, no toast is shown.
                var segment = LabelExplorerSupport.Model.SelectedSessionModel.CurrentSegmentModel.LinkedSegmentBoxModels.FirstOrDefault();
                if (segment != null)
                {
                    LogManager.SuccessToast("Opened segment '" + segment.CaptureLabelValue.Value + "' " 
                        + $"({segment.CaptureLabelValue.CaptureSampleSequenceStart}, {segment.CaptureLabelValue.CaptureSampleSequenceEnd}) " 
                        + "in file '" + segment.CaptureLabelValue.Capture.NameWithExtension + "'");
                }
            }
            else
            {
                LogManager.ErrorToast("Could not open file");
            }
            // The compare window closes whether or not the file opened.
            CompareFilesSupport.Model.Window.Close();
        }

        private void ContextMenu_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the event handled stops the default right-click handling; the menu is opened
            // by hand below.
            e.Handled = true;

            var segmentBoxModel = this.DataContext as SegmentBoxModel;
            // Only an unselected box replaces the current one, so right-clicking inside an
            // existing selection keeps it.
            if (!segmentBoxModel.IsSegmentSelected)
            {
                CompareFilesSupport.Model.CurrentSegmentBoxModel = segmentBoxModel;
            }

            // The menu opens only when the sender is this control type.
            var bt = sender as BoxAnnotationSegmentCompareFiles;
            if (bt != null)
            {
                bt.ContextMenu.PlacementTarget = bt;
                bt.ContextMenu.IsOpen = true;
            }
        }

        private async void MenuItemViewSegmentStatistics_Click(object sender, RoutedEventArgs e)
        {
            // If the summary window is open, this closes it. If no statistics exist yet, the
            // compare window is hidden and a column-selection child window covers the main window.
            // Otherwise the summary window is loaded again.
            if (SegmentStatisticsSupport.Model.IsSummaryWindowOpen == true)
            {
                SegmentStatisticsSupport.Model.SummaryWindow.Close();
            }
            else if (SegmentStatisticsSupport.Model.SensorStatisticSummaryList.Count == 0)
            {
                CompareFilesSupport.Model.Window.Visibility = Visibility.Collapsed;
                var sensors = CompareFilesSupport.Model.Sensors.ToList();
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ColumnSelectSegmentStatisticsWindow(sensors), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }
            else
            {
                SegmentStatisticsSupport.LoadWindow();
            }
        }
    }
}
