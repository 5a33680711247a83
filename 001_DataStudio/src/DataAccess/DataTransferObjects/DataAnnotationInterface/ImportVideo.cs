using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;

/// <summary>
/// This object is used when we try to import a video
/// into the data annotation interface.
/// </summary>
public class ImportVideo
{
    /// <summary>
    /// The absolute video path in the filesystem.
    /// </summary>
    [JsonProperty(PropertyName = "video_path")]
    public string VideoPath { get; set; }
}
