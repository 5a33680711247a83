using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// Label configuration file kept beside a project. The mobile app writes labels in a short form,
/// each label name with its value texts; ExpandFromMobile turns those into full labels.
/// </summary>
public class LabelConfigTemplateDao
{
    [JsonProperty(PropertyName = "labels")]
    public List<LabelDao> Labels { get; set; } = new List<LabelDao>();

    [JsonProperty(PropertyName = "segment_labels", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, List<string>> MobileSegmentLabels { get; set; }

    [JsonProperty(PropertyName = "metadata_labels", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, List<string>> MobileMetadataLabels { get; set; }

    /// <summary>
    /// Adds a label for every short-form entry (type "string", a metadata label as dropdown) and
    /// clears the short form, so expanding twice adds nothing.
    /// </summary>
    public void ExpandFromMobile()
    {
        Labels ??= new List<LabelDao>();
        AddMobileLabels(MobileSegmentLabels, false);
        AddMobileLabels(MobileMetadataLabels, true);
        MobileSegmentLabels = null;
        MobileMetadataLabels = null;
    }

    private void AddMobileLabels(Dictionary<string, List<string>> mobileLabels, bool isMetadata)
    {
        if (mobileLabels == null)
        {
            return;
        }

        foreach (var mobileLabel in mobileLabels)
        {
            Labels.Add(new LabelDao
            {
                Name = mobileLabel.Key,
                Type = "string",
                IsMetadata = isMetadata,
                IsDropdown = isMetadata,
                LabelValues = (mobileLabel.Value ?? new List<string>()).Select(v => new LabelValueDao { Value = v }).ToList()
            });
        }
    }
}
