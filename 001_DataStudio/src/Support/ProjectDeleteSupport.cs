/*
 * Deletes the projects chosen in a shared static model. BusinessRules checks the selection in
 * Model.ProjectList and refuses it when it is empty or holds the open project. DeleteProjects then
 * works through the list it is given on a background task, under a progress dialog that cannot be
 * cancelled. For each project the cloud copy is removed before the local copy, and a failure at
 * either step skips the rest of that project. Once the dialog closes, the recent and full project
 * lists are reloaded, and one toast reports either the number deleted or that errors were logged.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.Project;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DataStudio.Support
{
    /// <summary>
    /// Deletes projects from the cloud, the local disk or both.
    /// </summary>
    public static class ProjectDeleteSupport
    {
        public static readonly ProjectDeleteModel Model = new ProjectDeleteModel();

        /// <summary>
        /// The open project cannot be deleted; it has to be closed first.
        /// </summary>
        public static bool BusinessRules()
        {
            if (Model.ProjectList.Count == 0)
            {
                LogManager.InfoToast("No projects selected");
                return false;
            }

            var currentProjectPath = ProjectExplorerSupport.Model.CurrentProjectFilePath;
            var currentProjectUuid = ProjectExplorerSupport.Model.CurrentProject?.Uuid;
            // The project counts as open if its path matches ignoring case, or if its Uuid
            // matches. The guards stop an empty current path or a null current Uuid from matching
            // projects that have no path or no Uuid.
            var openProject = Model.ProjectList.FirstOrDefault(p =>
                (!string.IsNullOrEmpty(currentProjectPath) && string.Equals(p.LocalProjectPath, currentProjectPath, StringComparison.OrdinalIgnoreCase))
                || (currentProjectUuid != null && p.Uuid == currentProjectUuid));
            if (openProject != null)
            {
                LogManager.ErrorToast($"'{openProject.Name}' is open. Close the project before deleting it");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes each project from the cloud and/or the local disk; a project that fails is
        /// logged and the others go on. A local project is removed with its folder when the folder
        /// is named after it, otherwise only its project file is removed.
        /// </summary>
        public static async Task DeleteProjects(List<ProjectSummary> projects, bool isCloud, bool isLocal)
        {
            var connectModel = MainWindowSupport.Model.ConnectModel;
            var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Deleting projects...");
            controller.SetCancelable(false);

            // These values are written inside the background task and read only after it has been
            // awaited.
            var totalDeleted = 0;
            var isErrors = false;
            await Task.Run(() =>
            {
                foreach (var project in projects)
                {
                    controller.SetMessage($"Deleting {project.Name}...");
                    if (isCloud && project.ProjectDao != null)
                    {
                        // Deleting from the cloud needs a sign-in. Without one the project is
                        // counted as an error, and its local copy is also kept, because of the
                        // continue.
                        if (!connectModel.Connected)
                        {
                            LogManager.Error($"Sign in to delete '{project.Name}' from the cloud");
                            isErrors = true;
                            continue;
                        }

                        var results = project.ProjectDao.Remove();
                        if (!results.Success)
                        {
                            results.PrintError($"Could not delete '{project.Name}' from the cloud");
                            isErrors = true;
                            continue;
                        }
                        // This keeps the connected list of cloud projects in step with the
                        // removal.
                        connectModel.ProjectList.Remove(project.ProjectDao);
                    }

                    if (isLocal && project.HasLocalProject)
                    {
                        // Pooled connections keep the project file open, which blocks the delete on Windows.
                        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                        var projectDirectory = Path.GetDirectoryName(project.LocalProjectPath);
                        // A folder named after the project file, ignoring case, is treated as the
                        // project's own folder and removed whole. For example, a file Alpha inside
                        // folder Alpha removes the folder, while a file Alpha inside folder Shared
                        // removes only the file.
                        var isDeleted = Path.GetFileName(projectDirectory).Equals(project.LocalProjectNameNoExtension, StringComparison.OrdinalIgnoreCase)
                            ? FileOperations.DeleteDirectory(projectDirectory)
                            : FileOperations.DeleteFile(project.LocalProjectPath);
                        if (!isDeleted)
                        {
                            isErrors = true;
                            continue;
                        }
                        // This drops the recent entries for the deleted path so the reloaded
                        // recent list no longer shows it. The settings are saved once, after the
                        // loop.
                        Properties.Settings.Default.UserSettings.RecentProjectDtos.RemoveAll(r => string.Equals(r.LocalProjectPath, project.LocalProjectPath, StringComparison.OrdinalIgnoreCase));
                    }

                    totalDeleted++;
                }
                Properties.Settings.Default.Save();
            });
            await controller.CloseAsync();

            // The recent projects are loaded first because RefreshProjects reads
            // Model.RecentProjects to find project files stored outside the base directory.
            ProjectSelectSupport.LoadRecentProjects();
            ProjectSelectSupport.RefreshProjectsNoController();

            // Any error replaces the count. For example, if 1 of 3 projects fails, only the error
            // toast shows and the 2 deletions are not reported.
            if (isErrors)
            {
                LogManager.ErrorToast("One or more projects could not be deleted. See event log for details");
            }
            else
            {
                LogManager.SuccessToast($"{totalDeleted} project(s) deleted");
            }
        }
    }
}
