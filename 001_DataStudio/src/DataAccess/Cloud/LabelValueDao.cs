using System;
using DataStudio.BusinessAccess;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// One value of a label on the cloud; its endpoint lies under the label, so the label's kind and
/// Uuid must be known.
/// </summary>
public class LabelValueDao : ProjectItemDao
{
    private bool isMetadata;
    private Guid? labelUuid;

    public LabelValueDao()
    {
    }

    public LabelValueDao(bool isMetadata, Guid? labelUuid)
    {
        SetLabel(isMetadata, labelUuid);
    }

    public void SetLabel(bool isMetadataLabel, Guid? parentLabelUuid)
    {
        isMetadata = isMetadataLabel;
        labelUuid = parentLabelUuid;
    }

    [JsonProperty(PropertyName = "value")]
    public string Value { get; set; }

    [JsonProperty(PropertyName = "color")]
    public string Color { get; set; }

    /// <summary>
    /// Color stays null when the value has no annotation colour.
    /// </summary>
    public void Map(LabelValue dto)
    {
        Value = dto.Value;
        Color = dto.AnnotationColor?.Color.ToString();
    }

    protected override string EndPoint => $"project/{project.Uuid}/{(isMetadata ? "metadata" : "label")}/{labelUuid}/labelvalue/";
}
