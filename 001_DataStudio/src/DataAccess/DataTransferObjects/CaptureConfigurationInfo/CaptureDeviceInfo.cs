using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;

/// <summary>
/// Describes the device used for a capture configuration.
/// </summary>
public class CaptureDeviceInfo
{
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    /// <summary>
    /// The communication type 
    /// </summary>
    [JsonProperty(PropertyName = "protocol_uuid")]
    public Guid? ProtocolUuid { get; set; }

    /// <summary>
    /// The plugin uuid
    /// </summary>
    [JsonProperty(PropertyName = "plugin_uuid")]
    public Guid? PluginUuid { get; set; }

    [JsonProperty(PropertyName = "is_little_endian")]
    public bool IsLittleEndian { get; set; }

    /// <summary>
    /// Defaults to 1 when the JSON has no "version" key.
    /// </summary>
    [JsonProperty(PropertyName = "version")]
    public int Version { get; set; } = 1;

    /// <summary>
    /// How the source captures the data
    /// </summary>
    [JsonProperty(PropertyName = "capture_sources")]
    public List<CaptureSource> CaptureSources { get; set; } = new List<CaptureSource>();
}
