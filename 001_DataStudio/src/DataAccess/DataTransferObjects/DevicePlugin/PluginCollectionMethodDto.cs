/*
 * Describes one collection method a plugin offers: an internal name, a display name, a storage
 * path, and whether it is the default.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class PluginCollectionMethodDto
{
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "display_name")]
    public string DisplayName { get; set; }

    [JsonProperty(PropertyName = "storage_path")]
    public string StoragePath { get; set; }

    [JsonProperty(PropertyName = "is_default")]
    public bool IsDefault { get; set; }
}
