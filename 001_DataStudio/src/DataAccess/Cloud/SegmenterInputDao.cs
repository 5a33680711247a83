/*
 * Builds the JSON body for running one segmenter: the algorithm's name and uuid, the type
 * "segmenter", a name-to-value map of its inputs and a single output name. The parameterless
 * constructor leaves every property unset, to be filled by deserialization or by hand.
 */
using DataStudio.Common.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DataStudio.DataAccess.Cloud
{
    public class SegmenterInputDao
    {
        public SegmenterInputDao()
        {
        }

        public SegmenterInputDao(List<ContractParameterDao> inputContracts, SegmenterAlgorithmDao segmenterAlgorithmDao)
        {
            var inputs = new Dictionary<string, object>();
            foreach(var contract in inputContracts)
            {
                // Dictionary.Add throws ArgumentException if two contracts share a Name, so
                // contract names must be unique.
                inputs.Add(contract.Name, contract.Value);
            }
            this.Inputs = inputs;
            this.Name = segmenterAlgorithmDao.Name;
            this.Uuid = segmenterAlgorithmDao.Uuid;
            this.Type = "segmenter";
            this.Outputs = new List<string> { "temp.Segmenting0" };
        }

        [JsonProperty(PropertyName = "inputs")]
        public Dictionary<string, object> Inputs { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }


        /// <summary>
        /// Only the parameterless constructor leaves this null, and then the uuid key is left out
        /// of the JSON instead of being written as null.
        /// </summary>
        [JsonProperty(PropertyName = "uuid", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? Uuid { get; set; }

        [JsonProperty(PropertyName = "outputs")]
        public List<string> Outputs { get; set; }

    }
}
