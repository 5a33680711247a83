/*
 * Lists sessions in a sortable, resizable list view and runs the session actions offered from its
 * double-click and context menu. Rows start sorted by SessionType, then Name; header clicks
 * re-sort through ObjectHelper, which gets the previously sorted header and its adorner from two
 * fields. Header drags are clamped between the width constants. Double-clicking closes the
 * selection window only when the model's MakeUpdates returns true. Edit, delete, copy and rename
 * first await LabelExplorerSupport.CanMakeChanges and stop if it returns false; unselect and
 * unlock act on the session directly.
 */
using System.Windows.Controls;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.ComponentModel;
using DataStudio.BusinessAccess;
using DataStudio.Views.Session;
using DataStudio.Views.ProjectExplorer;
using MahApps.Metro.SimpleChildWindow;
using System.Linq;

namespace DataStudio.Controls.LabelExplorer
{
    public partial class SessionControl : UserControl
    {
        /// <summary>
        /// Width bounds in pixels handed to ObjectHelper.ListViewWidthHandler on every drag of a
        /// header resize thumb.
        /// </summary>
        private const int MAX_WIDTH = 800;
        private const int MIN_WIDTH = 35;

        /// <summary>
        /// Kept between header clicks and passed by ref so the helper can read and replace the
        /// previous sort column and its adorner.
        /// </summary>
        private GridViewColumnHeader lastSortColumn = null;
        private SortAdorner lastSortAdorner = null;

        public SessionControl()
        {
            InitializeComponent();

            // Passing true for handledEventsToo makes this handler run even after the column
            // header has marked the drag event handled.
            this.ListViewSessions.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HeaderListView_DragDelta), true);

            // The default sort is added only when no sort is present yet, so any existing sort
            // descriptions are kept and not stacked with these two.
            var sorting = ListViewSessions.Items.SortDescriptions.ToList();
            if (sorting.Count == 0)
            {
                ListViewSessions.Items.SortDescriptions.Add(new SortDescription("SessionType", ListSortDirection.Ascending));
                ListViewSessions.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            ObjectHelper.ListViewSortColumnHandler(
                ListViewSessions, 
                sender as GridViewColumnHeader,
                ref lastSortColumn,
                ref lastSortAdorner);
        }

        private void HeaderListView_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ObjectHelper.ListViewWidthHandler(
                e.OriginalSource as Thumb,
                MAX_WIDTH,
                MIN_WIDTH);
        }

        private async void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The finally block below restores the cursor whether MakeUpdates throws, returns
            // false or succeeds.
            Cursor = Cursors.Wait;

            try
            {
                var refresh = await SessionSelectSupport.Model.MakeUpdates();
                // A false result leaves the selection window open.
                if (!refresh)
                {
                    return;
                }

                SessionSelectSupport.CloseWindow(true);
            }
            finally
            {
                Cursor = null;
            }
        }

        private async void MenuItemEdit_Click(object sender, RoutedEventArgs e)
        {
            var continueWithAction = await LabelExplorerSupport.CanMakeChanges("edit a session");
            if (!continueWithAction)
            {
                return;
            }

            var session = SessionSelectSupport.Model.SelectedSession;
            var dialog = new SessionParametersWindow(session);
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(dialog, ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            var continueWithAction = await LabelExplorerSupport.CanMakeChanges("delete a session");
            if (!continueWithAction)
            {
                return;
            }

            var session = SessionSelectSupport.Model.SelectedSession;
            SessionSupport.DeleteSessionPrompt(session);
        }

        private async void MenuItemCreateCopy_Click(object sender, RoutedEventArgs e)
        {
            var continueWithAction = await LabelExplorerSupport.CanMakeChanges("copy a session", true);
            if (!continueWithAction)
            {
                return;
            }

            // Unlike edit and rename, copying closes the selection window before the copy dialog
            // is shown.
            SessionSelectSupport.CloseWindow();

            var current = SessionSelectSupport.Model.SelectedSession;
            var dialog = new SessionCopyWindow(current);
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(dialog, ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void MenuItemRename_Click(object sender, RoutedEventArgs e)
        {
            var continueWithAction = await LabelExplorerSupport.CanMakeChanges("rename a session");
            if (!continueWithAction)
            {
                return;
            }

            var current = SessionSelectSupport.Model.SelectedSession;
            var dialog = new RenameSessionWindow(current);
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(dialog, ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void MenuItemUnselect_Click(object sender, RoutedEventArgs e)
        {
            var sessionToUnselect = SessionSelectSupport.Model.SelectedSession;
            // A session flagged neither secondary nor primary skips both awaits and only has
            // Unselect called on it.
            if (sessionToUnselect.IsSecondary)
            {
                await LabelExplorerSupport.UnselectSecondarySession();
            }
            else if (sessionToUnselect.IsPrimary)
            {
                await LabelExplorerSupport.UnselectPrimarySession();
            }
            sessionToUnselect.Unselect();
        }

        private void MenuItemUnlock_Click(object sender, RoutedEventArgs e)
        {
            // The session comes from the menu item's DataContext, not from the model's
            // SelectedSession.
            var session = (sender as MenuItem).DataContext as Session;
            // Only unlocking a locked auto-session asks for confirmation; locking any session, or
            // unlocking a manual one, toggles without a prompt.
            if (session.IsLocked && session.IsAuto)
            {
                var message = "Auto-sessions are locked to retain session parameters and segment locations that are generated by the segmenter algorithm.\n\nYou can unlock the session to make manual adjustments, but this may cause unintended effects on accuracy if you use the segmenter algorithm in a model.\n\nAre you sure you want to unlock this session?";
                var response = LogManager.InfoDialogResponse("Unlock Auto Session", message);
                if (!response)
                {
                    return;
                }
            }
            // The lock flag is flipped, then Update is called on the session.
            session.IsLocked = !session.IsLocked;
            session.Update();
        }
    }
}
