using System;
using System.IO;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Local;
using DataStudio.Properties;
using DataStudio.Support;
using Microsoft.Data.Sqlite;

namespace DataStudio.Tests;

/// <summary>
/// A new project database in a temp folder, made the current database, with the project row an
/// offline project add writes. The static Support models need WPF, so no project is opened. The
/// folder is deleted on Dispose. Tests using it go in [Collection("ProjectDatabase")], since the
/// database location is static.
/// </summary>
public sealed class ProjectDatabaseFixture : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "DataStudioTests_" + Guid.NewGuid().ToString("N"));

    public string FilePath => Path.Combine(Folder, "Test" + Resources.ExtensionProjectFile);

    public ProjectEntity Project { get; } = new ProjectEntity { Name = "Test", LocalStatus = LocalStatus.ToBeAdded };

    public ProjectDatabaseFixture()
    {
        Directory.CreateDirectory(Folder);
        DatabaseSupport.CreateProjectDatabase(FilePath);
        Project.Add();
    }

    public void Dispose()
    {
        DatabaseSupport.DatabaseFileLocation = null;
        SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, true);
    }
}
