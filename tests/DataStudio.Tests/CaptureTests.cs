using System;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Local;
using DataStudio.Support;
using Xunit;

namespace DataStudio.Tests;

/// <summary>
/// Capture changes while no cloud project is connected are kept in the project database. Add and
/// the removal of a cloud capture read the static Support models, which need WPF, so the row is
/// stored as an offline add stores it and the capture is loaded from it as the explorer does.
/// </summary>
[Collection("ProjectDatabase")]
public class CaptureTests : IDisposable
{
    private readonly ProjectDatabaseFixture db = new ProjectDatabaseFixture();

    public void Dispose() => db.Dispose();

    [Fact]
    public void UpdateRemove_OfflineLocalCapture_GoThroughTheProjectDatabase()
    {
        var entity = new CaptureEntity(db.Project.Id);
        entity.Map(new Capture { NameWithExtension = "walk.csv", NumberSamples = 100 });
        entity.LocalStatus = LocalStatusCapture.ToBeAdded;
        entity.Add();
        var capture = new Capture(entity, null);

        capture.NameWithExtension = "run.csv";
        capture.TrimSensorEnd = 2.5;
        Assert.True(capture.Update().Success);
        var stored = DatabaseSupport.GetCaptureEntities().Single();
        Assert.Equal(("run.csv", 2.5, 100, LocalStatusCapture.ToBeAdded), (stored.Name, stored.TrimSensorEnd, stored.NumberSamples, stored.LocalStatus));

        Assert.True(capture.Remove().Success);
        Assert.Empty(DatabaseSupport.GetCaptureEntities());
    }
}
