/*
 * Describes one file to import, as JSON: a name plus an optional path, metadata, sessions and
 * videos. The optional members are left out of the output when they are null. FileLength is kept
 * only in memory.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


#pragma warning disable 1591

namespace DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface
{
    public class ImportFile
    {
        [JsonProperty(PropertyName = "file_name")]
        public string FileName { get; set; }

        [JsonProperty(PropertyName = "file_path", NullValueHandling = NullValueHandling.Ignore)]
        public string FilePath { get; set; }

        [JsonProperty(PropertyName = "metadata", NullValueHandling = NullValueHandling.Ignore)]
        public List<ImportMetadata> Metadata { get; set; }

        [JsonProperty(PropertyName = "sessions", NullValueHandling = NullValueHandling.Ignore)]
        public List<ImportSession> Sessions { get; set; }

        [JsonProperty(PropertyName = "videos", NullValueHandling = NullValueHandling.Ignore)]
        public List<ImportVideo> Videos { get; set; }

        /// <summary>
        /// JsonIgnore keeps this out of both writing and reading, so an object read from JSON holds
        /// 0 here until code sets it.
        /// </summary>
        [JsonIgnore]
        public int FileLength { get; set; }
    }
}
