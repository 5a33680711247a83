using System;
using DataStudio.BusinessAccess;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// A segment on the cloud: a sample range of a capture with a label value in a session. Capture,
/// label and value are cloud Uuids, the session is its server id.
/// </summary>
public class CaptureLabelValueDao : ProjectItemDao
{
    [JsonProperty(PropertyName = "capture")]
    public Guid? Capture { get; set; }

    [JsonProperty(PropertyName = "segmenter")]
    public int? Session { get; set; }

    [JsonProperty(PropertyName = "label")]
    public Guid? Label { get; set; }

    [JsonProperty(PropertyName = "label_value")]
    public Guid? LabelValue { get; set; }

    [JsonProperty(PropertyName = "capture_sample_sequence_start")]
    public int CaptureSampleSequenceStart { get; set; }

    [JsonProperty(PropertyName = "capture_sample_sequence_end")]
    public int CaptureSampleSequenceEnd { get; set; }

    public void Map(CaptureLabelValue dto)
    {
        Capture = dto.Capture?.Uuid;
        Session = dto.Session?.ServerId;
        Label = dto.Label?.Uuid;
        LabelValue = dto.LabelValue?.Uuid;
        CaptureSampleSequenceStart = dto.CaptureSampleSequenceStart;
        CaptureSampleSequenceEnd = dto.CaptureSampleSequenceEnd;
    }

    /// <summary>
    /// Capture must be set, since it forms part of the endpoint path.
    /// </summary>
    protected override string EndPoint => $"project/{project.Uuid}/capture/{Capture}/label-relationship/";
}
