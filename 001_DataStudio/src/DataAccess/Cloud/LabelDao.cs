using System;
using System.Collections.Generic;
using DataStudio.BusinessAccess;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// A label of a project on the cloud with its values. Metadata labels and segment labels live
/// under different endpoints.
/// </summary>
public class LabelDao
{
    private ConnectionDao connection;
    private ProjectDao project;

    [JsonProperty(PropertyName = "uuid")]
    public Guid? Uuid { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "type")]
    public string Type { get; set; }

    [JsonProperty(PropertyName = "metadata")]
    public bool IsMetadata { get; set; }

    [JsonProperty(PropertyName = "is_dropdown")]
    public bool IsDropdown { get; set; }

    [JsonProperty(PropertyName = "label_values")]
    public List<LabelValueDao> LabelValues { get; set; } = new List<LabelValueDao>();

    [JsonProperty(PropertyName = "created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty(PropertyName = "last_modified")]
    public DateTime? LastModified { get; set; }

    /// <summary>
    /// Also initializes the values already held, so they can be updated and removed under this
    /// label.
    /// </summary>
    public void Initialize(ConnectionDao initialConnection, ProjectDao parentProject)
    {
        connection = initialConnection;
        project = parentProject;
        foreach (var labelValueDao in LabelValues)
        {
            labelValueDao.SetLabel(IsMetadata, Uuid);
            labelValueDao.Initialize(initialConnection, parentProject);
        }
    }

    public void Map(Label dto)
    {
        Name = dto.Name;
        Type = dto.Type;
        IsMetadata = dto.IsMetadata;
        IsDropdown = dto.IsDropdown;
    }

    private string EndPoint => $"project/{project.Uuid}/{(IsMetadata ? "metadata" : "label")}/";

    public DataAccessResults Add()
    {
        var results = connection.Post(EndPoint, this);
        if (results.Success)
        {
            var reloadItem = JsonConvert.DeserializeObject<LabelDao>(results.ResponseContent);
            Uuid = reloadItem.Uuid;
            CreatedAt = reloadItem.CreatedAt;
            LastModified = reloadItem.LastModified;
        }

        return results;
    }

    public DataAccessResults Update()
    {
        var results = connection.Put($"{EndPoint}{Uuid}/", this);
        if (results.Success)
        {
            LastModified = JsonConvert.DeserializeObject<LabelDao>(results.ResponseContent).LastModified;
        }

        return results;
    }

    public DataAccessResults Remove()
    {
        return connection.Delete($"{EndPoint}{Uuid}/", this);
    }
}
