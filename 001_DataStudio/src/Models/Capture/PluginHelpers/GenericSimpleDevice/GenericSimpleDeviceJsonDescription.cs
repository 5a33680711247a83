/*
 * Holds the settings read from a device's JSON description: sample rate, a column name to index
 * map, samples per packet, an optional device name, version and channel.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice
{
    public class GenericSimpleDeviceJsonDescription
    {
        /// <summary>
        /// IgnoreAndPopulate fills a missing key with its DefaultValue on read, so an absent
        /// sample_rate gives -1, samples_per_packet 6 and version 1; with Ignore, device_name and
        /// channel are left out when serialized at null or 0.
        /// </summary>
        [JsonProperty("sample_rate", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(-1)]
        public int SampleRate { get; set; }

        [JsonProperty("column_location")]
        public Dictionary<string, int> ColumnNamesAndIndexes { get; set; }

        [JsonProperty("samples_per_packet", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(6)]
        public int SamplesPerPacket { get; set; }

        [JsonProperty("device_name", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(null)]
        public string DeviceNameOverride { get; set; }

        [JsonProperty("version", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(1)]
        public int Version { get; set; }

        [JsonProperty("channel", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0)]
        public int Channel { get; set; }
    }
}
