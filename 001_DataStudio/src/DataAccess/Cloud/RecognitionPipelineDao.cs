/*
 * Describes one step of a recognition pipeline: its name, its type, an identifier that is left out
 * of the JSON when null, and a dictionary of inputs whose values can take any JSON shape.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class RecognitionPipelineDao
{
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "type")]
    public string Type { get; set; }

    [JsonProperty(PropertyName = "uuid", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? Uuid { get; set; }

    [JsonProperty(PropertyName = "inputs")]
    public Dictionary<string, object> Inputs { get; set; }
}
