/*
 * Maps one model description from JSON onto typed members: a class map keyed by integer, feature
 * names and functions, several integer lists, a list of integer vectors, sensor column names, a
 * server GUID and a list of recognition pipeline records. Property names match the JSON keys
 * except ModelName, which is read from Name, and ClassMap, which is read from ClassMaps.
 */
using System;
using System.Collections.Generic;
using DataStudio.DataAccess.Cloud;
using Newtonsoft.Json;

#pragma warning disable 1591

namespace DataStudio.DataAccess.DataTransferObjects.KnowledgePack
{
    public class ModelDescriptionDto
    {
        [JsonProperty(PropertyName = "Name")]
        public string ModelName { get; set; }

        /// <summary>
        /// JSON object keys are strings, so Newtonsoft.Json converts each ClassMaps key to an int.
        /// A key that is not a number makes deserialization fail.
        /// </summary>
        [JsonProperty(PropertyName = "ClassMaps")]
        public Dictionary<int, string> ClassMap { get; set; }

        [JsonProperty(PropertyName = "ModelType")]
        public string ModelType { get; set; }

        [JsonProperty(PropertyName = "FeatureNames")]
        public List<string> FeatureNames { get; set; }

        [JsonProperty(PropertyName = "FeatureFunctions")]
        public List<string> FeatureFunctions { get; set; }

        [JsonProperty(PropertyName = "AIF")]
        public List<int> AIF { get; set; }

        [JsonProperty(PropertyName = "Category")]
        public List<int> Category { get; set; }

        /// <summary>
        /// Each inner list is one integer vector, and the outer list may hold any number of them.
        /// </summary>
        [JsonProperty(PropertyName = "Vector")]
        public List<List<int>> Vector { get; set; }

        [JsonProperty(PropertyName = "Identifiers")]
        public List<int> Identifiers { get; set; }

        /// <summary>
        /// A plain int, so when the DistanceMode key is missing the value read is 0.
        /// </summary>
        [JsonProperty(PropertyName = "DistanceMode")]
        public int DistanceMode { get; set; }

        [JsonProperty(PropertyName = "sensors_columns")]
        public List<string> SensorsColumns { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public Guid ServerUuid { get; set; }

        [JsonProperty(PropertyName = "knowledgepack_summary")]
        public List<RecognitionPipelineDao> KnowledgePackSummary { get; set; }
    }
}
