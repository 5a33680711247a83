using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;

public class ImportSegment
{
    /// <summary>
    /// The name of the segment.
    /// </summary>
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    /// <summary>
    /// The value of the segment.
    /// </summary>
    [JsonProperty(PropertyName = "value")]
    public string Value { get; set; }

    /// <summary>
    /// Start and End are whole numbers; the unit is set by the annotation tool's JSON.
    /// </summary>
    [JsonProperty(PropertyName = "start")]
    public int Start { get; set; }

    [JsonProperty(PropertyName = "end")]
    public int End { get; set; }
}
