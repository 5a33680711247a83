/*
 * Runs an external Python script as a sensor-data transform through Python.NET. The constructor
 * only checks that the script file exists; every later call to LoadParameters or TransformData
 * rereads, compiles and executes it in a fresh scope while holding the GIL. LoadParameters calls
 * the script's get_info_json, deserializes the JSON it returns and merges in values saved in the
 * transform's parameters file. TransformData turns the sensors into a name-to-[times, values]
 * dictionary and passes it, with those parameters as JSON, to the script's transform function,
 * then rebuilds sensors from the mapping it returns. Python failures are shown in an error dialog
 * and reported to the caller as null.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using Newtonsoft.Json;
using Python.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace DataStudio.Models.Transform
{
    public class TransformPythonRunner : TransformRunnerInterface
    {

        public DataStudio.BusinessAccess.Transform Transform { get; set; }


        public TransformPythonRunner(DataStudio.BusinessAccess.Transform transform)
        {
            Transform = transform;
            // Existence is checked only here; since the script is reread on every call, a file
            // removed later shows up as an exception caught inside LoadParameters or
            // TransformData.
            if (!File.Exists(transform.FilePath))
            {
                throw new FileNotFoundException($"Transform could not be found at: '{transform.FilePath}'");
            }
        }

        public bool Initialize()
        {
            return FileOperations.InitializePythonInstance("Transform");
        }

        public ParameterDefinitionsDto LoadParameters()
        {

            string parameters = "";

            try
            {
                // Python objects may only be touched while the GIL is held, and disposing the
                // scope at the end means names defined by one run of the script do not carry into
                // the next.
                using (Py.GIL())
                {
                    using (PyModule scope = Py.CreateScope())
                    {

                        // Python file being loaded
                        string pythonFile = Transform.FilePath;

                        // Getting the filename
                        string filename = Path.GetFileName(pythonFile);

                        // Executing the file to get the parameters
                        string code = File.ReadAllText(pythonFile);

                        // The file name is passed to the compiler so that Python tracebacks name
                        // the script.
                        PyObject compiledCodeTransform = PythonEngine.Compile(code, filename);

                        scope.Execute(compiledCodeTransform);


                        PyObject get_info_json = scope.Get("get_info_json");
                        // Get the response
                        dynamic resultTransform = get_info_json.InvokeMethod("__call__");

                        // Convert the result to a string
                        parameters = resultTransform;

                    }

                }
            }
            catch (Exception ex)
            {
                string stackTracePython = ObjectHelper.ParsePythonStackTrace(ex.StackTrace);
                string error = "Error Loading Transform " + Transform.Name + "\n\nError Message:\n" + ex.Message + "\n\nStack Trace:\n" + stackTracePython;
                LogManager.ErrorDialog(error);
                return null;
            }

            // Deserialization happens outside the try block, so JSON that cannot be parsed throws
            // to the caller instead of opening the error dialog.
            var definitions = JsonConvert.DeserializeObject<ParameterDefinitionsDto>(parameters);

            var savedParameters = EditParametersSupport.ParseParametersJson(Transform.ParametersJsonFilePath);

            // Values saved in the parameters file are merged onto the definitions the script
            // declared.
            var updatedParameters = InputContractHelper.LoadSavedParameters(definitions, savedParameters);

            return updatedParameters;

        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Builds one entry per sensor holding [times, values], with the long timestamps widened to
        /// double; a sensor with X values 0 and 10 and Y values 1.5 and 2.5 named A becomes A: [[0,
        /// 10], [1.5, 2.5]]. Two sensors with the same name make Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, List<List<double>>> ConvertSensorToDictionary(List<Sensor> sensors)
        {

            Dictionary<string, List<List<double>>> result = new Dictionary<string, List<List<double>>>();

            foreach (Sensor s in sensors)
            {
                List<double> data = new List<double>();
                List<double> times = new List<double>();
                foreach (double d in s.DataSource.YValues)
                {
                    data.Add(d);
                }
                foreach (long t in s.DataSource.XValues)
                {
                    times.Add(t);
                }
                List<List<double>> doubleData = new List<List<double>>
                {
                    times, data
                };

                result.Add(s.SensorName, doubleData);
            }
            return result;
        }

        public List<Sensor> TransformData(List<Sensor> sensors)
        {

            var transformed_sensors = ConvertSensorToDictionary(sensors);

            //LoadParameters
            ParameterDefinitionsDto updatedParameters = LoadParameters();

            // LoadParameters has already shown its own dialog when it returns null, so null is
            // passed straight on.
            if (updatedParameters == null)
            {
                return null;
            }

            //// Update Parameters Json to be passed into the Transform
            var contract = InputContractHelper.ConvertToDictionary(updatedParameters);

            // The script receives the parameters as a JSON string, not as a Python dictionary.
            string json = JsonConvert.SerializeObject(contract);



            List<Sensor> resultSensors = new List<Sensor>();
            using (Py.GIL())
            {
                using (PyModule scope = Py.CreateScope())
                {
                    try
                    { 

                        // Python file being loaded
                        string pythonFile = Transform.FilePath;

                        // Getting the filename
                        string filename = Path.GetFileName(pythonFile);

                        // Reading the transform code
                        string code = File.ReadAllText(pythonFile);

                        PyObject compiledCodeTransform = PythonEngine.Compile(code, filename);

                        scope.Execute(compiledCodeTransform);


                        PyObject get_info_json = scope.Get("transform");
                        // Get the response
                        dynamic resultTransform = get_info_json.InvokeMethod("__call__", new PyObject[] { transformed_sensors.ToPython(), json.ToPython() });


                        // The result maps each sensor name to a pair of [times, values]
                        foreach (var sensor in resultTransform.items())
                        {
                            var name = sensor[0].ToString();
                            var sensorData = sensor[1];
                            var times = sensorData[0];
                            var values = sensorData[1];
                            // The sample count comes from the values list, so each times list must
                            // hold at least as many items.
                            var length = values.Length();

                            List<double>sampleValues = new List<double>();
                            List<long> sampleTimes = new List<long>();
                            Sensor s = new Sensor();
                            s.Transform = Transform;

                            for (int i = 0; i < length; i++)
                            {
                                // Each item is converted from its Python value, values to double
                                // and times back to long.
                                sampleValues.Add(values.GetItem(i).As<double>());
                                sampleTimes.Add(times.GetItem(i).As<long>());
                            }
                            s.InitializeFromArray(name, sampleTimes, sampleValues);
                            resultSensors.Add(s);
                        }

                    }
                    catch (Exception ex)
                    {
                        string stackTracePython = ObjectHelper.ParsePythonStackTrace(ex.StackTrace);
                        string error = "Error Executing Transform " + Transform.Name + "\n\nError Message:\n" + ex.Message + "\n\nStack Trace:\n" + stackTracePython;
                        LogManager.ErrorDialog(error);
                        // Unlike a loading failure, an execution failure is also sent to the
                        // server log.
                        LogManager.ServerLog("TransformData", ex);
                        return null;
                    }
                }
            }
            return resultSensors; 
        }




    }
}
