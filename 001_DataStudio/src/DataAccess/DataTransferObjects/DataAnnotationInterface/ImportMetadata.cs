using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;

/// <summary>
/// A name and value pair read from the annotation tool.
/// </summary>
public class ImportMetadata
{
    /// <summary>
    /// The name of the metadata.
    /// </summary>
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    /// <summary>
    /// The value of the metadata.
    /// </summary>
    [JsonProperty(PropertyName = "value")]
    public string Value { get; set; }
}
