/*
 * Describes one project in the project selection views by combining a recent-project record, which
 * holds the local path and last access date, with an optional cloud ProjectDao. It derives the
 * display name, server state, state text, colour and tooltip from the two. Data arrives through
 * the constructors and the Load overloads. Rename is the main operation: it asks for the project
 * to be unlocked, updates the cloud and local databases, moves the project directory or file on
 * disk, points recent entries and the open builder at the new path, and saves and reloads the
 * recent list. Most bound properties are computed, so RefreshBindings raises their change
 * notifications.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.Local;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using DataStudio.Properties;
using static DataStudio.Support.LogManager;

namespace DataStudio.BusinessAccess
{
    public class ProjectSummary : ObservableContent
    {
        /// <summary>
        /// These two flags drive ForegroundColor and ToolTip, so their setters notify those
        /// computed properties rather than themselves.
        /// </summary>
        private bool isFileError;
        private bool isSelected;

        //Constructors
        public ProjectSummary(ProjectDao projectDao)
        {
            // Cloud-only summary: the empty record has no local path.
            ProjectSummaryDto = new RecentProjectDto();
            Load(projectDao);
        }

        /// <summary>
        /// ProjectDao stays null, so IsCloud is false until a ProjectDao is loaded.
        /// </summary>
        public ProjectSummary(RecentProjectDto projectSummaryDto)
        {
            Load(projectSummaryDto);
        }

        public ProjectSummary(ProjectDao projectDao, string localProjectPath)
        {
            ProjectSummaryDto = new RecentProjectDto
            {
                LocalProjectPath = localProjectPath
            };

            if (!string.IsNullOrEmpty(localProjectPath))
            {
                // FileExists is set only from the path being non-empty; the disk is not checked
                // here.
                FileExists = true;
            }

            if (projectDao != null)
            {
                Load(projectDao);
            }
        }

        //Properties
        public RecentProjectDto ProjectSummaryDto { get; set; }
        public ProjectDao ProjectDao { get; set; }
        public Guid? Uuid { get; set; }
        /// <summary>
        /// Example: cloud name "Alpha" with local path ...\Beta plus extension gives "Alpha (Local:
        /// Beta)". With no cloud name the local file name is used. The names are compared
        /// ordinally, so they must match exactly to show just one.
        /// </summary>
        public string Name
        {
            get
            {
                var cloudName = ProjectDao?.Name;
                // With no local path, GetFileNameWithoutExtension returns null, so localName is
                // null.
                var localName = Path.GetFileNameWithoutExtension(ProjectSummaryDto.LocalProjectPath);
                
                if (string.IsNullOrEmpty(cloudName))
                {
                    return localName;
                }

                if (!string.IsNullOrEmpty(localName) && cloudName != localName)
                {
                    return ServerState == ServerState.LocalOnly
                        ? localName
                        : cloudName + " (Local: " + localName + ")";
                }

                return cloudName;
            }
        }

        public string LocalProjectPath
        {
            get { return ProjectSummaryDto?.LocalProjectPath; }
        }

        public string LocalProjectFileName
        {
            get { return Path.GetFileName(LocalProjectPath); }
        }

        public string LocalProjectNameNoExtension
        {
            get { return Path.GetFileNameWithoutExtension(LocalProjectPath); }
        }

        public bool HasLocalProject
        {
            get { return !string.IsNullOrEmpty(ProjectSummaryDto?.LocalProjectPath); }
        }

        public DateTime? LastAccessed { get; set; }

        /// <summary>
        /// The Recent Project Dto last access date is stored in UTC. Whereas the project entity last access date
        /// is updated with local time. This method compares both and returns the latest recorded date.
        /// </summary>
        public DateTime? LastAccessDateLocal
        {
            get
            {
                var recentProjectLastAccessed = ProjectSummaryDto?.LastAccessDate?.ToLocalTime();
                var projectLastAccessed = LastAccessed?.ToLocalTime();
                // If either date is missing, the project entity's date is returned, so only a
                // recent-record date yields null.
                if (recentProjectLastAccessed is not null
                    && projectLastAccessed is not null
                    && recentProjectLastAccessed > projectLastAccessed)
                {
                    return recentProjectLastAccessed;
                }
                return projectLastAccessed;
            }
        }

        public DateTime? CreatedAtLocal { get { return CreatedAt?.ToLocalTime(); } }

        /// <summary>
        /// The Recent projects control color of the description uses the same logic as <see cref="ServerState"/> with
        /// the exception that it has its own missing state that takes precedence.
        /// </summary>
        public ServerState ServerStateRecentProject
        {
            get
            {
                // Missing wins over every other state when the file is flagged absent.
                if (!FileExists)
                {
                    return ServerState.Missing;
                }
                else
                {
                    return ServerState;
                }
            }
        }

        /// <summary>
        /// Decision table: a path, the cloud and FileExists give LocalAndCloud. A path and the
        /// cloud without the file give CloudOnly. A path without the cloud gives LocalOnly whatever
        /// FileExists says. The cloud alone gives CloudOnly, and neither gives Missing.
        /// </summary>
        public ServerState ServerState
        {
            get
            {
                var hasLocalFile = !string.IsNullOrEmpty(ProjectSummaryDto.LocalProjectPath);
                if (hasLocalFile && IsCloud)
                {
                    if (FileExists)
                    {
                        return ServerState.LocalAndCloud;
                    }

                    return ServerState.CloudOnly;
                }

                if (hasLocalFile && !IsCloud)
                {
                    return ServerState.LocalOnly;
                }

                if (IsCloud)
                {
                    return ServerState.CloudOnly;
                }

                return ServerState.Missing;
            }
        }

        public bool IsCloud
        {
            get { return ProjectDao != null; }
        }

        /// <summary>
        /// Plain property with no change notification; it is set by the constructor or by callers.
        /// </summary>
        public bool FileExists { get; set; }
        public bool IsFileError
        {
            get
            {
                return isFileError;
            }
            set
            {
                isFileError = value;
                OnPropertyChanged(nameof(ForegroundColor));
                OnPropertyChanged(nameof(ToolTip));
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(ForegroundColor));
            }
        }

        public DateTime? CreatedAt { get; set; }
        public int Files { get; set; }
        public double? SizeMb { get; set; }
        public bool HasFileSize { get { return SizeMb.HasValue; } }
        public int? Pipelines { get; set; }
        public int? Queries { get; set; }
        public int Models { get; set; }
        public int Segments { get; set; }

        /// <summary>
        /// Maps a state to its description; any other value gives an empty string.
        /// </summary>
        private string GetServerStateText(ServerState serversState)
        {
            switch (serversState)
            {
                case ServerState.CloudOnly:
                    return "Project is only in the cloud";
                case ServerState.LocalAndCloud:
                    return "Project has been saved to your local disk and in the cloud";
                case ServerState.LocalOnly:
                    return "Project is only on your local disk";
                case ServerState.Missing:
                    return "Project could not be found in the saved location";
                default:
                    return string.Empty;
            }
        }

        public string ServerStateText
        {
            get
            {
                return GetServerStateText(ServerState);
            }
        }

        public string ServerStateRecentProjectText
        {
            get
            {
                return GetServerStateText(ServerStateRecentProject);
            }
        }

        //Methods
        public void Load(RecentProjectDto projectSummaryDto)
        {
            ProjectSummaryDto = projectSummaryDto;
        }

        /// <summary>
        /// Copies the cloud object and statistics but not the recent record or FileExists, then
        /// refreshes bindings. The ProjectDao overload does not refresh.
        /// </summary>
        public void Load(ProjectSummary projectSummary)
        {
            ProjectDao = projectSummary.ProjectDao;
            Uuid = projectSummary.Uuid;
            CreatedAt = projectSummary.CreatedAt;
            Files = projectSummary.Files;
            SizeMb = projectSummary.SizeMb;
            Pipelines = projectSummary.Pipelines;
            Queries = projectSummary.Queries;
            Models = projectSummary.Models;
            Segments = projectSummary.Segments;
            RefreshBindings();
        }

        /// <summary>
        /// Sets only the cloud object, Uuid and creation date; the counts and size keep their
        /// previous values.
        /// </summary>
        public void LoadBasic(ProjectDao projectDao)
        {
            ProjectDao = projectDao;
            Uuid = projectDao.Uuid;
            CreatedAt = projectDao.CreatedAt;
        }

        public void Load(ProjectDao projectDao)
        {
            ProjectDao = projectDao;
            Uuid = projectDao.Uuid;
            CreatedAt = projectDao.CreatedAt;
            Files = projectDao.Files;
            SizeMb = projectDao.SizeMb;
            Pipelines = projectDao.Pipelines;
            Queries = projectDao.Queries;
            Models = projectDao.Models;
            Segments = projectDao.Segments;
        }

        /// <summary>
        /// With a local path, the project database is opened and its first project entity taken; an
        /// empty file or an exception returns an error before any cloud change. When the project is
        /// in the cloud and the connection is up, the cloud name changes first and the local entity
        /// receives the cloud properties. Otherwise only the local entity's name changes.
        /// </summary>
        public DataAccessResults UpdateProjectDatabases(string newName)
        {
            ProjectEntity projectEntity = null;
            if (!string.IsNullOrEmpty(LocalProjectPath))
            {
                var localResults = new DataAccessResults();
                try
                {
                    DatabaseSupport.CreateProjectDatabase(LocalProjectPath);
                    projectEntity = DatabaseSupport.GetProjectEntities().FirstOrDefault();
                    if (projectEntity == null)
                    {
                        localResults.ErrorResponse($"Project file was empty at '{LocalProjectPath}'");
                        return localResults;
                    }
                }
                catch (Exception ex)
                {
                    localResults.ErrorResponse($"Could not load project from file '{LocalProjectPath}'");
                    ServerLog(nameof(UpdateProjectDatabases), ex);
                    return localResults;
                }
            }

            if (ProjectDao != null && MainWindowSupport.Model.ConnectModel.Connected)
            {
                var oldName = ProjectDao.Name;
                ProjectDao.Name = newName;
                var results = ProjectDao.Update();
                if (results.Success)
                {
                    if (projectEntity != null)
                    {
                        projectEntity.SetCloudProperties(ProjectDao);
                        return projectEntity.Update();
                    }
                    return results;
                }
                // Keeps the in-memory cloud name equal to the stored one after a failed update.
                ProjectDao.Name = oldName;
                return results;
            }
            
            // Reached without a cloud update. With no local entity there is nothing to rename. The
            // same message is also returned when there is neither a local path nor a cloud object.
            if (projectEntity == null)
            {
                var offlineResults = new DataAccessResults();
                offlineResults.ErrorResponse("Cloud project cannot be renamed while disconnected");
                return offlineResults;
            }
            projectEntity.Name = newName;
            return projectEntity.Update();
        }

        /// <summary>
        /// Returns false after showing a toast at the first failure. Later steps depend on earlier
        /// ones: the database rename happens before any file moves, and the file moves happen
        /// before the recent entries are updated.
        /// </summary>
        public async Task<bool> Rename(string newName)
        {
            // Prompt user to unlock project to continue.
            // If the project is open and the project directory is renamed, the archive manager will not be able to create new files in the project.
            var unlocked = await CaptureDataSupport.StopRecordingPrompt();
            if (!unlocked)
            {
                return false;
            }

            // If connected, close the knowledge pack port.
            CaptureDataSupport.DisconnectFromKnowledgePack();

            // Updating opens this project's database, so the open project's database is set back
            // afterwards (a rename of the open project moves it below).
            var databaseFileLocation = DatabaseSupport.DatabaseFileLocation;
            var results = UpdateProjectDatabases(newName);
            // Restored on success and failure alike, before the result is checked.
            DatabaseSupport.DatabaseFileLocation = databaseFileLocation;
            if (!results.Success)
            {
                results.PrintErrorToast("Could not rename project");
                return false;
            }

            //Update project files
            if (!string.IsNullOrEmpty(LocalProjectPath))
            {
                // Pooled connections keep the project file open, which blocks the moves on Windows.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                //Rename project directory and files
                var oldDirectory = Path.GetDirectoryName(LocalProjectPath);
                // Example: for C:\Projects\Alpha\Alpha plus extension renamed to "Beta",
                // oldDirectory is C:\Projects\Alpha, both old names are "Alpha", projectsDirectory
                // is C:\Projects, and the new path is C:\Projects\Beta\Beta plus the project
                // extension.
                var oldProjectName = Path.GetFileName(Path.GetDirectoryName(LocalProjectPath));
                var oldProjectFileName = Path.GetFileNameWithoutExtension(LocalProjectPath);
                var projectsDirectory = Path.GetDirectoryName(oldDirectory);
                var projectFile = $"{newName}{Resources.ExtensionProjectFile}";
                var newProjectPath = Path.Combine(projectsDirectory, newName, projectFile);
                var newProjectDirectory = Path.GetDirectoryName(newProjectPath);
                // The directory name differs (case-sensitive), so the directory is moved and then
                // the file. The existing-directory check is skipped when only the case differs,
                // because that directory is the project's own.
                if (!newName.Equals(oldProjectName))
                {
                    if (!newName.Equals(oldProjectName, StringComparison.OrdinalIgnoreCase)
                        && Directory.Exists(newProjectDirectory))
                    {
                        Error($"Directory already exists at '{newProjectDirectory}'");
                        ErrorToast($"A project already exists with the name {newName}. Move or delete the existing directory to update the current project path");
                        return false;
                    }

                    var updateDirectory = FileOperations.RenameDirectory(oldDirectory, newProjectDirectory);
                    if (!updateDirectory)
                    {
                        ErrorToast("Could not rename directory files. See event log for details");
                        return false;
                    }
                    // After the directory move, the file still has its old name inside the new
                    // directory.
                    string oldProjectPath = Path.Combine(newProjectDirectory, Path.GetFileName(LocalProjectPath));
                    var updateFile = FileOperations.RenameFile(oldProjectPath, newProjectPath);
                    if (!updateFile)
                    {
                        ErrorToast("Could not rename file. See event log for details");
                        return false;
                    }
                    Success($"Project location updated '{newProjectDirectory}'");
                }
                //Rename project file
                else if (newName.Equals(oldProjectName) && !newName.Equals(oldProjectFileName))
                {
                    if (!newName.Equals(oldProjectFileName, StringComparison.OrdinalIgnoreCase)
                        && File.Exists(newProjectPath))
                    {
                        Error($"File already exists at '{newProjectPath}'");
                        ErrorToast($"A project file already exists with the name {projectFile}. Move or delete the existing file to update the current project path");
                        return false;
                    }

                    var updateFile = FileOperations.RenameFile(LocalProjectPath, newProjectPath);
                    if (!updateFile)
                    {
                        ErrorToast("Could not rename file. See event log for details");
                        return false;
                    }
                    Success($"Project file updated '{newProjectPath}'");
                }

                //Update Recent Project List
                var previousProjectPath = LocalProjectPath;
                // The path is captured before the summary's own record is changed below.
                foreach (var item in ProjectSelectSupport.Model.RecentProjects)
                {
                    // Recent entries are matched ignoring case, in line with Windows paths. The
                    // comparison uses the path captured before any entry changes.
                    if (item.LocalProjectPath.Equals(previousProjectPath,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        item.ProjectSummaryDto.LocalProjectPath = newProjectPath;
                    }
                }

                //Update project builder, if open
                ProjectExplorerSupport.UpdateProjectLocation(previousProjectPath, newProjectPath);

                //Update Project Summary
                ProjectSummaryDto.LocalProjectPath = newProjectPath;
            }

            // Name, path and state are all computed from the changed data, so their bindings are
            // raised. The recent list is then saved and read back.
            RefreshBindings();
            ProjectSelectSupport.SaveRecentProjects();
            ProjectSelectSupport.LoadRecentProjects();
            SuccessToast("Project renamed");
            return true;
        }

        public SolidColorBrush ForegroundColor
        {
            get
            {
                // Selected with an error gives light red; selected gives white; an error alone
                // gives red; otherwise black.
                if (IsSelected)
                {
                    if (IsFileError)
                    {
                        return SolidColorBrushHelper.Load("#FFF5BCBC");
                    }
                    return SolidColorBrushHelper.Load(Colors.White);

                }
                else
                {
                    if (IsFileError)
                    {
                        return SolidColorBrushHelper.Load(Colors.Red);
                    }
                    return SolidColorBrushHelper.Load(Colors.Black);
                }
            }
        }

        public string ToolTip
        {
            get
            {
                // On a file error the tooltip explains the load failure; otherwise it shows the
                // local path, which may be null.
                if (IsFileError)
                {
                    return $"Project details could not be loaded from file '{LocalProjectPath}'";
                }

                return LocalProjectPath;
            }
        }

        /// <summary>
        /// Covers the computed name, path and state properties and some counts. ForegroundColor and
        /// ToolTip are raised by the IsFileError and IsSelected setters instead.
        /// </summary>
        public void RefreshBindings()
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(LocalProjectPath));
            OnPropertyChanged(nameof(ServerState));
            OnPropertyChanged(nameof(ServerStateText));
            OnPropertyChanged(nameof(ServerStateRecentProject));
            OnPropertyChanged(nameof(ServerStateRecentProjectText));
            OnPropertyChanged(nameof(Files));
            OnPropertyChanged(nameof(Segments));
            OnPropertyChanged(nameof(Models));
        }
    }
}
