/*
 * Names a webcam file together with its event type and camera index; unlike in WebcamConfigDao,
 * the index here cannot be null.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class WebcamDao
{
    [JsonProperty(PropertyName = "filename")]
    public string FileName { get; set; }

    [JsonProperty(PropertyName = "event_type")]
    public string EventType { get; set; }

    [JsonProperty(PropertyName = "camera_index")]
    public int CameraIndex { get; set; }
}
