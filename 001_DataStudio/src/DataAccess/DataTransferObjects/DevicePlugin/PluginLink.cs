/*
 * Holds a titled link with an optional description, as listed in a plugin's documentation or
 * firmware download links.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class PluginLink
{
    [JsonProperty(PropertyName = "title")]
    public string Title { get; set; }

    [JsonProperty(PropertyName = "link")]
    public string Link { get; set; }

    [JsonProperty(PropertyName = "description")]
    public string Description { get; set; }

    /// <summary>
    /// False for both a null and an empty description.
    /// </summary>
    [JsonIgnore]
    public bool HasDescription => !string.IsNullOrEmpty(Description);
}
