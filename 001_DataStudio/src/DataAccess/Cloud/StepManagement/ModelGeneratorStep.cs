/*
 * Builds a model-generator step of type "tvo". It holds the named input data, a label column, a
 * run_non_optimized flag, lists of classifier, optimizer and validation-method sub-steps, and
 * lists of output names, ignored columns and group-by columns. Initialize reads these from a
 * parsed JSON dictionary and skips any key that is absent, while the Add methods append further
 * entries. The classifier, optimizer, validation-method, ignore-column and output lists are
 * exposed through object-typed getters named after their JSON keys.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud.StepManagement
{
    public class ModelGeneratorStep
    {
        private List<ModelGeneratorSubStep> _classifiers =
                new List<ModelGeneratorSubStep>();
        private List<ModelGeneratorSubStep> _optimizers =
                new List<ModelGeneratorSubStep>();
        private List<ModelGeneratorSubStep> _validationMethods =
                new List<ModelGeneratorSubStep>();
        private List<string> _outputs = new List<string>();
        private List<string> _ignore_columns = new List<string>();
        private List<string> _groupby_cols = new List<string>();

        public string name { get; set; }

        public string input_data { get; set; }

        public bool run_non_optimized { get; set; }

        public string label_column { get; set; }

        public string cost_table { get; set; }

        public string type { get { return "tvo"; } }

        // Parse JSON
        public void Initialize(Dictionary<string, object> data)
        {
            // Parse Output Dataframe names
            if (data.ContainsKey("outputs"))
            {
                // Parsed outputs are appended after any added earlier instead of replacing them.
                // The value must be a List<object>, because the as-cast gives null otherwise and
                // the loop throws.
                foreach (var output in
                         (data["outputs"] as List<object>))
                {
                    _outputs.Add(output.ToString());
                }
            }

            // Parse Classifiers
            if (data.ContainsKey("classifiers"))
            {
                foreach (var classifier in
                         (data["classifiers"] as List<object>))
                {
                    // Each entry must be a dictionary with "name" and "inputs" keys, which
                    // ModelGeneratorSubStep.Initialize copies; optimizers and validation methods
                    // below are parsed the same way.
                    ModelGeneratorSubStep s =
                            new ModelGeneratorSubStep();
                    s.Initialize(classifier as
                                         Dictionary<string, object>);
                    _classifiers.Add(s);
                }
            }

            // Parse Optimizers
            if (data.ContainsKey("optimizers"))
            {
                foreach (var optimizer in
                         (data["optimizers"] as List<object>))
                {
                    ModelGeneratorSubStep s =
                            new ModelGeneratorSubStep();
                    s.Initialize(optimizer as
                                         Dictionary<string, object>);
                    _optimizers.Add(s);
                }
            }

            // Parse Validation Methods
            if (data.ContainsKey("validation_methods"))
            {
                foreach (var validationMethod in
                         (data["validation_methods"] as List<object>))
                {
                    ModelGeneratorSubStep s =
                            new ModelGeneratorSubStep();
                    s.Initialize(validationMethod as
                                         Dictionary<string, object>);
                    _validationMethods.Add(s);
                }
            }

            // Parse input data (which is another Dataframe name; in this case
            // it is the one passed into Generator)
            if (data.ContainsKey("input_data"))
            {
                // ToString is called on the stored value, so a JSON null under this key throws
                // NullReferenceException instead of leaving the property null.
                input_data = data["input_data"].ToString();
            }

            if (data.ContainsKey("name"))
            {
                name = data["name"].ToString();
            }

            if (data.ContainsKey("label_column"))
            {
                label_column = data["label_column"].ToString();
            }

            if (data.ContainsKey("run_non_optimized"))
            {
                // Convert.ToBoolean accepts a bool, a number (any non-zero value is true) or a
                // "true"/"false" string in any case; other strings throw FormatException.
                run_non_optimized = Convert.ToBoolean(data
                                                              ["run_non_optimized"]) ;
            }
        }

        public void AddGroupByColumn(string col)
        {
            _groupby_cols.Add(col);
        }

        /// <summary>
        /// The Add methods do not check for duplicates, so adding the same sub-step twice lists it
        /// twice.
        /// </summary>
        public void AddClassifier(ModelGeneratorSubStep classifierStep)
        {
            _classifiers.Add(classifierStep);
        }

        public void AddOptimizer(ModelGeneratorSubStep optimizerStep)
        {
            _optimizers.Add(optimizerStep);
        }

        public void AddValidationMethod(ModelGeneratorSubStep validationMethodStep)
        {
            _validationMethods.Add(validationMethodStep);
        }

        public void AddOutput(string output)
        {
            _outputs.Add(output);
        }

        /// <summary>
        /// Columns added here are exposed through the ignore_columns getter.
        /// </summary>
        public void AddOtherNFColumn(string othercolumn)
        {
            _ignore_columns.Add(othercolumn);
        }

        /// <summary>
        /// Each of these getters returns the underlying list itself, not a copy.
        /// </summary>
        public object classifiers { get { return _classifiers; } }

        public object optimizers { get { return _optimizers; } }

        public object validation_methods { get { return _validationMethods; } }

        public object ignore_columns { get { return _ignore_columns; } }

        public object outputs { get { return _outputs; } }

    }
}
