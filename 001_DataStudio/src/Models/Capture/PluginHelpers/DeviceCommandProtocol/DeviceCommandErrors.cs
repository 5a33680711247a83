/*
 * Names the error numbers carried by a device status reply, each stored as one byte; 0 means no
 * error and 1 to 7 name specific faults.
 */
namespace DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol
{
    /// <summary>
    /// Error number of a status reply (DeviceCommandStatusMessage.ErrorNum).
    /// </summary>
    public enum DeviceCommandErrors : byte
    {
        DeviceCommandErrorOk = 0,
        DeviceCommandErrorFilesystem = 1,
        DeviceCommandErrorIllegalRate = 2,
        DeviceCommandErrorUnknownMajorCmd = 3,
        DeviceCommandErrorUnknownMinorCmd = 4,
        DeviceCommandErrorUnknownSensor = 5,
        DeviceCommandErrorInvalidParameter = 6,
        DeviceCommandErrorInvalidConfig = 7
    }
}
