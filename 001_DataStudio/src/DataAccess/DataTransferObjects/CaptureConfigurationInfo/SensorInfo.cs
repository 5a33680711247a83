using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;

/// <summary>
/// One sensor within a capture source.
/// </summary>
public class SensorInfo
{
    [JsonProperty(PropertyName = "type")]
    public string Type { get; set; }

    /// <summary>
    /// Defaults to one column.
    /// </summary>
    [JsonProperty(PropertyName = "column_count")]
    public int ColumnCount { get; set; } = 1;

    /// <summary>
    /// Stored under "column_names", while DevicePluginSensorDto uses "column_suffixes" for the same
    /// property name.
    /// </summary>
    [JsonProperty(PropertyName = "column_names")]
    public List<string> ColumnSuffixNames { get; set; } = new List<string>();

    [JsonProperty(PropertyName = "parameters")]
    public List<SensorParameter> Parameters { get; set; }

    /// <summary>
    /// The unique identifier for the sensor
    /// </summary>
    [JsonProperty("sensor_id")]
    public uint SensorId { get; set; }

    /// <summary>
    /// The ability to live stream from this sensor
    /// </summary>
    [JsonProperty("can_live_stream")]
    public bool CanLiveStream { get; set; }
}
