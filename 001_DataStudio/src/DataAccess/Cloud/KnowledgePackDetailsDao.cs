/*
 * Wraps a knowledge pack summary under the knowledgepack_summary JSON key.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class KnowledgePackDetailsDao
{
    [JsonProperty(PropertyName = "knowledgepack_summary")]
    public KnowledgePackSummaryDao KnowledgePackSummary { get; set; }
}
