using System.Collections.Generic;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Support;
using Xunit;

namespace DataStudio.Tests;

/// <summary>
/// Live capture as far as it runs without WPF. The recording log of CaptureDataSupport is not
/// reached: the class's static timer is a DispatcherTimer, which needs WPF.
/// </summary>
public class LiveCaptureTests
{
    [Fact]
    public void PulledDeviceRecording_KeepsItsNameForTheImport()
    {
        // As SensorTileBoxDevice.TransferFileFromDevice names the temporary file from the
        // recording's "<name>.qlsm" and hands it to the import.
        using var tempQlsm = new DisposableTempFile("walk.qlsm", FileType.Qlsm);

        var importFile = Assert.Single(ImportSupport.LoadRawSensorFiles(new List<string> { tempQlsm.FilePath }));
        Assert.Equal("walk.qlsm", importFile.FileName);
    }
}
