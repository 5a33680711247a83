/*
 * Reads a knowledge pack task's state and result; task_state is converted from its string name
 * into a CaptureUploadState value.
 */
using DataStudio.Common.Utilities.Enumerations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DataStudio.DataAccess.Cloud;

public class KnowledgePackStatusDao
{
    [JsonProperty(PropertyName = "task_state")]
    [JsonConverter(typeof(StringEnumConverter))]
    public CaptureUploadState? TaskState { get; set; }

    [JsonProperty(PropertyName = "task_result")]
    public string TaskResult { get; set; }
}
