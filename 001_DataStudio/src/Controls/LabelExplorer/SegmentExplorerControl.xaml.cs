/*
 * Code-behind for a WPF list of segment label values. The constructor sets a default sort and
 * hooks column-resize drags. Header clicks sort through a shared helper, and the last sorted
 * header and its adorner are kept here between calls. Columns are added or removed at runtime from
 * column header models. Selection and item clicks go to the SegmentExplorerModel taken from
 * DataContext. Context menu items and buttons hand off to static support classes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using DataStudio.Views;
using DataStudio.Views.LabelExplorer;
using DataStudio.Views.Session;
using MahApps.Metro.SimpleChildWindow;
using ColumnHeader = DataStudio.Models.LabelExplorer.ColumnHeader;

namespace DataStudio.Controls.LabelExplorer
{
    public partial class SegmentExplorerControl
    {
        #region Fields

        /// <summary>
        /// Width limits in pixels passed to ListViewWidthHandler on every column-resize drag.
        /// </summary>
        private const int   MAX_WIDTH = 410;
        private const int   MIN_WIDTH = 30;

        /// <summary>
        /// Sort state that ListViewSortColumnHandler reads and replaces by ref on each header
        /// click; RemoveColumn clears the header when its column is removed.
        /// </summary>
        private GridViewColumnHeader lastSortColumn;
        private SortAdorner          lastSortAdorner;

        #endregion

        #region Constructors

        public SegmentExplorerControl()
        {
            this.InitializeComponent();
            // Passing true for handledEventsToo lets the handler receive DragDelta from the header
            // resize thumbs even after another handler has marked the event handled.
            ListViewSegmentExplorer.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HeaderListViewCaptureFile_DragDelta), true);
            List<SortDescription> sorts = ListViewSegmentExplorer.Items.SortDescriptions.ToList();
            // The default sort is added only when no sort descriptions exist yet, so a sort set
            // elsewhere is kept. Items are ordered by segment number, with ties broken by name.
            if (sorts.Count == 0)
            {
                ListViewSegmentExplorer.Items.SortDescriptions.Add(new SortDescription("SegmentModel.SegmentNumber", ListSortDirection.Ascending));
                ListViewSegmentExplorer.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
        }

        #endregion

        #region Event Handler

        public void ListViewSegmentExplorer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While segment selection bindings are suspended, the model's selected values are left
            // unchanged. This keeps list selection changes made during that time from being copied
            // back into the model.
            bool isSuspended = LabelExplorerSupport.Model.IsSegmentSelectedBindingsSuspended;
            if (!isSuspended)
            {
                Model.SelectedCaptureLabelValues = ListViewSegmentExplorer.SelectedItems.Cast<CaptureLabelValue>().ToList();
            }
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // With no label values in the current session, a header click does nothing, so no sort
            // or adorner is applied.
            if (Model.CurrentSessionCaptureLabelValues.Count == 0)
            {
                return;
            }

            ObjectHelper.ListViewSortColumnHandler(ListViewSegmentExplorer, sender as GridViewColumnHeader, ref lastSortColumn, ref lastSortAdorner);
        }

        private void HeaderListViewCaptureFile_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ObjectHelper.ListViewWidthHandler(e.OriginalSource as Thumb, MAX_WIDTH, MIN_WIDTH);
        }

        #endregion

        #region Properties

        private SegmentExplorerModel Model
        {
            // Returns null when DataContext is not a SegmentExplorerModel.
            get { return this.DataContext as SegmentExplorerModel; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Inserts a grid column for the header at its position among the visible headers. For
        /// example, if the visible headers are A, B and C and the header is B, the column goes in
        /// at index 1. The header must already be marked visible, or IndexOf returns -1.
        /// </summary>
        public void AddColumn(ColumnHeader header)
        {
            List<string> columns = Model.SegmentColumnHeaders.Where(c => c.IsHeaderVisible).Select(l => l.Header).ToList();
            int order = columns.IndexOf(header.Header);

            // The header TextBlock is bound to the model's Header text, so a renamed header
            // updates on screen. RemoveColumn later finds the column by this text.
            TextBlock textBlock = new()
            {
                IsEnabled = false,
                DataContext = header
            };
            BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, new Binding("Header") { Source = header });

            // Each cell binds to the property named by PropertyName. DateTime columns join the
            // current culture's short date and short time patterns with a space.
            Binding binding = new(header.PropertyName);
            if (header.ColumnType == ColumnType.DateTime)
            {
                DateTimeFormatInfo formatInfo = CultureInfo.CurrentCulture.DateTimeFormat;
                binding.StringFormat = formatInfo.ShortDatePattern + " " +
                                       formatInfo.ShortTimePattern;
            }
            FrameworkElementFactory factory = new(typeof(TextBlock));
            factory.SetBinding(TextBlock.TextProperty, binding);
            factory.SetValue(TextBlock.FontSizeProperty, 14.0);

            DataTemplate dataTemplate = new DataTemplate { VisualTree = factory };
            // A non-empty CellTemplate key replaces the generated template only when the
            // application resource under that key is a DataTemplate. Otherwise the plain 14pt
            // TextBlock template is used.
            if (!string.IsNullOrEmpty(header.CellTemplate))
            {
                if (Application.Current.Resources[header.CellTemplate] is DataTemplate template)
                {
                    dataTemplate = template;
                }
            }

            GridViewColumn column = new()
            {
                Header = textBlock,
                CellTemplate = dataTemplate
            };

            GridView gridView = ListViewSegmentExplorer.View as GridView;
            gridView.Columns.Insert(order, column);
        }

        public void RemoveColumn(ColumnHeader header)
        {
            GridView gridView = ListViewSegmentExplorer.View as GridView;
            // The first column whose TextBlock text, or whose header's ToString result, equals the
            // header text is removed. If no column matches, nothing changes.
            GridViewColumn header2RemoveColumn = gridView.Columns.FirstOrDefault(c => (c.Header as TextBlock)?.Text == header.Header || c.Header?.ToString() == header.Header);
            if (header2RemoveColumn != null)
            {
                gridView.Columns.Remove(header2RemoveColumn);

                // If the removed column was the last sorted one, the stored header is cleared so
                // the next sort click does not work from a column that is gone.
                if (lastSortColumn != null)
                {
                    if ((lastSortColumn.Column.Header as TextBlock)?.Text == header.Header)
                    {
                        lastSortColumn = null;
                    }
                }
            }
        }

        #endregion

        #region Event Handler

        #region Context Menu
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
            LabelExplorerSupport.Model.SelectedSessionModel.DeleteSelectedCaptureLabelValues();
        }

        private void MenuItemCopyUuid_Click(object sender, RoutedEventArgs e)
        {
            LabelExplorerSupport.CopyUuids();
        }
        #endregion
        private void SegmentListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Model.ZoomToSegment();
        }

        private void MenuItem_SegmentColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Menu items whose Header is not a ColumnHeader are ignored.
            if ((sender as MenuItem).Header is not ColumnHeader header) { return; }

            // Visibility is flipped before AddColumn runs because AddColumn computes the insert
            // position from the list of visible headers, which must already include this one.
            header.IsHeaderVisible = !header.IsHeaderVisible;
            if (header.IsHeaderVisible) { AddColumn(header); return; }

            RemoveColumn(header);
        }

        private async void HyperlinkFilter_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new FilterSegmentsWindow(Model), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        #region Buttons
        private void ButtonEditSegment_Click(object sender, RoutedEventArgs e)
        {
            LabelExplorerSupport.EditSegmentLabel();
        }

        private void ButtonZoomSegment_Click(object sender, RoutedEventArgs e)
        {
            Model.ZoomToSegment();
        }

        private void MenuItemBringToFront_Click(object sender, RoutedEventArgs e)
        {
            // Only segment boxes flagged as selected are moved in z-order. Their order in
            // SegmentBoxModels is kept when passed on.
            List<SegmentBoxModel> segments = Model.SegmentBoxModels.Where(s => s.IsSegmentSelected).ToList();
            GraphSupport.MoveZIndexLocation(segments, ZIndexDirection.BringToFront);
        }

        private void MenuItemSendToBack_Click(object sender, RoutedEventArgs e)
        {
            List<SegmentBoxModel> segments = Model.SegmentBoxModels.Where(s => s.IsSegmentSelected).ToList();
            GraphSupport.MoveZIndexLocation(segments, ZIndexDirection.SendToBack);
        }

        private void ListViewItem_KeyUp(object sender, KeyEventArgs e)
        {
            // Selection follows Up and Down arrow key releases without Ctrl. With Ctrl held, the
            // keyboard focus moves without changing the model's selected segment.
            if (e.Key is Key.Down or Key.Up)
            {
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (sender is ListViewItem { Content: CaptureLabelValue } item)
                    {
                        Model.SelectSegmentByCaptureLabelValue(item.Content as CaptureLabelValue);
                    }
                }
            }
        }
        private void ListViewItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking a row selects its segment in the model. Rows whose content is not a
            // CaptureLabelValue are ignored.
            if (sender is ListViewItem { Content: CaptureLabelValue } item)
            {
                Model.SelectSegmentByCaptureLabelValue(item.Content as CaptureLabelValue);
            }
        }

        private void ListViewItem_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            //suppress the RightButton event if the Ctrl or Shift key is pressed so that
            //we don't disrupt the existing selection
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)
                || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }
            if (sender is ListViewItem { Content: CaptureLabelValue } item)
            {
                Model.SelectSegmentByCaptureLabelValue(item.Content as CaptureLabelValue);
            }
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

        private async void ButtonSegmentStatistics_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.ViewSegmentStatistics();
        }

        private async void MenuItemApplyFromSession_Click(object sender, RoutedEventArgs e)
        {
            // The selected values and current session are read before the session label values are
            // refreshed. The apply window receives these earlier references.
            List<CaptureLabelValue> appliedFromCaptureLabelValues = Model.SelectedCaptureLabelValues;
            Session appliedFromSession = Model.CurrentSession;

            LabelExplorerSupport.Model.UpdateSessionCaptureLabelValues();

            // The window opens with false and null for its remaining arguments, covering the whole
            // main window.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ApplyLabelsFromSessionWindow(appliedFromCaptureLabelValues, false, appliedFromSession, null), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }
        #endregion

        private async void ButtonEditSession_Click(object sender, RoutedEventArgs e)
        {
            // Editing sessions requires an active subscription. Without one, the user sees a toast
            // and no window opens.
            if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
            {
                LogManager.InfoToast("Must have an active subscription to edit sessions");
                return;
            }

            // If the pending-changes check returns false, the session parameters window is not
            // opened.
            if (!await LabelExplorerSupport.CheckForChanges())
            {
                return;
            }
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SessionParametersWindow(Model.CurrentSession, false, false), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void ButtonDetectSegments_Click(object sender, RoutedEventArgs e)
        {
            await SessionSupport.Detect();
        }
        #endregion
    }
}
