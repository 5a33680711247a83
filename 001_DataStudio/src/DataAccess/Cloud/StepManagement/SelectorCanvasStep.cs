/*
 * Holds the settings of one selector-set step: a list of output names, a group of scalar inputs
 * and column lists, and a list of member TransformSteps. Initialize fills it from a nested
 * dictionary whose keys match the lowercase property names. The Set, Get and Add methods then read
 * or change the same private fields. The set, outputs and inputs properties hand back those same
 * objects, not copies, so a change made through either path is seen by both.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace DataStudio.DataAccess.Cloud.StepManagement
{
    public class SelectorCanvasStep
    {
        /// <summary>
        /// Appends rather than replaces, so calling it twice repeats every output and column entry,
        /// while the scalar inputs are simply overwritten. The keys outputs, inputs,
        /// passthrough_columns and remove_columns must all be present, holding a
        /// List&lt;dynamic&gt; or Dictionary&lt;string, dynamic&gt; as read here. A missing key
        /// throws, and a value of another type makes the as cast give null, so the foreach or
        /// indexer that follows throws.
        /// </summary>
        public void Initialize(Dictionary<string, dynamic> data)
        {
            foreach(var output in data["outputs"] as List<dynamic>)
            {
                _outputs.Add(output.ToString());
            }

            var inputs = data["inputs"] as Dictionary<string, dynamic>;

            _inputs.cost_function = inputs["cost_function"].ToString();
            // Convert.ToInt32 accepts a boxed long or a numeric string, so a parsed value of 10L
            // or "10" both become 10.
            _inputs.number_of_features = Convert.ToInt32(inputs["number_of_features"]);
            _inputs.label_column = inputs["label_column"].ToString();
            _inputs.cost_table = inputs["cost_table"].ToString();
            _inputs.input_data = inputs["input_data"].ToString();

            var ptCols = inputs["passthrough_columns"] as List<dynamic>;
            foreach(var ptc in ptCols)
            {
                _inputs.passthrough_columns.Add(ptc.ToString());
            }

            var rmCols = inputs["remove_columns"] as List<dynamic>;
            foreach (var rmc in rmCols)
            {
                _inputs.remove_columns.Add(rmc.ToString());
            }
        }
        public void SetCostFunction(string cost)
        {
            _inputs.cost_function = cost;
        }

        public string GetCostFunction()
        {
            return _inputs.cost_function;
        }

        /// <summary>
        /// Returns the live member list, the same object the set property exposes.
        /// </summary>
        public List<TransformStep> GetSteps()
        {
            return _setMembers;
        }


        public void SetNumberOfFeature(int featureCount)
        {
            _inputs.number_of_features = featureCount;
        }

        public int GetNumberOfFeature()
        {
            return _inputs.number_of_features;
        }

        public void SetLabels(string label)
        {
            _inputs.label_column = label;
        }

        public string GetLabels()
        {
            return _inputs.label_column;
        }

        public void SetCostTable(string costTable)
        {
            _inputs.cost_table = costTable;
        }

        public string GetCostTable()
        {
            return _inputs.cost_table;
        }

        public void SetFeatureDataFrame(string dataframe)
        {
            _inputs.input_data = dataframe;
        }

        public string GetFeatureDataFrame()
        {
            return _inputs.input_data;
        }

        public void AddPassthroughColumn(string columnName)
        {
            _inputs.passthrough_columns.Add(columnName);
        }
        public void AddRemoveColumn(string columnName)
        {
            _inputs.remove_columns.Add(columnName);
        }

        public void AddOutput(string output)
        {
            _outputs.Add(output);
        }

        public void AddStep(TransformStep step)
        {
            _setMembers.Add(step);
        }

        public Object set { get { return _setMembers; } }

        public List<string> outputs { get { return _outputs; } }

        public Object inputs { get { return _inputs; } }

        /// <summary>
        /// Constant: Initialize reads no type key, so every instance reports this same value.
        /// </summary>
        public string type { get { return "selectorset"; } }
        private List<string> _outputs = new List<string>();
        private inputParameters _inputs = new inputParameters();
        private List<TransformStep> _setMembers = new List<TransformStep>();

        /// <summary>
        /// The constructor creates both column lists so Initialize and the Add methods can append
        /// without a null check; the scalar fields stay null or 0 until set.
        /// </summary>
        public class inputParameters
        {
            public inputParameters()
            {
                passthrough_columns = new List<string>();
                remove_columns = new List<string>();
            }
            public string cost_function { get; set; }
            public int number_of_features { get; set; }
            public string label_column { get; set; }
            public string cost_table { get; set; }
            public string input_data { get; set; }
            public List<string> passthrough_columns { get; set; }
            public List<string> remove_columns { get; set; }
        }
    }
}
