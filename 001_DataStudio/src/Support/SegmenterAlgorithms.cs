using DataStudio.DataAccess.Cloud;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DataStudio.Support
{
    /// <summary>
    /// The segmenter algorithms the cloud offers for auto sessions.
    /// </summary>
    public class SegmenterAlgorithms
    {
        private readonly ConnectionDao connection;

        public SegmenterAlgorithms(ConnectionDao connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// The segmenters among the cloud's transforms; null when the cloud could not be asked.
        /// </summary>
        public List<SegmenterAlgorithmDao> GetAvailableSegmenterAlgorithms()
        {
            var results = connection.Get("transform/?type=Segmenter");
            if (!results.Success)
            {
                results.PrintError("Could not load segmenter algorithms");
                return null;
            }

            return JsonConvert.DeserializeObject<List<SegmenterAlgorithmDao>>(results.ResponseContent);
        }
    }
}
