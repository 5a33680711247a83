/*
 * Gathers a project's local configuration for JSON: capture configurations, segmenter sessions,
 * schema names, import settings, track layout and metadata tied to recordings by UUID.
 */
using System.Collections.Generic;
using DataStudio.DataAccess.Cloud;
using Newtonsoft.Json;

#pragma warning disable 1591

namespace DataStudio.DataAccess.DataTransferObjects.Project
{
    public class LocalProjectInfo
    {
        [JsonProperty(PropertyName = "capture_configurations")]
        public List<CaptureConfigurationDao> CaptureConfigurations { get; set; }

        /// <summary>
        /// This has no JsonProperty name, so Newtonsoft.Json reads and writes the list under the
        /// key ProjectSegmenters, unlike the snake_case keys around it.
        /// </summary>
        public List<SessionDao> ProjectSegmenters { get; set; }

        [JsonProperty(PropertyName = "project_schema")]
        public List<string> ProjectSchema { get; set; }

        [JsonProperty(PropertyName = "import_settings")]
        public ImportSettings ImportSettings { get; set; }

        [JsonProperty(PropertyName = "track_configuration")]
        public List<TrackInfoDto> TrackConfiguration { get; set; }

        [JsonProperty(PropertyName = "paired_capture_metadata")]
        public List<PairedMetadata> PairedMetadata { get; set; }
    }
}
