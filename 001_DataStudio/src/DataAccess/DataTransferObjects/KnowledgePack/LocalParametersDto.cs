/*
 * Reads the input_contract JSON object into a dictionary keyed by name, whose values keep whatever
 * types Newtonsoft.Json gives them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

#pragma warning disable 1591

namespace DataStudio.DataAccess.DataTransferObjects.KnowledgePack
{
    public class LocalParametersDto
    {
        [JsonProperty(PropertyName = ("input_contract"))]
        public Dictionary<string, object> InputContracts { get; set; }
    }
}
