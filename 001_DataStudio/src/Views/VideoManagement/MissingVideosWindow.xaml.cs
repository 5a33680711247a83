/*
 * Lists video links from the shared model and lets the user locate a new file for the selected
 * entry before saving. The Locate button, the Return key, a row double-click and the context-menu
 * Locate item all call VideoManagementSupport.LocateMissingVideoLink, which works on the shared
 * model's selection. Done saves through UpdateVideoLinks, but only if some entry in VideoLinkList
 * has IsVideoLinkUpdate set. The context menu can also copy the selected entry's old or new
 * directory path to the clipboard.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DataStudio.Support;
using DataStudio.Common.Utilities;
using MahApps.Metro.SimpleChildWindow;
using DataStudio.Models.VideoManagement;

namespace DataStudio.Views.VideoManagement
{
    public partial class MissingVideosWindow : ChildWindowBase
    {
        /// <summary>
        /// Width limits applied by ObjectHelper.ListViewWidthHandler whenever a column is resized.
        /// </summary>
        private const int MAX_WIDTH = 800;
        private const int MIN_WIDTH = 35;
        private GridViewColumnHeader lastSortColumn;
        private SortAdorner lastSortAdorner;

        #region Constructor(s), Destructors, etc.

        public MissingVideosWindow()
        {
            InitializeComponent();

            // The handler is registered with handledEventsToo set to true, so column resizing
            // still reaches it after the header has handled DragDelta.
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

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            ObjectHelper.ListViewSortColumnHandler(ListViewVideoLinks, sender as GridViewColumnHeader, ref lastSortColumn, ref lastSortAdorner);
        }

        private void HeaderListViewVideoLinks_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ObjectHelper.ListViewWidthHandler(e.OriginalSource as Thumb, MAX_WIDTH, MIN_WIDTH);
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void ButtonLocate_Click(object sender, RoutedEventArgs e)
        {
            VideoManagementSupport.LocateMissingVideoLink();
        }

        /// <summary>
        /// Pressing Return anywhere in the window starts a locate, the same as the Locate button.
        /// Other keys are ignored, and the event is not marked handled.
        /// </summary>
        private void ChildWindowBase_KeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key;
            if (key == Key.Return)
            {
                VideoManagementSupport.LocateMissingVideoLink();
            }
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            VideoManagementSupport.LocateMissingVideoLink();
        }

        private async void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            // Saving needs at least one entry flagged for update. Otherwise only an info toast
            // appears and the window stays open.
            if (!(VideoManagementSupport.Model.VideoLinkList.Any(v => v.IsVideoLinkUpdate)))
            {
                LogManager.InfoToast("No videos found");
                return;
            }

            // The window closes only on a true result. A false result keeps it open and reports
            // through the error toast.
            if (await VideoManagementSupport.UpdateVideoLinks())
            {
                Close();
            }
            else
            {
                LogManager.ErrorToast("One or more of the selected videos could not be saved. See event log for details.");
            }
        }

        private void MenuItem_Locate_Click(object sender, RoutedEventArgs e)
        {
            VideoManagementSupport.LocateMissingVideoLink();
        }

        private void MenuItem_CopyPath_Click(object sender, RoutedEventArgs e)
        {
            // This reads SelectedVideoLink, so it relies on a row being selected when the context
            // menu is used.
            Clipboard.SetText(VideoManagementSupport.Model.SelectedVideoLink.VideoDirectoryPath.ToString());
        }

        private void MenuItem_CopyNewPath_Click(object sender, RoutedEventArgs e)
        {
            string pathText = VideoManagementSupport.Model.SelectedVideoLink.NewVideoDirectoryPath.ToString();
            // When the new path reads "Not selected", empty text is copied instead, so that label
            // never ends up on the clipboard as if it were a path.
            if ( pathText == "Not selected" ) {
                Clipboard.SetText("");
            } else {
                Clipboard.SetText(pathText);
            }
        }

        #endregion

    } // End Class

} // End Namespace
