/*
 * Names the input columns and the input dataframe of a transform step; InputColumns starts as an
 * empty list, not null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DataStudio.DataAccess.Cloud.StepManagement
{
    public class Inputs
    {
        [JsonProperty(PropertyName = "input_columns")]
        public List<string> InputColumns { get; set; } = new List<string>();

        [JsonProperty(PropertyName = "input_data")]
        public string InputData { get; set; }
    }
}
