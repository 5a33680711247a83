/*
 * Describes a step of type "query" by its name and its output dataframe names. The parameterless
 * constructor starts with a null name and an empty output list, and Initialize then fills them
 * from a parsed JSON dictionary that must hold the "name" and "outputs" keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud.StepManagement
{
    public class QueryStep
    {
        public QueryStep()
                : this(null, new List<string>())
        {
        }

        public void Initialize(Dictionary<string, object> data)
        {
            name = data["name"].ToString();

            // Parse Output Dataframe names
            foreach (var output in
                     (data["outputs"] as List<object>))
            {
                // Appends to the current list, so outputs passed through the constructor stay in
                // front.
                outputs.Add(output.ToString());
            }
        }

        public QueryStep(string name, List<string> outputs)
        {
            this.name = name;
            this.outputs = outputs;
        }

        public string name { get; set; }

        public string type { get { return "query"; } }

        public List<string> outputs { get; set; }
    }
}
