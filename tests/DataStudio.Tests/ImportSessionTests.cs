using System.Collections.Generic;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Support;
using Xunit;

namespace DataStudio.Tests
{
    /// <summary>
    /// The import settings a project keeps. OpenProject closes the open project and switches
    /// windows (WPF), so its steps up to the import settings run here: the project is read from
    /// its file and its settings go to the import model as OpenProject passes them.
    /// </summary>
    [Collection("ProjectDatabase")]
    public class ImportSessionTests
    {
        [Fact]
        public void SavedImportSettingsAreBackAfterOpeningTheProject()
        {
            using var folder = new ProjectTestFolder();
            folder.AddProject();
            var project = new Project(DatabaseSupport.GetProjectEntities().Single());
            project.ImportSettings = new ImportSettings
            {
                SkipLines = 3,
                IndexColumnSetting = new ImportColumnSetting { ColumnIndex = 0, ColumnHeader = "time", MappedColumnHeader = "sequence" },
                ColumnSettings = new List<ImportColumnSetting> { new ImportColumnSetting { ColumnIndex = 1, ColumnHeader = "ax", MappedColumnHeader = "AccelX" } }
            };
            Assert.True(project.UpdateOfflineProperties().Success);

            DatabaseSupport.CreateProjectDatabase(folder.ProjectPath);
            ImportSupport.LoadImportConfiguration(new Project(DatabaseSupport.GetProjectEntities().Single()).ImportSettings);

            var model = ImportSupport.ImportModel;
            Assert.Equal((3, 0, "time"), (model.SkipLines, model.IndexColumnSetting.ColumnIndex, model.IndexColumnSetting.ColumnHeader));
            Assert.Equal(("ax", "AccelX"), (model.ProjectImportColumnSettings.Single().ColumnHeader, model.ProjectImportColumnSettings.Single().MappedColumnHeader));
            ImportSupport.LoadImportConfiguration(null);
            model.ProjectImportColumnSettings = new List<ImportColumnSetting>();
        }
    }
}
