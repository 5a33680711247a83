/*
 * Lists the video sources found by a scan, each with an index and a name, under the video_sources
 * JSON key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class ScanVideoDao
{
    [JsonProperty(PropertyName = "video_sources")]
    public List<VideoSourceDao> VideoSources { get; set; }
}

public class VideoSourceDao
{
    [JsonProperty(PropertyName = "index")]
    public int Index { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }
}
