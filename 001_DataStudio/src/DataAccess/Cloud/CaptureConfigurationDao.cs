using System;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// A sensor (capture) configuration stored under a project on the cloud.
/// </summary>
public class CaptureConfigurationDao
{
    private ConnectionDao connection;
    private ProjectDao project;

    public void Initialize(ConnectionDao initialConnection, ProjectDao parentProject)
    {
        connection = initialConnection;
        project = parentProject;
    }

    [JsonProperty(PropertyName = "uuid")]
    public Guid? Uuid { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "configuration")]
    public CaptureDeviceInfo Configuration { get; set; }

    [JsonProperty(PropertyName = "created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty(PropertyName = "last_modified")]
    public DateTime? LastModified { get; set; }

    public void Map(CaptureConfiguration dto)
    {
        Name = dto.Name;
        Configuration = dto.SensorConfiguration;
    }

    public DataAccessResults Add()
    {
        var results = connection.Post($"project/{project.Uuid}/captureconfiguration/", this);
        if (results.Success)
        {
            var reloadItem = JsonConvert.DeserializeObject<CaptureConfigurationDao>(results.ResponseContent);
            Uuid = reloadItem.Uuid;
            CreatedAt = reloadItem.CreatedAt;
            LastModified = reloadItem.LastModified;
        }

        return results;
    }

    public DataAccessResults Update()
    {
        var results = connection.Put($"project/{project.Uuid}/captureconfiguration/{Uuid}/", this);
        if (results.Success)
        {
            LastModified = JsonConvert.DeserializeObject<CaptureConfigurationDao>(results.ResponseContent).LastModified;
        }

        return results;
    }

    public DataAccessResults Remove()
    {
        return connection.Delete($"project/{project.Uuid}/captureconfiguration/{Uuid}/", this);
    }
}
