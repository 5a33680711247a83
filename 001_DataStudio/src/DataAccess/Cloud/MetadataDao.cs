using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// A metadata name with its value, as listed for a file or a segment.
/// </summary>
public class MetadataDao
{
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "value")]
    public string Value { get; set; }
}
