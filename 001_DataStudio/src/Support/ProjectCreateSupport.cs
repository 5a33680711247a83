/*
 * Checks and then creates a new project described by the shared NewProjectModel.
 * RunValidationRules trims the name, applies the name rules and rejects names already used
 * locally, reporting problems through Model.TextError. CreateProject saves the local project in a
 * folder named after the project, then registers the project through Project.Add. It logs the new
 * uuid and name and returns a summary that pairs the matching connected project with the local
 * path.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.Models.Project;
using DataStudio.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DataStudio.Support
{
    public static class ProjectCreateSupport
    {
        public static NewProjectModel Model = new NewProjectModel();

        public static ProjectSummary CreateProject()
        {
            var trimedProjectName = Model.ProjectName.Trim();
            var localProjectDirectory = Path.Combine(Model.ProjectDirectoryPath, trimedProjectName);

            // The local files are written before the remote project is added. A failure here
            // returns null before anything is added.
            var localProjectPath = ProjectSelectSupport.SaveLocalProject(localProjectDirectory, trimedProjectName);
            if (string.IsNullOrEmpty(localProjectPath))
            {
                return null;
            }

            var newProject = new Project()
            {
                Name = trimedProjectName
            };

            var results = newProject.Add();
            // On this failure the local project saved above stays on disk.
            if (!results.Success)
            {
                results.PrintErrorToast("Could not create project");
                return null;
            }

            var projectLog = new Dictionary<string, object>()
            {
                { "project_uuid", newProject.Uuid },
                { "project_name", trimedProjectName },
            };
            LogManager.ServerLog(LogLevel.INFO, "new_project", LogTag.None, JsonConvert.SerializeObject(projectLog));
            LogManager.SuccessToast(trimedProjectName + " created");

            // Looks up the new project by Uuid in the connection's project list; if it is absent,
            // ProjectSummary receives null.
            var project = MainWindowSupport.Model.ConnectModel.ProjectList.FirstOrDefault(p => p.Uuid.Equals(newProject.Uuid));
            var projectSummary = new ProjectSummary(project, localProjectPath);

            return projectSummary;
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

            var localProjectFullPath = Path.Combine(Model.ProjectDirectoryPath, Model.ProjectName);
            var localProjectFilePath = Path.Combine(Model.ProjectDirectoryPath, Model.ProjectName + Resources.ExtensionProjectFile);

            // A clash is either a folder with the project's name or a project file with that name
            // beside it.
            if (Directory.Exists(localProjectFullPath) || File.Exists(localProjectFilePath))
            {
                Model.TextError = "A project already exists with the name " + Model.ProjectName + " in your local directory. Update or move the existing project to continue.";
                return false;
            }

            return true;
        }
    }
}
