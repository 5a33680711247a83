/*
 * Builds one step in a chain of preprocessing transforms in which the first step reads the raw
 * data and step i reads the output of step i-1.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud.StepManagement
{
    public class PreprocessStep
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "actual_name")]
        public string ActualName { get; set; }

        [JsonProperty(PropertyName = "params")]
        public TransformStep Params { get; set; }

        public const string TRANSFORM_MODIFIER = "_ST_";
        private string DATA_LOCATION = "temp.raw";
        public const string TRANSFORM_MAGNITUDE = "Magnitude";

        public PreprocessStep(int index, string transform,
                              List<string> inputColumns)
        {
            Name = transform;
            // For example, index 3 with transform "Magnitude" gives the actual name
            // "Magnitude_ST_0003", reads temp.Preprocess2 and writes temp.Preprocess3, while index
            // 0 reads temp.raw.
            ActualName = transform + TRANSFORM_MODIFIER + index.ToString("D4");
            Params = new TransformStep(){ Name = transform, Inputs = new Inputs()
                        { InputColumns = inputColumns,
                          InputData = (index == 0 ? DATA_LOCATION : string
                            .Format("temp.Preprocess{0}", index - 1))},
                            Outputs = new List<string>(){string.Format("temp" +
                            ".Preprocess{0}",index)}};
        }
    }
}
