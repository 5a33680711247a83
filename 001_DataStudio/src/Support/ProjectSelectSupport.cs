using DataStudio.BusinessAccess;
using DataStudio.Common.Exceptions;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.DataAccess.Local;
using DataStudio.Models.Project;
using DataStudio.Properties;
using DataStudio.Views.Project;
using MahApps.Metro.SimpleChildWindow;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Capture = DataStudio.BusinessAccess.Capture;

namespace DataStudio.Support
{
    /// <summary>
    /// Lists, opens, creates and syncs projects: the recent projects, the local and cloud project
    /// list, the project file checks and the steps that load a project into the work window.
    /// </summary>
    public static class ProjectSelectSupport
    {
        public static readonly ProjectSelectModel Model = new ProjectSelectModel();

        /// <summary>
        /// A project name is also its folder and file name, so it takes the characters allowed in
        /// the other names of the program.
        /// </summary>
        private static readonly Regex ValidNameRegex = new Regex(@"^[a-zA-Z0-9_ -]+$");

        /// <summary>
        /// Load times of the last project load, sent to the server when the load ends.
        /// </summary>
        private static readonly List<LogDetailDto> ProjectUpdates = new List<LogDetailDto>();

        private static Models.Connection.ConnectedModel ConnectModel => MainWindowSupport.Model.ConnectModel;

        #region Project Window

        /// <summary>
        /// Loads the local and cloud projects under a progress dialog, then shows the project list
        /// for opening (true) or for project management (false).
        /// </summary>
        public static async Task OpenProjectWindow(bool isOpenProject)
        {
            if (isOpenProject && !await LabelExplorerSupport.IsReloadProjectReady("change projects"))
            {
                return;
            }

            var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Loading projects...");
            try
            {
                await Task.Run(() => RefreshProjects(controller));
            }
            finally
            {
                await controller.CloseAsync();
            }

            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new OpenProjectWindow(isOpenProject), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        public static void RefreshProjectsNoController()
        {
            RefreshProjects(null);
        }

        /// <summary>
        /// Builds the project list from the project folders of the base directory, the recent
        /// projects stored elsewhere and the cloud projects with no local file; a local project
        /// takes the cloud project of its Uuid.
        /// </summary>
        private static void RefreshProjects(CustomDialogController controller)
        {
            if (ConnectModel.Connected)
            {
                controller?.SetMessage("Loading cloud projects...");
                var results = ConnectModel.RefreshProjects();
                if (!results.Success)
                {
                    results.PrintErrorToast("Could not load cloud projects");
                }
            }

            controller?.SetMessage("Loading local projects...");
            var projectPaths = new List<string>();
            if (Directory.Exists(Model.Directory))
            {
                projectPaths.AddRange(Directory.GetDirectories(Model.Directory).Select(GetProjectPath).Where(p => p != null));
            }
            projectPaths.AddRange(Model.RecentProjects.Where(r => r.FileExists).Select(r => r.LocalProjectPath));

            var projectSummaries = projectPaths.Distinct(StringComparer.OrdinalIgnoreCase).Select(GetProjectSummary).ToList();
            foreach (var projectDao in ConnectModel.ProjectList.ToList())
            {
                if (!projectSummaries.Any(p => p.Uuid == projectDao.Uuid))
                {
                    projectSummaries.Add(new ProjectSummary(projectDao));
                }
            }

            ObjectHelper.ThreadInvoke(() =>
            {
                Model.ProjectSummaryList.Clear();
                foreach (var projectSummary in projectSummaries)
                {
                    Model.ProjectSummaryList.Add(projectSummary);
                }
                Model.RefreshProjectBindings();
            });
        }

        /// <summary>
        /// The project file of a project folder: the one named after the folder, else the first
        /// project file in it; null when there is none.
        /// </summary>
        public static string GetProjectPath(string directory)
        {
            if (!Directory.Exists(directory))
            {
                return null;
            }

            var projectFiles = Directory.GetFiles(directory).Where(IsProjectFile).ToList();
            return projectFiles.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(Path.GetFileName(directory), StringComparison.OrdinalIgnoreCase))
                ?? projectFiles.FirstOrDefault();
        }

