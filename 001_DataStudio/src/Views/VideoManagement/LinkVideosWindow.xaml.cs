/*
 * Lets the user pick which matched videos to link to their captures. The list shows the shared
 * VideoManagementSupport.Model.VideoLinkList, and row clicks and a select-all check box set each
 * entry's IsVideoLinkUpdate flag. The Link button then passes the flagged entries to
 * VideoManagementSupport.AddMatchingVideoLinks. Rows whose IsVideoLinkEnabled is false are never
 * changed by any of these toggles. The list has to be filled before the window opens, which
 * VideoSearchWindow does by calling LoadMatchingVideoLinks first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MahApps.Metro.SimpleChildWindow;
using DataStudio.Common.Utilities;
using DataStudio.Models.VideoManagement;
using DataStudio.Support;

namespace DataStudio.Views.VideoManagement
{
    public partial class LinkVideosWindow : ChildWindowBase
    {
        /// <summary>
        /// Width limits passed to ObjectHelper.ListViewWidthHandler every time a column header is
        /// dragged.
        /// </summary>
        private const int MAX_WIDTH = 800;
        private const int MIN_WIDTH = 35;
        /// <summary>
        /// These are kept between header clicks and passed by ref, so the sort helper can replace
        /// the previous column and adorner with the ones it sets.
        /// </summary>
        private GridViewColumnHeader lastSortColumn;
        private SortAdorner lastSortAdorner;

        #region Constructor(s), Destructors, etc.

        public LinkVideosWindow()
        {
            InitializeComponent();

            // The handler is registered with handledEventsToo set to true, so it still runs when
            // the column header has already marked DragDelta as handled.
            ListViewVideoLinks.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HeaderListViewVideoLinks_DragDelta), true);

            // A default ascending sort by capture name is added only when the markup declared no
            // sort, so any order set in XAML takes precedence.
            var sorts = ListViewVideoLinks.Items.SortDescriptions.ToList();
            if (sorts.Count == 0)
            {
                ListViewVideoLinks.Items.SortDescriptions.Add(new SortDescription("Capture.NameNoExtension", ListSortDirection.Ascending));
            }
        }

        #endregion

        #region ListView Interaction

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void ButtonLink_Click(object sender, RoutedEventArgs e)
        {
            // At least one row must be flagged; otherwise only an info toast appears and the
            // service is not called.
            if (!(VideoManagementSupport.Model.VideoLinkList.Any(v => v.IsVideoLinkUpdate)))
            {
                LogManager.InfoToast("No videos selected");
                return;
            }

            // The window closes only on a true result; on false it stays open so the user can
            // retry after checking the event log.
            if (await VideoManagementSupport.AddMatchingVideoLinks())
            {
                Close();
            }
            else
            {
                LogManager.ErrorToast("One or more of the selected videos could not be saved. See event log for details.");
            }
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
            // A click anywhere on an enabled row flips its flag: false becomes true, and a second
            // click sets it back to false.
            if ((sender as ListViewItem)?.Content is VideoLink)
            {
                var videoLink = (sender as ListViewItem).Content as VideoLink;
                if (videoLink.IsVideoLinkEnabled && videoLink != null)
                    videoLink.IsVideoLinkUpdate = !videoLink.IsVideoLinkUpdate;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking the select-all box clears the flag on enabled rows only, so disabled rows
            // keep whatever value they already had.
            foreach (var videoLink in VideoManagementSupport.Model.VideoLinkList)
            {
                if (videoLink.IsVideoLinkEnabled)
                    videoLink.IsVideoLinkUpdate = false;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the select-all box sets the flag on enabled rows only, matching the rule
            // applied to row clicks.
            foreach (var videoLink in VideoManagementSupport.Model.VideoLinkList)
            {
                if (videoLink.IsVideoLinkEnabled)
                    videoLink.IsVideoLinkUpdate = true;
            }
        }

        #endregion

    } // End Class

} // End Namespace
