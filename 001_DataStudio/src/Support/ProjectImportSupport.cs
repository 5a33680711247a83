/*
 * Moves an existing local project under the base project directory with a chosen name, optionally
 * uploads it, and opens it. Initialize fills the shared model from the summary, and
 * RunValidationRules checks the name and the chosen location. ImportProject builds the target path
 * as base, then name, then name plus the project extension, and moves the files with
 * CopyProjectFiles. It then points the summary at the new file, uploads when connected, and opens
 * the project.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.Project;
using DataStudio.Properties;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DataStudio.Support
{
    public static class ProjectImportSupport
    {
        public static ProjectImportModel Model = new ProjectImportModel();

        public static void Initialize(ProjectSummary projectSummary)
        {
            Model.ProjectSummary = projectSummary;
            // The default name is the current project file's name without its extension.
            Model.ProjectName = Path.GetFileNameWithoutExtension(projectSummary.LocalProjectPath);
        }

        /// <summary>
        /// Moves a project to the new file path. It returns false on any failed step, and true when
        /// the path does not change.
        /// </summary>
        public static bool CopyProjectFiles(string oldProjectFilePath, string newProjectFilePath)
        {
            var oldDirectoryPath = Path.GetDirectoryName(oldProjectFilePath);
            var newDirectoryPath = Path.GetDirectoryName(newProjectFilePath);

            // This comparison is case-sensitive, so a path that differs only in letter case still
            // goes through the move.
            if (!oldProjectFilePath.Equals(newProjectFilePath))
            {
                try
                {
                    // Pooled connections keep the project file open, which blocks the moves on Windows.
                    Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                    if (oldDirectoryPath.Equals(newDirectoryPath))
                    {
                        // Same folder: only the project file is renamed below.
                    }
                    else if (oldDirectoryPath.Equals(newDirectoryPath, StringComparison.OrdinalIgnoreCase))
                    {
                        var renameSuccess = FileOperations.RenameDirectory(oldDirectoryPath, newDirectoryPath);
                        if (!renameSuccess) return false;
                    }
                    else
                    {
                        // A different folder is copied whole; nothing here deletes the old folder.
                        var copySuccess = FileOperations.CopyDirectory(oldDirectoryPath, newDirectoryPath);
                        if (!copySuccess) return false;
                    }

                    // After the folder step, the project file in the new folder still has its old
                    // name. For example, moving A/Old/Old.ext to B/New/New.ext copies A/Old to
                    // B/New and then renames B/New/Old.ext to New.ext.
                    var oldProjectFileName = Path.GetFileName(oldProjectFilePath);
                    var currentProjectPath = Path.Combine(newDirectoryPath, oldProjectFileName);
                    var renameSuccess2 = FileOperations.RenameFile(currentProjectPath, newProjectFilePath);
                    if (!renameSuccess2) return false;
                }
                catch (Exception e)
                {
                    // Any exception is logged and reported as false, so the caller shows a single
                    // toast.
                    LogManager.Error("Could not copy local project files. " + e.Message);
                    return false;
                }
            }

            return true;
        }

        public static async Task<bool> ImportProject(ProjectSummary projectSummary, string projectName)
        {
            var baseProjectDirectory = MainWindowSupport.Model.BaseProjectDirectory;
            var localProjectDirectoryPath = Path.Combine(baseProjectDirectory, projectName);
            var localProjectFilePath = Path.Combine(localProjectDirectoryPath, projectName + Resources.ExtensionProjectFile);

            var copySuccess = CopyProjectFiles(projectSummary.LocalProjectPath, localProjectFilePath);
            if (!copySuccess)
            {
                LogManager.ErrorToast("Could not copy project files to new location. See event log for details");
                return false;
            }

            // The summary is pointed at the new file before the upload and open, so both use the
            // moved copy.
            projectSummary.ProjectSummaryDto.LocalProjectPath = localProjectFilePath;

            if (MainWindowSupport.Model.ConnectModel.Connected)
            {
                // If the upload fails, the files have already been moved and the project is not
                // opened.
                var uploadSuccess = await ProjectExplorerSupport.UploadProjectToCloud(localProjectFilePath);
                if (!uploadSuccess)
                {
                    return false;
                }

                MainWindowSupport.Model.ConnectModel.IsProjectSyncEnabled = true;
                // After a successful upload, sync is switched on and the summary is refreshed from
                // the connection's selected project.
                projectSummary.LoadBasic(MainWindowSupport.Model.ConnectModel.SelectedProject);
            }

            // Opened whether or not the application is connected.
            await ProjectSelectSupport.OpenProject(projectSummary, true, false);
            return true;
        }

        public static bool RunValidationRules()
        {
            Model.ProjectName = Model.ProjectName.Trim();

            var projectNameError = ProjectSelectSupport.RunProjectNameValidationRules(Model.ProjectName, null);
            if (!string.IsNullOrEmpty(projectNameError))
            {
                Model.TextError = projectNameError;
                return false;
            }

            var newLocalProjectDirectory = Model.NewProjectDirectory;
            var localProjectDirectoryPath = Path.GetDirectoryName(Model.ProjectSummary.LocalProjectPath);

            // An existing target folder is allowed only when it is the project's own folder,
            // compared without regard to letter case.
            if (Directory.Exists(newLocalProjectDirectory)
                && !localProjectDirectoryPath.Equals(newLocalProjectDirectory, StringComparison.OrdinalIgnoreCase))
            {
                Model.TextError = "Project already exists with the name '" + Model.ProjectName + "' in the new location. Update or move the existing project to continue.";
                return false;
            }

            // Check if directory is the same as the currently selected project - if so prompt the user to select a new directory
            var currentProjectDirectoryPath = Path.GetDirectoryName(Model.ProjectSummary.LocalProjectPath);
            if (currentProjectDirectoryPath.Equals(Model.Directory, StringComparison.OrdinalIgnoreCase))
            {
                // The parent of Model.Directory is offered in the message as the folder to pick to
                // keep the project where it is.
                var originalFolder = Path.GetDirectoryName(Model.Directory);

                Model.TextError = "Select a default import location. All projects will be stored in this location. " +
                    "Select the directory '" + originalFolder + "' if you would like to keep the current project in the original location.";
                return false;
            }

            return true;
        }
    }
}
