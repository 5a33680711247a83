/*
 * Maps a status reply for a segmenter pipeline run: a status string and message, page count and
 * page index, and a results dictionary in which each key holds a list of untyped values.
 */
using DataStudio.Common.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DataStudio.DataAccess.Cloud
{
    public class SegmenterPipelineStep
    {
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "number_of_pages")]
        public int NumberOfPages { get; set; }

        [JsonProperty(PropertyName = "page_index")]
        public int PageIndex { get; set; }

        [JsonProperty(PropertyName = "results")]
        public Dictionary<string,List<object>> Results { get; set; }

    }
}
