/*
 * Represents a segmenter session stored under a project on the server and sends its create,
 * update, delete and segment-metadata requests. Initialize must run first, because every request
 * builds its path from the stored project's Uuid and goes through the stored connection. Map
 * copies editable fields from a Session object. Add then posts the session and takes the server's
 * id and timestamps from the reply, and Update and Remove address the session by that id.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using Newtonsoft.Json;
using System;

namespace DataStudio.DataAccess.Cloud
{
    public class SessionDao : ObservableContent
    {
        /// <summary>
        /// Excluded from serialization so that the bodies sent by Post, Put and Delete carry only
        /// the session's own fields.
        /// </summary>
        [JsonIgnore]
        private ProjectDao _project;
        [JsonIgnore]
        public ConnectionDao _connection { get; private set; }

        public void Initialize(ConnectionDao connection, ProjectDao project)
        {
            _connection = connection;
            _project = project;
        }

        [JsonProperty(PropertyName = "id")]
        public int? ServerId { get; set; }

        [JsonProperty(PropertyName = "custom")]
        public bool Custom { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "preprocess")]
        public string Preprocess { get; set; }

        [JsonProperty(PropertyName = "parent")]
        public int? Parent { get; set; }

        [JsonProperty(PropertyName = "parameters")]
        public string Parameters { get; set; }

        [JsonProperty(PropertyName = "is_locked")]
        public bool IsLocked { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty(PropertyName = "last_modified")]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// ServerId, CreatedAt and LastModified are not copied here; they are set only from server
        /// replies in Add and Update.
        /// </summary>
        public void Map(Session dto)
        {
            this.Name = dto.Name;
            this.Custom = dto.Custom;
            this.Preprocess = dto.Preprocess;
            this.Parent = dto.Parent;
            this.Parameters = dto.Parameters;
            this.IsLocked = dto.IsLocked;
        }

        public DataAccessResults Add()
        {
            var path = $"project/{_project.Uuid}/segmenter/";

            var response = _connection.Post(path, this);
            if (response.Success)
            {
                // The reply is parsed as another SessionDao and only the server-assigned fields
                // are copied back, so the values set through Map stay as they are.
                var result = JsonConvert.DeserializeObject<SessionDao>(response.ResponseContent);
                this.ServerId = result.ServerId;
                this.CreatedAt = result.CreatedAt;
                this.LastModified = result.LastModified;
            }
            return response;
        }

        public DataAccessResults Update()
        {
            var path = $"project/{_project.Uuid}/segmenter/{ServerId}/";

            var response = _connection.Put(path, this);

            if (response.Success)
            {
                var result = JsonConvert.DeserializeObject<SessionDao>(response.ResponseContent);
                // An update changes only LastModified; the id and creation time from Add are kept.
                this.LastModified = result.LastModified;
            }

            return response;
        }

        public DataAccessResults Remove()
        {
            var path = $"project/{_project.Uuid}/segmenter/{ServerId}/";
            // The session itself goes along as the request body, in addition to the id in the
            // path.
            return _connection.Delete(path, this);
        }

        public DataAccessResults GetSegmentsById()
        {
            var path = $"project/{_project.Uuid}/segmenter/{ServerId}/metadata-relationship/";
            return _connection.Get(path);
        }

    }
}
