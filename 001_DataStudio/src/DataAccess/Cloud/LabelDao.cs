using System;
using System.Collections.Generic;
using DataStudio.BusinessAccess;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// A label of a project on the cloud with its values. Metadata labels and segment labels live
/// under different endpoints.
/// </summary>
public class LabelDao : ProjectItemDao
{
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

    /// <summary>
    /// Also initializes the values already held, so they can be updated and removed under this
    /// label.
    /// </summary>
    public override void Initialize(ConnectionDao initialConnection, ProjectDao parentProject)
    {
        base.Initialize(initialConnection, parentProject);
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

    protected override string EndPoint => $"project/{project.Uuid}/{(IsMetadata ? "metadata" : "label")}/";
}
