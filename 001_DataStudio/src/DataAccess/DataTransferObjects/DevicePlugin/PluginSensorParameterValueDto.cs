/*
 * One selectable value of a sensor parameter: the raw number, its byte count, and the text shown
 * for it.
 */
using DataStudio.Common.Utilities;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class PluginSensorParameterValueDto : ObservableContent
{
    [JsonProperty(PropertyName = "actual_value")]
    public ulong Value { get; set; }

    [JsonProperty(PropertyName = "num_bytes")]
    public int NumBytes { get; set; }

    [JsonProperty(PropertyName = "display_value")]
    public string DisplayValue { get; set; }

    /// <summary>
    /// Not serialized. DevicePluginSensorDto.IsSelected reads this flag to choose a starting value.
    /// </summary>
    [JsonIgnore]
    public bool IsDefault { get; set; }
}
