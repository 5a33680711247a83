using System;
using System.Collections.Generic;
using DataStudio.BusinessAccess;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// A project on the cloud with its counters. The batch calls for segments and metadata are made
/// under this project's Uuid, so Initialize must set the connection first.
/// </summary>
public class ProjectDao
{
    private ConnectionDao connection;

    [JsonProperty(PropertyName = "uuid")]
    public Guid? Uuid { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "capture_sample_schema")]
    public Dictionary<string, Dictionary<string, string>> CaptureSampleSchema { get; set; }

    [JsonProperty(PropertyName = "files")]
    public int Files { get; set; }

    [JsonProperty(PropertyName = "size_mb")]
    public double? SizeMb { get; set; }

    [JsonProperty(PropertyName = "segments")]
    public int Segments { get; set; }

    [JsonProperty(PropertyName = "models")]
    public int Models { get; set; }

    [JsonProperty(PropertyName = "pipelines")]
    public int? Pipelines { get; set; }

    [JsonProperty(PropertyName = "queries")]
    public int? Queries { get; set; }

    [JsonProperty(PropertyName = "created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty(PropertyName = "last_modified")]
    public DateTime? LastModified { get; set; }

    public void Initialize(ConnectionDao initialConnection)
    {
        connection = initialConnection;
    }

    /// <summary>
    /// Copies the name and the sample schema; the counters are the server's.
    /// </summary>
    public void Map(Project dto)
    {
        Name = dto.Name;
        CaptureSampleSchema = dto.CaptureSampleSchema;
    }

    /// <summary>
    /// Takes every field of a reply for this project.
    /// </summary>
    private void Reload(ProjectDao project)
    {
        Uuid = project.Uuid;
        Name = project.Name;
        CaptureSampleSchema = project.CaptureSampleSchema;
        Files = project.Files;
        SizeMb = project.SizeMb;
        Segments = project.Segments;
        Models = project.Models;
        Pipelines = project.Pipelines;
        Queries = project.Queries;
        CreatedAt = project.CreatedAt;
        LastModified = project.LastModified;
    }

    public DataAccessResults Add()
    {
        var results = connection.Post("project/", this);
        if (results.Success)
        {
            Reload(JsonConvert.DeserializeObject<ProjectDao>(results.ResponseContent));
        }

        return results;
    }

    /// <summary>
    /// Sends the name; the reply's modification time is kept.
    /// </summary>
    public DataAccessResults Update()
    {
        var results = connection.Patch($"project/{Uuid}/", new Dictionary<string, string> { { "name", Name } });
        if (results.Success)
        {
            LastModified = JsonConvert.DeserializeObject<ProjectDao>(results.ResponseContent).LastModified;
        }

        return results;
    }

    /// <summary>
    /// Reloads the project, e.g. after the first upload created its sample schema.
    /// </summary>
    public DataAccessResults Refresh()
    {
        var results = connection.Get($"project/{Uuid}/");
        if (results.Success)
        {
            Reload(JsonConvert.DeserializeObject<ProjectDao>(results.ResponseContent));
        }

        return results;
    }

    public DataAccessResults Remove()
    {
        return connection.Delete($"project/{Uuid}/", this);
    }

    /// <summary>
    /// The project's Knowledge Packs, read as a list of KnowledgePackDao.
    /// </summary>
    public DataAccessResults GetKnowledgePacks()
    {
        return connection.Get($"project/{Uuid}/knowledgepack/");
    }

    /// <summary>
    /// The reply lists the created rows in the order sent.
    /// </summary>
    public DataAccessResults AddCaptureMetadataValues(List<CaptureMetadataValueDao> captureMetadataValues)
    {
        return connection.Post($"v2/project/{Uuid}/metadata-relationship/", captureMetadataValues);
    }

    public DataAccessResults UpdateCaptureMetadataValues(List<CaptureMetadataValueDao> captureMetadataValues)
    {
        return connection.Put($"v2/project/{Uuid}/metadata-relationship/", captureMetadataValues);
    }

    public DataAccessResults RemoveCaptureMetadataValues(List<Guid> uuids)
    {
        return connection.Delete($"v2/project/{Uuid}/metadata-relationship/", uuids);
    }

    /// <summary>
    /// Segments are added to one session, named by its server id; the reply lists the created rows.
    /// </summary>
    public DataAccessResults AddCaptureLabelValues(List<CaptureLabelValueDao> captureLabelValues, int sessionId)
    {
        return connection.Post($"project/{Uuid}/segmenter/{sessionId}/label-relationship/", captureLabelValues);
    }

    public DataAccessResults UpdateCaptureLabelValues(List<CaptureLabelValueDao> captureLabelValues, int sessionId)
    {
        return connection.Put($"project/{Uuid}/segmenter/{sessionId}/label-relationship/", captureLabelValues);
    }

    public DataAccessResults RemoveCaptureLabelValues(List<Guid> uuids)
    {
        return connection.Delete($"project/{Uuid}/label-relationship/", uuids);
    }
}
