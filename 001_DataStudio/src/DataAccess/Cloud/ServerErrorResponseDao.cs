/*
 * Maps an error body from the server into status and detail text, with Data left as object so any
 * JSON shape deserializes into it.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud
{
    public class ServerErrorResponseDao
    {
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "data")]
        public object Data { get; set; }

        [JsonProperty(PropertyName = "detail")]
        public string Detail { get; set; }
    }
}
