/*
 * Lets the user choose video links to remove, with a choice between removing only the link or also
 * deleting from disk. Both buttons go through RemoveLinkedVideos. That method requires at least
 * one entry in the shared VideoLinkList to be flagged IsVideoLinkUpdate, then passes the
 * deleteFromDisk choice to VideoManagementSupport.RemoveVideoLinks. Rows are flagged by clicking
 * an enabled row or with the select-all check box. Unlike a row click, the select-all box changes
 * every entry regardless of IsVideoLinkEnabled.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using DataStudio.Models.VideoManagement;

namespace DataStudio.Views.VideoManagement
{
    public partial class RemoveVideosWindow : ChildWindowBase
    {
        /// <summary>
        /// Width limits handed to ObjectHelper.ListViewWidthHandler on each column drag.
        /// </summary>
        private const int MAX_WIDTH = 800;
        private const int MIN_WIDTH = 35;
        /// <summary>
        /// These are kept across header clicks and passed by ref, so the sort helper can track and
        /// replace the last sorted column and its adorner.
        /// </summary>
        private GridViewColumnHeader lastSortColumn;
        private SortAdorner lastSortAdorner;

        #region Constructor(s), Destructors, etc.

        public RemoveVideosWindow()
        {
            InitializeComponent();

            // The handler is registered with handledEventsToo set to true, so it still fires after
            // the column header has handled DragDelta.
            ListViewVideoLinks.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HeaderListViewVideoLinks_DragDelta), true);

            // A default ascending sort by VideoName is added only when the markup declared no
            // sort.
            var sorts = ListViewVideoLinks.Items.SortDescriptions.ToList();
            if (sorts.Count == 0)
            {
                ListViewVideoLinks.Items.SortDescriptions.Add(new SortDescription("VideoName", ListSortDirection.Ascending));
            }
        }

        #endregion

        #region ListView Interaction

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            ObjectHelper.ListViewSortColumnHandler(ListViewVideoLinks, sender as GridViewColumnHeader, ref lastSortColumn, ref lastSortAdorner);
        }

        private void HeaderListViewVideoLinks_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ObjectHelper.ListViewWidthHandler(e.OriginalSource as Thumb, MAX_WIDTH, MIN_WIDTH);
        }

        private void ListViewItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click on an enabled row toggles its flag: a row at false becomes true, and a
            // second click sets it back to false.
            if ((sender as ListViewItem)?.Content is VideoLink)
            {
                var videoLink = (sender as ListViewItem).Content as VideoLink;
                if (videoLink.IsVideoLinkEnabled && videoLink != null)
                    videoLink.IsVideoLinkUpdate = !videoLink.IsVideoLinkUpdate;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // This clears the flag on all entries, disabled ones included, unlike the row click,
            // which skips disabled rows.
            foreach (var videoLink in VideoManagementSupport.Model.VideoLinkList)
            {
                videoLink.IsVideoLinkUpdate = false;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // This sets the flag on every entry, disabled ones included, so select-all can flag
            // rows that a click cannot.
            foreach (var videoLink in VideoManagementSupport.Model.VideoLinkList)
            {
                videoLink.IsVideoLinkUpdate = true;
            }
        }

        private void ButtonDeleteFromDisk_Click(object sender, RoutedEventArgs e)
        {
            RemoveLinkedVideos(deleteFromDisk: true);
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            RemoveLinkedVideos(deleteFromDisk: false);
        }

        /// <summary>
        /// This method is async void because it is started from click handlers. The bool argument
        /// is the only difference between the two buttons' behaviour.
        /// </summary>
        private async void RemoveLinkedVideos(bool deleteFromDisk)
        {
            if (!(VideoManagementSupport.Model.VideoLinkList.Any(v => v.IsVideoLinkUpdate)))
            {
                LogManager.InfoToast("No videos selected");
                return;
            }

            // The window closes only when RemoveVideoLinks returns true. On false it stays open
            // and shows the error toast.
            if (await VideoManagementSupport.RemoveVideoLinks(deleteFromDisk))
            {
                Close();
            }
            else
            {
                LogManager.ErrorToast("One or more of the selected videos could not be deleted. See event log for details.");
            }
        }

        private void CheckBoxVideoLinkUpdate_Checked(object sender, RoutedEventArgs e)
        {
            // The per-row check box's Checked event is marked handled, so it stops bubbling to
            // ancestor handlers that do not listen for handled events.
            e.Handled = true;
        }

        #endregion

    } // End Class

} // End Namespace
