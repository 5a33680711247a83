/*
 * Pairs a description with the input_contract list, read into typed contract parameter records
 * instead of the loose dictionary that LocalParametersDto uses for the same key.
 */
using System.Collections.Generic;
using DataStudio.DataAccess.Cloud;
using Newtonsoft.Json;

#pragma warning disable 1591

namespace DataStudio.DataAccess.DataTransferObjects.KnowledgePack
{
    public class ParameterDefinitionsDto
    {

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = ("input_contract"))]
        public List<ContractParameterDao> InputContractDefinitions { get; set; }
    }
}
