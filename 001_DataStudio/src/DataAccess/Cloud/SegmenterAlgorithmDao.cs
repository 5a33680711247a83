/*
 * Holds one segmenter algorithm's description as exchanged in JSON under the snake_case keys given
 * on each property, including its input and output contract parameter lists; SegmenterInputDao
 * copies its Name and Uuid when it builds a segmenter request.
 */
using DataStudio.Common.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DataStudio.DataAccess.Cloud
{
    public class SegmenterAlgorithmDao : ObservableContent
    {
        [JsonProperty(PropertyName = "version")]
        public int Version { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "function_in_file")]
        public string FunctionInFile { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public Guid Uuid { get; set; }

        /// <summary>
        /// A list of this type is what SegmenterInputDao's constructor turns into its Inputs
        /// dictionary, one key per entry Name.
        /// </summary>
        [JsonProperty(PropertyName = "input_contract")]
        public List<ContractParameterDao> InputContracts { get; set; }

        [JsonProperty(PropertyName = "output_contract")]
        public List<ContractParameterDao> OutputContract { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "specific_type")]
        public string SpecificType { get; set; }

    }
}
