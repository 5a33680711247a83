/*
 * Holds the Bluetooth LE UUIDs a plugin names for its service, for sensor data out and for device
 * configuration.
 */
using Newtonsoft.Json;
using System;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class PluginBluetoothConfigurationDto
{
	[JsonProperty("uuid_service")]
	public Guid UuidService { get; set; }

	[JsonProperty("uuid_sensor_data_out")]
	public Guid UuidSensorDataOut { get; set; }

	[JsonProperty("uuid_device_configuration")]
	public Guid UuidDeviceConfiguration { get; set; }
}
