/*
 * Describes one capture source of a device plugin. It holds the name, part, allowed sample rates,
 * sensors and sensor combinations from JSON, plus JSON-ignored default flags and throughput set
 * elsewhere.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class PluginCaptureSourceDto
{
	/// <summary>
	/// Empty lists let HasSampleRates and HasSensors return false instead of throwing when the JSON
	/// omits those keys. SensorCombinations gets no such default and may stay null.
	/// </summary>
	public PluginCaptureSourceDto()
	{
		SampleRates = new List<int>();
		DevicePluginSensors = new List<DevicePluginSensorDto>();
	}

	[JsonProperty(PropertyName = "name")]
	public string Name { get; set; }

	[JsonProperty(PropertyName = "part")]
	public string Part { get; set; }

	[JsonProperty(PropertyName = "sample_rates")]
	public List<int> SampleRates { get; set; }

	[JsonProperty(PropertyName = "sensors")]
	public List<DevicePluginSensorDto> DevicePluginSensors { get; set; }

    [JsonIgnore]
    public bool HasSampleRates => SampleRates.Count > 0;

	[JsonIgnore]
	public bool HasSensors => DevicePluginSensors.Count > 0;

    [JsonProperty(PropertyName = "sensor_combinations")]
    public List<PluginSensorCombinationDto> SensorCombinations { get; set; }

	[JsonIgnore]
	public bool IsDefault { get; set; }

	/// <summary>
	/// Nullable, so having no default rate is kept apart from a rate of zero.
	/// </summary>
	[JsonIgnore]
	public int? DefaultSampleRate { get; set; }

	[JsonIgnore]
	public int MaxThroughput { get; set; }
}
