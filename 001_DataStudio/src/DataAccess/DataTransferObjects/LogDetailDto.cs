/*
 * One log entry mapped from JSON: a numeric time held as a double, a tag and a message text.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects
{
    public class LogDetailDto
    {
        [JsonProperty(PropertyName = "time")]
        public double Time { get; set; }

        [JsonProperty(PropertyName = "tag")]
        public string Tag { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}
