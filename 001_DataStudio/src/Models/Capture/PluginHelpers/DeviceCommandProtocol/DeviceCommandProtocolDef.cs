namespace DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol
{
    /// <summary>
    /// Ids of the one-packet management commands. The id is the first byte of a command, and the
    /// device answers a query with the same id in the first byte of its reply (status 252,
    /// version 249, as the command characteristic handlers parse them).
    /// </summary>
    public static class DeviceCommandProtocolDef
    {
        public enum TMgmtCmdId : byte
        {
            ClearSensors = 0xF0,
            AddSensor = 0xF1,
            EndSensorsDefs = 0xF2,
            SetUnixSec = 0xF3,
            Record = 0xF4,
            RecordEnd = 0xF5,
            ClearStatus = 0xF6,
            Version = 0xF9,
            StatusQuery = 0xFC
        }
    }
}
