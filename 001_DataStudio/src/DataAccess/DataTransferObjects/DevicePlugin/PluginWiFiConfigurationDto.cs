/*
 * Holds a device's IP address and port (80 unless set); neither is serialized.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class PluginWiFiConfigurationDto
{
    [JsonIgnore]
    public string DeviceIpAddress { get; set; }

    [JsonIgnore]
    public int DevicePort { get; set; } = 80;
}
