using System;
using System.Collections.Generic;
using DataStudio.BusinessAccess;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// A model (knowledge pack) built on the cloud for a project, with the calls that build and
/// download its library.
/// </summary>
public class KnowledgePackDao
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

    [JsonProperty(PropertyName = "sandbox_uuid")]
    public Guid? SandboxUuid { get; set; }

    [JsonProperty(PropertyName = "sandbox_name")]
    public string SandboxName { get; set; }

    [JsonProperty(PropertyName = "classifier_name")]
    public string ClassifierName { get; set; }

    [JsonProperty(PropertyName = "accuracy")]
    public double? Accuracy { get; set; }

    [JsonProperty(PropertyName = "features_count")]
    public int FeaturesCount { get; set; }

    [JsonProperty(PropertyName = "model_size")]
    public int? ModelSize { get; set; }

    [JsonProperty(PropertyName = "created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty(PropertyName = "last_modified")]
    public DateTime? LastModified { get; set; }

    /// <summary>
    /// Only the name is edited locally; the other fields are the server's.
    /// </summary>
    public void Map(KnowledgePack knowledgePack)
    {
        Name = knowledgePack.Name;
    }

    private string EndPoint => $"project/{project.Uuid}/knowledgepack/{Uuid}/";

    public DataAccessResults Update()
    {
        var results = connection.Put(EndPoint, this);
        if (results.Success)
        {
            LastModified = JsonConvert.DeserializeObject<KnowledgePackDao>(results.ResponseContent).LastModified;
        }

        return results;
    }

    public DataAccessResults Remove()
    {
        return connection.Delete(EndPoint, this);
    }

    /// <summary>
    /// The pipeline summary of the model, read as KnowledgePackDetailsDao.
    /// </summary>
    public DataAccessResults GetDetails()
    {
        return connection.Get(EndPoint);
    }

    /// <summary>
    /// Starts building the library; GetKnowledgePackDownloadStatus then answers with the task
    /// state until the archive itself is sent.
    /// </summary>
    public DataAccessResults StartKnowledgePackDownload()
    {
        return connection.Post($"{EndPoint}generate_lib/", new KnowledgePackLibraryDao());
    }

    public DataAccessResults GetKnowledgePackDownloadStatus()
    {
        return connection.Get($"{EndPoint}generate_lib/");
    }

    public DataAccessResults StopKnowledgePackDownload()
    {
        return connection.Delete($"{EndPoint}generate_lib/", null);
    }

    public DataAccessResults GetBuildLogs()
    {
        return connection.Get($"{EndPoint}generate_lib/logs/");
    }

    /// <summary>
    /// Starts running the model on the server over the named capture files; GetModelStatus then
    /// answers with the task state and, once it has finished, the recognized segments.
    /// </summary>
    public DataAccessResults RunModel(List<string> captureNames)
    {
        return connection.Post($"{EndPoint}recognize_signal/", new Dictionary<string, object> { { "capture_names", captureNames } });
    }

    public DataAccessResults GetModelStatus()
    {
        return connection.Get($"{EndPoint}recognize_signal/");
    }

    public DataAccessResults StopModel()
    {
        return connection.Delete($"{EndPoint}recognize_signal/", null);
    }
}
