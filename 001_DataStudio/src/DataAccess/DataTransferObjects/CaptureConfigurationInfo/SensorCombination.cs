/*
 * Maps a JSON "combined_id" and its "sensors_in_combo" list onto a combined identifier and the
 * sensor identifiers it groups.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;

public class SensorCombination
{
    [JsonProperty(PropertyName = "combined_id")]
    public uint CombinedId { get; set; }

    [JsonProperty(PropertyName = "sensors_in_combo")]
    public List<uint> SensorsInCombination { get; set; }
}
