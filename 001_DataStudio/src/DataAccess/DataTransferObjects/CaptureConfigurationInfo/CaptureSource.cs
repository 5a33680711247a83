using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;

/// <summary>
/// One source within a capture device, holding a single sample rate.
/// </summary>
public class CaptureSource
{
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    /// <summary>
    /// Since we add in part to the column header in collections, they need to be deserialized
    /// </summary>
    [JsonProperty(PropertyName = "part")]
    public string Part { get; set; }

    [JsonProperty(PropertyName = "sample_rate")]
    public int SampleRate { get; set; }

    [JsonProperty(PropertyName = "sensors")]
    public List<SensorInfo> SensorInfos { get; set; }

    [JsonProperty(PropertyName = "sensor_combinations")]
    public List<SensorCombination> SensorCombinations { get; set; }

    /// <summary>
    /// TotalColumnCount and ColumnNames are never written to JSON, so they must be refilled after
    /// loading.
    /// </summary>
    [JsonIgnore]
    public int TotalColumnCount { get; set; }

    [JsonIgnore]
    public List<string> ColumnNames { get; set; } = new List<string>();
}
