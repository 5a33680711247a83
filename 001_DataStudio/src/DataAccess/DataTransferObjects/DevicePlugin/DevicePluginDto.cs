/*
 * Describes a device plugin read from JSON: its identity, protocol, links, collection methods,
 * connections and capture sources. JSON-ignored properties turn that data into display text and
 * colors for the plugin. The summary getters walk CaptureSources and DeviceConnections; sensor
 * text comes from each source's DevicePluginSensors, and connection text gains a baud rate
 * wherever a serial configuration exists. The obsolete Name setter lets older JSON that uses a
 * "name" key still fill DeviceName. IsCustom, IsDefault and OldPluginName are never serialized,
 * and nothing in this class sets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DataStudio.Common.Utilities;
using DataStudio.Models.Capture.PluginHelpers.EmptyDevice;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice;
using DataStudio.Models.Capture.PluginHelpers.MqttDevice;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

public class DevicePluginDto
{
    [JsonProperty(PropertyName = "uuid")]
    public Guid Uuid { get; set; }

    [JsonProperty(PropertyName = "protocol_uuid")]
    public Guid ProtocolUuid { get; set; }

    [JsonProperty(PropertyName = "device_name")]
    public string DeviceName { get; set; }

	[JsonProperty(PropertyName = "device_manufacturer")]
	public string DeviceManufacturer { get; set; }

	[JsonProperty(PropertyName = "plugin_developer")]
	public string PluginDeveloper { get; set; }

    [JsonProperty(PropertyName = "documentation_links")]
    public List<PluginLink> DocumentationLinks { get; set; }

    [JsonProperty(PropertyName = "firmware_download_links")]
    public List<PluginLink> FirmwareDownloadLinks { get; set; }

    [JsonProperty(PropertyName = "collection_methods")]
    public List<PluginCollectionMethodDto> CollectionMethods { get; set; }  

    [JsonProperty("device_connections")]
    public List<PluginDeviceConnectionDto> DeviceConnections { get; set; }

	[JsonProperty(PropertyName = "capture_sources")]
	public List<PluginCaptureSourceDto> CaptureSources { get; set; }

	[JsonProperty(PropertyName = "is_little_endian")]
	public bool IsLittleEndian { get; set; }

	/// <summary>
	/// Write-only, so it is read from JSON but never written. DeviceName takes the value only while
	/// DeviceName is null or empty, so a non-empty device_name wins in any key order: if it comes
	/// first, name is ignored, and if it comes later, it overwrites.
	/// </summary>
	[JsonProperty(PropertyName = "name")]
	[Obsolete("Name has been deprecated in place of DeviceName")]
    public string Name { set { if (string.IsNullOrEmpty(DeviceName)) DeviceName = value; } }

    [JsonIgnore]
    public string OldPluginName { get; set; }

    /// <summary>
    /// Drives both PluginImportStatusColor and PluginImportStatusText.
    /// </summary>
    [JsonIgnore]
    public bool IsCustom { get; set; }

    [JsonIgnore]
    public bool IsDefault { get; set; }

	/// <summary>
	/// Builds "Manufacturer DeviceName - Developer" and drops each part that is null or empty. For
	/// example, manufacturer "Mfr", name "Tracker" and a null developer give "Mfr Tracker".
	/// </summary>
	[JsonIgnore]
	public string DisplayName
	{
		get
		{
			string manufacturerText = "";
			if (!string.IsNullOrEmpty(DeviceManufacturer))
				manufacturerText = DeviceManufacturer + " ";

			string developerText = "";
			if (!string.IsNullOrEmpty(PluginDeveloper))
				developerText = " - " + PluginDeveloper;

			return manufacturerText + DeviceName + developerText;
		}
	}

    /// <summary>
    /// Compares ProtocolUuid with the protocol UUIDs of the MQTT, simple streaming and empty-device
    /// helpers, in that order. Any other UUID reads as "Custom".
    /// </summary>
    [JsonIgnore]
    public string CaptureProtocolText
    {
        get 
        { 
            if(ProtocolUuid == GenericMqttPluginHelper.PROTOCOL_UUID) return "MQTT-SN";
            if(ProtocolUuid == GenericSimpleDevicePluginHelper.PROTOCOL_UUID) return "Simple Streaming";
            if(ProtocolUuid == EmptyDevicePluginHelper.PROTOCOL_UUID) return "N/A";
            return "Custom";
        }
    }

    /// <summary>
    /// Collects the distinct sensor Type values across all capture sources, in first-seen order,
    /// and joins them with ", ". It returns "None" when no source has any sensor.
    /// </summary>
    [JsonIgnore]
    public string AvailableSensorsText
    {
        get 
        {
            var sensorsText = new List<string>();

            foreach (var captureSource in CaptureSources)
            {
				foreach (var sensor in captureSource.DevicePluginSensors)
				{
                    if (!sensorsText.Contains(sensor.Type))
					    sensorsText.Add(sensor.Type);
				}
			}

            if(sensorsText.Count > 0)
                return string.Join(", ", sensorsText);
            return "None";
        }
    }

	/// <summary>
	/// An empty list still counts as having connections; only null does not.
	/// </summary>
	[JsonIgnore] public bool HasConnections => DeviceConnections != null;

	/// <summary>
	/// Writes one line per connection. A null DeviceConnections gives an empty string.
	/// </summary>
	[JsonIgnore]
	public string ConnectionSummary
	{
		get
		{
			string connectionText = "";

			if (DeviceConnections == null)
				return connectionText;

			foreach (var connection in DeviceConnections)
			{
                string baudText = "";
                if(connection.PluginSerialConfiguration != null)
                    baudText = $" (Baud Rate: {connection.PluginSerialConfiguration.Baud})";

                // For example, "USB" with serial baud 115200 followed by "WiFi" with no serial
                // configuration gives "USB (Baud Rate: 115200)\nWiFi" once trimmed.
                connectionText += connection.DisplayName + baudText + "\n";
			}

			// Trim drops the newline after the last connection, along with any whitespace at
			// either end of the whole text.
			connectionText = connectionText.Trim();

			return connectionText;
		}
	}

    /// <summary>
    /// Builds a three-line block per capture source (name, sensor types, sample rates) and puts a
    /// blank line between blocks. A null sensor Type becomes an empty entry in the list.
    /// </summary>
    [JsonIgnore]
    public string SensorSummary
    {
        get
        {
			string sensorSummary = "";
			int index = 0;
			// lastIndex lets the loop skip the separator after the final source. With no sources
			// it is -1, and the result stays empty.
			int lastIndex = CaptureSources.Count - 1;

			foreach (PluginCaptureSourceDto source in CaptureSources)
			{
				List<string> sensors = new List<string>();

				foreach (DevicePluginSensorDto sensor in source.DevicePluginSensors)
					sensors.Add(sensor.Type ?? "");

				sensorSummary += "Name: " + source.Name + "\n";
				sensorSummary += "Sensors: " + string.Join(", ", sensors) + "\n";
				// SampleRates [50, 100] gives "Sample Rates: 50, 100" with no newline after it;
				// the separator below supplies the break between sources.
				sensorSummary += "Sample Rates: " + string.Join(", ", source.SampleRates);

				if (index != lastIndex)
					sensorSummary += "\n\n";

				index++;
			}

			return sensorSummary;
        }
    }

    /// <summary>
    /// This property and the one below count both a null list and an empty list as having no links.
    /// </summary>
    [JsonIgnore]
    public bool HasFirmwareDownloadLinks => FirmwareDownloadLinks != null && FirmwareDownloadLinks.Count > 0;

    [JsonIgnore]
    public bool HasDocumentationLinks => DocumentationLinks != null && DocumentationLinks.Count > 0;

    /// <summary>
    /// Custom plugins get a fixed hex color and all others MediumSeaGreen, both loaded through
    /// SolidColorBrushHelper. PluginImportStatusText below reads the same IsCustom flag.
    /// </summary>
    [JsonIgnore]
    public SolidColorBrush PluginImportStatusColor
    {
        get 
        {
            if (IsCustom) return SolidColorBrushHelper.Load("#b5b5b5");
            return SolidColorBrushHelper.Load(Colors.MediumSeaGreen);
        }
    }

    [JsonIgnore]
    public string PluginImportStatusText
    {
        get 
        {
            if (IsCustom) return "Plugin is imported locally";
            return "Plugin is saved in the cloud";
        }
    }
}
