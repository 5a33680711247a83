/*
 * Request body for recognizing signals: the names of the captures and a knowledge pack
 * description, with the platform fixed to "emulator".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class RecognizeSignalDao
{
    [JsonProperty(PropertyName = "platform")]
    public string Platform { get; } = "emulator";

    [JsonProperty(PropertyName = "capture")]
    public List<string> CaptureNames { get; set; }

    [JsonProperty(PropertyName = "kb_description")]
    public string KnowledgePackDescription { get; set; }
}
