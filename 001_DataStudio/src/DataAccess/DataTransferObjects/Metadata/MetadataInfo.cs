/*
 * Defines three JSON shapes: a name/value metadata pair; label settings for a capture, holding
 * sensor trims, a configuration uuid, sample rates, file metadata and video configurations; and
 * per-video trim settings with their file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using DataStudio.DataAccess.Cloud;

namespace DataStudio.DataAccess.DataTransferObjects.Metadata;

public class MetadataInfo
{
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "value")] 
    public string Value { get; set; }
}

public class LocalLabelInfo
{
    /// <summary>
    /// These two trims are public fields rather than properties, and Newtonsoft.Json serializes
    /// both kinds.
    /// </summary>
    [JsonProperty(PropertyName = "trim_sensor_start")]
    public double TrimSensorStart;

    [JsonProperty(PropertyName = "trim_sensor_end")]
    public double TrimSensorEnd;

    [JsonProperty(PropertyName = "capture_configuration_uuid")]
    public Guid? CaptureConfigurationUuid { get; set; }

    /// <summary>
    /// SampleRate, CalculatedSampleRate and FileMetadata carry no JsonProperty attribute, so by
    /// default Newtonsoft.Json uses their C# names as keys.
    /// </summary>
    public int SampleRate { get; set; }

    /// <summary>
    /// We calculate the actual sample rate.  This is just a double sample rate.
    /// </summary>
    public double CalculatedSampleRate { get; set; }

    public List<MetadataDao> FileMetadata { get; set; }

    [JsonProperty(PropertyName = "video_configurations")]
    public List<VideoInfo> VideoConfigurations { get; set; }
}

public class VideoInfo
{
    /// <summary>
    /// Derived from FilePath and not serialized. AbsoluteFilePath is likewise JSON-ignored and kept
    /// apart from the serialized FilePath.
    /// </summary>
    [JsonIgnore] public string FileName => Path.GetFileName(FilePath);

    [JsonIgnore]
    public string AbsoluteFilePath { get; set; }

    [JsonProperty(PropertyName = "file_path")]
    public string FilePath { get; set; }

    [JsonProperty(PropertyName = "trim_sensor_start")]
    public double TrimSensorStart { get; set; }

    [JsonProperty(PropertyName = "trim_sensor_end")]
    public double TrimSensorEnd { get; set; }

    [JsonProperty(PropertyName = "trim_video_start")]
    public double TrimVideoStart { get; set; }

    /// <summary>
    /// The video trim end defaults to 1.0, while the start defaults to 0.
    /// </summary>
    [JsonProperty(PropertyName = "trim_video_end")]
    public double TrimVideoEnd { get; set; } = 1.0;
}
