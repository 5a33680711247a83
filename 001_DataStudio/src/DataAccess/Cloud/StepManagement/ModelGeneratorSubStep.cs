/*
 * Holds one named sub-step, such as a classifier, with its parameters kept in a name-to-value
 * dictionary. Parameters come either from a parsed JSON entry through Initialize(Dictionary) or
 * one at a time through SetParameterValue. Once a TransformDao has been given through
 * Initialize(TransformDao), SetParameterValue accepts only names that appear in its input
 * contract.
 */
using System.Collections.Generic;
using System.Dynamic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud.StepManagement
{
    public class ModelGeneratorSubStep
    {
        private Dictionary<string, object> _parameters =
                new Dictionary<string, object>();

        private TransformDao _transform;

        public string name { get; set; }

        public void Initialize(TransformDao t)
        {
            _transform = t;
        }

        public void Initialize(Dictionary<string, object> stepData)
        {
            this.name = stepData["name"].ToString();
            var parameters = stepData["inputs"] as Dictionary<string, object>;
            foreach (var p in parameters.Keys)
            {
                // Add throws ArgumentException if a key is already present, for example when
                // Initialize runs twice on the same instance.
                _parameters.Add(p, parameters[p]);
            }
        }

        public object inputs { get { return _parameters; } }

        /// <summary>
        /// Returns null both for an absent name and for a parameter stored as null.
        /// </summary>
        public object GetParameterValue(string name)
        {
            object obj = null;
            if (_parameters.ContainsKey(name))
            {
                obj = _parameters[name];
            }
            return obj;
        }

        public bool SetParameterValue(string name, object value)
        {
            bool isValid = false;

            if (Valid(name, value))
            {
                isValid = true;

                if (_parameters.ContainsKey(name))
                {
                    _parameters[name] = value;
                }
                else
                {
                    _parameters.Add(name, value);
                }
            }

            return isValid;
        }

        private bool Valid(string name, object value)
        {
            var valid = true;
            if (_transform != null)
            {
                valid = false;
                // With a transform set, the name must match a contract name exactly, case
                // included, and the value is not checked; contract names [window, step] accept
                // "window" but reject "Window".
                foreach (var cp in _transform.input_contract)
                {
                    if (cp.name == name)
                    {
                        valid = true;
                    }
                }
            }
            return valid;
        }
    }
}
