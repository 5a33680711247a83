/*
 * Describes a pipeline step of type "featurefile" that reads one feature file by name, with an
 * optional list of data columns and the names of its output dataframes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud.StepManagement
{
    public class FeatureFileStep
    {
        public FeatureFileStep()
        {
            outputs = new List<string>();
        }

        /// <summary>
        /// data_columns is null when it is not passed; the parameterless constructor also leaves it
        /// null but gives outputs an empty list.
        /// </summary>
        public FeatureFileStep(string name, List<string> outputs,
                List<string> data_columns = null)
        {
            this.name = name;
            this.outputs = outputs;
            this.data_columns = data_columns;
        }

        public string name { get; set; }

        public string type { get { return "featurefile"; } }

        public List<string> data_columns { get; set; }

        public List<string> outputs { get; set; }
    }
}
