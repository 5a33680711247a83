/*
 * Names a combined id for a set of sensor ids. The UseCombination flag is never serialized.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class PluginSensorCombinationDto
{
    [JsonProperty(PropertyName = "combined_id")]
    public uint CombinedId { get; set; }

    [JsonProperty(PropertyName = "sensors_in_combo")]
    public List<uint> SensorsInCombination { get; set; }

    [JsonIgnore]
    public bool UseCombination { get; set; }
}
