/*
 * Runs project creation, import, summary loading, name validation and the recent-project list
 * against real files in temp folders. Each test that needs a project builds a ProjectTestFolder,
 * calls ProjectSelectSupport and DatabaseSupport directly, and reads back rows, flags or error
 * text; the folder is deleted when the using scope ends. The recent-projects test writes to the
 * real settings file, so it snapshots the in-memory list, the settings list and the file text
 * first and restores all three in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Properties;
using DataStudio.Support;
using Xunit;

namespace DataStudio.Tests
{
    /// <summary>
    /// Creating and opening a local project, as far as it runs without WPF: OpenProject itself
    /// closes the open project and switches windows, and its load steps fill the Support models,
    /// so here the steps before them run and the rows they load are read back.
    /// </summary>
    [Collection("ProjectDatabase")]
    public class ProjectSelectTests
    {
        /// <summary>
        /// A project file named apart from its folder, imported under the folder's name into the
        /// same base folder, is renamed to the path the import then opens.
        /// </summary>
        [Fact]
        public void ImportUnderTheFolderNameRenamesTheProjectFile()
        {
            using var folder = new ProjectTestFolder();
            // Moving the file inside its own folder gives it a name that no longer matches the
            // folder, so source and target differ only in file name.
            var oldPath = Path.Combine(folder.ProjectDirectory, "Walk" + Resources.ExtensionProjectFile);
            File.Move(folder.ProjectPath, oldPath);

            // Source and target share a directory, so the asserts expect a rename: the
            // folder-named file exists and the old name is gone.
            Assert.True(ProjectImportSupport.CopyProjectFiles(oldPath, folder.ProjectPath));
            Assert.True(File.Exists(folder.ProjectPath));
            Assert.False(File.Exists(oldPath));
        }

        [Fact]
        public async Task NewLocalProjectOpensAgainWithItsRows()
        {
            using var folder = new ProjectTestFolder();
            // SaveLocalProject returns the folder-named file inside ProjectDirectory, e.g. "Test
            // Project" plus the project extension inside the "Test Project" folder.
            Assert.Equal(Path.Combine(folder.ProjectDirectory, ProjectTestFolder.ProjectName + Resources.ExtensionProjectFile), folder.ProjectPath);
            Assert.All(new[] { Resources.DirectoryCaptureData, Resources.DirectoryVideo, Resources.DirectoryModels, Resources.DirectoryTransforms },
                d => Assert.True(Directory.Exists(Path.Combine(folder.ProjectDirectory, d))));
            // AddProject writes the project row offline, and its id links the capture, label,
            // session and segment rows written next.
            folder.AddCaptureWithSegment(folder.AddProject());

            Assert.Equal(folder.ProjectPath, ProjectSelectSupport.GetProjectPath(folder.ProjectDirectory));
            var summary = new ProjectSummary(new RecentProjectDto { LocalProjectPath = folder.ProjectPath });
            ProjectSelectSupport.LoadProjectSummary(summary);
            // Expected are no file error, one capture, one segment and 2 MB, which matches the
            // FileSize of 2 * 1024 * 1024 bytes that AddCaptureWithSegment writes.
            Assert.Equal((false, 1, 1, 2d), (summary.IsFileError, summary.Files, summary.Segments, summary.SizeMb));
            // True means the file passed; the missing-file test below shows the false case.
            Assert.True(await ProjectSelectSupport.CheckProjectFileErrors(summary));

            // Called on the existing file so the Get...Entities calls below read this project; the
            // asserts show the earlier rows are still there.
            DatabaseSupport.CreateProjectDatabase(folder.ProjectPath);
            var project = new Project(DatabaseSupport.GetProjectEntities().Single());
            // A fixed date makes the round trip through UpdateOfflineProperties and
            // LoadProjectSummary checkable by equality.
            project.LastAccessed = new DateTime(2024, 5, 1);
            Assert.True(project.UpdateOfflineProperties().Success);
            ProjectSelectSupport.LoadProjectSummary(summary);
            Assert.Equal(project.LastAccessed, summary.LastAccessed);
            Assert.Equal(ProjectTestFolder.ProjectName, project.Name);
            Assert.Equal("Activity", DatabaseSupport.GetLabelEntities().Single().Name);
            Assert.Equal("Manual", DatabaseSupport.GetSessionEntities().Single().Name);
            Assert.Equal("walk.csv", DatabaseSupport.GetCaptureEntities().Single().Name);
        }

        [Fact]
        public async Task MissingOrEmptyProjectFileCannotBeOpened()
        {
            using var folder = new ProjectTestFolder();
            // The project file exists, but AddProject is never called, so it holds no project row
            // and counts as a file error.
            var empty = new ProjectSummary(new RecentProjectDto { LocalProjectPath = folder.ProjectPath });
            ProjectSelectSupport.LoadProjectSummary(empty);
            Assert.True(empty.IsFileError);

            // This path is never written, so the file is missing, not empty.
            var missing = new ProjectSummary(new RecentProjectDto { LocalProjectPath = Path.Combine(folder.Folder, "Gone.dsproj") });
            Assert.False(await ProjectSelectSupport.CheckProjectFileErrors(missing));
            // The error text is set on the shared ProjectSelectSupport.Model, not on the summary,
            // and quotes only the file name.
            Assert.Equal("Project file 'Gone.dsproj' could not be found", ProjectSelectSupport.Model.TextError);
        }

        /// <summary>
        /// The rules checked before the cloud's project names; those need the connection state.
        /// </summary>
        [Theory]
        [InlineData("  ", "Project name cannot be empty")]
        [InlineData("Gait/2", "Project name can only contain letters, numbers, spaces, hyphens and underscores")]
        public void ProjectNameRules(string projectName, string error)
        {
            // The second argument is passed as null, since these rules are checked before the
            // cloud's project names.
            Assert.Equal(error, ProjectSelectSupport.RunProjectNameValidationRules(projectName, null));
        }

        /// <summary>
        /// Loading the list links each entry to its cloud project, which needs the connection
        /// state, so only saving and removing run here.
        /// </summary>
        [Fact]
        public void RecentProjectsAreSavedAndRemoved()
        {
            var recentProjects = ProjectSelectSupport.Model.RecentProjects.ToList();
            var recentProjectDtos = Settings.Default.UserSettings.RecentProjectDtos;
            // Null when no settings file exists yet; finally then deletes the file rather than
            // writing it back.
            var settingsJson = File.Exists(Settings.FilePath) ? File.ReadAllText(Settings.FilePath) : null;
            var path = Path.Combine(Path.GetTempPath(), "Recent", "Recent.dsproj");
            var local = new ProjectSummary(new RecentProjectDto { LocalProjectPath = path, LastAccessDate = DateTime.UtcNow });
            try
            {
                ProjectSelectSupport.Model.RecentProjects.Clear();
                ProjectSelectSupport.Model.RecentProjects.Add(local);
                // An entry with no local path; the assert below shows that only the entry with a
                // path is saved.
                ProjectSelectSupport.Model.RecentProjects.Add(new ProjectSummary(new RecentProjectDto()));
                ProjectSelectSupport.SaveRecentProjects();
                Assert.Equal(new[] { path }, Settings.Default.UserSettings.RecentProjectDtos.Select(r => r.LocalProjectPath));
                // SaveRecentProjects writes through to the settings file on disk, not only to the
                // in-memory settings.
                Assert.Contains(path, File.ReadAllText(Settings.FilePath));

                // Removing the one saved entry empties the settings list and rewrites the file
                // without its path.
                ProjectSelectSupport.RemoveRecentProject(local);
                Assert.Empty(Settings.Default.UserSettings.RecentProjectDtos);
                Assert.DoesNotContain(path, File.ReadAllText(Settings.FilePath));
            }
            finally
            {
                ProjectSelectSupport.Model.RecentProjects.Clear();
                recentProjects.ForEach(ProjectSelectSupport.Model.RecentProjects.Add);
                Settings.Default.UserSettings.RecentProjectDtos = recentProjectDtos;
                if (settingsJson == null) File.Delete(Settings.FilePath); else File.WriteAllText(Settings.FilePath, settingsJson);
            }
        }
    }
}
