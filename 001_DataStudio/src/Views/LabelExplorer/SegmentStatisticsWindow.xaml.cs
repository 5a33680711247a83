/*
 * Shows per-sensor segment statistics in a list that can be sorted and resized, and exports the
 * list to CSV. The constructor registers the window in
 * SegmentStatisticsSupport.Model.SummaryWindow and refreshes the statistics before the XAML loads.
 * The Closing handler clears that registration. When the compare-files window is open, both key
 * presses and the column picker's sensor list come from it. Otherwise keys go to the label
 * explorer and sensors come from the graph model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.LabelExplorer {
    ///<inheritdoc cref="MetroWindow"/>
    public partial class SegmentStatisticsWindow {

        /// <summary>
        /// These width bounds are passed to ListViewWidthHandler on every column-resize drag.
        /// </summary>
        private const int MAX_WIDTH = 800;
        private const int MIN_WIDTH = 35;
        /// <summary>
        /// The last sorted header and its adorner are passed by ref to ObjectHelper, which updates
        /// them from one header click to the next.
        /// </summary>
        private GridViewColumnHeader lastSortColumn;
        private SortAdorner lastSortAdorner;

        ///<inheritdoc cref="MetroWindow"/>
        public SegmentStatisticsWindow() {
            SegmentStatisticsSupport.Model.SummaryWindow = this;
            SegmentStatisticsSupport.UpdateSegmentStatistics();
            InitializeComponent();
            // Passing true delivers DragDelta events even after another handler has marked them
            // handled.
            ListViewSegmentSummary.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HeaderListView_DragDelta), true);
            var sortDescriptions = ListViewSegmentSummary.Items.SortDescriptions.ToList();
            // The default ascending ColumnName sort is added only when the list has no sort
            // descriptions yet.
            if(sortDescriptions.Count == 0) {
                ListViewSegmentSummary.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("ColumnName", System.ComponentModel.ListSortDirection.Ascending));
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            ContextMenuHelper.OpenContextMenu(sender, PlacementMode.MousePoint);
        }

        private async void MenuItemUpdateColumns_Click(object sender, RoutedEventArgs e) {
            List<Sensor> sensors = new List<Sensor>();
            // If the compare window is open, its sensors are offered and it is hidden while the
            // picker is shown.
            if(CompareFilesSupport.Model.IsWindowOpen) {
                sensors = CompareFilesSupport.Model.Sensors.ToList();
                CompareFilesSupport.Model.Window.Visibility = Visibility.Hidden;
            } else {
                sensors = GraphSupport.Model.RemoteDeviceSensors.ToList();
            }
            
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ColumnSelectSegmentStatisticsWindow(sensors), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            SegmentStatisticsSupport.Model.SummaryWindow = null;
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e) {
            GridViewColumnHeader column = sender as GridViewColumnHeader;
            // Headers that map to no sortable property return empty and are ignored rather than
            // sorted. A header's Tag names the numeric property behind a formatted text column.
            string sortColumn = column?.Tag as string ?? ObjectHelper.SortByPropertName(column);
            if (string.IsNullOrEmpty(sortColumn)) {
                return;
            }
            ObjectHelper.ListViewSortColumnHandler(ListViewSegmentSummary, sender as GridViewColumnHeader, ref lastSortColumn, ref lastSortAdorner, sortColumn);
        }

        private void HeaderListView_DragDelta(object sender, DragDeltaEventArgs e) {
            ObjectHelper.ListViewWidthHandler(e.OriginalSource as Thumb, MAX_WIDTH, MIN_WIDTH);
        }

        private void MenuItemExportToCsv_Click(object sender, RoutedEventArgs e) {
            Cursor = Cursors.Wait;
            try {
                // The header names eight columns, and each following row comes from a summary's
                // ToCsv.
                List<string> csvData = new List<string>() {
                    "Sensor,Average,Standard Deviation,Minimum,25th Percentile,Median,75th Percentile,Maximum" // Header
                };
                foreach(SensorStatisticSummary summary in SegmentStatisticsSupport.Model.SensorStatisticSummaryList) {
                    csvData.Add(summary.ToCsv());
                }

                string labels = "Segment Statistics";
                // If SegmentModel is null, the comparison is false and the name stays "Segment
                // Statistics".
                if (SegmentStatisticsSupport.Model.SegmentModel?.Labels.Count > 0) {
                    // For example, labels Walk and Run with two linked value GUIDs g1 and g2 give
                    // the name "Segment Statistics - Walk_Run - g1_g2".
                    labels += " - " + string.Join("_", SegmentStatisticsSupport.Model.SegmentModel?.Labels);
                    // Null and empty GUIDs are dropped, so they never appear in the name.
                    List<System.Guid?> segmentValueGuids = SegmentStatisticsSupport.Model.SegmentModel?.LinkedSegmentBoxModels
                        .Where(s => s.CaptureLabelValue.Uuid != null && s.CaptureLabelValue.Uuid != System.Guid.Empty)
                        .Select(s => s.CaptureLabelValue.Uuid).ToList();
                    if (segmentValueGuids.Count > 0) {
                        labels += " - " + string.Join("_", segmentValueGuids);
                    }
                }

                FileOperations.ExportToCsv(labels, csvData);
            }
            finally {
                // The cursor is restored even if the export throws.
                Cursor = null;
            }
        }

        private async void MetroWindow_PreviewKeyDown(object sender, KeyEventArgs e) {           
            if (CompareFilesSupport.Model.IsWindowOpen) {
                // Keys go to the compare window while it is open; otherwise they go to the label
                // explorer.
                CompareFilesSupport.Model.Window.KeyDown(e);
            } else {
                await LabelExplorerSupport.Model.KeyDown(e);
            }
           
        }

        /// <summary>The window's top-left corner on the screen once it is shown.</summary>
        public Point GetActualPosition() {
            return new Point(Left, Top);
        }
    }
}
