/*
 * Links one recording, identified by recording_uuid, to its list of metadata entries.
 * LocalProjectInfo keeps a list of these in paired_capture_metadata.
 */
using DataStudio.DataAccess.DataTransferObjects.Metadata;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

#pragma warning disable 1591

namespace DataStudio.DataAccess.DataTransferObjects.Project
{
    public class PairedMetadata
    {
        [JsonProperty(PropertyName = "recording_uuid")]
        public Guid Uuid { get; set; }

        [JsonProperty(PropertyName = "metadata_info")]
        public List<MetadataInfo> MetadataInfo { get; set; }
    }
}
