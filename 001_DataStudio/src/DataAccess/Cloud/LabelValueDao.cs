using System;
using DataStudio.BusinessAccess;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// One value of a label on the cloud; its endpoint lies under the label, so the label's kind and
/// Uuid must be known.
/// </summary>
public class LabelValueDao
{
    private ConnectionDao connection;
    private ProjectDao project;
    private bool isMetadata;
    private Guid? labelUuid;

    public LabelValueDao()
    {
    }

    public LabelValueDao(bool isMetadata, Guid? labelUuid)
    {
        SetLabel(isMetadata, labelUuid);
    }

    public void Initialize(ConnectionDao initialConnection, ProjectDao parentProject)
    {
        connection = initialConnection;
        project = parentProject;
    }

    public void SetLabel(bool isMetadataLabel, Guid? parentLabelUuid)
    {
        isMetadata = isMetadataLabel;
        labelUuid = parentLabelUuid;
    }

    [JsonProperty(PropertyName = "uuid")]
    public Guid? Uuid { get; set; }

    [JsonProperty(PropertyName = "value")]
    public string Value { get; set; }

    [JsonProperty(PropertyName = "color")]
    public string Color { get; set; }

    [JsonProperty(PropertyName = "created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty(PropertyName = "last_modified")]
    public DateTime? LastModified { get; set; }

    /// <summary>
    /// Color stays null when the value has no annotation colour.
    /// </summary>
    public void Map(LabelValue dto)
    {
        Value = dto.Value;
        Color = dto.AnnotationColor?.Color.ToString();
    }

    private string EndPoint => $"project/{project.Uuid}/{(isMetadata ? "metadata" : "label")}/{labelUuid}/labelvalue/";

    public DataAccessResults Add()
    {
        var results = connection.Post(EndPoint, this);
        if (results.Success)
        {
            var reloadItem = JsonConvert.DeserializeObject<LabelValueDao>(results.ResponseContent);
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
            LastModified = JsonConvert.DeserializeObject<LabelValueDao>(results.ResponseContent).LastModified;
        }

        return results;
    }

    public DataAccessResults Remove()
    {
        return connection.Delete($"{EndPoint}{Uuid}/", this);
    }
}
