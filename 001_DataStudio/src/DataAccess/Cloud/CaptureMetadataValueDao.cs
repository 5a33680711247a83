/*
 * Links a capture to a label and a label value within a project, through the v2
 * metadata-relationship endpoints. Initialize must supply the connection and project before Add,
 * Update or Remove, because each of them builds its path from the project Uuid and the Capture
 * guid. The server replies with an array, and the identity and timestamps of its first element are
 * copied back.
 */
using System;
using System.Linq;
using DataStudio.BusinessAccess;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class CaptureMetadataValueDao : ICloneable
{
    ConnectionDao connection;
    ProjectDao project;

    public void Initialize(ConnectionDao initialConnection, ProjectDao parentProject)
    {
        connection = initialConnection;
        project = parentProject;
    }

    [JsonProperty(PropertyName = "uuid")]
    public Guid? Uuid { get; set; }

    [JsonProperty(PropertyName = "created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty(PropertyName = "last_modified")]
    public DateTime? LastModified { get; set; }

    [JsonProperty(PropertyName = "capture")]
    public Guid? Capture { get; set; }

    [JsonProperty(PropertyName = "label")]
    public Guid? Label { get; set; }

    [JsonProperty(PropertyName = "label_value")]
    public Guid? LabelValue { get; set; }

    /// <summary>
    /// A null capture, label or label value on the dto leaves the matching guid null.
    /// </summary>
    public void Map(CaptureMetadataValue dto)
    {
        Capture = dto.Capture?.Uuid;
        Label = dto.Label?.Uuid;
        LabelValue = dto.LabelValue?.Uuid;
    }

    public void Reload(CaptureMetadataValueDao reloadItem)
    {
        Uuid = reloadItem.Uuid;
        CreatedAt = reloadItem.CreatedAt;
        LastModified = reloadItem.LastModified;
    }

    public DataAccessResults Add()
    {
        var endPoint = $"v2/project/{project.Uuid}/capture/{Capture}/metadata-relationship/";

        var results = connection.Post(endPoint, this);

        if (results.Success)
        {
            // First() throws if the reply is an empty array. Otherwise Reload takes Uuid,
            // CreatedAt and LastModified from that element.
            var reloadList = JsonConvert.DeserializeObject<CaptureMetadataValueDao[]>(results.ResponseContent);
            Reload(reloadList.First());
        }

        return results;
    }

    public DataAccessResults Update()
    {
        var endPoint = $"v2/project/{project.Uuid}/capture/{Capture}/metadata-relationship/{Uuid}/";

        var results = connection.Patch(endPoint, this);

        if (results.Success)
        {
            var reloadList = JsonConvert.DeserializeObject<CaptureMetadataValueDao[]>(results.ResponseContent);
            // Only LastModified is taken from the reply; Uuid and CreatedAt stay as they are.
            LastModified = reloadList.First().LastModified;
        }

        return results;
    }

    public DataAccessResults Remove()
    {
        var endPoint = $"v2/project/{project.Uuid}/capture/{Capture}/metadata-relationship/{Uuid}/";

        return connection.Delete(endPoint, this);
    }

    public object Clone()
    {
        // Shallow copy: the clone shares the same connection and project references.
        return MemberwiseClone();
    }
}
