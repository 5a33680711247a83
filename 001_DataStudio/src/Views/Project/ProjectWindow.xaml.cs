/*
 * Runs the start-up project screen. The constructor registers this window in the shared
 * MainWindowSupport state and creates the label data window once. The Loaded handler then runs
 * LoadConnectModel, which tries a remembered access token through Login before falling back to the
 * sign-in child window. The recent project list comes from ProjectSelectSupport, and the tree view
 * and menu handlers open, remove, refresh or clear its entries. The isLoading flag stops two opens
 * from overlapping, and closing this window shuts down the whole application.
 */
using System;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.Connection;
using DataStudio.Support;
using DataStudio.Views.Common;
using DataStudio.Views.LabelExplorer;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using Newtonsoft.Json;

namespace DataStudio.Views.Project
{
    public partial class ProjectWindow
    {
        /// <summary>
        /// Set while OpenRecentProject is awaited so that further selections in the recent tree are
        /// ignored until it ends. It is reset in a finally block, so a failed open does not leave
        /// the list blocked.
        /// </summary>
        private bool isLoading;

        public ProjectWindow()
        {
            InitializeComponent();
            // Dialogs are shown over MainWindowSupport.CurrentWindow, so it must point to this
            // window before Loaded runs LoadConnectModel.
            MainWindowSupport.ProjectWindow = this;
            MainWindowSupport.CurrentWindow = this;
            MainWindowSupport.Model.CurrentApplicationWindow = ApplicationWindow.Main;

            // The label data window and its two segment explorer sessions are built only for the
            // first ProjectWindow created. Any later instance reuses the window already stored.
            if (MainWindowSupport.LabelModeWindow == null)
            {
                MainWindowSupport.LabelModeWindow = new LabelDataWindow();
                LabelExplorerSupport.ModelPrimarySession.Initialize(MainWindowSupport.LabelModeWindow.SegmentExplorerControl);
                LabelExplorerSupport.ModelSecondarySession.Initialize(MainWindowSupport.LabelModeWindow.SecondarySegmentExplorerControl);
            }

            MainWindowSupport.LoadNotifier();
        }

        private async void Connect_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles. When disconnected it opens the sign-in child window over the
            // full window; otherwise it closes the connection.
            if (!MainWindowSupport.Model.ConnectModel.Connected)
            {
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SignInWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }
            else
            {
                MainWindowSupport.Model.ConnectModel.CloseConnection();
            }
        }

        /// <summary>
        /// Loads the connect model.
        /// </summary>
        public async Task LoadConnectModel()
        {
            // The date check and the offline subscription load run before any sign-in attempt. A
            // saved token is tried only when RememberMe is on and the proxy does not use
            // credentials; in every other case the sign-in window is shown directly.
            MainWindowSupport.CheckSystemDateValid();

            MainWindowSupport.LoadSubscriptionOffline();

            var userSettings = Properties.Settings.Default.UserSettings;

            if (userSettings.RememberMe && !userSettings.ProxyUsesCredentials)
            {
                // Load access token
                OauthAccessToken accessToken = null;
                try
                {
                    // The token is unprotected from a file, decoded as ASCII and parsed as JSON.
                    // Any failure in these steps leaves accessToken null, so no sign-in is
                    // attempted with it.
                    var rawBytes = Encryption.Unprotect("jv.phx");
                    accessToken = JsonConvert.DeserializeObject<OauthAccessToken>(Encoding.ASCII.GetString(rawBytes));
                }
                catch (Exception)
                {
                    // The file is corrupted, skip it
                }

                if (accessToken != null)
                {
                    await Login(accessToken);
                }

                // The connection state is checked here, not Login's result, so a missing, rejected
                // or failed token still ends at the sign-in window. Only a live connection leads
                // to the version check.
                if (!MainWindowSupport.Model.ConnectModel.Connected)
                {
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SignInWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
                }
                else
                {
                    MainWindowSupport.Model.ConnectModel.CheckLatestVersion();
                }
            }
            else
            {
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SignInWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }

            // This runs after both branches, so the sync setting is applied whether or not sign-in
            // succeeded.
            MainWindowSupport.Model.ConnectModel.IsProjectSyncEnabled = !userSettings.IsCloudSyncDisabled;

            LogManager.ServerLog(LogLevel.INFO,
                "Data Studio started - Version " + Assembly.GetEntryAssembly().GetName().Version,
                LogTag.Launch, "");
        }

        private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadConnectModel();

