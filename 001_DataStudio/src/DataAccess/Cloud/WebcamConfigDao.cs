/*
 * Holds webcam settings as JSON: whether the camera is on, whether it records, and which camera it
 * is by index and name. The index may be null.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class WebcamConfigDao
{
    [JsonProperty(PropertyName = "camera_on")]
    public bool CameraOn { get; set; }

    [JsonProperty(PropertyName = "camera_record")]
    public bool CameraRecord { get; set; }

    [JsonProperty(PropertyName = "camera_index")]
    public int? CameraIndex { get; set; }

    [JsonProperty(PropertyName = "camera_name")]
    public string CameraName { get; set; }
}
