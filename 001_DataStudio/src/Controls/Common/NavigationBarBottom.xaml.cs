/*
 * Code-behind for a bottom status bar whose click handlers pass user actions to static support
 * classes. Those actions are signing in and out, toggling cloud sync, opening the account window,
 * event log and context menus, and changing the device connection or recording view. The handlers
 * keep no state of their own; they read and change the shared MainWindowSupport.Model and
 * CaptureDataSupport.Model. Only the cloud sync handler has real branching, and only that handler
 * writes user settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using DataStudio.Views.Common;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Controls.Common
{
    public partial class NavigationBarBottom : UserControl
    {
        public NavigationBarBottom()
        {
            InitializeComponent();
        }

        #region Hyperlink Events
        private async void MenuItemSignOut_Click(object sender, RoutedEventArgs e)
        {
            await MainWindowSupport.SignOut();
        }
        private async void HyperLinkProjectServerState_Click(object sender, RoutedEventArgs e)
        {
            // A false IsSyncProject sends the click down the path that brings the project online;
            // otherwise the user is offered to disable cloud sync.
            if (!MainWindowSupport.Model.ConnectModel.IsSyncProject)
            {
                // The text is passed to the readiness prompt; a false result leaves the handler
                // before the settings are written, so the stored flag is not touched.
                if (!await LabelExplorerSupport.IsReloadProjectReady("sync with the cloud"))
                {
                    return;
                }
                else
                {
                    // When already connected, the online check runs at once with true; otherwise
                    // the user signs in first and the check runs with false.
                    if (MainWindowSupport.Model.ConnectModel.Connected)
                    {
                        await ProjectExplorerSupport.CheckProjectOnline(true);
                    }
                    else
                    {
                        // As an Action this lambda is async void, so whatever runs it can start
                        // the online check but cannot await it.
                        Action successAction = async () =>
                        {
                            await ProjectExplorerSupport.CheckProjectOnline(false);
                        };
                        await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SignInWindow(successAction), ChildWindowManager.OverlayFillBehavior.WindowContent);
                    }
                }
            }
            else
            {
                // The recording check is skipped when the project can be edited offline or the app
                // is in Label mode, and those cases go straight to the confirmation.
                if (!MainWindowSupport.Model.ConnectModel.CanEditOffline && 
                    MainWindowSupport.Model.CurrentMode != DataStudio.Common.Utilities.Enumerations.ApplicationMode.Label)
                {
                    if (await CaptureDataSupport.Model.GetIsRecordingStatus())
                    {
                        string message = "You are currently recording sensor data from a device. In order to disable cloud sync you must stop the current recording."
                            + "\n" + "\n" + "Do you want to stop the current recording now?";
                        await CaptureDataSupport.StopRecordingPrompt(message);
                        // This path returns whatever the user answers, so sync stays on and the
                        // user must click again to disable it; settings are not saved here.
                        return;
                    }
                }

                string msg = "Are you sure you want to disable cloud sync?" + "\n" + "\n" + "Data added offline will be saved to your local disk and will automatically sync to the cloud the next time you sign in.";
                var result = MessageBox.Show(msg, "Cloud Sync", MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes)
                {
                    // The model flag is cleared before DisableCloudSync is awaited.
                    MainWindowSupport.Model.ConnectModel.IsProjectSyncEnabled = false;
                    await MainWindowSupport.Model.ConnectModel.DisableCloudSync();
                    LogManager.SuccessToast("Cloud sync disabled");
                }
            }

            // Runs after the enable path and after a Yes or No on the disable prompt; the stored
            // value is the inverse of IsProjectSyncEnabled as it stands when this line runs.
            Properties.Settings.Default.UserSettings.IsCloudSyncDisabled = !MainWindowSupport.Model.ConnectModel.IsProjectSyncEnabled;
            Properties.Settings.Default.Save();
        }
        private async void HyperLinkUsername_Click(object sender, RoutedEventArgs e)
        {
            // Signed in, the username opens its context menu above the bar; signed out, it starts
            // sign-in instead.
            if (MainWindowSupport.Model.ConnectModel.Connected)
            {
                // The menu is opened on the hyperlink's parent element, and the cast assumes the
                // sender is a Hyperlink.
                DependencyObject buttonParent = (sender as Hyperlink).Parent;
                ContextMenuHelper.OpenContextMenu(buttonParent, PlacementMode.Top);
            }
            else
            {
                await MainWindowSupport.SignIn();
            }
        }
        private async void ButtonChangePrimarySession_Click(object sender, RoutedEventArgs e)
        {
            // Opens the primary session picker with true, tagged with the ProjectExplorer origin.
            await LabelExplorerSupport.ChangePrimarySession(true, DataStudio.Common.Utilities.Enumerations.WindowOrigin.ProjectExplorer);
        }
        private void HyperLinkViewEventLog_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Model.OpenEventLogWindow();
        }
        #endregion Hyperlink Events

        #region Menu Item Events
        private async void MenuItemAccountDetails_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new AccountWindow(), ChildWindowManager.OverlayFillBehavior.WindowContent);
        }

        private void HyperLinkDeviceStatus_Click(object sender, RoutedEventArgs e)
        {
            DependencyObject buttonParent = (sender as Hyperlink).Parent;
            ContextMenuHelper.OpenContextMenu(buttonParent, PlacementMode.Top);
        }

        private async void MenuItemConnect_Click(object sender, RoutedEventArgs e)
        {
            await CaptureDataSupport.Model.ChangeDeviceConnection();
        }

        private async void MenuItemConnectionSettings_Click(object sender, RoutedEventArgs e)
        {
            // The finally block sets Cursor back to null even if a call throws, so the control
            // goes back to its inherited cursor.
            Cursor = Cursors.Wait;
            try
            {
                // During a recording the view first switches to the current recording mode, and
                // only then does the settings change run.
                if (await CaptureDataSupport.Model.GetIsRecordingStatus())
                {
                    await CaptureDataSupport.ChangeToCurrentRecordingMode();
                }

                await CaptureDataSupport.ChangeConnectionSettings();
            }
            finally
            {
                Cursor = null;
            }
        }

        private async void MenuItemView_Click(object sender, RoutedEventArgs e)
        {
            await CaptureDataSupport.ChangeToCurrentRecordingMode();
        }
        #endregion Menu Item Events
    }
}