            if (!MainWindowSupport.Model.ConnectModel.Connected)
            {
                // Since the user could be offline, load recent projects
                // If connected to server, recent projects already loaded
                ProjectSelectSupport.LoadRecentProjects();
            }
        }

        /// <summary>
        /// Logins the specified access token.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        public static async Task<bool> Login(OauthAccessToken accessToken)
        {
            // A progress dialog that cannot be cancelled covers CurrentWindow for the whole
            // attempt. It is closed only after the background work finishes, whatever the outcome.
            var controller = await DialogManager.ShowProgressAsync(MainWindowSupport.CurrentWindow, "Please Wait", "Signing in...", false);
            controller.SetCancelable(false);

            // Connect runs on a thread-pool thread so the UI stays responsive. Exceptions are
            // caught inside the lambda and reported as toasts, so none reach the caller.
            // RefreshConnection runs whether or not results.Success is set.
            await Task.Run(() =>
            {
                try
                {
                    var uriString = Properties.Settings.Default.UserSettings.ServerAddress;
                    var results = MainWindowSupport.Model.ConnectModel.Connection.Connect(uriString, accessToken);

                    MainWindowSupport.Model.ConnectModel.RefreshConnection();

                    if (results.Success)
                    {
                        LogManager.SuccessToast("Signed in");
                        MainWindowSupport.RefreshSystemState();
                    }
                }
                catch (UriFormatException e)
                {
                    // For a malformed server address in the user settings, the exception message
                    // is shown to the user. Any other error gets a generic toast and is sent to
                    // the server log.
                    LogManager.ErrorToast("Could not sign in. " + e.Message);
                }
                catch (Exception e)
                {
                    LogManager.ErrorToast("Could not sign in");
                    LogManager.ServerLog("OauthAccess", e);
                }
            });

            await controller.CloseAsync();
            // Every path returns true, so whether sign-in succeeded has to be read from
            // ConnectModel.Connected.
            return true;
        }

        private async void Button_OpenProject_Click(object sender, RoutedEventArgs e)
        {
            await ProjectSelectSupport.OpenProjectWindow(true);
        }

        private async void RecentFilesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Get the tree view item
            var treeView = sender as TreeView;
            // When no TreeViewItem container exists for the selected item, the lookup gives null
            // and the handler does nothing.
            var item = RecentFilesTreeView.ItemContainerGenerator.ContainerFromItem(treeView.SelectedItem) as TreeViewItem;
            if (item == null)
            {
                return;
            }
            var projectSummary = treeView.SelectedItem as ProjectSummary;

            // Return if no project selected
            if (projectSummary == null)
            {
                return;
            }

            // Remove item selection to prevent it from staying highlighted
            item.IsSelected = false;

            // If already loading, return
            if (isLoading)
            {
                return;
            }

            // Deselection happens before this check. Clicking another project while one is opening
            // therefore clears its highlight but otherwise has no effect.
            isLoading = true;
            try
            {
                await ProjectSelectSupport.OpenRecentProject(projectSummary);
            }
            finally
            {
                isLoading = false;
            }
        }

        private void RemoveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext is the ProjectSummary of the row the context menu
            // belongs to. Any other context is ignored.
            var context = (sender as MenuItem).DataContext as ProjectSummary;
            if (context == null)
            {
                return;
            }

            ProjectSelectSupport.RemoveRecentProject(context);
        }

        private async void NewProjectButton_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new NewProjectWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void Button_ImportProject_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SelectProjectFileWindow(true), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void ProjectWindow_Closed(object sender, EventArgs e)
        {
            // Close all windows
            System.Windows.Application.Current.Shutdown();
        }

        private void MenuOpenInExplorer_OnClick(object sender, RoutedEventArgs e)
        {
            var context = (sender as MenuItem).DataContext as ProjectSummary;
            if (context == null)
            {
                return;
            }

            // Opens the local project folder recorded in the summary's DTO.
            FileOperations.OpenInExplorer(context.ProjectSummaryDto.LocalProjectPath);
        }

        private void MenuItem_RefreshRecentProjects_Click(object sender, RoutedEventArgs e)
        {
            // The server refresh happens only when connected, while the local reload below runs in
            // both cases.
            if (MainWindowSupport.Model.ConnectModel.Connected)
            {
                // Refresh recent projects from server
                MainWindowSupport.Model.ConnectModel.RefreshProjects();
            }

            // Reload recent projects to pick up local file changes (new project or renamed project)
            ProjectSelectSupport.LoadRecentProjects();
        }

        private void MenuItem_ClearAllRecentProjects_Click(object sender, RoutedEventArgs e)
        {
            // The list is cleared only after a Yes answer, and the emptied list is saved at once
            // through SaveRecentProjects.
            var message = "This will clear all recent projects.\n\nDo you want to continue?";
            var result = MessageBox.Show(message, "Clear Recent Projects",
                MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

            if (result == MessageBoxResult.Yes)
            {
                ProjectSelectSupport.Model.RecentProjects.Clear();
                ProjectSelectSupport.SaveRecentProjects();
            }
        }
    }
}
