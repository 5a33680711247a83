/*
 * Holds the recognition pipeline steps of a knowledge pack summary, in the order of the JSON
 * array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class KnowledgePackSummaryDao
{
    [JsonProperty(PropertyName = "recognition_pipeline")]
    public List<RecognitionPipelineDao> RecogntionPipeline { get; set; }
}
