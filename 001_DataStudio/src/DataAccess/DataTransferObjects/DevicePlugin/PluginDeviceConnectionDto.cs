/*
 * Describes one way to connect to a device: a display name, a numeric value, a default flag, and
 * optional Wi-Fi, serial or Bluetooth LE settings.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class PluginDeviceConnectionDto
{
	[JsonProperty("display_name")]
	public string DisplayName { get; set; }

	[JsonProperty("value")]
	public long Value { get; set; }

	[JsonProperty("is_default")]
	public bool IsDefault { get; set; }

	/// <summary>
	/// Each of the three configuration keys is left out of the output when null. ConnectionSummary
	/// shows a baud rate only when the serial configuration is set.
	/// </summary>
	[JsonProperty("wifi_configuration", NullValueHandling = NullValueHandling.Ignore)]
	public PluginWiFiConfigurationDto PluginWiFiConfiguration { get; set; }

	[JsonProperty("serial_port_configuration", NullValueHandling = NullValueHandling.Ignore)]
	public PluginSerialConfigurationDto PluginSerialConfiguration { get; set; }

	[JsonProperty("bluetooth_le_configuration", NullValueHandling = NullValueHandling.Ignore)]
	public PluginBluetoothConfigurationDto PluginBluetoothConfiguration { get; set; }
}
