using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.DataAccess.Local;
using DataStudio.Models.LabelExplorer;
using DataStudio.Properties;
using DataStudio.Support;
using NAudio.Wave;
using Xunit;

namespace DataStudio.Tests
{
    /// <summary>
    /// Job cores that run without WPF: the length the import records for a file, the segment
    /// statistics row and the confusion matrix layout. (The statistics and matrix calculations
    /// start a DispatcherTimer, so they do not run here.)
    /// </summary>
    public class JobCoreTests
    {
        /// <summary>
        /// An imported file without a sample count from its parse gets one from the file: WAV
        /// samples of channel 0, CSV lines after the header.
        /// </summary>
        [Theory]
        [InlineData("walk.wav", null, 5)]
        [InlineData("walk.csv", null, 2)]
        [InlineData("walk.csv", 7, 7)]
        public async Task ImportRecordsTheFileLength(string name, int? numberSamples, int fileLength)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name);
            if (name.EndsWith(".csv")) File.WriteAllLines(path, new[] { "AccX", "1", "2" });
            else using (var writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1))) writer.Write(new byte[10], 0, 10);
            var importFile = new ImportFile { FilePath = path };

            await ImportSupport.GetFileLength(new Capture { NumberSamples = numberSamples }, importFile);
            File.Delete(path);

            Assert.Equal(fileLength, importFile.FileLength);
        }

        /// <summary>
        /// The row the statistics export writes per sensor (a missing quartile stays empty) and
        /// the text the window shows, with more decimals for smaller values.
        /// </summary>
        [Fact]
        public void SegmentStatisticsRowAndText()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var summary = new SensorStatisticSummary { ColumnName = "AccX", Mean = 1.5, StandardDeviation = 0.25, Min = -2, Median = 15, Max = 40 };
            try
            {
                Assert.Equal("AccX,1.5,0.25,-2,,15,,40", summary.ToCsv());
                Assert.Equal(("1.500", "0.2500", "15.0", "40", "0"), (summary.TextMean, summary.TextStandardDeviation, summary.GetFormattedNumber(15), summary.GetFormattedNumber(40), summary.GetFormattedNumber(0)));
                Assert.Null(summary.GetFormattedNumber(null));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Rows and columns share one sorted label list, without the metric rows and columns, and
        /// the empty tag comes last only where it occurs.
        /// </summary>
        [Fact]
        public void ConfusionMatrixLabelsAreSortedWithTheEmptyTagLast()
        {
            var matrix = new ConfusionMatrix("N/A", ConfusionMatrixMode.SegmentAnalysis)
            {
                ["Walk"] = new Dictionary<string, float> { ["Walk"] = 3, ["N/A"] = 1, [ConfusionMatrix.HEADER_SUPPORT] = 4 },
                ["Run"] = new Dictionary<string, float> { ["Jump"] = 1 },
                [ConfusionMatrix.HEADER_PREDICTED] = new Dictionary<string, float> { ["Sit"] = 0 }
            };

            Assert.Equal(new[] { "Jump", "Run", "Walk", "N/A" }, matrix.GetColumnHeaders());
            Assert.Equal(new[] { "Jump", "Run", "Walk" }, matrix.GetRowHeaders());
        }
    }

    /// <summary>
    /// The export location rules. ExportTests use the same static export model, so this runs
    /// apart from all other tests.
    /// </summary>
    [CollectionDefinition(nameof(ExportLocationTests), DisableParallelization = true)]
    [Collection(nameof(ExportLocationTests))]
    public class ExportLocationTests
    {
        [Theory]
        [InlineData(false, " Export.dai ", "Export folder does not exist")]
        [InlineData(true, "Export.csv", "'Export.csv' must be a .dai file")]
        [InlineData(true, " Old.DAI", "'Old.DAI' already exists in the export folder")]
        [InlineData(true, " Export.dai ", null)]
        public void ExportGoesToANewDaiFileInAnExistingFolder(bool folderExists, string fileName, string warning)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "texp-" + Guid.NewGuid())).FullName;
            File.WriteAllText(Path.Combine(folder, "Old.DAI"), "[]");
            var exportFolder = Settings.Default.ExportFolderLocation;
            Settings.Default.ExportFolderLocation = folderExists ? folder : Path.Combine(folder, "gone");
            ExportSupport.Model.ExportFileName = fileName;
            try
            {
                Assert.Equal(warning == null, ExportSupport.ValidateFileLocation());
                Assert.Equal(warning, ExportSupport.Model.ExportWarningText);
            }
            finally
            {
                Settings.Default.ExportFolderLocation = exportFolder;
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>
    /// Segments deleted in the Label Explorer are deleted through the project, here in a local
    /// project. (Adds and updates map each segment's label value, which cannot be loaded without
    /// WPF: its colour is a brush.)
    /// </summary>
    [Collection("ProjectDatabase")]
    public class SegmentDeleteTests : IDisposable
    {
        private readonly ProjectDatabaseFixture db = new ProjectDatabaseFixture();

        public void Dispose() => db.Dispose();

        [Fact]
        public void UploadedSegmentsWaitForTheSyncToDeleteThem()
        {
            var capture = new CaptureEntity(db.Project.Id) { Name = "walk.csv" };
            capture.Add();
            var session = new SessionEntity(db.Project.Id) { Name = "Manual" };
            session.Add();
            var label = new LabelEntity(db.Project.Id);
            label.ConvertOfflineLabel("Activity", false, false);
            label.Add();
            var labelValue = new LabelValueEntity(label.Id);
            labelValue.ConvertOfflineLabeLValue("Walk");
            labelValue.Add();
            foreach (var start in new[] { 0, 100, 200 })
            {
                new CaptureLabelValueEntity(db.Project.Id, capture.Id, label.Id, labelValue.Id, session.Id) { Uuid = start > 0 ? Guid.NewGuid() : null, CaptureSampleSequenceStart = start, CaptureSampleSequenceEnd = start + 99 }.Add();
            }
            var captures = new[] { new Capture(capture, null) };
            var segments = DatabaseSupport.GetCaptureLabelValueEntities(captures).Select(e => new CaptureLabelValue(captures[0], null, null, null, e)).ToList();

            Assert.True(new Project(db.Project).RemoveCaptureLabelValuesBatch(segments).Success);

            // The one never uploaded is gone; the others are marked, each at its own negative sample.
            Assert.Equal(new[] { (0, LocalStatus.ToBeDeleted), (-1, LocalStatus.ToBeDeleted) },
                DatabaseSupport.GetCaptureLabelValueEntities(captures).OrderBy(e => e.Id).Select(e => (e.CaptureSampleSequenceEnd, e.LocalStatus.Value)));
        }
    }

    /// <summary>
    /// Renaming a local project renames it in its project file first; the folder and file renames
    /// follow in ProjectSummary.Rename after the capture prompt, which needs WPF.
    /// </summary>
    [Collection("ProjectDatabase")]
    public class ProjectRenameTests
    {
        [Theory]
        [InlineData(true, null)]
        [InlineData(false, "Project file was empty at '{0}'")]
        public void RenameUpdatesTheProjectFile(bool hasProjectRow, string error)
        {
            using var folder = new ProjectTestFolder();
            if (hasProjectRow) folder.AddProject();
            var summary = new ProjectSummary(new RecentProjectDto { LocalProjectPath = folder.ProjectPath });

            var results = summary.UpdateProjectDatabases("Gait");

            Assert.Equal((error == null, error == null ? null : string.Format(error, folder.ProjectPath)), (results.Success, results.ErrorMessage));
            Assert.Equal(hasProjectRow ? new[] { "Gait" } : new string[0], DatabaseSupport.GetProjectEntities().Select(p => p.Name));
        }

        [Fact]
        public void RenameWithoutProjectFileOrConnectionFailsCleanly()
        {
            var summary = new ProjectSummary(new RecentProjectDto());

            var results = summary.UpdateProjectDatabases("Gait");

            Assert.Equal((false, "Cloud project cannot be renamed while disconnected"), (results.Success, results.ErrorMessage));
        }
    }
}
