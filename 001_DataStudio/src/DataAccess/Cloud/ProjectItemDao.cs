using System;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// An item stored under a project on the cloud at its own endpoint: added, updated and removed
/// there, taking back the Uuid and times the server assigns. Initialize must set the connection
/// and project before any call.
/// </summary>
public abstract class ProjectItemDao
{
    protected ConnectionDao connection;
    protected ProjectDao project;

    public virtual void Initialize(ConnectionDao initialConnection, ProjectDao parentProject)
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

    /// <summary>
    /// The collection the item is added to; the item itself lies at its Uuid below it.
    /// </summary>
    protected abstract string EndPoint { get; }

    public DataAccessResults Add()
    {
        var results = connection.Post(EndPoint, this);
        if (results.Success)
        {
            var reloadItem = Reload(results);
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
            LastModified = Reload(results).LastModified;
        }

        return results;
    }

    public DataAccessResults Remove()
    {
        return connection.Delete($"{EndPoint}{Uuid}/", this);
    }

    private ProjectItemDao Reload(DataAccessResults results)
    {
        return (ProjectItemDao)JsonConvert.DeserializeObject(results.ResponseContent, GetType());
    }
}
