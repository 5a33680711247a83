/*
 * Runs a model stored as a Python script through Python.NET. LoadParameters and RecognizeCapture
 * each read, compile and execute the whole script in a fresh scope while holding the GIL, then
 * call a function by name. get_info_json supplies the parameter definitions as JSON, and
 * recognize_capture takes the sample data and the parameter JSON and returns segments.
 * RecognizeCapture calls LoadParameters first, so the script runs twice for each recognition.
 * Python failures are shown in an error dialog and the method returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Support;
using Newtonsoft.Json;
using Python.Runtime;
using Newtonsoft.Json.Linq;

namespace DataStudio.Models.KnowledgePack
{
    public class KnowledgePackPythonRunner : ModelRunnerInterface
    {
        public BusinessAccess.KnowledgePack KnowledgePack { get; set; }

        public KnowledgePackPythonRunner(BusinessAccess.KnowledgePack knowledgePack)
        {
            KnowledgePack = knowledgePack;
            // Fails at construction time. A null path makes File.Exists return false, and the
            // exception message then falls back to an empty string.
            if (!File.Exists(knowledgePack.FilePath))
            {
                throw new FileNotFoundException(knowledgePack.FilePath ?? "");
            }
        }

        public bool HasFeatureVectorApi { get; set; }
        public bool HasTensorOutput { get; set; }

        public LocalModelDto LocalModelDto { get; set; }
        
        public bool Initialize()
        {
            return FileOperations.InitializePythonInstance("Model");
        }

        public ParameterDefinitionsDto LoadParameters()
        {
            string inputJsonString = "";

            try
            {
                // All Python objects are created and used only inside this block, while the GIL is
                // held.
                using (Py.GIL())
                {
                    // A new scope on each call keeps definitions from one run out of the next, and
                    // re-runs the script's top-level code each time.
                    using (PyModule scope = Py.CreateScope())
                    {
                        string path = KnowledgePack.FilePath;
                        var filename = Path.GetFileName(path);
                        string code = File.ReadAllText(path);
                        // The file name is passed so that Python tracebacks name the script.
                        PyObject compiledCode = PythonEngine.Compile(code, filename);
                        scope.Execute(compiledCode);

                        PyObject getInfoJson = scope.Get("get_info_json");
                        // Called with no arguments; the dynamic result is assigned to a string, so
                        // the script must return a Python str.
                        dynamic returnedInfos = getInfoJson.InvokeMethod("__call__");
                        inputJsonString = returnedInfos;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and null is returned; RecognizeCapture treats null as a
                // stop.
                var stackTrace = ObjectHelper.ParsePythonStackTrace(ex.StackTrace);
                var errorMessage = $"Error Executing Model\n\nError Message:\n{ex.Message}\n\nStack Trace:\n{stackTrace}";
                LogManager.ErrorDialog(errorMessage);
                return null;
            }
            
            // Runs after the GIL is released; exceptions from deserializing, from reading the
            // model JSON or from the merge are not caught here.
            var parametersDto = JsonConvert.DeserializeObject<ParameterDefinitionsDto>(inputJsonString);

            var parametersJson = EditParametersSupport.ParseParametersJson(KnowledgePack.ModelJsonPath);

            // Merges the script's definitions with the parameter values saved in the JSON file at
            // ModelJsonPath.
            var saveParameters = InputContractHelper.LoadSavedParameters(parametersDto, parametersJson);
            return saveParameters;
        }

        public void Dispose()
        {
        }

        public unsafe int RunDataInModel(IEnumerable<short> sample)
        {
            var s = sample.ToArray();
            fixed (short* ptr = &s[0])
            {
                return 1;
            }
        }

        /// <summary>
        /// segmentStartIndex and classificationIndex affect only the logged records; the returned
        /// objects keep the script's own offsets. Returns null on any failure.
        /// </summary>
        public List<RecognizeSignalSegmentDao> RecognizeCapture<T>(string captureName, int segmentStartIndex, int classificationIndex, Dictionary<string, List<T>> dataDict, bool getClassProbability,
            bool getFeatureVector, bool flushBuffer) where T : struct
        {
            var parametersJsonObject = LoadParameters();
            if (parametersJsonObject == null)
            {
                return null;
            }
            var parametersToDictionary = InputContractHelper.ConvertToDictionary(parametersJsonObject);

            // The parameters are flattened to a dictionary and serialized, so the script receives
            // them as one JSON string.
            string parametersJsonString = JsonConvert.SerializeObject(parametersToDictionary);
            
            var recognitionResult = new List<RecognizeSignalSegmentDao>();
            var printResults = ProjectExplorerSupport.Model.IsPrintClassificationResultEnabled;
            var printedResultList = new List<Dictionary<string, object>>();
            try
            {
                using (Py.GIL())
                {
                    using (PyModule scope = Py.CreateScope())
                    {
                        string path = KnowledgePack.FilePath;
                        var filename = Path.GetFileName(path);
                        string code = File.ReadAllText(path);
                        PyObject compiledCode = PythonEngine.Compile(code, filename);
                        scope.Execute(compiledCode);

                        PyObject recognizeCaptureMethod = scope.Get("recognize_capture");
                        dynamic returnedResult = recognizeCaptureMethod.InvokeMethod(@"__call__", dataDict.ToPython(), parametersJsonString.ToPython());
                        
                        // Each returned item must be indexable by ClassificationName, SegmentStart
                        // and SegmentEnd, with values that convert to the object's property types.
                        foreach (var values in returnedResult)
                        {
                            var newResult = new RecognizeSignalSegmentDao { Capture = captureName };
                            newResult.ClassificationName = values["ClassificationName"];
                            newResult.SegmentStart = values["SegmentStart"];
                            newResult.SegmentEnd = values["SegmentEnd"];

                            recognitionResult.Add(newResult);

                            // Example: segmentStartIndex 1000, SegmentStart 10, SegmentEnd 59 and
                            // classificationIndex 3 give index 3, start 1010 and length 50 (ends
                            // inclusive); the next result gets index 4.
                            Dictionary<string, object> printResult = new Dictionary<string, object>
                            {
                                { "index", classificationIndex },
                                { "result", newResult.ClassificationName },
                                { "start", newResult.SegmentStart + segmentStartIndex },
                                { "length", newResult.SegmentEnd - newResult.SegmentStart + 1 }
                            };
                            ++classificationIndex;
                            printedResultList.Add(printResult);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a conversion failure partway through the loop, discards
                // the partial results.
                var stackTrace = ObjectHelper.ParsePythonStackTrace(ex.StackTrace);
                var errorMessage = $"Error Executing Model\n\nError Message:\n{ex.Message}\n\nStack Trace:\n{stackTrace}";
                LogManager.ErrorDialog(errorMessage);

                return null;
            }

            // Logging happens after the GIL is released, and only when the whole run succeeded.
            if (printResults)
            {
                foreach (var result in printedResultList)
                {
                    LogManager.Info(JsonConvert.SerializeObject(result));
                }
            }

            return recognitionResult;
        }
    }
}