        private static bool IsProjectFile(string filePath)
        {
            var extension = Path.GetExtension(filePath);
            return extension.Equals(Resources.ExtensionProjectFile, StringComparison.OrdinalIgnoreCase)
                || extension.Equals(Resources.ExtensionProjectFileDeprecated, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The summary of a project file, with its last access from the recent projects and its
        /// cloud project when it is linked to one.
        /// </summary>
        public static ProjectSummary GetProjectSummary(string filePath)
        {
            var recentProject = Model.RecentProjects.FirstOrDefault(r => string.Equals(r.LocalProjectPath, filePath, StringComparison.OrdinalIgnoreCase));
            var projectSummary = new ProjectSummary(new RecentProjectDto
            {
                LocalProjectPath = filePath,
                LastAccessDate = recentProject?.ProjectSummaryDto.LastAccessDate
            });

            LoadProjectSummary(projectSummary);
            LinkCloudProject(projectSummary);
            return projectSummary;
        }

        /// <summary>
        /// Reads the project, its files, segments and models from the project file without opening
        /// it; a file that cannot be read marks the summary with a file error.
        /// </summary>
        public static void LoadProjectSummary(ProjectSummary projectSummary)
        {
            projectSummary.FileExists = File.Exists(projectSummary.LocalProjectPath);
            if (!projectSummary.FileExists)
            {
                projectSummary.IsFileError = true;
                return;
            }

            try
            {
                using (var databaseContext = new SummaryDatabaseContext(projectSummary))
                {
                    var project = databaseContext.Project.FirstOrDefault();
                    if (project == null)
                    {
                        projectSummary.IsFileError = true;
                        return;
                    }

                    var captures = databaseContext.Capture.Where(c => c.LocalStatus != LocalStatusCapture.ToBeDeleted).ToList();
                    projectSummary.Uuid = project.Uuid;
                    projectSummary.CreatedAt = project.CreatedAt;
                    projectSummary.LastAccessed = project.LastAccessed;
                    projectSummary.Files = captures.Count;
                    projectSummary.SizeMb = captures.Sum(c => (long)(c.FileSize ?? 0)) / (1024d * 1024d);
                    projectSummary.Segments = databaseContext.CaptureLabelValue.Count(c => c.LocalStatus != LocalStatus.ToBeDeleted);
                    projectSummary.Models = databaseContext.KnowledgePack.Count(c => c.LocalStatus != LocalStatus.ToBeDeleted);
                    projectSummary.IsFileError = false;
                }
            }
            catch (Exception e)
            {
                projectSummary.IsFileError = true;
                LogManager.ServerLog(nameof(LoadProjectSummary), e);
            }
        }

        private static void LinkCloudProject(ProjectSummary projectSummary)
        {
            var projectDao = ConnectModel.ProjectList.FirstOrDefault(p => projectSummary.Uuid != null && p.Uuid == projectSummary.Uuid);
            if (projectDao != null)
            {
                projectSummary.LoadBasic(projectDao);
            }
        }

        /// <summary>
        /// Returns true when the project file can be opened. A file that cannot be read is first
        /// brought up to the latest schema, since files of older versions lack columns.
        /// </summary>
        public static async Task<bool> CheckProjectFileErrors(ProjectSummary projectSummary)
        {
            var filePath = projectSummary.LocalProjectPath;
            if (!File.Exists(filePath))
            {
                Model.TextError = $"Project file '{Path.GetFileName(filePath)}' could not be found";
                return false;
            }

            if (projectSummary.IsFileError)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        UpgradeProjectFile(filePath);
                    }
                    catch (Exception e)
                    {
                        LogManager.Error($"Could not upgrade project file '{filePath}'. {e.Message}");
                    }
                    LoadProjectSummary(projectSummary);
                    LinkCloudProject(projectSummary);
                });
            }

            if (projectSummary.IsFileError)
            {
                Model.TextError = $"Project details could not be loaded from file '{Path.GetFileName(filePath)}'";
                return false;
            }

            // A Uuid no cloud project of this account has is left from another account or a
            // deleted cloud project; the project still opens, but as a local project.
            if (projectSummary.Uuid != null && !projectSummary.IsCloud && ConnectModel.Connected && !Model.IsImportProject)
            {
                LogManager.WarnToast($"The cloud project of '{projectSummary.Name}' could not be found. It opens as a local project");
            }

