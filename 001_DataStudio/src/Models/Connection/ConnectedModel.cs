using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.Common;
using DataStudio.Support;
using DataStudio.Views.Common;
using MahApps.Metro.SimpleChildWindow;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace DataStudio.Models.Connection
{
    /// <summary>
    /// State of the cloud connection: sign-in, the subscription the server answered (or the offline
    /// lease loaded it from), the cloud project linked to the open project and the cloud objects of
    /// that project, which the business objects and the sync look up by Uuid.
    /// </summary>
    public class ConnectedModel : ObservableContent
    {
        private SystemState systemState;
        private SubscriptionDto subscriptionDto;
        private bool isProjectSyncEnabled;
        private string updateMessage;

        public ConnectionDao Connection { get; } = new ConnectionDao();

        public bool Connected => Connection.IsConnected;

        public string DisplayUsername => Connection.AccessToken?.UserName;

        #region Subscription

        /// <summary>
        /// Good only after an online refresh or a valid offline lease; None, Check and Expired
        /// leave the account without an active subscription.
        /// </summary>
        public SystemState SystemState
        {
            get { return systemState; }
            set
            {
                systemState = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsAccountSubscribed));
            }
        }

        public SubscriptionDto SubscriptionDto
        {
            get { return subscriptionDto; }
            set
            {
                subscriptionDto = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SubscriptionName));
                OnPropertyChanged(nameof(IsSubscriptionValid));
                OnPropertyChanged(nameof(IsAccountSubscribed));
                OnPropertyChanged(nameof(CanEditOffline));
            }
        }

        public string SubscriptionName => SubscriptionDto?.DisplayName;

        /// <summary>
        /// Only the plans this version knows are valid; another plan id means the subscription
        /// details could not be read, for example after a plan change that needs a newer version.
        /// </summary>
        public bool IsSubscriptionValid => SubscriptionDto != null && ConnectionSupport.SupportedSubscriptionUuids.Contains(SubscriptionDto.Uuid);

        /// <summary>
        /// An active subscription: a known plan that is not read-only, while the system state is
        /// Good.
        /// </summary>
        public bool IsAccountSubscribed => SystemState == SystemState.Good && IsSubscriptionValid && !SubscriptionDto.IsReadOnly;

        public bool CanEditOffline => SubscriptionDto?.CanEditOffline ?? false;

        /// <summary>
        /// Null when the plan sets no limit.
        /// </summary>
        public int? MaxProjectSegments => SubscriptionDto?.MaxProjectSegments;

        #endregion

        #region Cloud project

        public bool IsProjectSyncEnabled
        {
            get { return isProjectSyncEnabled; }
            set
            {
                isProjectSyncEnabled = value;
                OnPropertyChanged();
                RefreshIsSyncProject();
            }
        }

        public ProjectDao SelectedProject { get; private set; }

        /// <summary>
        /// Cloud calls are made only while signed in, with sync enabled and a cloud project linked.
        /// </summary>
        public bool IsCloudProjectConnected => Connected && IsProjectSyncEnabled && SelectedProject != null;

        public bool IsSyncProject => ProjectExplorerSupport.Model.IsProjectOpen && IsCloudProjectConnected;

        public List<ProjectDao> ProjectList { get; set; } = new List<ProjectDao>();
        public List<SessionDao> ProjectSessions { get; set; } = new List<SessionDao>();
        public List<LabelDao> LabelList { get; set; } = new List<LabelDao>();
        public List<CaptureConfigurationDao> CaptureConfigurations { get; set; } = new List<CaptureConfigurationDao>();
        public List<CaptureDao> CaptureList { get; set; } = new List<CaptureDao>();
        public List<CaptureLabelValueDao> CaptureLabelValueList { get; set; } = new List<CaptureLabelValueDao>();
        public List<CaptureMetadataValueDao> CaptureMetadataValueList { get; set; } = new List<CaptureMetadataValueDao>();
        public List<KnowledgePackDao> KnowledgePacks { get; set; } = new List<KnowledgePackDao>();

        /// <summary>
        /// The cloud captures with an upload state, for the capture status window.
        /// </summary>
        public List<CaptureDao> CaptureStatusList { get; private set; } = new List<CaptureDao>();

        #endregion

        #region Version check

        public bool IsUpdate { get; set; }
        public bool ForceUpdate { get; set; }
        public string ReleaseNotes { get; private set; }

        public string UpdateMessage
        {
            get { return updateMessage; }
            set
            {
                updateMessage = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Connection

        /// <summary>
        /// Call after the connection changed. When signed in, the cloud project list is loaded
        /// again; the recent projects are reloaded either way.
        /// </summary>
        public void RefreshConnection()
        {
            if (Connected)
            {
                var results = RefreshProjects();
                if (!results.Success)
                {
                    results.PrintError("Could not load projects");
                }
            }

            OnPropertyChanged(nameof(Connected));
            OnPropertyChanged(nameof(DisplayUsername));
            OnPropertyChanged(nameof(IsCloudProjectConnected));
            RefreshIsSyncProject();
            ObjectHelper.ThreadInvoke(() => ProjectSelectSupport.LoadRecentProjects());
        }

        /// <summary>
        /// True while not signed in, so working offline does not ask for credentials; signed in, an
        /// expired token must be refreshed.
        /// </summary>
        public bool CheckLogin()
        {
            if (!Connected || Connection.IsTokenValid)
            {
                return true;
            }

            return Connection.RefreshAccessToken().Success;
        }

        /// <summary>
        /// Drops the token and every cloud object. The subscription stays, so the offline lease
        /// still decides what may be done.
        /// </summary>
        public void CloseConnection()
        {
            Connection.Disconnect();
            ClearConnectedProjectObjects();
            ProjectList.Clear();
            RefreshConnection();
        }

        public Task SignOut()
        {
            CloseConnection();
            LogManager.SuccessToast("Signed out");
            return Task.CompletedTask;
        }

        public Task DisableCloudSync()
        {
            IsProjectSyncEnabled = false;
            ClearConnectedProjectObjects();
            return Task.CompletedTask;
        }

        #endregion

        #region Cloud project lists

        public DataAccessResults RefreshProjects()
        {
            return LoadList(Connection.Get("project/"), ProjectList, p => p.Initialize(Connection));
        }

        /// <summary>
        /// Links the open project to a cloud project (null unlinks it) and loads the project's
        /// sensor configurations; the other lists are loaded by the sync.
        /// </summary>
        public void SetSelectedProject(ProjectDao project)
        {
            ClearConnectedProjectObjects();
            SelectedProject = project;
            if (IsCloudProjectConnected)
            {
                var results = LoadCaptureConfigurationList();
                if (!results.Success)
                {
                    results.PrintError("Could not load sensor configurations");
                }
            }
            RefreshIsSyncProject();
        }

        public void ClearConnectedProjectObjects()
        {
            SelectedProject = null;
            ProjectSessions.Clear();
            LabelList.Clear();
            CaptureConfigurations.Clear();
            CaptureList.Clear();
            CaptureLabelValueList.Clear();
            CaptureMetadataValueList.Clear();
            KnowledgePacks.Clear();
            RefreshIsSyncProject();
        }

        public void RefreshIsSyncProject()
        {
            OnPropertyChanged(nameof(IsCloudProjectConnected));
            OnPropertyChanged(nameof(IsSyncProject));
        }

        public DataAccessResults LoadCaptureConfigurationList()
        {
            return LoadList(Connection.Get($"project/{SelectedProject.Uuid}/captureconfiguration/"), CaptureConfigurations, c => c.Initialize(Connection, SelectedProject));
        }

        public bool LoadSessionList()
        {
            return LoadList(Connection.Get($"project/{SelectedProject.Uuid}/segmenter/"), ProjectSessions, s => s.Initialize(Connection, SelectedProject)).Success;
        }

        public bool LoadCaptureList()
        {
            return LoadList(Connection.Get($"project/{SelectedProject.Uuid}/capture/"), CaptureList, c => c.Initialize(Connection, SelectedProject)).Success;
        }

        /// <summary>
        /// Loads the segment labels and the metadata labels, each with its label values.
        /// </summary>
        public bool LoadLabelValueList()
        {
            var labels = new List<LabelDao>();
            var metadataLabels = new List<LabelDao>();
            var success = LoadList(Connection.Get($"project/{SelectedProject.Uuid}/label/"), labels, l => InitializeLabel(l, false)).Success
                && LoadList(Connection.Get($"project/{SelectedProject.Uuid}/metadata/"), metadataLabels, l => InitializeLabel(l, true)).Success;
            if (success)
            {
                LabelList.Clear();
                LabelList.AddRange(labels.Concat(metadataLabels));
            }
            return success;
        }

        /// <summary>
        /// Loads the cloud metadata of one capture. Nothing is loaded, and true returned, for a
        /// capture that is not in the cloud or while no cloud project is connected.
        /// </summary>
        public bool LoadCaptureMetadataValueList(Guid? captureUuid)
        {
            if (!IsCloudProjectConnected || captureUuid == null)
            {
                return true;
            }

            var captureDao = CaptureList.FirstOrDefault(c => c.Uuid == captureUuid);
            if (captureDao == null)
            {
                return false;
            }

            return LoadList(captureDao.GetCaptureMetadataValues(), CaptureMetadataValueList, c => c.Initialize(Connection, SelectedProject)).Success;
        }

        public KnowledgePackDao GetKnowledgePackDao(BusinessAccess.KnowledgePack knowledgePack)
        {
            return KnowledgePacks.FirstOrDefault(c => c.Uuid == knowledgePack.Uuid);
        }

        /// <summary>
        /// Takes the cloud version and modification time of the given captures onto them and their
        /// local rows, after segments or metadata changed in the cloud. Captures not in the cloud
        /// are skipped.
        /// </summary>
        public void RefreshLastModified(List<BusinessAccess.Capture> captures)
        {
            foreach (var capture in captures)
            {
                var captureDao = capture.Dao;
                if (captureDao == null)
                {
                    continue;
                }

                var results = captureDao.RefreshLastModified();
                if (results.Success)
                {
                    results = capture.SaveCloudProperties(captureDao);
                }
                if (!results.Success)
                {
                    results.PrintError($"Could not refresh file '{capture.NameWithExtension}'");
                }
            }
        }

        /// <summary>
        /// Asks the cloud again for every upload that is still being processed.
        /// </summary>
        public void RefreshCaptureState()
        {
            var processing = new List<CaptureUploadState?> { CaptureUploadState.Started, CaptureUploadState.Sent, CaptureUploadState.Received, CaptureUploadState.Retry };
            foreach (var captureDao in CaptureList.Where(c => processing.Contains(c.TaskState)).ToList())
            {
                var results = captureDao.RefreshCaptureTaskState();
                if (!results.Success)
                {
                    results.PrintError($"Could not refresh the status of '{captureDao.Name}'");
                }
            }
        }

        public void RefreshListForGridView()
        {
            CaptureStatusList = CaptureList.Where(c => c.TaskState != null).OrderBy(c => c.Name).ToList();
            OnPropertyChanged(nameof(CaptureStatusList));
        }

        /// <summary>
        /// Segment limit of the plan for a cloud project: the segments the cloud project holds
        /// plus those to add may not exceed it. Offline, or without a limit, nothing is checked.
        /// </summary>
        public bool CheckMaxSegments(int segmentsToAdd)
        {
            var max = MaxProjectSegments;
            if (max == null || !IsCloudProjectConnected)
            {
                return true;
            }

            // A failed refresh keeps the last known count.
            SelectedProject.Refresh();
            if (SelectedProject.Segments + segmentsToAdd > max)
            {
                var subscriptionModel = new SubscriptionUpgradeModel(LogSubscriptionLimitType.MaxSegmentsReached);
                subscriptionModel.Message = $"Adding {segmentsToAdd:N0} segments would exceed the maximum of {max.Value:N0} segments in a project for {SubscriptionName}. Upgrade your subscription to add more segments.";
                MainWindowSupport.SubscriptionUpgradeWindow(subscriptionModel);
                return false;
            }
            return true;
        }

        #endregion

        #region Version check

        /// <summary>
        /// Compares this version with the latest and the minimum version the server names. On a
        /// check at sign-in an available update opens the update window; below the minimum the
        /// update is forced.
        /// </summary>
        public void CheckLatestVersion(bool checkingForUpdate = false)
        {
            var results = Connection.Get("software-version/");
            if (!results.Success)
            {
                results.PrintError("Could not check for updates");
                UpdateMessage = "Could not check for updates";
                return;
            }

            var softwareVersion = JsonConvert.DeserializeObject<SoftwareVersionDao>(results.ResponseContent);
            var currentVersion = Assembly.GetEntryAssembly()?.GetName().Version;
            Version.TryParse(softwareVersion?.DataStudioWindows, out var latestVersion);
            Version.TryParse(softwareVersion?.DataStudioWindowsMinimum, out var minimumVersion);
            ReleaseNotes = softwareVersion?.DataStudioWindowsReleaseNotes;

            IsUpdate = latestVersion != null && currentVersion < latestVersion;
            ForceUpdate = minimumVersion != null && currentVersion < minimumVersion;

            if (ForceUpdate)
            {
                UpdateMessage = $"Version {latestVersion} is required to continue using the cloud. Do you want to download it now?";
            }
            else if (IsUpdate)
            {
                UpdateMessage = $"Version {latestVersion} is available. Do you want to download it now?";
            }
            else
            {
                UpdateMessage = "You have the latest version";
            }

            if ((IsUpdate || ForceUpdate) && !checkingForUpdate)
            {
                ObjectHelper.ThreadInvoke(async () =>
                {
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new CheckUpdateWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
                });
            }
        }

        /// <summary>
        /// Opens the download page of the installer.
        /// </summary>
        public void DownloadLatestVersion()
        {
            HyperLinkHelper.OpenHyperlink("https://www.vendor.example/download/");
        }

        #endregion

        /// <summary>
        /// Replaces the list's items with the parsed reply; a reply that cannot be parsed turns the
        /// result into an error and leaves the list as it was.
        /// </summary>
        private static DataAccessResults LoadList<T>(DataAccessResults results, List<T> list, Action<T> initialize)
        {
            if (!results.Success)
            {
                return results;
            }

            try
            {
                var items = JsonConvert.DeserializeObject<List<T>>(results.ResponseContent) ?? new List<T>();
                items.ForEach(initialize);
                list.Clear();
                list.AddRange(items);
            }
            catch (Exception e)
            {
                results.ErrorResponse("Parse failed");
                LogManager.ServerLog("Load " + typeof(T).Name, e);
            }

            return results;
        }

        private void InitializeLabel(LabelDao labelDao, bool isMetadata)
        {
            labelDao.Initialize(Connection, SelectedProject);
            labelDao.IsMetadata = isMetadata;
            foreach (var labelValueDao in labelDao.LabelValues)
            {
                labelValueDao.Initialize(Connection, SelectedProject);
                labelValueDao.SetLabel(isMetadata, labelDao.Uuid);
            }
        }
    }
}
