using System.Collections.Generic;
using DataStudio.BusinessAccess;
using DataStudio.Support;
using Xunit;

namespace DataStudio.Tests
{
    /// <summary>
    /// Writing the export (WriteExportFiles) needs the session and project-property models, which
    /// need WPF; what the export is asked to write is checked here.
    /// </summary>
    public class ExportTests
    {
        [Theory]
        [InlineData(true, true, null)]
        [InlineData(true, false, "Select at least one item to export")]
        [InlineData(false, true, "No files selected to export")]
        public void ExportNeedsFilesAndSomethingToWrite(bool withFile, bool withMetadata, string warning)
        {
            var model = ExportSupport.Model;
            model.ExportFileList = withFile ? new List<Capture> { new Capture { NameWithExtension = "walk.csv" } } : new List<Capture>();
            model.ExportSegments = model.ExportVideoInformation = model.IncludeSensorData = false;
            model.ExportMetadata = withMetadata;

            Assert.Equal(warning == null, ExportSupport.ValidateFormat());
            Assert.Equal(warning, model.ExportWarningText);
        }
    }
}
