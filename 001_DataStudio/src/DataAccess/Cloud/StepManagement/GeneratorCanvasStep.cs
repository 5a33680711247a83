/*
 * Builds a generator-set step of type "generatorset". It holds an inputs struct with the input
 * dataframe name, the group columns and three sampling counts, a list of output names, and a list
 * of transform steps exposed as its set. Initialize fills the outputs, group columns and input
 * name from a parsed JSON dictionary, and the setters and Add methods fill in the rest. The set,
 * outputs, inputs and type getters expose this state under their JSON key names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud.StepManagement
{
    public class GeneratorCanvasStep
    {
        /// <summary>
        /// A struct field, so the setters change it in place; the inputs getter returns a boxed
        /// copy, so changes made through that object do not reach this field.
        /// </summary>
        private inputsStruct _inputs;
        private List<string> _outputs = new List<string>();
        private List<TransformStep> _setMembers =
                new List<TransformStep>();

        /// <summary>
        /// Requires the "outputs", "inputs", "group_columns" and "input_data" keys. A missing key
        /// throws KeyNotFoundException, and a list value that is not a List&lt;object&gt; casts to
        /// null and throws in its loop.
        /// </summary>
        public void Initialize(Dictionary<string, object> data)
        {
            // Parse Output Dataframe names
            foreach (var output in (data["outputs"] as List<object>))
            {
                _outputs.Add(output.ToString());
            }

            // Parse input data (which is another Dataframe name; in this case
            // it is the one passed into Generator)
            var inputs = data["inputs"] as Dictionary<string, object>;
            var groupedCols = (inputs["group_columns"] as List<object>);
            // Starts a new list, so group columns added earlier through AddGroupByColumn are
            // dropped.
            _inputs.group_columns = new List<string>();
            foreach (var column in groupedCols)
            {
                _inputs.group_columns.Add(column.ToString());
            }

            _inputs.input_data = inputs["input_data"].ToString();

            var set = data["set"] as List<object>;
        }

        public void SetSampleSize(int sampleSize)
        {
            this._inputs.sample_size = sampleSize;
        }

        public void SetNumberOfTimes(int numberOfTimes)
        {
            this._inputs.number_of_times = numberOfTimes;
        }

        public void SetSampleRate(int sampleRate)
        {
            this._inputs.sample_rate = sampleRate;
        }

        public List<TransformStep> GetSteps()
        {
            return _setMembers;
        }

        public void SetInputDataframe(string name)
        {
            _inputs.input_data = name;
        }

        public string GetInputDataFrame()
        {
            return _inputs.input_data;
        }
    

        public void AddOutput(string output)
        {
            _outputs.Add(output);
        }

        public void AddStep(TransformStep step)
        {
            _setMembers.Add(step);
        }
        

        public void AddGroupByColumn(string column)
        {
            // The struct starts with group_columns set to null, so the list is created on first
            // use when Initialize has not run.
            if (_inputs.group_columns == null)
                _inputs.group_columns = new List<string>();

            _inputs.group_columns.Add(column);
        }

        public struct inputsStruct
        {
            public List<string> group_columns { get; set; }

            public string input_data { get; set; }

            public int sample_size { get; set; }

            public int number_of_times { get; set; }

            public int sample_rate { get; set; }
        }

        public object set { get { return _setMembers; } }

        public List<string> outputs { get { return _outputs; } }

        public object inputs { get { return _inputs; } }

        public string type { get { return "generatorset"; } }

    }
}
