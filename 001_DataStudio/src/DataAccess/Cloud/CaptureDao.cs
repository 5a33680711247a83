/*
 * Represents one capture in a cloud project and moves it between the client and the server's REST
 * endpoints. Initialize must run first: every request builds its path from the parent project's
 * Uuid and goes through the stored connection. Map copies the editable values from a
 * business-layer capture. Add uploads the file and then copies the server-assigned fields back.
 * Update, the two Refresh methods and Remove act on the record named by Uuid. After each
 * successful call, selected fields from the server's JSON reply overwrite the local ones, so the
 * object keeps the server's version and timestamps.
 */
using System;
using System.Globalization;
using System.IO;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;

namespace DataStudio.DataAccess.Cloud;

public class CaptureDao : ObservableContent
{
    /// <summary>
    /// Set only by Initialize. Every request method uses it, so a capture created by JSON
    /// deserialization can make no calls until Initialize supplies one.
    /// </summary>
    private ConnectionDao connection;
    private ProjectDao parentProject;

    [JsonProperty(PropertyName = "uuid")]
    public Guid? Uuid { get; set; }

    /// <summary>
    /// NullValueHandling.Ignore leaves this key out of the serialized JSON when it is null, so
    /// Update then sends no capture_configuration_uuid at all.
    /// </summary>
    [JsonProperty(PropertyName = "capture_configuration_uuid", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? CaptureConfiguration { get; set; }

    [JsonProperty(PropertyName = "set_sample_rate")]
    public int? SetSampleRate { get; set; }

    [JsonProperty(PropertyName = "calculated_sample_rate")]
    public double? CalculatedSampleRate { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "file_Size")]
    public int? FileSize { get; set; }

    [JsonProperty(PropertyName = "number_samples")]
    public int? NumberSamples { get; set; }

    [JsonProperty(PropertyName = "version")]
    public int Version { get; set; }

    [JsonProperty(PropertyName = "created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonProperty(PropertyName = "last_modified")]
    public DateTime? LastModified { get; set; }

    /// <summary>
    /// Derived from Name and never serialized; for a Name of "walk.csv" this gives "walk".
    /// </summary>
    [JsonIgnore]
    public string NameNoExtension => Path.GetFileNameWithoutExtension(Name);

    [JsonProperty(PropertyName = "task_state")]
    [JsonConverter(typeof(StringEnumConverter))]
    public CaptureUploadState? TaskState { get; set; }

    [JsonProperty(PropertyName = "task_result")]
    public string TaskResult { get; set; }

    public void Initialize(ConnectionDao connection, ProjectDao parent)
    {
        this.connection = connection;
        parentProject = parent;
    }

    /// <summary>
    /// Copies only the values the client may set, and leaves server-owned fields such as Uuid and
    /// Version unchanged. A dto with no configuration gives a null CaptureConfiguration.
    /// </summary>
    public void Map(BusinessAccess.Capture dto)
    {
        Name = dto.NameWithExtension;
        SetSampleRate = dto.SetSampleRate;
        CalculatedSampleRate = dto.CalculatedSampleRate;
        CaptureConfiguration = dto.CaptureConfiguration?.Uuid;
    }

    public ProjectDao GetParentProject()
    {
        return parentProject;
    }

    public DataAccessResults GetCaptureLabelValues()
    {
        // The label and metadata lookups both need Uuid to be set; the metadata path uses the v2
        // prefix and the label path does not.
        var endPoint = $"project/{parentProject.Uuid}/capture/{Uuid}/label-relationship/";
        return connection.Get(endPoint);
    }

    public DataAccessResults GetCaptureMetadataValues()
    {
        var endPoint = $"v2/project/{parentProject.Uuid}/capture/{Uuid}/metadata-relationship/";
        return connection.Get(endPoint);
    }

    /// <summary>
    /// Sends fileData and the capture settings as one multipart POST and returns the connection's
    /// result. A null array returns an error result without contacting the server.
    /// </summary>
    public DataAccessResults Add(byte[] fileData)
    {
        var endPoint = $"project/{parentProject.Uuid}/capture/";

        var request = new RestRequest(endPoint, Method.POST) { AlwaysMultipartFormData = true };
        var results = new DataAccessResults();
        if (fileData == null)
        {
            results.ErrorResponse("No capture data to upload");
            return results;
        }

        // The file part takes Name as its file name and is always sent as text/plain.
        request.AddFile("file", fileData, Name, "text/plain");

        request.AddParameter("name", Name);
        // The upload is flagged asynchronous; the TaskState from the reply is kept below, and
        // RefreshCaptureTaskState reads it again later.
        request.AddParameter("asynchronous", true);

        // Invariant culture is set while the numeric parameters are added, so a double such as
        // 12.5 is written with a dot whatever the user's locale.
        System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        request.AddParameter("set_sample_rate", SetSampleRate);
        request.AddParameter("calculated_sample_rate", CalculatedSampleRate);
        request.AddParameter("capture_configuration_uuid", CaptureConfiguration);

        request.AddHeader("Referer", ConnectionSupport.BaseAddress);

        // Hard override to required timeout
        connection.SetTimeOutLength(420000);
        results = connection.Post(request);
        // Restores the default on the shared connection so later requests do not inherit the
        // 420000 ms limit.
        connection.SetTimeOutLength(ConnectionSupport.TIMEOUT_LENGTH);
        System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CurrentUICulture;

        if (results.Success)
        {
            // Copies back only the fields the server assigns; Name and the sample rates stay as
            // they were sent.
            var newCapture = JsonConvert.DeserializeObject<CaptureDao>(results.ResponseContent);
            Uuid = newCapture.Uuid;
            TaskState = newCapture.TaskState;
            FileSize = newCapture.FileSize;
            NumberSamples = newCapture.NumberSamples;
            Version = newCapture.Version;
            CreatedAt = newCapture.CreatedAt;
            LastModified = newCapture.LastModified;

            // If the parent project has no sample schema yet, it is refreshed after a successful
            // upload.
            if (parentProject.CaptureSampleSchema == null)
                parentProject.Refresh();
        }

        return results;
    }

    /// <summary>
    /// Sends this object as a PATCH body. On success, Version, LastModified, FileSize and
    /// NumberSamples are taken from the reply.
    /// </summary>
    public DataAccessResults Update()
    {
        var endPoint = $"project/{parentProject.Uuid}/capture/{Uuid}/";

        var results = connection.Patch(endPoint, this);

        if (results.Success)
        {
            var capture = JsonConvert.DeserializeObject<CaptureDao>(results.ResponseContent);
            Version = capture.Version;
            LastModified = capture.LastModified;
            FileSize = capture.FileSize;
            NumberSamples = capture.NumberSamples;
        }

        return results;
    }

    public DataAccessResults Remove()
    {
        var endPoint = $"project/{parentProject.Uuid}/capture/{Uuid}/";

        // Hard override to required timeout
        connection.SetTimeOutLength(420000);
        // Uses the same 420000 ms timeout as the upload and restores the default afterwards; no
        // local field is cleared.
        var results = connection.Delete(endPoint, this);
        connection.SetTimeOutLength(ConnectionSupport.TIMEOUT_LENGTH);

        return results;
    }

    public DataAccessResults LoadCaptureRawFile()
    {
        var endPoint = $"project/{parentProject.Uuid}/capture/{Uuid}/file/";

        // Hard override to required timeout
        connection.SetTimeOutLength(420000);
        // The raw file comes back inside the results object, whatever form connection.Get gives
        // it.
        var results = connection.Get(endPoint);
        connection.SetTimeOutLength(ConnectionSupport.TIMEOUT_LENGTH);

        return results;
    }

    /// <summary>
    /// Updates only TaskState and TaskResult, so callers can poll an asynchronous upload without
    /// disturbing the other local fields.
    /// </summary>
    public DataAccessResults RefreshCaptureTaskState()
    {
        var endPoint = $"project/{parentProject.Uuid}/capture/{Uuid}/";

        var results = connection.Get(endPoint);

        if (results.Success)
        {
            var capture = JsonConvert.DeserializeObject<CaptureDao>(results.ResponseContent);
            TaskState = capture.TaskState;
            TaskResult = capture.TaskResult;
        }

        return results;
    }

    public DataAccessResults RefreshLastModified()
    {
        // Makes the same GET as RefreshCaptureTaskState but keeps only LastModified and Version
        // from the reply.
        var endPoint = $"project/{parentProject.Uuid}/capture/{Uuid}/";

        var results = connection.Get(endPoint);

        if (results.Success)
        {
            var capture = JsonConvert.DeserializeObject<CaptureDao>(results.ResponseContent);
            LastModified = capture.LastModified;
            Version = capture.Version;
        }

        return results;
    }
}
