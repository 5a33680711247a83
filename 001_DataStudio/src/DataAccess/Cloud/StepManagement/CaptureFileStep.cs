/*
 * Describes a pipeline step of type "capturefile" that reads one or more capture files by name,
 * with an optional list of data columns and the names of the output dataframes it produces.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud.StepManagement
{
    public class CaptureFileStep
    {
        public CaptureFileStep()
        {
            outputs = new List<string>();
        }

        public CaptureFileStep(
                List<string> captureFileNames, List<string> outputs, List<string> data_columns = null)
        {
            // The lists are stored as given, not copied, so later changes the caller makes to them
            // show up in the step.
            name = captureFileNames;
            this.outputs = outputs;
            this.data_columns = data_columns;
        }

        public List<string> name { get; set; }

        public string type { get { return "capturefile"; } }

        public List<string> data_columns { get; set; }

        public List<string> outputs { get; set; }
    }
}
