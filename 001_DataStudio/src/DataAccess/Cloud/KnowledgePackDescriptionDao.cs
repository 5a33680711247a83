/*
 * Holds the fields of a knowledge pack description, mapped to JSON keys. Every property is left
 * out of the serialized output when it is null, so only the values that are set are written.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DataStudio.DataAccess.Cloud;

public class KnowledgePackDescriptionDao
{
    [JsonProperty(PropertyName = "uuid", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? Uuid { get; set; }

    [JsonProperty(PropertyName = "source", NullValueHandling = NullValueHandling.Ignore)]
    public string Source { get; set; }

    [JsonProperty(PropertyName = "parent", NullValueHandling = NullValueHandling.Ignore)]
    public string Parent { get; set; }

    [JsonProperty(PropertyName = "results", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, string> Results { get; set; }

    [JsonProperty(PropertyName = "segmenter_from", NullValueHandling = NullValueHandling.Ignore)]
    public string SegmenterFrom { get; set; }
}
