/*
 * Describes a step of type "segmenter" whose inputs dictionary carries the algorithm parameters
 * together with the input dataframe, the group columns and a return_segment_index flag set to
 * true.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud.StepManagement
{
    public class SegmenterStep
    {
        public SegmenterStep()
        {
            outputs = new List<string>();
            inputs = new Dictionary<string, object>();
        }

        public SegmenterStep(string name, string input_data,
                List<string> group_columns,
                Dictionary<string, object> inputs, List<string> outputs)
        {
            this.name = name;
            // These keys go into the caller's own dictionary, which is then stored; Add throws
            // ArgumentException if it already holds any of them.
            inputs.Add("return_segment_index", true);
            inputs.Add("input_data", input_data);
            inputs.Add("group_columns", group_columns);
            this.inputs = inputs;
            this.outputs = outputs;
        }

        public string name { get; set; }

        public string type { get { return "segmenter"; } }

        public string feature_table { get; set; }

        public Dictionary<string, object> inputs { get; set; }

        public List<string> outputs { get; set; }
    }
}
