/*
 * Holds a set of models read from JSON: a count, a map from integer keys to strings and a list of
 * model descriptions. Nothing here checks that NumModels matches the list length.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

#pragma warning disable 1591

namespace DataStudio.DataAccess.DataTransferObjects.KnowledgePack
{
    public class LocalModelDto
    {
        [JsonProperty(PropertyName = "NumModels")]
        public int NumModels { get; set; }

        [JsonProperty(PropertyName = "ModelIndexes")]
        public Dictionary<int, string> ModelIndexes { get; set; }

        [JsonProperty(PropertyName = "ModelDescriptions")]
        public List<ModelDescriptionDto> ModelDescriptions { get; set; }
    }
}
