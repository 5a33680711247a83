/*
 * Holds a sensor configuration's name and settings for the cloud, filled from a business object by
 * Map and addressed under its project's capture configuration endpoint.
 */
using System;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// A sensor (capture) configuration stored under a project on the cloud.
/// </summary>
public class CaptureConfigurationDao : ProjectItemDao
{
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "configuration")]
    public CaptureDeviceInfo Configuration { get; set; }

    public void Map(CaptureConfiguration dto)
    {
        Name = dto.Name;
        Configuration = dto.SensorConfiguration;
    }

    /// <summary>
    /// The project Uuid comes from the inherited project field, which must be set before the
    /// endpoint is read.
    /// </summary>
    protected override string EndPoint => $"project/{project.Uuid}/captureconfiguration/";
}
