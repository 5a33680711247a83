/*
 * Reply to a signal recognition request: a status string, a message, and the list of classified
 * segments under results.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class RecognizeSignalResultsDao
{
    [JsonProperty(PropertyName = "status")]
    public string Status { get; set; }

    [JsonProperty(PropertyName = "message")]
    public string Message { get; set; }

    [JsonProperty(PropertyName = "results")]
    public List<RecognizeSignalSegmentDao> Results { get; set; }
}
