/*
 * Describes one column header, with snake_case JSON names: whether it is selected, whether it is
 * metadata, and an optional session id.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.DataTransferObjects
{
    public class ColumnHeaderDto
    {
        [JsonProperty(PropertyName = "is_selected")]
        public bool IsSelected { get; set; }

        [JsonProperty(PropertyName = "header_name")]
        public string HeaderName { get; set; }

        [JsonProperty(PropertyName = "session_id")]
        public int? SessionId { get; set; }

        [JsonProperty(PropertyName = "is_metadata")]
        public bool IsMetadata { get; set; }
    }
}
