using System;
using System.IO;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Local;
using DataStudio.Support;
using Microsoft.Data.Sqlite;

namespace DataStudio.Tests
{
    /// <summary>
    /// A project made in a temp folder the way the New Project window makes it: SaveLocalProject,
    /// then the project row that Project.Add writes offline (Project.Add itself reads the main
    /// window's connection state, which needs WPF). The folder is deleted on Dispose.
    /// </summary>
    public sealed class ProjectTestFolder : IDisposable
    {
        public const string ProjectName = "Test Project";

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "DataStudioProject_" + Guid.NewGuid().ToString("N"));

        public string ProjectDirectory => Path.Combine(Folder, ProjectName);

        public string ProjectPath { get; }

        public ProjectTestFolder()
        {
            ProjectPath = ProjectSelectSupport.SaveLocalProject(ProjectDirectory, ProjectName);
        }

        public int AddProject()
        {
            var projectEntity = new ProjectEntity();
            projectEntity.Map(new Project { Name = ProjectName });
            projectEntity.LocalStatus = LocalStatus.ToBeAdded;
            projectEntity.Add();
            return projectEntity.Id;
        }

        /// <summary>
        /// A capture file with one labelled segment in a session, all not yet uploaded.
        /// </summary>
        public void AddCaptureWithSegment(int projectId)
        {
            var capture = new CaptureEntity(projectId) { Name = "walk.csv", FileSize = 2 * 1024 * 1024, NumberSamples = 1000, LocalStatus = LocalStatusCapture.ToBeAdded };
            var label = new LabelEntity(projectId);
            label.ConvertOfflineLabel("Activity", false, true);
            var session = new SessionEntity(projectId) { Name = "Manual", Custom = true, LocalStatus = LocalStatus.ToBeAdded };
            capture.Add();
            label.Add();
            session.Add();
            var labelValue = new LabelValueEntity(label.Id);
            labelValue.ConvertOfflineLabeLValue("Walking");
            labelValue.Add();
            new CaptureLabelValueEntity(projectId, capture.Id, label.Id, labelValue.Id, session.Id)
            {
                CaptureSampleSequenceStart = 100, CaptureSampleSequenceEnd = 199, LocalStatus = LocalStatus.ToBeAdded
            }.Add();
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }
}