            return true;
        }

        /// <summary>
        /// Running the migrations switches the database location, so the location of the open
        /// project is set back afterwards.
        /// </summary>
        private static void UpgradeProjectFile(string projectFilePath)
        {
            var databaseFileLocation = DatabaseSupport.DatabaseFileLocation;
            try
            {
                DatabaseSupport.CreateProjectDatabase(projectFilePath);
            }
            finally
            {
                DatabaseSupport.DatabaseFileLocation = databaseFileLocation;
            }
        }

        /// <summary>
        /// Validates a project name; returns the error message, or null when the name is valid.
        /// The project of the given Uuid may keep its own name.
        /// </summary>
        public static string RunProjectNameValidationRules(string projectName, Guid? uuid)
        {
            if (string.IsNullOrWhiteSpace(projectName))
            {
                return "Project name cannot be empty";
            }

            if (!ValidNameRegex.IsMatch(projectName))
            {
                return "Project name can only contain letters, numbers, spaces, hyphens and underscores";
            }

            if (ConnectModel.Connected && ConnectModel.ProjectList.Any(p => p.Uuid != uuid && string.Equals(p.Name, projectName, StringComparison.OrdinalIgnoreCase)))
            {
                return $"A project named '{projectName}' already exists in the cloud";
            }

            return null;
        }

        /// <summary>
        /// Copies the Uuids of the selected cloud projects, each in double quotes.
        /// </summary>
        public static void CopyUuids()
        {
            var uuids = Model.SelectedProjects.Where(p => p.Uuid.HasValue && p.Uuid.Value != Guid.Empty).Select(p => $"\"{p.Uuid}\"");
            Clipboard.SetText(string.Join(", ", uuids));
        }

        #endregion

        #region Recent Projects

        /// <summary>
        /// Reads the recent projects from the user settings, most recently opened first. Entries of
        /// the deprecated list are taken over once.
        /// </summary>
        public static void LoadRecentProjects()
        {
            var userSettings = Settings.Default.UserSettings;
            if (userSettings.RecentProjects != null)
            {
                foreach (var recentProject in userSettings.RecentProjects.Where(r => !string.IsNullOrEmpty(r.LocalProjectPath)))
                {
                    if (!userSettings.RecentProjectDtos.Any(r => string.Equals(r.LocalProjectPath, recentProject.LocalProjectPath, StringComparison.OrdinalIgnoreCase)))
                    {
                        userSettings.RecentProjectDtos.Add(new RecentProjectDto { LocalProjectPath = recentProject.LocalProjectPath, LastAccessDate = recentProject.LastAccessDate });
                    }
                }
                userSettings.RecentProjects = null;
                Settings.Default.Save();
            }

            Model.RecentProjects.Clear();
            foreach (var recentProjectDto in userSettings.RecentProjectDtos.OrderByDescending(r => r.LastAccessDate))
            {
                var projectSummary = new ProjectSummary(recentProjectDto);
                LoadProjectSummary(projectSummary);
                LinkCloudProject(projectSummary);
                Model.RecentProjects.Add(projectSummary);
            }
            Model.RefreshProjectBindings();
        }

        public static void SaveRecentProjects()
        {
            Settings.Default.UserSettings.RecentProjectDtos = Model.RecentProjects.Where(r => r.HasLocalProject).Select(r => r.ProjectSummaryDto).ToList();
            Settings.Default.Save();
            Model.RefreshProjectBindings();
        }

        public static void RemoveRecentProject(ProjectSummary projectSummary)
        {
            Model.RecentProjects.Remove(projectSummary);
            SaveRecentProjects();
        }

        /// <summary>
        /// Puts the project first in the recent projects with the time it was opened.
        /// </summary>
        private static void AddRecentProject(ProjectSummary projectSummary)
        {
            var recentProjectDtos = Settings.Default.UserSettings.RecentProjectDtos;
            recentProjectDtos.RemoveAll(r => string.Equals(r.LocalProjectPath, projectSummary.LocalProjectPath, StringComparison.OrdinalIgnoreCase));
            projectSummary.ProjectSummaryDto.LastAccessDate = DateTime.UtcNow;
            recentProjectDtos.Insert(0, projectSummary.ProjectSummaryDto);
            Settings.Default.Save();
            LoadRecentProjects();
        }

        public static async Task OpenRecentProject(ProjectSummary projectSummary)
        {
            if (!await LabelExplorerSupport.IsReloadProjectReady("change projects"))
            {
                return;
            }

            if (!File.Exists(projectSummary.LocalProjectPath))
            {
                projectSummary.FileExists = false;
                projectSummary.RefreshBindings();
                LogManager.ErrorToast($"Project file not found at '{projectSummary.LocalProjectPath}'");
                return;
            }

            await OpenProject(projectSummary, true, false);
        }

        #endregion

        #region Create and Open

        /// <summary>
        /// Creates the project folder with its sub folders and the project database; returns the
        /// project file path, or null when something could not be created.
        /// </summary>
        public static string SaveLocalProject(string localProjectDirectory, string projectName)
        {
            var subDirectories = new[] { Resources.DirectoryCaptureData, Resources.DirectoryVideo, Resources.DirectoryModels, Resources.DirectoryTransforms };
            if (!FileOperations.CreateDirectory(localProjectDirectory)
                || !subDirectories.All(d => FileOperations.CreateDirectory(Path.Combine(localProjectDirectory, d))))
            {
                LogManager.ErrorToast("Could not create the project folder. See event log for details");
                return null;
            }

            var projectFilePath = Path.Combine(localProjectDirectory, projectName + Resources.ExtensionProjectFile);
            try
            {
                DatabaseSupport.CreateProjectDatabase(projectFilePath);
            }
            catch (Exception e)
            {
                LogManager.Error($"Could not create project file '{projectFilePath}'. {e.Message}");
                LogManager.ServerLog(nameof(SaveLocalProject), e);
                LogManager.ErrorToast("Could not create the project file. See event log for details");
                return null;
            }

            return projectFilePath;
        }

        /// <summary>
        /// Opens the selected project. A cloud project with no local file is first created in the
        /// base directory from its cloud project; the sync then downloads its data.
        /// </summary>
        public static async Task<bool> OpenProjectFromFile()
        {
            var projectSummary = Model.SelectedProjectSummary;
            if (projectSummary == null)
            {
                return false;
            }

            if (!File.Exists(projectSummary.LocalProjectPath) && projectSummary.IsCloud)
            {
                var projectName = projectSummary.ProjectDao.Name;
                var localProjectDirectory = Path.Combine(Model.Directory, projectName);
                if (projectName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    LogManager.ErrorToast($"The cloud project name '{projectName}' cannot be used as a folder name. Rename the project to download it");
                    return false;
                }

                if (Directory.Exists(localProjectDirectory))
                {
                    LogManager.ErrorToast($"A folder named '{projectName}' already exists in '{Model.Directory}'. Move or rename it to download the project");
                    return false;
                }

                // The open project keeps its database until OpenProject closes it.
                var databaseFileLocation = DatabaseSupport.DatabaseFileLocation;
                try
                {
                    var localProjectPath = SaveLocalProject(localProjectDirectory, projectName);
                    if (localProjectPath == null)
                    {
                        return false;
                    }

                    var projectEntity = new ProjectEntity();
                    projectEntity.SetCloudProperties(projectSummary.ProjectDao);
                    var results = projectEntity.Add();
                    if (!results.Success)
                    {
                        results.PrintErrorToast("Could not create project");
                        return false;
                    }
                    projectSummary.ProjectSummaryDto.LocalProjectPath = localProjectPath;
                }
                finally
                {
                    DatabaseSupport.DatabaseFileLocation = databaseFileLocation;
                }

                projectSummary.FileExists = true;
            }
            else if (!await CheckProjectFileErrors(projectSummary))
            {
                LogManager.ErrorToast(Model.TextError);
                return false;
            }

            return await OpenProject(projectSummary, true, false);
        }

        /// <summary>
        /// Opens a local project in the work window: closes the current project, opens and
        /// migrates the project database, links the cloud project, syncs and loads the project
        /// and starts the Python engine. With isProjectNameCheck a local name that differs from the
        /// cloud name is resolved first; isNewProject marks a project just created, which was
        /// already reported.
        /// </summary>
        public static async Task<bool> OpenProject(ProjectSummary projectSummary, bool isProjectNameCheck, bool isNewProject)
        {
            var projectFilePath = projectSummary.LocalProjectPath;
            if (isProjectNameCheck && projectSummary.IsCloud && ConnectModel.Connected
                && !projectSummary.LocalProjectNameNoExtension.Equals(projectSummary.ProjectDao.Name))
            {
                // The name window opens the project again once the names are settled.
                await ShowSyncProjectNameWindow(projectSummary);
                return string.Equals(ProjectExplorerSupport.Model.CurrentProjectFilePath, projectSummary.LocalProjectPath, StringComparison.OrdinalIgnoreCase);
            }

            await MainWindowSupport.CloseProject();

            Project project;
            try
            {
                DatabaseSupport.CreateProjectDatabase(projectFilePath);
                var projectEntity = DatabaseSupport.GetProjectEntities().FirstOrDefault();
                if (projectEntity == null)
                {
                    LogManager.ErrorToast($"Project file was empty at '{projectFilePath}'");
                    return false;
                }
                project = new Project(projectEntity);
            }
            catch (Exception e)
            {
                LogManager.ErrorToast($"Could not open project file '{projectFilePath}'");
                LogManager.ServerLog(nameof(OpenProject), e);
                return false;
            }

            // A project without settings, as a new one, starts from the default settings.
            if (project.Settings == null)
            {
                project.Settings = new SettingsDto();
                project.Settings.InitializeCaptureSettings();
            }
            project.LastAccessed = DateTime.Now;
            var results = project.UpdateOfflineProperties();
            if (!results.Success)
            {
                results.PrintError("Could not save project");
            }

            ProjectExplorerSupport.Model.CurrentProjectFilePath = projectFilePath;
            ProjectExplorerSupport.Model.CurrentProject = project;

            // Linking turns cloud sync on, so it is done only while the user keeps sync enabled.
            if (ConnectModel.Connected && ConnectModel.IsProjectSyncEnabled)
            {
                ProjectExplorerSupport.LinkCloudProject();
            }

            if (!await LoadProjectChildren())
            {
                await MainWindowSupport.CloseProject();
                return false;
            }

            LabelExplorerSupport.LoadLabelSettings();
            CaptureDataSupport.LoadCaptureSettings();
            CaptureDataSupport.RefreshLabelValueBindings();
            ProjectExplorerSupport.Model.LoadKnowledgePackModelSettings();
            ImportSupport.LoadImportConfiguration(project.ImportSettings);

            if (!string.IsNullOrEmpty(Settings.Default.UserSettings.PythonPath))
            {
                FileOperations.InitializePythonInstance("project");
            }

            AddRecentProject(projectSummary);

            await MainWindowSupport.ChangeWindow(ApplicationWindow.Project);
            MainWindowSupport.Model.RefreshLabelWindowTitle();

            if (!isNewProject)
            {
                LogManager.SuccessToast($"Project '{project.Name}' opened");
            }
            return true;
        }

        private static async Task ShowSyncProjectNameWindow(ProjectSummary projectSummary)
        {
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(
                new SyncProjectNameWindow(projectSummary, projectSummary.LocalProjectNameNoExtension, projectSummary.ProjectDao.Name),
                ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        /// <summary>
        /// Syncs the open project with its cloud project, then loads it from the database. A
        /// passed progress dialog stays open for the caller unless the load fails; without one, a
        /// dialog is shown over the current window. Returns false when the sync or load failed.
        /// </summary>
        public static async Task<bool> LoadProjectChildren(CustomDialogController controller = null)
        {
            var isOwnController = controller == null && MainWindowSupport.CurrentWindow != null;
            if (isOwnController)
            {
                controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Loading project...");
            }
            controller?.SetCancelable(false);

            lock (ProjectUpdates)
            {
                ProjectUpdates.Clear();
            }
            var loadTime = DateTime.Now;
            var isSuccessful = false;
            try
            {
                isSuccessful = await Task.Run(() => RunSyncStep(() => SyncProject(controller)));
                isSuccessful = isSuccessful && RunSyncStep(() => LoadProject(controller));
            }
            finally
            {
                if (controller != null && (isOwnController || !isSuccessful))
                {
                    await controller.CloseAsync();
                }
            }

            if (isSuccessful)
            {
                LogProjectLoad(loadTime);
            }
            return isSuccessful;
        }

        /// <summary>
        /// A failed sync is shown with the cloud's answer when there is one.
        /// </summary>
        private static bool RunSyncStep(Action step)
        {
            try
            {
                step();
                return true;
            }
            catch (SyncException e)
            {
                if (e.DataAccessResult != null)
                {
                    e.DataAccessResult.PrintErrorToast(e.Message ?? "");
                }
                else
                {
                    LogManager.ErrorToast(e.Message ?? "");
                }
                LogManager.ServerLog(nameof(LoadProjectChildren), e);
            }
            catch (Exception e)
            {
                LogManager.ErrorToast("Could not load project. See event log for details");
                LogManager.Error(e.Message);
                LogManager.ServerLog(nameof(LoadProjectChildren), e);
            }
            return false;
        }

        /// <summary>
        /// Downloads then uploads each kind of project data; nothing is synced without a connected
        /// cloud project.
        /// </summary>
        private static void SyncProject(CustomDialogController controller)
        {
            if (!ConnectModel.IsCloudProjectConnected)
            {
                return;
            }

            var syncTime = DateTime.Now;
            controller?.SetMessage(Resources.LogTagSync + " Syncing sensor configurations...");
            DatabaseSupport.SyncCaptureConfigurations();
            controller?.SetMessage(Resources.LogTagSync + " Syncing sessions...");
            DatabaseSupport.SyncSessions();
            controller?.SetMessage(Resources.LogTagSync + " Syncing labels...");
            DatabaseSupport.SyncLabels();
            DatabaseSupport.SyncCaptures(controller);
            controller?.SetMessage(Resources.LogTagSync + " Syncing Knowledge Packs...");
            DatabaseSupport.SyncKnowledgePacks();
            LogElapsedTime(syncTime, "sync_project", "Sync Project");
        }

        /// <summary>
        /// Loads the project into the models. The segmenter algorithms of the cloud are loaded
        /// before the sessions, whose auto sessions are matched against them.
        /// </summary>
        private static void LoadProject(CustomDialogController controller)
        {
            var time = DateTime.Now;
            controller?.SetMessage("Loading labels...");
            ProjectExplorerSupport.LoadLabels();
            ProjectExplorerSupport.LoadLabelValues();
            LogElapsedTime(time, "load_labels", "Load Labels");

            time = DateTime.Now;
            controller?.SetMessage("Loading sessions...");
            SessionSupport.GetSegmenterAlgorithms();
            ProjectExplorerSupport.LoadSessions();
            LogElapsedTime(time, "load_sessions", "Load Sessions");

            controller?.SetMessage("Loading sensor configurations...");
            ProjectExplorerSupport.LoadCaptureConfigurations();
            controller?.SetMessage("Loading files...");
            ProjectExplorerSupport.LoadCaptures();
            SessionSupport.RefreshSessionSegmentTotals(SessionSupport.Model.ProjectSessions.ToList());
            ProjectExplorerSupport.LoadCaptureMetadataValues(ProjectExplorerSupport.Model.CaptureFileInfos);
            ProjectExplorerSupport.LoadColumns();
            ProjectExplorerSupport.LoadProjectSchema();

            time = DateTime.Now;
            controller?.SetMessage("Loading models and transforms...");
            KnowledgePackSupport.LoadKnowledgePacks(ProjectExplorerSupport.Model.ModelsDirectory);
            TransformSupport.LoadTransforms(ProjectExplorerSupport.Model.TransformDirectory);
            LogElapsedTime(time, "load_models", "Load Models and Transforms");

            ProjectExplorerSupport.LastSyncTime = DateTime.Now;
        }

        /// <summary>
        /// Records how long a step of the project load took, for the server log sent when the load
        /// ends.
        /// </summary>
        public static void LogElapsedTime(DateTime startTime, string tag, string message)
        {
            var elapsedTime = Math.Round((DateTime.Now - startTime).TotalSeconds, 3);
            lock (ProjectUpdates)
            {
                ProjectUpdates.Add(new LogDetailDto { Time = elapsedTime, Tag = tag, Message = message });
            }
        }

        private static void LogProjectLoad(DateTime loadTime)
        {
            var project = ProjectExplorerSupport.Model.CurrentProject;
            string logDetails;
            lock (ProjectUpdates)
            {
                logDetails = JsonConvert.SerializeObject(ProjectUpdates);
            }

            var properties = new Dictionary<string, object>
            {
                { "project_uuid", project?.Uuid },
                { "project_name", project?.Name },
                { "total_files", ProjectExplorerSupport.Model.CaptureFileInfos.Count },
                { "total_sessions", SessionSupport.Model.ProjectSessions.Count },
                { "total_labels", MainWindowSupport.Model.ProjectPropertiesModel.Labels.Count },
                { "is_synced", ConnectModel.IsCloudProjectConnected },
                { "time_elapsed", Math.Round((DateTime.Now - loadTime).TotalSeconds, 3) },
                { "log_details", logDetails },
            };
            LogManager.ServerLog(LogLevel.INFO, "load_project", LogTag.None, JsonConvert.SerializeObject(properties));
        }

        #endregion

        #region Project Data

        /// <summary>
        /// A copy of the project's saved track layout, empty when none is saved; callers change it
        /// and save it through the graph model.
        /// </summary>
        public static List<TrackInfoDto> LoadTrackConfiguration(Project project)
        {
            return project?.TrackConfiguration?.ToList() ?? new List<TrackInfoDto>();
        }

        /// <summary>
        /// Keeps the metadata of a recording that is not saved as a file; a recording paired
        /// before is replaced.
        /// </summary>
        public static void SavePairedMetadata(PairedMetadata pairedMetadata)
        {
            var project = ProjectExplorerSupport.Model.CurrentProject;
            if (project.PairedCaptureMetadata == null)
            {
                project.PairedCaptureMetadata = new List<PairedMetadata>();
            }
            project.PairedCaptureMetadata.RemoveAll(p => p.Uuid == pairedMetadata.Uuid);
            project.PairedCaptureMetadata.Add(pairedMetadata);

            var results = project.UpdateOfflineProperties();
            if (!results.Success)
            {
                results.PrintErrorToast("Could not save metadata");
            }
        }

        /// <summary>
        /// Replaces the project's column schema with the given columns; a column the cloud project
        /// describes keeps the cloud's description.
        /// </summary>
        public static void SaveProjectSchema(List<string> columns)
        {
            var cloudSchema = ConnectModel.SelectedProject?.CaptureSampleSchema;
            var project = ProjectExplorerSupport.Model.CurrentProject;
            project.CaptureSampleSchema = columns.Distinct().ToDictionary(c => c,
                c => cloudSchema != null && cloudSchema.TryGetValue(c, out var column) ? column : new Dictionary<string, string>());

            var results = project.UpdateOfflineProperties();
            if (!results.Success)
            {
                results.PrintErrorToast("Could not save project schema");
            }
        }

        /// <summary>
        /// Creates a segment label for the auto-create steps; the caller adds it to the project
        /// lists. Returns null when it could not be created.
        /// </summary>
        public static Label AutoCreateLabel(string labelName)
        {
            var label = new Label
            {
                Name = labelName,
                IsDropdown = true,
                IsMetadata = false
            };

            var results = label.Add();
            if (!results.Success)
            {
                results.PrintError(Resources.LogTagAutoCreate + " Could not create label " + labelName);
                return null;
            }

            LogManager.Info(Resources.LogTagAutoCreate + " Label '" + labelName + "' created");
            return label;
        }

        /// <summary>
        /// The project captures among the given capture ids, each with the number of its values
        /// about to change; read before the values are removed.
        /// </summary>
        public static List<Tuple<Capture, int>> GetChangedCaptureList(List<int> captureIds)
        {
            return captureIds.GroupBy(id => id)
                .Join(ProjectExplorerSupport.Model.CaptureFileInfos, g => g.Key, c => c.LocalId, (g, c) => new Tuple<Capture, int>(c, g.Count()))
                .ToList();
        }

        /// <summary>
        /// After segments or metadata of the captures were removed, takes the captures' new cloud
        /// version and modification time, so the next sync does not see a conflict.
        /// </summary>
        public static void CheckChangedCaptureLabelValues(List<Tuple<Capture, int>> changedCaptures)
        {
            foreach (var changedCapture in changedCaptures)
            {
                LogManager.Info($"{changedCapture.Item2:N0} value(s) removed from file '{changedCapture.Item1.NameWithExtension}'");
            }

            if (changedCaptures.Count > 0 && ConnectModel.IsCloudProjectConnected)
            {
                ConnectModel.RefreshLastModified(changedCaptures.Select(c => c.Item1).ToList());
            }
        }

        #endregion
    }
}
