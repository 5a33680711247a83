using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;

/// <summary>
/// A sensor parameter as stored in a capture configuration.
/// </summary>
public class SensorParameter
{
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    /// <summary>
    /// Unsigned 64-bit, so any value that fits in NumBytes bytes can be held, up to 8 bytes.
    /// </summary>
    [JsonProperty(PropertyName = "value")]
    public ulong Value { get; set; }

    /// <summary>
    /// The number of bytes in the value that is set in bytes
    /// </summary>
    [JsonProperty(PropertyName = "num_bytes")]
    public int NumBytes { get; set; }

    [JsonProperty(PropertyName = "units")]
    public string Units { get; set; }
}
