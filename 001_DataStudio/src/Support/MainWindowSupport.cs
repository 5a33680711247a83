/*
 * Coordinates the application's shared UI state through one static class. It switches between the
 * two top-level windows and between the capture, label and test-model modes, clears the
 * project-related models when a project closes, and validates a locally stored, protected
 * subscription record for offline use. The methods read and write the static Model and
 * CurrentWindow, and most helpers dereference CurrentWindow, so ChangeWindow does nothing until
 * that field is set. ChangeWindow calls ChangeMode and LoadNotifier so that the mode and the toast
 * parent follow each window switch, and UpdateCredentials runs connection close, CloseProject and
 * ChangeWindow in turn before showing sign-in. The subscription checks record their outcome in
 * Model.ConnectModel.SystemState, and the temporary record is consulted when the stored one is
 * absent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MahApps.Metro.SimpleChildWindow;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Common.Extractors;
using BusinessAccess = DataStudio.BusinessAccess;
using DataStudio.Views.LabelExplorer;
using DataStudio.Views.CaptureConfiguration;
using ToastNotifications;
using ToastNotifications.Position;
using DataStudio.Views.Project;
using ToastNotifications.Lifetime;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using Python.Runtime;
using DataStudio.Properties;
using System.Windows.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess;
using DataStudio.DataAccess.Cloud;
using DataStudio.Models.Connection;
using Newtonsoft.Json;
using System.Text;
using DataStudio.Views.Common;
using DataStudio.Models.Common;

namespace DataStudio.Support
{
    public static class MainWindowSupport
    {
        #region Properties
        /// <summary>
        /// Shared main-window model that is created once and never replaced; CurrentMode,
        /// CurrentApplicationWindow and ConnectModel on it are read and written by most methods
        /// here.
        /// </summary>
        public static readonly Models.MainWindowModel Model = new Models.MainWindowModel();
        /// <summary>
        /// Window that child windows, flyouts, the cursor and toast notifications attach to;
        /// ChangeWindow swaps it between ProjectWindow and LabelModeWindow, and while it is still
        /// null ChangeWindow treats the application as not yet loaded.
        /// </summary>
        internal static MahApps.Metro.Controls.MetroWindow CurrentWindow;
        public static LabelDataWindow LabelModeWindow { get; set; }
        public static ProjectWindow ProjectWindow { get; set; }
        public static Notifier Notifier { get; private set; }
        /// <summary>
        /// Shared extractor instance; CloseCapture disposes it whenever a capture is closed.
        /// </summary>
        public static readonly SensorExtract Extractor = new SensorExtract();
        #endregion

        /// <summary>
        /// Rebuilds the toast notifier so that toasts are anchored to whichever window is current;
        /// ChangeWindow calls it after each switch.
        /// </summary>
        public static void LoadNotifier()
        {
            // The previous notifier is disposed first, so its supervisor and open toasts are
            // released before a new one replaces it.
            if (Notifier != null)
            {
                Notifier.Dispose();
                Notifier = null;
            }
            Notifier =
            new Notifier(cfg =>
            {
                // Falls back to the application's main window when CurrentWindow is not yet set,
                // and places toasts 10 pixels in from the bottom-right corner.
                cfg.PositionProvider = new WindowPositionProvider(
                parentWindow: (
                    MainWindowSupport.CurrentWindow ?? Application.Current.MainWindow
                ),
                    corner: Corner.BottomRight,
                    offsetX: 10,
                    offsetY: 10
                );
                // Each toast closes after 5 seconds, and no more than 5 are kept at once.
                cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                    notificationLifetime: TimeSpan.FromSeconds(5),
                    maximumNotificationCount: MaximumNotificationCount.FromCount(5)
                );
                // Notifications are displayed through the application's UI dispatcher.
                cfg.Dispatcher = Application.Current.Dispatcher;
            });
        }

        /// <summary>
        /// This method change the application Mode - CaptureData, Label, TestModel
        /// </summary>
        /// <param name="applicationMode"></param>
        public static async Task ChangeMode(ApplicationMode applicationMode)
        {
            // The previous mode is captured here because the TestModel branch hands it to the
            // retry callback and because the same-mode check below needs it.
            ApplicationMode oldMode = Model.CurrentMode;

            // Same-mode requests return before any side effect, such as closing the summary or
            // disconnecting a pack.
            if (oldMode == applicationMode)
            {
                return;
            }

            // close label summary if leaving label mode
            if (oldMode == ApplicationMode.Label)
            {
                // These steps run before the new mode's checks, so the summary stays closed and
                // playback stays stopped even when the new mode later refuses the switch.
                SegmentStatisticsSupport.Model.CloseSummaryWindow();
                Model.MediaDataModel.PlayingVideo = false;
            }

            // Both statuses are read once here, before the switch, and every branch uses these
            // snapshots instead of reading them again.
            bool isKnowledgePackConnected = await CaptureDataSupport.Model.GetIsKnowledgePackConnectedStatus();
            bool isRecording = await CaptureDataSupport.Model.GetIsRecordingStatus();

             //perform some updates depending what new application Mode would be
            switch (applicationMode)
            {
                case ApplicationMode.LiveCapture:
                    {
                        // A false result from either check returns without changing CurrentMode,
                        // so the mode and the window title stay as they were.
                        bool checkUser = LabelExplorerSupport.CheckUserStatus("use Live Capture mode", true);
                        if (!checkUser)
                        {
                            return;
                        }
                        bool canUseCaptureMode = CaptureDataSupport.CanUseCaptureMode();
                        if (!canUseCaptureMode)
                        {
                            return;
                        }
                        // With a knowledge pack connected, an active recording blocks the switch;
                        // otherwise the pack is disconnected so that live capture runs without it.
                        if (isKnowledgePackConnected)
                        {
                            if (isRecording)
                            {
                                // Capturing with Knowledgepack
                                // do not allow switching modes until recording is stopped
                                string message = "You are currently recording sensor data in Test Model mode."
                                      + " In order to switch to Live Capture mode you must stop the current recording."
                                      + "\n\nDo you want to stop the current recording now?";

                                // The method returns after the prompt whatever the user answers,
                                // so the user must request the mode again once recording has
                                // stopped.
                                await CaptureDataSupport.StopRecordingPrompt(message);

                                return;
                            }
                            else
                            {
                                CaptureDataSupport.DisconnectFromKnowledgePack();
                            }
                        }

                        // check camera status
                        WebcamSupport.CheckCameraStatus();

                        // check the project's data collectioon configuration first and foremost
                        IEnumerable<BusinessAccess.CaptureConfiguration> configurations = CaptureDataSupport.Model.DataCollectionConfigurations;
                        // With no data collection configuration in the project, the user is asked
                        // to pick one; the mode still switches after that child window closes.
                        int configurationCount = configurations.Count();
                        if (configurationCount == 0)
                        {
                            await CurrentWindow.ShowChildWindowAsync(new SelectCaptureConfigurationWindow(WindowOriginSensorConfiguration.DataCollection));
                        }                                               
                        break;
                    }
                case ApplicationMode.Label:
                    {
                        // Do not allow the disconnection of the KnowledgePack if cloud capture is running
                        if (!isRecording)
                        {
                            // The knowledge pack is disconnected only when nothing is recording;
                            // with a recording running the pack stays connected and Label mode is
                            // entered anyway.
                            CaptureDataSupport.DisconnectFromKnowledgePack();
                        }
                        break;
                    }
                case ApplicationMode.TestModel:
                    {
                        // The same user and capture-mode gates as Live Capture apply here; failing
                        // either leaves the current mode unchanged.
                        bool checkUser = LabelExplorerSupport.CheckUserStatus("use Test Model mode", true);
                        if (!checkUser)
                        {
                            return;
                        }
                        bool canUseCaptureMode = CaptureDataSupport.CanUseCaptureMode();
                        if (!canUseCaptureMode)
                        {
                            return;
                        }

                        // The knowledge pack selector calls this when it is cancelled, while this
                        // call still awaits it. CurrentMode then still holds the earlier mode, so
                        // the request returns as a same-mode call.
                        System.Action retry = async () =>
                        {
                            // The lambda captures oldMode, so the retry always targets the mode
                            // that was active when this call started.
                            await MainWindowSupport.ChangeMode(oldMode);
                        };

                        // already connected to a device
                        if (CaptureDataSupport.Model.IsDeviceConnected && !isKnowledgePackConnected)
                        {
                            if (isRecording)
                            {
                                // Capturing without Knowledgepack
                                // do not allow switching modes until recording is stopped
                                string message = "You are currently recording sensor data in Live Capture mode."
                                     + " In order to switch to Test Model mode you must stop the current recording."
                                     + "\n\nDo you want to stop the current recording now?";

                                await CaptureDataSupport.StopRecordingPrompt(message);

                                return;
                            }

                            bool setupKpk = await CaptureDataSupport.CheckKnowledgePackSetup(retry);
                            if (setupKpk)
                            {
                                CaptureDataSupport.ConnectToKnowledgePack();
                            }
                        }
                        else
                        {
                            // The selector opens only when no pack is chosen yet, so it always
                            // receives null; with a pack already selected the mode switches
                            // without prompting.
                            var selectedKnowledgePack = CaptureDataSupport.Model.SelectedKnowledgePack;
                            if (selectedKnowledgePack == null)
                            {
                                await CurrentWindow.ShowChildWindowAsync(new SelectKnowledgePackWindow(selectedKnowledgePack, WindowOrigin.CaptureModeKnowledgePack, retry));
                            }
                        }

                        break;
                    }
            }
            // Reached only through a break; every early return above skips both the mode
            // assignment and the title refresh.
            Model.CurrentMode = applicationMode;
            Model.RefreshLabelWindowTitle();
        }

        /// <summary>
        /// Switches the visible top-level window, makes it the new CurrentWindow, and keeps the
        /// mode and the notifier in step with it.
        /// </summary>
        public static async Task ChangeWindow(ApplicationWindow applicationWindow)
        {
            // did not finish loading yet
            if (CurrentWindow is null)
            {
                return;
            }

            // Re-selecting the current window returns before the event log is closed.
            if (applicationWindow == Model.CurrentApplicationWindow)
            {
                return;
            }

            // The event log window is closed on every real switch, before the windows change.
            LogManager.Model.CloseEventLogWindow();

            switch (applicationWindow)
            {
                // ApplicationWindow.Main makes ProjectWindow the current window and hides
                // LabelModeWindow; ApplicationWindow.Project does the opposite and also forces
                // Label mode. Any other value skips both cases but still runs the steps after the
                // switch.
                case ApplicationWindow.Main:
                    {
                        //close the other window
                        CurrentWindow = ProjectWindow;
                        LabelModeWindow.Hide();
                        break;
                    }
                case ApplicationWindow.Project:
                    {
                        //close the other window
                        CurrentWindow = LabelModeWindow;
                        // Label mode is entered before ProjectWindow is hidden; ChangeMode returns
                        // at once if the mode is already Label.
                        await ChangeMode(ApplicationMode.Label);
                        ProjectWindow.Hide();
                        break;
                    }
            }

            // Recorded only after the switch has finished, so an exception thrown by ChangeMode
            // leaves the previous window value in place.
            Model.CurrentApplicationWindow = applicationWindow;

            //re-intialize notifier with new window as parent
            LoadNotifier();
            // Shows whichever window CurrentWindow now holds; for a value outside both cases that
            // is the unchanged previous window.
            CurrentWindow.Show();
        }

        /// <summary>
        /// Used to toggle flyout
        /// </summary>
        /// <param name="flyoutIndex">index of flyout as declared in the FlyoutIndexes enumaration </param>
        /// <returns></returns>
        public static bool ToggleFlyout(FlyoutIndexes flyoutIndex)
        {
            // A call with only the index binds to this overload rather than to the one with the
            // optional parameter, and it forwards null so that the flyout toggles.
            return ToggleFlyout(flyoutIndex, null);
        }
        /// <summary>
        /// Used to toggle flyout
        /// </summary>
        /// <param name="flyoutIndex">index of flyout as declared in the FlyoutIndexes enumaration </param>
        /// <param name="isOpen">if set forces the flyout to be open or closed as apposed to just toggling it</param>
        /// <returns></returns>
        public static bool ToggleFlyout(FlyoutIndexes flyoutIndex, bool? isOpen = null)
        {
            // Returns false without touching any flyout when no WPF application is running.
            if (Application.Current == null)
                return false;

            // The enum value is used as a position in CurrentWindow.Flyouts.Items, so the enum
            // order must match the order in which the window declares its flyouts; an item that is
            // not a Flyout yields false.
            MahApps.Metro.Controls.Flyout flyout = CurrentWindow.Flyouts.Items[(int)flyoutIndex] as MahApps.Metro.Controls.Flyout;
            if (flyout == null)
                return false;

            // Example: isOpen = true opens a closed flyout and leaves an open one open, while null
            // flips the current state; true is returned whenever a flyout was found, whether or
            // not its state changed.
            if (isOpen != null)
                flyout.IsOpen = (bool)isOpen;
            else
            {
                flyout.IsOpen = !flyout.IsOpen;
            }
            return true;
        }

        #region Project Operations
        /// <summary>
        /// Tears down the open project: it disconnects the capture objects, waits for pending label
        /// work, clears the shared models and finally shuts down the Python engine.
        /// </summary>
        public static async Task CloseProject()
        {
            // Capture objects are disconnected before the wait cursor appears.
            await CaptureDataSupport.Model.DisconnectFromCaptureObjects();

            SetCursor(Cursors.Wait);
            // Wait for label operations to complete
            LabelExplorerSupport.ModelPrimarySession.WaitForLabelDistributionTask();
            LabelExplorerSupport.ModelSecondarySession.WaitForLabelDistributionTask();

            try
            {
                // The camera is turned off only when it is connected.
                if (WebcamSupport.Model.IsCameraConnected)
                {
                    await WebcamSupport.CameraOff();
                }
                CaptureDataSupport.Model.SelectedKnowledgePack = null;
                CaptureDataSupport.Model.SelectedDeviceModel = null;
                CaptureDataSupport.Model.CurrentSensorConfiguration = null;
                CaptureDataSupport.Model.CurrentCaptureConfiguration = null;
                CaptureDataSupport.Model.ClearEvents();
                SegmentStatisticsSupport.Model.SensorStatisticSummaryList.Clear();
                ApplyLabelsFromSessionSupport.Model.Reset();
                SessionSupport.CancelLoadSessionDetailsTask();
                SessionSupport.Model.ProjectSessions.Clear();
                Model.ProjectPropertiesModel.Labels.Clear();

                // The knowledge pack lists are replaced with new empty lists instead of being
                // cleared, so each model gets a fresh list instance.
                KnowledgePackSupport.ModelSelectWindow.KnowledgePackList = new List<BusinessAccess.KnowledgePack>();
                KnowledgePackSupport.ModelGraph.KnowledgePackList = new List<BusinessAccess.KnowledgePack>();
                KnowledgePackSupport.ModelProjectExplorer.KnowledgePackList = new List<BusinessAccess.KnowledgePack>();
                TransformSupport.Model.TransformList.Clear();

                ExportSupport.Model.SessionList = new List<string>();

                // CloseLocalProject resets the label, import and project explorer state and calls
                // CloseCapture along the way.
                CloseLocalProject();

                // Connected project objects are cleared only while a cloud connection is open.
                if (Model.ConnectModel.Connected)
                {
                    Model.ConnectModel.ClearConnectedProjectObjects();
                }

                // this needs to be done after all the other connections/projects are stored
                ProjectSelectSupport.LoadRecentProjects();
            }
            finally
            {
                // The default cursor is restored even if clearing throws; in that case the
                // exception propagates and the Python shutdown below is skipped.
                SetCursor(null);
            }

            // This is needed to be able to reload the python environment later when opening another project
            // If this is not done it will cause the feature extrains check to fail and not display popup asking to install new version of FE's
            PythonEngine.Shutdown();
        }

        /// <summary>
        /// Resets the state tied to the local project, including the title, sessions, label
        /// settings, import mappings, sort state and current project; CloseProject calls it, and it
        /// calls CloseCapture partway through.
        /// </summary>
        public static void CloseLocalProject()
        {
            SegmentStatisticsSupport.Model.CloseSummaryWindow();
            Model.LabelWindowTitle = Resources.AppTitle;
            // Focus goes back to the primary session after the reset, whichever session held it
            // before.
            LabelExplorerSupport.Model.ResetSessions();
            LabelExplorerSupport.Model.FocusSessionModel(LabelExplorerSupport.ModelPrimarySession);
            LabelExplorerSupport.Model.AutoAddSegmentLabel = false;
            LabelExplorerSupport.Model.AutoAddSegmentLabels.Clear();
            LabelExplorerSupport.Model.RememberFileMetadata = false;
            LabelExplorerSupport.Model.CaptureNeedSaving = false;
            LabelExplorerSupport.Model.RememberedFileMetadataList.Clear();
            LabelExplorerSupport.Model.CurrentFileInfo = null;
            LabelExplorerSupport.Model.ResetTabIndex();
            // The filtered label values of both sessions are replaced with new empty lists.
            LabelExplorerSupport.ModelSecondarySession.FilteredLabelValues = new List<BusinessAccess.LabelValue>();
            LabelExplorerSupport.ModelPrimarySession.FilteredLabelValues = new List<BusinessAccess.LabelValue>();
            CaptureDataSupport.Model.SelectedPluginHelper = null;

            ImportSupport.ImportModel.ClearModel();
            ImportSupport.ImportModel.ProjectImportColumnSettings.Clear();
            ImportSupport.ImportModel.ProjectSchemaMappings.Clear();
            ImportSupport.ImportModel.FileColumns = new List<Models.Import.FileColumn>();

            // Capture-level state is cleared here, after the label explorer settings above and
            // before the project explorer's sort and project fields.
            CloseCapture();
            VideoManagementSupport.Model.VideoSearchDirectory = null;
            ProjectExplorerSupport.ClearSortAdorner();
            ProjectExplorerSupport.SortDescriptions.Clear();
            ProjectExplorerSupport.LastHeaderSortColumn = null;
            ProjectExplorerSupport.ListViewSortAdorner = null;
            // Sorting falls back to ascending, with no remembered column or adorner.
            ProjectExplorerSupport.LastSortDirection = ListSortDirection.Ascending;
            ProjectExplorerSupport.ClearSortingDescriptions();
            ProjectExplorerSupport.ClearEnabledColumnHeaders();
            ProjectExplorerSupport.Model.LastRunModelModel = new Models.LabelExplorer.RunModelModel();
            ProjectExplorerSupport.Model.CaptureFileInfos.Clear();
            ProjectExplorerSupport.Model.CaptureConfigurations.Clear();
            ProjectExplorerSupport.Model.CaptureFilterText = "";
            // CurrentProjectFilePath becomes an empty string, while CurrentProject becomes null.
            ProjectExplorerSupport.Model.CurrentProjectFilePath = String.Empty;
            ProjectExplorerSupport.Model.CurrentProject = null;
            ProjectExplorerSupport.LastSyncTime = null;
            ProjectExplorerSupport.Model.TabIndexProjectExplorer = 0;
            Model.ProjectPropertiesModel.ShowSegmentGroups = false;
            ApplyLabelsFromSessionSupport.Model.LastUsedSession = null;
            ApplyLabelsFromSessionSupport.Model.SelectedLabelGroup = null;
        }

        /// <summary>
        /// Clears the loaded capture: it shuts down graphing, empties both sessions' segments and
        /// the metadata, leaves the trim modes, resets the media state and disposes the extractor.
        /// </summary>
        public static void CloseCapture()
        {
            GraphSupport.ShutDown();
            LabelExplorerSupport.ModelPrimarySession.ClearSegmentsModels();
            LabelExplorerSupport.ModelSecondarySession.ClearSegmentsModels();
            LabelExplorerSupport.Model.MetadataList.Clear();
            LabelExplorerSupport.Model.IsTrimSensorDataMode = false;
            // The trim bounds go back to 0 alongside leaving trim mode, for both the sensor data
            // and the video.
            LabelExplorerSupport.Model.TrimSensorStart = 0;
            LabelExplorerSupport.Model.TrimSensorEnd = 0;
            LabelExplorerSupport.Model.CurrentFileInfo = null;
            Model.MediaDataModel.IsTrimVideoMode = false;

            // Video sources, the slider position and the zoom and trim series are reset, so no
            // media from the closed capture stays bound.
            Model.MediaDataModel.VideoSources.Clear();
            Model.MediaDataModel.CurrentMediaSourcePath = null;
            Model.MediaDataModel.MediaSliderValue = 0;
            Model.MediaDataModel.ZoomSurfaceSeries.Clear();
            Model.MediaDataModel.ZoomPercentSeries.Clear();
            Model.MediaDataModel.VideoTrimPercentSeries.Clear();

            // The label window may not exist yet, so it is reset only when it has been assigned.
            if (LabelModeWindow != null)
            {
                LabelModeWindow.ResetLabelWindow();
            }

            if (Extractor != null)
            {
                Extractor.Dispose();
            }

            // The title is refreshed last, after CurrentFileInfo has been cleared above.
            Model.RefreshLabelWindowTitle();
        }
        #endregion

        #region Offline Support
        /// <summary>
        /// Retrieves the team subscription for the current user
        /// </summary>
        public static bool RefreshSystemState()
        {
            //get subscription off server
            TeamSubscriptionDao subscriptionDao = new TeamSubscriptionDao(Model.ConnectModel.Connection);
            // Fetches the team subscription from the server through the current connection.
            DataAccessResults results = subscriptionDao.Get();
            // On failure an error toast is shown and false is returned, while SystemState and the
            // stored subscription keep their previous values.
            if (!results.Success)
            {
                results.PrintErrorToast("Could not load subscription status");
                return false;
            }
            Model.ConnectModel.SubscriptionDto = subscriptionDao.SubscriptionDto;
            Model.ConnectModel.RefreshConnection();
            // A successful fetch marks the system state Good before the local lockout record is
            // updated.
            Model.ConnectModel.SystemState = SystemState.Good;

            //update encrypted sub file
            if (TemporarySubscriptionInfo != null)
            {
                // While a temporary record exists, only that record is refreshed; otherwise the
                // stored record is refreshed through a new SubscriptionInfo.
                TemporarySubscriptionInfo.RefreshTemporaryLockout(Model.ConnectModel.SubscriptionDto);
            }
            else
            {
                SubscriptionInfo info = new SubscriptionInfo();
                info.RefreshLockout(Model.ConnectModel.SubscriptionDto);
            }
            
            return true;
        }

        /// <summary>
        /// Loads the subscription from the locally protected lockout record without contacting the
        /// server.
        /// </summary>
        public static void LoadSubscriptionOffline()
        {
            try
            {
                // The protected bytes are decoded as ASCII and parsed as JSON into a
                // SubscriptionInfo.
                byte[] data = Common.Utilities.Encryption.Unprotect("lockout");
                SubscriptionInfo info = JsonConvert.DeserializeObject<SubscriptionInfo>(Encoding.ASCII.GetString(data));
                // A record without subscription information sets SystemState to None and leaves
                // the current SubscriptionDto untouched.
                if (info.SubscriptionInformation != null)
                {
                    Model.ConnectModel.SubscriptionDto = info.SubscriptionInformation;
                }
                else
                {
                    Model.ConnectModel.SystemState = SystemState.None;
                }
            }
            catch (Exception)
            {
                // Any failure, such as missing data or unparseable JSON, clears SubscriptionDto
                // but leaves SystemState unchanged.
                Model.ConnectModel.SubscriptionDto = null;
            }
        }

        /// <summary>
        /// Validates the stored lockout record against the current UTC time and sets SystemState on
        /// every path: None for a record that fails validation, Check once the lockout date has
        /// passed, and Good on success.
        /// </summary>
        public static bool CheckSystemDateValid()
        {
            try
            {
                DateTime now = DateTime.UtcNow;
                byte[] data = Common.Utilities.Encryption.Unprotect("lockout");
                // Without stored data the temporary record is checked instead when one exists;
                // when neither exists, decoding null throws and the catch sets None.
                if (data == null && TemporarySubscriptionInfo != null)
                    return CheckTemporarySubscription();

                SubscriptionInfo info = JsonConvert.DeserializeObject<SubscriptionInfo>(Encoding.ASCII.GetString(data));
                // A last-open date later than now means the clock is behind the last recorded
                // open; for example, a last open at 10:00 UTC checked at 09:00 UTC gives None and
                // false.
                if (info.LastOpenDate > now)
                {
                    Model.ConnectModel.SystemState = SystemState.None;
                    return false;
                }

                // The expected key is a GUID derived from the string form of the last-open date,
                // and both the record's key and the registry key must equal it.
                Guid userKey = Common.Utilities.Encryption.GetUserHashGuid(info.LastOpenDate.ToString());

                if (info.Key != userKey)
                {
                    Model.ConnectModel.SystemState = SystemState.None;
                    return false;
                }

                string regKey = info.GetRegistryKey();
                if (string.IsNullOrEmpty(regKey) || !regKey.Equals(userKey.ToString()))
                {
                    Model.ConnectModel.SystemState = SystemState.None;
                    return false;
                }

                // An expired lockout sets Check rather than None, so callers can tell an expired
                // record from an invalid one.
                if (info.LockoutDate < now)
                {
                    Model.ConnectModel.SystemState = SystemState.Check;
                    return false;
                }

                // Only a record that passes every check has its last-open date moved to now.
                info.UpdateLastOpenDate(now);
                Model.ConnectModel.SystemState = SystemState.Good;

                return true;
            }
            catch (Exception)
            {
                Model.ConnectModel.SystemState = SystemState.None;
                return false;
            }
        }
        #endregion

        #region Temporary Offline Support
        /// <summary>
        /// In-memory subscription record used when no stored lockout record is available; null
        /// means no temporary subscription is active.
        /// </summary>
        private static SubscriptionInfo TemporarySubscriptionInfo { get; set; }

        public static void InitializeTemporarySubscription()
        {
            // Creates an empty temporary record and turns off automatic sign-in, saving the
            // setting at once.
            TemporarySubscriptionInfo = new SubscriptionInfo();
            //model if offline auth failed, disable auto signin
            Settings.Default.UserSettings.RememberMe = false;
            Settings.Default.Save();
        }

        public static void InitializeTemporarySubscription(SubscriptionDto subscriptionDto)
        {
            // Creates a temporary record whose lockout is set from the given subscription.
            TemporarySubscriptionInfo = new SubscriptionInfo();
            TemporarySubscriptionInfo.RefreshTemporaryLockout(subscriptionDto);
        }

        public static void ClearTemporarySubscription()
        {
            TemporarySubscriptionInfo = null;
        }

        /// <summary>
        /// Checks the temporary record's dates like the stored one but without the key checks;
        /// TemporarySubscriptionInfo must be set before this is called.
        /// </summary>
        public static bool CheckTemporarySubscription()
        {
            DateTime now = DateTime.UtcNow;
            if (TemporarySubscriptionInfo.LastOpenDate > now)
            {
                Model.ConnectModel.SystemState = SystemState.None;
                return false;
            }

            // Unlike the stored record, an expired temporary lockout sets None instead of Check.
            if (TemporarySubscriptionInfo.LockoutDate < now)
            {
                Model.ConnectModel.SystemState = SystemState.None;
                return false;
            }

            // Passing both checks moves the temporary last-open date to now and marks the state
            // Good.
            TemporarySubscriptionInfo.UpdateTemporaryLastOpenDate(now);
            Model.ConnectModel.SystemState = SystemState.Good;

            return true;
        }
        #endregion

        #region Account/Login/Credentials
        /// <summary>
        /// Will force the user to sign in again
        /// </summary>
        public static async Task UpdateCredentials()
        {
            // give the user a message
            string notify = "Your account credentials have expired. Please sign in to continue";
            // The message box blocks until it is dismissed, so the teardown starts only after the
            // user acknowledges it.
            MessageBox.Show(notify, "Sign In", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // kill the current cloud connection
            Model.ConnectModel.CloseConnection();

            // close the project
            await MainWindowSupport.CloseProject();

            // force the app back to main window
            await ChangeWindow(ApplicationWindow.Main);

            // show
            await CurrentWindow.ShowChildWindowAsync(new SignInWindow(null));
        }
        #endregion

        #region Sign in & out
        public static async Task SignIn()
        {
            // force reload of local project once sign in window is closed
            System.Action postAction = null;

            // this only needs to be done if a project is active
            if (Model.ConnectModel.IsProjectSyncEnabled)
            {
                // With project sync enabled, the user must confirm that the project can be
                // reloaded; declining returns before the sign-in window opens.
                bool confirmReload = await LabelExplorerSupport.IsReloadProjectReady("sync with the cloud");
                if (!confirmReload) { return; }
            }

            // The action checks IsProjectSyncEnabled again when it runs, so the cloud check
            // happens only if sync is enabled after signing in.
            postAction = async () =>
            {
                if (Model.ConnectModel.IsProjectSyncEnabled)
                {
                    // this will pull from cloud if our connection has a higher artifact version
                    await ProjectExplorerSupport.CheckProjectOnline(false);
                }
            };

            // show the modal window
            await CurrentWindow.ShowChildWindowAsync(new SignInWindow(postAction));
        }

        public static async Task SignOut()
        {
            // check if developer is recording
            if (!Model.ConnectModel.CanEditOffline && Model.CurrentMode != ApplicationMode.Label)
            {
                // The recording check runs only when offline editing is not allowed and the app is
                // outside Label mode; an active recording prompts to stop it and returns without
                // signing out, whatever the answer.
                bool isCapturing = await CaptureDataSupport.Model.GetIsRecordingStatus();
                if (isCapturing)
                {
                    // Recording
                    // do not allow switching modes until recording is stopped
                    string message = "You are currently recording sensor data from a device."
                            + " In order to sign out you must stop the current recording."
                            + "\n\nDo you want to stop the current recording now?";

                    await CaptureDataSupport.StopRecordingPrompt(message);
                    return;
                }
            }

            // confirm decision
            var results = MessageBox.Show(
                "Are you sure you want to sign out?" +
                "\n\nData added offline will be saved to your local disk and will automatically sync the next time you sign in.",
                "Sign Out",
                MessageBoxButton.YesNo,
                MessageBoxImage.Asterisk);

            // Any answer other than Yes leaves the session signed in.
            if (results == MessageBoxResult.Yes)
            {
                await Model.ConnectModel.SignOut();
            }
        }
        #endregion

        /// <summary>
        /// Sets the cursor on the current window through ObjectHelper.ThreadInvoke; passing null
        /// clears the override so the window's default cursor returns, and nothing happens while
        /// CurrentWindow is null.
        /// </summary>
        public static void SetCursor(Cursor cursor)
        {
            if (CurrentWindow != null)
            {
                ObjectHelper.ThreadInvoke(() =>
                {
                    CurrentWindow.Cursor = cursor;
                });
            }
        }

        /// <summary>
        /// Opens the upgrade window modally, owned by the current window, and ShowDialog does not
        /// return until that window closes.
        /// </summary>
        public static void SubscriptionUpgradeWindow(SubscriptionUpgradeModel model)
        {
            ObjectHelper.ThreadInvoke(() =>
            {
                var window = new SubscriptionUpgradeWindow( model );
                window.Owner = CurrentWindow;
                window.ShowDialog();
            });
        }
    }
}
