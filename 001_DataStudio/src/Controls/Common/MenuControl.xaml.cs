/*
 * Event handlers for the main menu, each forwarding a click to a static support class, a child
 * window shown over the current main window, a file dialog or a browser link. Actions that change
 * or close a project or capture first await a readiness or save check and return early when it
 * yields false, so nothing is closed or replaced until that check passes. Device plugin import and
 * deletion share the same connection test and refuse to run while the selected device is connected
 * or streaming. Import also requires an active subscription. The only state involved lives in the
 * support classes' static models, read here and never stored by the control.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataStudio.BusinessAccess;
using DataStudio.Common.Extractors;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture;
using DataStudio.Properties;
using DataStudio.Support;
using DataStudio.Views.CaptureConfiguration;
using DataStudio.Views.Common;
using DataStudio.Views.Export;
using DataStudio.Views.LabelExplorer;
using DataStudio.Views.Project;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Win32;
using static DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.
    GenericSimpleDevicePluginHelper;

namespace DataStudio.Controls.Common
{
    /// <summary>
    /// Interaction logic for MenuControl.xaml
    /// </summary>
    public partial class MenuControl : UserControl
    {
        public MenuControl()
        {
            // Loads the XAML markup, which attaches the menu items to the Click handlers below by
            // name, so a renamed handler must be renamed in the markup as well.
            InitializeComponent();
        }

        private async void NewProject_Click(object sender, RoutedEventArgs e)
        {
            // The phrase passed in describes the pending action; a false result means the current
            // project is not ready to be left, and no new-project window opens.
            var status = await LabelExplorerSupport.IsReloadProjectReady("change projects");

            if (!status)
            {
                return;
            }

            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new NewProjectWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        /// <summary>
        ///     Open project.
        /// </summary>
        /// <param name="sender">Object raising event.</param>
        /// <param name="e">Routed event arguments.</param>
        private async void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            // Same call as the project management item below except for the boolean argument,
            // which is true here.
            await ProjectSelectSupport.OpenProjectWindow(true);
        }

        /// <summary>
        ///     Save the project changes.
        /// </summary>
        /// <param name="sender">Object raising event.</param>
        /// <param name="e">Routed event arguments.</param>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            // Whatever confirmation or failure handling saving needs happens inside SaveChanges;
            // this handler adds none.
            await LabelExplorerSupport.SaveChanges();
        }

        /// <summary>
        ///     Close project.
        /// </summary>
        /// <param name="sender">Object raising event.</param>
        /// <param name="e">Routed event arguments.</param>
        private async void CloseProjectMenu_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same readiness check and phrase as the new-project item, so both paths
            // guard unsaved work alike.
            var status = await LabelExplorerSupport.IsReloadProjectReady("change projects");
            if (!status)
            {
                return;
            }

            // The project is closed before the window switches to the main view, so that view
            // never shows the closed project's data.
            await MainWindowSupport.CloseProject();
            await MainWindowSupport.ChangeWindow(ApplicationWindow.Main);
        }

        private async void MenuCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new CheckUpdateWindow(runCheck: true), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        /// <summary>
        ///     Close current label file.
        /// </summary>
        /// <param name="sender">Object raising event.</param>
        /// <param name="e">Routed event arguments.</param>
        private async void MenuItemCloseFile_Click(object sender, RoutedEventArgs e)
        {
            // With no capture open there is nothing to close, and the save check is skipped
            // entirely.
            if (!LabelExplorerSupport.Model.IsCaptureOpen)
            {
                return;
            }

            // Only a true result lets the capture close; false keeps the capture open and
            // unchanged.
            var status = await LabelExplorerSupport.CheckSave("", true);

            if (!status)
            {
                return;
            }

            MainWindowSupport.CloseCapture();
        }

        /// <summary>
        ///     Open subscription page in the browser.
        /// </summary>
        /// <param name="sender">Object raising event.</param>
        /// <param name="e">Routed event arguments.</param>
        private void MenuMySubscription_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fixed web page; nothing in the application state is read or changed.
            HyperLinkHelper.OpenHyperlink("https://www.vendor.example/plans/");
        }

        /// <summary>
        ///     Import CSV files.
        /// </summary>
        /// <param name="sender">Object raising event.</param>
        /// <param name="e">Routed event arguments.</param>
        private async void MenuItemImportCsvFiles_Click(object sender, RoutedEventArgs e)
        {
            // The three file imports share one entry point and differ only in the file type, which
            // decides what SelectFiles looks for.
            await ImportSupport.SelectFiles(FileType.Csv);
        }

        /// <summary>
        ///     Import WAV files.
        /// </summary>
        /// <param name="sender">Object raising event.</param>
        /// <param name="e">Routed event arguments.</param>
        private async void MenuItemImportWavFiles_Click(object sender, RoutedEventArgs e)
        {
            await ImportSupport.SelectFiles(FileType.Wav);
        }

        /// <summary>
        ///     Import project files.
        /// </summary>
        /// <param name="sender">Object raising event.</param>
        /// <param name="e">Routed event arguments.</param>
        private async void MenuItemImportQlsmFiles_Click(object sender, RoutedEventArgs e)
        {
            await ImportSupport.SelectFiles(FileType.Qlsm);
        }

        /// <summary>
        ///     Import DAI files.
        /// </summary>
        /// <param name="sender">Object raising event.</param>
        /// <param name="e">Routed event arguments.</param>
        private async void MenuItemImportFromDai_Click(object sender, RoutedEventArgs e)
        {
            // This import goes through its own method rather than SelectFiles with a file type.
            await ImportSupport.ImportFromDai();
        }

        /// <summary>
        ///     Open project properties page.
        /// </summary>
        /// <param name="sender">Object raising event.</param>
        /// <param name="e">Routed event arguments.</param>
        private async void MenuItemProjectProperties_Click(object sender, RoutedEventArgs e)
        {
            // Opens the properties window with the fixed arguments 0 and null; the window itself
            // is built by the project properties model, not by this control.
            await MainWindowSupport.Model.ProjectPropertiesModel.OpenProjectPropertiesWindow(0, null);
        }

        /// <summary>
        ///     Open keyboard shortcut window.
        /// </summary>
        /// <param name="sender">Object raising event.</param>
        /// <param name="e">Routed event arguments.</param>
        private async void MenuKeyboardShortcut_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new KeyboardShortcutWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        /// <summary>
        ///     Open the project export window.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void MenuItemExportProject_Click(object sender, RoutedEventArgs e)
        {
            // ToList copies the project's capture infos into a new list at click time, so the
            // export window gets a snapshot rather than the live collection.
            await ChildWindowManager.ShowChildWindowAsync(
                MainWindowSupport.CurrentWindow,
                new ExportFormatWindow(ProjectExplorerSupport.Model.CaptureFileInfos.ToList()),
                ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        /// <summary>
        ///     Document menu click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void MenuDocumentation_Click(object sender, RoutedEventArgs e)
        {
            HyperLinkHelper.OpenHyperlink("https://www.vendor.example/documentation/");
        }

        /// <summary>
        ///     Handles the Click event of the MenuItem_ReleaseNotes control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void MenuItem_ReleaseNotes_Click(object sender, RoutedEventArgs e)
        {
            HyperLinkHelper.OpenHyperlink(
                "https://www.vendor.example/documentation/data-studio/release-notes.html");
        }

        private async void MenuItemFindSegmentByUuid_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new FindSegmentByUuidWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void MenuItemFindCaptureByUuid_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new FindCaptureByUuidWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void MenuImportDevicePlugin_Click(object sender, RoutedEventArgs e)
        {
            // The subscription is checked first, so an unsubscribed user gets this message even
            // while a device is connected.
            if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
            {
                LogManager.InfoToast(
                    $"Must have an active subscription to import device plugins");
                return;
            }
            var deviceModel = CaptureDataSupport.Model.SelectedDeviceModel;
            // Connected means a device model is selected, it holds a device, and that device is
            // either receiving sensor data or connected. For example, a selected model with no
            // device gives false, and import goes on.
            var checkConnected = deviceModel != null && deviceModel.Device != null
                && (deviceModel.IsReceivingSensorData || deviceModel.IsConnected);

            if (checkConnected)
            {
                LogManager.InfoToast(
                    "Disconnect from the current device to import new device plugins");
                return;
            }
            // One file only, limited by the plugin file filter from resources.
            var openFileDialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = Properties.Resources.FilterSsfFile
            };

            // ShowDialog returns a nullable bool, so cancel and close both fail this check and end
            // the handler silently.
            if (openFileDialog.ShowDialog() == true)
            {
                // A null result marks a file that could not be parsed and leads to the error
                // dialog below.
                var plugin = DevicePluginSupport.ParseSsfFile(openFileDialog.FileName);

                if (plugin == null)
                {
                    LogManager.ErrorDialogEventLog(
                        "Error Importing File",
                        "The device plugin could not be imported");
                }
                else
                {
                    // The user setting chooses the path: when enabled, the protocol is picked in a
                    // separate window that gets the parsed plugin; otherwise the plugin is saved
                    // at once with the generic simple device map.
                    if (Settings.Default.UserSettings.EnableMqttSnImport)
                    {
                        await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                            new SelectProtocolWindow(plugin), ChildWindowManager.OverlayFillBehavior.FullWindow);
                    }
                    else
                    {
                        // PROTOCOL_UUID comes from the statically imported generic simple device
                        // helper. FirstOrDefault yields null when no map has that protocol, and
                        // the result is passed to SavePlugin unchanged.
                        var genericSimpleDeviceSensorMap = DevicePluginSupport.Model.SensorProtocolMapList.
                            FirstOrDefault(map => map.ProtocolUuid.Equals(PROTOCOL_UUID));
                        var imported = DevicePluginSupport.SavePlugin(plugin, genericSimpleDeviceSensorMap);
                        // A success message appears only when SavePlugin returns true; a false
                        // result adds no message here.
                        if (imported)
                            LogManager.SuccessToast($"Device plugin '{plugin.DeviceName}' imported");
                    }
                }
            }
        }

        private async void MenuDeleteDevicePlugins_Click(object sender, RoutedEventArgs e)
        {
            var deviceModel = CaptureDataSupport.Model.SelectedDeviceModel;
            // Same connection test as the import handler, so both refuse while a device is
            // connected or streaming.
            var checkConnected = deviceModel != null && deviceModel.Device != null
                && (deviceModel.IsReceivingSensorData || deviceModel.IsConnected);

            if (checkConnected)
            {
                LogManager.InfoToast(
                    "Disconnect from the current device to delete device plugins");
                return;
            }
            else
            {
                // The delete window is opened only after the test passes; the plugins to delete
                // are chosen in that window.
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                    new DeletePluginWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }
        }

        private void MenuItem_ImportKnowledgePack_Click(object sender, RoutedEventArgs e)
        {
            ImportKnowledgePackSupport.OpenImportKnowledgePackWindow();
        }

        private void MenuItem_OpenProjectInAnalyticsStudio_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional gives null both when no project is open and when the open
            // project has no Uuid, and both cases get the same message.
            var uuidProject = ProjectExplorerSupport.Model.CurrentProject?.Uuid;
            if (uuidProject == null)
            {
                LogManager.InfoToast($"Current project has not been connected to the cloud");
                return;
            }

            var msg = "This will open the Analyics Studio in a new browser window." +
                      "\n\nDo you want to continue?";

            // Nothing opens unless the user answers Yes; No or closing the box leaves the handler
            // with no effect.
            var result = System.Windows.MessageBox.Show(msg, "Analytics Studio",
                MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (result == MessageBoxResult.Yes)
            {
                var url = $"https://{Properties.Resources.UrlAnalyticsStudio}/summary/{uuidProject}/";
                HyperLinkHelper.OpenHyperlink(url);
            }
        }

        private async void MenuItem_Settings_Click(object sender, RoutedEventArgs e)
        {
            // The current project is passed as read, together with the tab to open first.
            var project = ProjectExplorerSupport.Model.CurrentProject;
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new SettingsWindow(project, SettingsWindowTab.LabelExplorer),
                ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void MenuItemDiscard_Click(object sender, RoutedEventArgs e)
        {
            // Any confirmation before discarding is handled by DiscardAllChanges.
            await LabelExplorerSupport.DiscardAllChanges();
        }

        private async void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new AboutWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void MenuLogWindow_Click(object sender, RoutedEventArgs e)
        {
            // The log window is opened through the log manager's model rather than as a child
            // window here.
            LogManager.Model.OpenEventLogWindow();
        }

        private async void MenuItem_RecentProject_Click(object sender, RoutedEventArgs e)
        {
            // Each recent-project item takes its project from its DataContext; when that is not a
            // ProjectSummary, the cast gives null and the click does nothing.
            var projectSummary = (sender as MenuItem).DataContext as ProjectSummary;
            if (projectSummary == null)
            {
                return;
            }

            await ProjectSelectSupport.OpenRecentProject(projectSummary);
        }

        private async void MenuItem_ProjectManagement_Click(object sender, RoutedEventArgs e)
        {
            // Differs from the open-project item only in passing false.
            await ProjectSelectSupport.OpenProjectWindow(false);
        }

        private void MenuItemExportWavToCsv_Click(object sender, RoutedEventArgs e)
        {
            // Export needs a current file, because its local path decides both the source audio
            // and the dialog defaults.
            if (LabelExplorerSupport.Model.CurrentFileInfo == null)
            {
                return;
            }

            // Create SaveFileDialog 
            var dlg = new SaveFileDialog
            {
                DefaultExt = Properties.Resources.ExtensionCsv,
                InitialDirectory = Path.GetDirectoryName(LabelExplorerSupport.Model.CurrentFileInfo.LocalFilePath),
                FileName = Path.GetFileNameWithoutExtension(LabelExplorerSupport.Model.CurrentFileInfo.LocalFilePath),
                Filter = Properties.Resources.FilterCsvFile,
                Title = Properties.Resources.SaveLabelTitle
            };

            var result = dlg.ShowDialog();
            // A nullable true means the user confirmed a target path; cancel gives false or null
            // and skips the export.
            if (result == true)
            {
                // Converts the current audio file into a CSV at the chosen path; a null result
                // ends the handler without the success message.
                var data = ProjectExplorerSupport.CreateCSVFileFromAudioFile(
                        LabelExplorerSupport.Model.CurrentFileInfo.LocalFilePath, dlg.FileName);
                if (data == null)
                {
                    return;
                }

                LogManager.SuccessToast($"CSV file saved");
            }
        }
        private void MenuItemGettingStarted_Click(object sender, RoutedEventArgs e)
        {
            // Opens the getting-started guide in the browser; no state is touched.
            HyperLinkHelper.OpenHyperlink(
                "https://www.vendor.example/documentation/guides/getting-started/overview.html");
        }

        private async void MenuItemViewAccount_Click(object sender, RoutedEventArgs e)
        {
            // Account details are shown in a child window over the current main window.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new AccountWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void MenuItemSignOut_Click(object sender, RoutedEventArgs e)
        {
            // Sign-out and sign-in below are handled entirely by MainWindowSupport; this control
            // adds no checks before either.
            await MainWindowSupport.SignOut();
        }

        private async void MenuItemSignIn_Click(object sender, RoutedEventArgs e)
        {
            await MainWindowSupport.SignIn();
        }
    }
}
