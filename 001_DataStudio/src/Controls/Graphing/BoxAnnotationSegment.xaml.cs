/*
 * Shows one segment of a graph track as a SciChart box and turns mouse, drag, Thumb and
 * context-menu actions into changes on the segment's models. The SegmentBoxModel passed to the
 * constructor becomes the DataContext, and every handler reads the SegmentModel from it. The
 * owning GraphTrackModel is found by walking from the sender, either this box or one of its
 * Thumbs, up to the AnnotationSurface and its DataContext. A drag start records the start and end
 * samples, and a later mouse up compares the current samples against them to decide whether the
 * segment list must be reordered. Most menu commands hand off to LabelExplorerSupport and other
 * support classes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Linq;
using SciChart.Charting.Visuals.Annotations;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using DataStudio.Common.Utilities;

namespace DataStudio.Controls.Graphing
{
    public partial class BoxAnnotationSegment : BoxAnnotation
    {        
        /// <summary>
        /// Start and end samples saved at the last drag start or drag end. It is null until the
        /// first drag, so the mouse-up comparison treats a null value as a change.
        /// </summary>
        private Tuple<int, int> originalLocation = null;
        /// <summary>
        /// DataContext is set before InitializeComponent, so bindings in the markup see the
        /// SegmentBoxModel as soon as it loads.
        /// </summary>
        public BoxAnnotationSegment(SegmentBoxModel segmentBoxModel)
        {
            DataContext = segmentBoxModel;
            InitializeComponent();
        }

        /// <summary>
        /// Handles two sender shapes. For the box itself, its Parent is the AnnotationSurface. For
        /// a Thumb, its DataContext is the box. Any other sender type returns null.
        /// </summary>
        private GraphTrackModel GetParentTrackModel(object sender)
        {
            GraphTrackModel model = null;

            if (sender as BoxAnnotationSegment is not null)
            {
                model = (((sender as BoxAnnotationSegment).Parent as AnnotationSurface).DataContext as GraphTrackModel);
            }
            else if (sender as Thumb is not null)
            {
                model = (((((sender as Thumb).DataContext as BoxAnnotationSegment).Parent as AnnotationSurface).DataContext as GraphTrackModel));
            }
            return model;
        }

        private void BoxAnnotation_MouseDown(object sender, MouseButtonEventArgs e)
        {
            GraphTrackModel graphTrackModel = GetParentTrackModel(sender);
            var segmentBoxModel = DataContext as SegmentBoxModel;
            // A click makes this segment the current one in the track's segment explorer and turns
            // on ShowAutoSegmentMessage.
            graphTrackModel.SegmentExplorerModel.CurrentSegmentModel = segmentBoxModel.SegmentModel;
            segmentBoxModel.SegmentModel.ShowAutoSegmentMessage = true;
        }

        private void BoxAnnotation_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                GraphTrackModel graphTrackModel = GetParentTrackModel(sender);
                // The zoom runs after a 50 ms delay. The continuation runs on a thread-pool
                // thread, so the zoom is sent back to the UI thread through the dispatcher.
                Task.Delay(50).ContinueWith(t => { Application.Current.Dispatcher.Invoke(() => { graphTrackModel.SegmentExplorerModel.ZoomToSegment(); }); });
            }
        }

        private void BoxAnnotation_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var segmentModel = (DataContext as SegmentBoxModel).SegmentModel;
            GraphTrackModel graphTrackModel = GetParentTrackModel(sender);
            // Uses whatever originalLocation holds at this moment. Example: stored (100, 200) with
            // the segment now at 150 to 250 differs, so segments are reordered by start sample. A
            // match skips the reorder.
            if (segmentModel.StartSample != originalLocation?.Item1 || segmentModel.EndSample != originalLocation?.Item2)
            {
                graphTrackModel.SegmentExplorerModel.ReOrderSegmentsByStartSample();
            }
        }

        private void BoxAnnotation_DragStarted(object sender, EventArgs e)
        {
            SegmentBoxModel segmentBoxModel = DataContext as SegmentBoxModel;
            // Stores the segment's length before the move. Example: start 100 and end 250 give
            // 150.
            segmentBoxModel.SegmentModel.LockedSegmentLength = segmentBoxModel.SegmentModel.EndSample - segmentBoxModel.SegmentModel.StartSample;
            originalLocation = new Tuple<int, int>(segmentBoxModel.SegmentModel.StartSample, segmentBoxModel.SegmentModel.EndSample);
        }

        private void BoxAnnotation_DragEnded(object sender, EventArgs e)
        {
            var segmentModel = (DataContext as SegmentBoxModel).SegmentModel;
            // The stored location becomes the new samples, so later mouse ups compare against
            // where the segment ended up.
            originalLocation = new Tuple<int, int>(segmentModel.StartSample, segmentModel.EndSample);
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            SegmentBoxModel segmentBoxModel = DataContext as SegmentBoxModel;
            // IsEditSize is true only while a Thumb is being dragged. Thumb_DragCompleted clears
            // it.
            segmentBoxModel.SegmentModel.IsEditSize = true;
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SegmentBoxModel segmentBoxModel = DataContext as SegmentBoxModel;
            segmentBoxModel.SegmentModel.IsEditSize = false;

        }

        private void ContextMenu_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press is marked handled at once, and the menu is opened explicitly further down.
            e.Handled = true;
            SegmentBoxModel segmentBoxModel = DataContext as SegmentBoxModel;
            // If no Ctrl or Shift key is held and the segment is not selected, the right click
            // makes this segment current before the menu opens. If a modifier is held, or the
            // segment is already selected, the selection is kept so the menu acts on it.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) &&
                !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) &&
                !segmentBoxModel.IsSegmentSelected)
            {
                GraphTrackModel graphTrackModel = GetParentTrackModel(sender);
                graphTrackModel.SegmentExplorerModel.CurrentSegmentModel = segmentBoxModel.SegmentModel;
            }

            // The menu always opens at the mouse position on the box itself, whether the press
            // came from the box or from one of its Thumbs.
            if (sender as BoxAnnotationSegment is not null)
            {
                ContextMenuHelper.OpenContextMenu((sender as BoxAnnotationSegment), PlacementMode.MousePoint);
            }
            else if (sender as Thumb is not null)
            {
                var segmentBoxAnnotation = (sender as Thumb).DataContext as BoxAnnotationSegment;
                ContextMenuHelper.OpenContextMenu(segmentBoxAnnotation, PlacementMode.MousePoint);
            }
        }

        private void MenuItemBringToFront_Click(object sender, RoutedEventArgs e)
        {
            var segmentBoxModel = DataContext as SegmentBoxModel;
            // Z-order changes apply to every selected segment box in the explorer, not only this
            // one.
            var segments =  segmentBoxModel.SegmentModel.SegmentExplorerModel.SegmentBoxModels.Where(s => s.IsSegmentSelected).ToList();
            GraphSupport.MoveZIndexLocation(segments, DataStudio.Common.Utilities.Enumerations.ZIndexDirection.BringToFront);
        }

        private void MenuItemSendToBack_Click(object sender, RoutedEventArgs e)
        {
            var segmentBoxModel = DataContext as SegmentBoxModel;
            var segments = segmentBoxModel.SegmentModel.SegmentExplorerModel.SegmentBoxModels.Where(s=> s.IsSegmentSelected).ToList();
            GraphSupport.MoveZIndexLocation(segments, DataStudio.Common.Utilities.Enumerations.ZIndexDirection.SendToBack);
        }

        private void MenuItemEdit_Click(object sender, RoutedEventArgs e)
        {
            LabelExplorerSupport.EditSegmentLabel();
        }

        private async void MenuItemCopy_Click(object sender, RoutedEventArgs e)
        {
            await CopySegmentsSupport.CopySelectedSegments();
        }

        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            // Deletion acts on the selected session's selected capture label values, not on this
            // box directly.
            LabelExplorerSupport.Model.SelectedSessionModel.DeleteSelectedCaptureLabelValues();
        }

        private void MenuItemCopyUuid_Click(object sender, RoutedEventArgs e)
        {
            LabelExplorerSupport.CopyUuids();
        }

        private void BoxAnnotationSegment_MouseEnter(object sender, MouseEventArgs e)
        {
            var segment = DataContext as SegmentBoxModel;
            // The hover flag is set only when the segment is selected.
            segment.IsMouseEnter = segment.IsSegmentSelected;

            var lastMouseEnterModel = LabelExplorerSupport.Model.LastMouseEnterModel;
            // A different box that was hovered before has its flag cleared. This box is then
            // recorded as the last one hovered.
            if(lastMouseEnterModel is not null && lastMouseEnterModel != segment)
            {
                lastMouseEnterModel.IsMouseEnter = false;                
            }
            LabelExplorerSupport.Model.LastMouseEnterModel = segment;
        }

        private async void MenuItemEditLocation_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.EditSegmentLocation();
        }

        private async void MenuItemAdjustLocation_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.AdjustSegmentLocation();
        }

        private async void MenuItemAdjustSize_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.AdjustSegmentSize();
        }

        private async void MenuItemAdjustLength_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.AdjustSegmentLength();
        }

        private async void MenuItemViewSegmentStatistics_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.ViewSegmentStatistics();
        }

        private async void MenuItemApplyFromSession_Click(object sender, RoutedEventArgs e)
        {
            // Session and selected label values are read before UpdateSessionCaptureLabelValues
            // runs. The child window is then shown over the full main window.
            var segmentBoxModel = DataContext as SegmentBoxModel;
            var session = segmentBoxModel.SegmentModel.SegmentExplorerModel.CurrentSession;
            var captureLableValues = segmentBoxModel.SegmentModel.SegmentExplorerModel.SelectedCaptureLabelValues;
            LabelExplorerSupport.Model.UpdateSessionCaptureLabelValues();
            await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new Views.LabelExplorer.ApplyLabelsFromSessionWindow(captureLableValues, false, session, null), MahApps.Metro.SimpleChildWindow.ChildWindowManager.OverlayFillBehavior.FullWindow);
        }
    }
}
