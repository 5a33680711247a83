/*
 * Static helpers that keep the shared TransformModel list of transforms and run those transforms
 * on sensor data. Stored transform entities become Transform objects, and each is linked to the
 * subfolder named by its Uuid under a given directory when that folder exists. Changes to the
 * model list go through ObjectHelper.ThreadInvoke. A run loads a Python or C# runner, calls
 * TransformData, checks each returned sensor's X values against the first input sensor, then
 * colours the results and disposes the runner. The class also deletes transforms, validates names,
 * computes FFT spectrograms and gives module type labels.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using NAudio.Dsp;
using Python.Runtime;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Models.Graphing;
using DataStudio.Models.Transform;
using Newtonsoft.Json;
using SciChart.Charting.Model.DataSeries;

namespace DataStudio.Support
{
    public static class TransformSupport
    {
        public static readonly TransformModel Model = new TransformModel();
        /// <summary>
        /// Accepts one or more ASCII letters, digits, underscores, spaces or hyphens, so
        /// "My_Filter-2" matches and "a.b" does not.
        /// </summary>
        private static Regex ValidNameRegex = new Regex(@"^[a-zA-Z0-9_ -]+$");

        /// <summary>
        /// The database read and the whole loop run inside ThreadInvoke. Entities whose Uuid is
        /// already in TransformList are skipped, so calling this again adds no duplicates.
        /// </summary>
        public static void LoadTransforms(string directory)
        {
            ObjectHelper.ThreadInvoke(delegate
            {
                List<TransformEntity> transformEntities = DatabaseSupport.GetTransformEntities().ToList();

                foreach (TransformEntity entity in transformEntities)
                {
                    Transform transform = new Transform(entity);

                    // The expected folder is directory/Uuid; if it is missing, LocalDirectoryPath
                    // keeps whatever value the new Transform already has.
                    var localDir = Path.Combine(directory, transform.Uuid.ToString());
                    if (Directory.Exists(localDir))
                    {
                        transform.LocalDirectoryPath = localDir;
                    }

                    if (!Model.TransformList.Any(l => l.Uuid == transform.Uuid))
                    {
                        Model.AddTransform(transform);
                    }
                }
            });
        }

        /// <summary>
        /// Unlike LoadTransforms, this has no duplicate-Uuid check. The folder lookup runs on the
        /// calling thread, only the model add is marshalled, and the same instance is returned.
        /// </summary>
        public static Transform AddTransform(string directory, Transform transform)
        {
            var localDir = Path.Combine(directory, transform.Uuid.ToString());
            if (Directory.Exists(localDir))
            {
                transform.LocalDirectoryPath = localDir;
            }
                
            ObjectHelper.ThreadInvoke(delegate
            {
                Model.AddTransform(transform);
            });

            return transform;
        }

        /// <summary>
        /// Reads the directory again from ProjectExplorerSupport and, unlike loading, sets
        /// LocalDirectoryPath to null when the folder is gone, so a path left from an earlier
        /// directory does not survive.
        /// </summary>
        public static void RefreshTransformLocations()
        {
            string directory = ProjectExplorerSupport.Model.TransformDirectory;
            foreach (Transform transform in Model.TransformList)
            {
                var localDir = Path.Combine(directory, transform.Uuid.ToString());
                if (Directory.Exists(localDir))
                {
                    transform.LocalDirectoryPath = localDir;
                }
                else
                {
                    transform.LocalDirectoryPath = null;  
                }
            }
        }
        
        /// <summary>
        /// Removal must succeed before the model and graph are touched. The result is then whatever
        /// GraphSupport.DeleteTransformSensor returns, so true means both steps succeeded. When
        /// Remove fails, the error is printed and the model keeps the transform.
        /// </summary>
        public static bool DeleteTransform(Transform transform)
        {
            DataAccessResults result = transform.Remove();
            if (result.Success)
            {
                ObjectHelper.ThreadInvoke(delegate {
                    Model.RemoveTransform(transform);
                });

                return GraphSupport.DeleteTransformSensor(transform);
            }
            else
            {
                result.PrintError($"Could not delete transform - '{transform.Name}'");
                return false;
            }
        }

        /// <summary>
        /// Returns null if the runner cannot be loaded, the transform returns null, any result
        /// sensor fails the X-axis check, or an exception is thrown. Otherwise it returns a new
        /// list of the coloured result sensors. A wait cursor is shown while the transform runs.
        /// </summary>
        public static List<Sensor> RunTransform(Transform transform, List<Sensor> sensors)
        {
            TransformRunnerInterface runner = null;
            
            try
            {
                runner = LoadTransformRunner(transform);
            }
            catch (Exception e)
            {
                
                LogManager.ErrorToast.Invoke($"Could not initialize transform. {e}");
                LogManager.ServerLog("RunTransform", e);
            }

            // LoadTransformRunner reports its own failures and returns null, so both thrown and
            // reported failures stop here before the cursor changes.
            if (runner == null)
            {
                return null;
            }

            MainWindowSupport.SetCursor(global::System.Windows.Input.Cursors.Wait);

            List<Sensor> validatedSensors = new List<Sensor>();

            try
            {
                // The duration is computed inside LogTransforInfo when the background thread runs
                // it, measured from just before TransformData.
                var startTime = DateTime.Now;
                var resultSet = runner.TransformData(sensors);

                ObjectHelper.RunBackgroundThread(delegate
                {
                    LogTransforInfo(transform, startTime);
                });
                
                // Catch case where installed transform doesn't return values.
                // This sometimes happens with preinstalled transforms
                if (resultSet == null)
                {
                    return null;
                }

                // The first input sensor is the X-axis reference for every result sensor.
                var validSensor = sensors.FirstOrDefault();
                
                // Start of valid color indexing is after this users local sensors
                var nextValidColorIndex = GraphSupport.Model.RemoteDeviceSensors.Count();

                // A single failing sensor rejects the whole result set, discarding sensors already
                // validated.
                foreach (Sensor sensor in resultSet)
                {
                    var isValid = VerifyXAxisData(transform, validSensor, sensor);
                    if (!isValid)
                    {
                        return null;
                    }

                    // Indexes start after the remote device sensors and go up by one per result,
                    // so with 3 remote sensors the results get colour indexes 3, 4 and 5.
                    sensor.SensorColor = GraphSupport.GetAColor(nextValidColorIndex++);
                    ((DataSeries<long, double>)sensor.DataSource).SeriesName = sensor.SensorName;
                    validatedSensors.Add(sensor);
                }
            }
            catch (Exception e)
            {
                LogManager.ErrorToast.Invoke($"Error running transform '{transform.Name}': {e}");
                LogManager.ServerLog("RunTransform", e);
                return null;
            }
            finally
            {
                // The finally block also runs on the early returns inside the try, so on every
                // path after a runner is loaded it is disposed and the cursor is reset.
                runner.Dispose();
                MainWindowSupport.SetCursor(null);
            }

            return validatedSensors;
        }

        /// <summary>
        /// Counts are compared first, then values row by row. The first mismatch shows a dialog
        /// naming that row and returns false. Both data sources are cast to DataSeries&lt;long,
        /// double&gt;, and the cast throws for any other series type.
        /// </summary>
        private static bool VerifyXAxisData(Transform transform, Sensor validSensor, Sensor sensorToValidate)
        {
            IList<long> validXaxis = ((DataSeries<long, double>)validSensor.DataSource).XValues;
            IList<long> xaxis = ((DataSeries<long, double>)sensorToValidate.DataSource).XValues;

            if (validXaxis.Count != xaxis.Count)
            {
                LogManager.ErrorDialog($"Transform '{transform.Name}' returned invalid X-values.\n\n" +
                                       $"Sensor Data: {validXaxis.Count:N0} rows\n" +
                                       $"Transform Data: {xaxis.Count:N0} rows\n\n" +
                                        "Transformed X-Axis values must match the input sensor X-Axis values");
                return false;
            }

            for (int i = 0; i < validXaxis.Count; i++)
            {
                if (xaxis[i] != validXaxis[i])
                {
                    LogManager.ErrorDialog($"Transform '{transform.Name}' returned invalid X-values in row {i}." + 
                        $"\n\nTransformed X-Axis values must match the input sensor X-Axis values");
                    return false;
                }
            }

            return true;
        }

        private static void LogTransforInfo(Transform transform, DateTime startTime)
        {
            var duration = (DateTime.Now - startTime).TotalSeconds;

            // The project Uuid is null when no project is current. The dictionary is serialized to
            // JSON as the log message.
            Dictionary<string, object> logProperties = new Dictionary<string, object>()
            {
                { "project_uuid", ProjectExplorerSupport.Model.CurrentProject?.Uuid },
                { "transform_uuid", transform.Uuid },
                { "transform_name", transform.Name },
                { "is_imported", transform.IsImported },
                { "runtime", duration }
            };

            LogManager.ServerLog(LogLevel.INFO, @"run_transform", LogTag.None, JsonConvert.SerializeObject(logProperties));
        }


        /// <summary>
        /// Only Python and CSharp module types get a runner. Any other type leaves isValid false
        /// and returns null without a message. Errors from a constructor or from Initialize are
        /// shown in a dialog and logged, and null is returned. The info log is written only after a
        /// successful Initialize.
        /// </summary>
        public static TransformRunnerInterface LoadTransformRunner(Transform transform)
        {
            TransformRunnerInterface transformRunner = null;

            bool isValid = false;
            try
            {
                if (transform.ModuleType == ModuleType.Python)
                {
                    transformRunner = new TransformPythonRunner(transform);
                }
                else if (transform.ModuleType == ModuleType.CSharp)
                {
                    transformRunner = new TransformCSharpRunner(transform);
                }
                
                if (transformRunner != null)
                {
                    // A false result from Initialize also yields null, with no dialog from this
                    // method.
                    isValid = transformRunner.Initialize();
                }
            }
            catch (Exception exception)
            {
                LogManager.ErrorDialog("Transform Initialization", exception.Message);
                LogManager.ServerLog("LoadTransformRunner", exception);
                
                return null;
            }
            
            if (!isValid)
            {
                return null;
            }

            LogManager.Info.Invoke($"Loading transform '{transform.Name}' - '{transform.Uuid}'");

            return transformRunner;
        }

        /// <summary>
        /// The name is trimmed first, so "  abc " is checked as "abc". Checks run in order (empty,
        /// characters, duplicate, length), and the first failure reports and returns false. The
        /// transform being renamed is excluded from the duplicate check by Uuid.
        /// </summary>
        public static bool RunValidationName(Transform transform, string name)
        {
            var existingTransforms = Model.TransformList.Where(k => k.Uuid != transform?.Uuid).ToList();

            string transformName = name?.Trim();
            if (string.IsNullOrEmpty(transformName))
            {
                LogManager.ErrorDialog("Name cannot be empty");
                return false;
            }
            
            if (!ValidNameRegex.IsMatch(transformName))
            {
                LogManager.ErrorToast.Invoke("Invalid characters in name");
                return false;
            }

            // The comparison is exact and case-sensitive, so "Filter" and "filter" can coexist.
            var nameExists = existingTransforms.Any(k => k.Name == transformName);
            if (nameExists)
            {
                LogManager.ErrorToast.Invoke($"A transform named '{transformName}' already exists");
                return false;
            }

            var nameLength = transformName.Length;
            // A 40-character name passes and a 41-character name fails.
            if (nameLength > 40)
            {
                LogManager.ErrorToast.Invoke("Max character length reached. Name must be less than 40 characters.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Answering No returns at once with no dialog or toast.
        /// </summary>
        public static async Task DeleteTransforms(List<Transform> transforms)
        {
            string message = "This will delete the selected transforms from your project.\n\n" +
                             "Are you sure you want to continue?";

            bool isErrors = false;

            MessageBoxResult result = MessageBox.Show(message, "Delete confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                bool isCanceled = false;
                
                using (var tokenSource = new CancellationTokenSource())
                {
                    var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Deleting transforms...");                    
                    controller.SetCancelable(true);
                    // Cancelling sets the token and the flag. The loop only checks the token
                    // before each transform, so a delete already in progress still finishes.
                    controller.AddCanceledEvent(delegate
                    {
                        tokenSource.Cancel();
                        isCanceled = true;
                    });
                    
                    try
                    {
                        await Task.Run(delegate
                        {
                            var count = transforms.Count;
                            var completeCount = 0;
                            
                            // The loop walks a copy, so changes to the passed list during deletion
                            // do not break enumeration.
                            foreach (Transform transform in transforms.ToList())
                            {
                                if (tokenSource.IsCancellationRequested)
                                {
                                    return;
                                }
                                
                                completeCount++;
                                
                                controller.SetMessage($"Deleting transform '{transform.Name}'...\n\n");
                                // Dividing by count + 1 keeps the bar below full inside the loop;
                                // with 3 transforms it shows 0.25, 0.5 and 0.75.
                                controller.SetProgress(completeCount / (count + 1.0));
                                var isSuccessful = TransformSupport.DeleteTransform(transform);
                                if (!isSuccessful)
                                {
                                    isErrors = true;
                                }
                            }
                        });
                    }
                    catch(Exception exception)
                    {
                        LogManager.Error.Invoke(exception.Message);
                        isErrors = true;
                    }
                    finally
                    {
                        // The dialog closes even if the background task throws.
                        await controller.CloseAsync();
                    }
                }

                var pluralize = transforms.Count > 1;
                // Errors take priority over cancellation in the final toast, and the wording is
                // singular or plural based on the list count.
                if (isErrors)
                {
                    string transformText = pluralize ? "one or more transforms" : "transform";
                    
                    LogManager.ErrorToast.Invoke($"Could not delete {transformText} from the server. See event log for details");                    
                }
                else if(isCanceled)
                {
                    LogManager.InfoToast.Invoke("Delete canceled");
                }
                else
                {
                    string transformText = pluralize ? "Transforms" : "Transform"; 
                    LogManager.SuccessToast.Invoke($"{transformText} deleted");
                }
            }
        }

        /// <summary>
        /// Slices YValues into windows of windowSize points that start windowSize minus the overlap
        /// points apart. Each window gets a forward FFT, and the first half of the bins are kept as
        /// 20·log10(magnitude / windowSize). The result is indexed [bin, window].
        /// </summary>
        public static double[,] RunSpectrogramTransform(int windowSize, double overlapPercent, IDataSeries dataSeries)
        {
            int numPointsOverlap = (int) (overlapPercent * windowSize);
            int halfWindow = windowSize / 2;

            double[] xs = new double[windowSize];
            double[] ys = new double[windowSize];
            Complex[] complexData = new Complex[windowSize];

            // The point count comes from XMax converted to int. For example, XMax 1000, windowSize
            // 256 and overlap 0.5 give a step of 128 and (744 / 128) + 1 = 6 windows, so the
            // output is 128 × 6.
            int dataEnd = Convert.ToInt32(dataSeries.XMax);
            int numWindows = ((dataEnd - windowSize) / (windowSize - numPointsOverlap)) + 1;

            var output = new double[halfWindow, numWindows];

            // NAudio's FFT takes the exponent m of a 2^m-point transform, so a windowSize that is
            // not a power of two is truncated to a smaller exponent.
            uint param = (uint)Math.Log(windowSize, 2);

            for (int i = 0; i < numWindows; i++)
            {                
                for (int j = 0; j < windowSize; j++)
                {
                    // Window i starts at i times the step, so with a step of 128, window 2 reads
                    // points 256 through 511.
                    int index = (i * (windowSize - numPointsOverlap)) + j;
                    xs[j] = (double)dataSeries.YValues[index];
                    ys[j] = 0;

                    complexData[j] = new Complex();
                    complexData[j].X = (float)xs[j];
                    complexData[j].Y = (float)ys[j];
                }

                FastFourierTransform.FFT(true, (int) param, complexData);

                for(int j = 0; j < halfWindow; j++)
                {
                    Complex c = complexData[j];
                    var fftMag = Math.Sqrt((c.X * c.X) + (c.Y * c.Y));

                    // A bin with zero magnitude gives negative infinity here.
                    output[j, i] = 20 * Math.Log10(fftMag / windowSize);
                }
            }

            return output;
        }

        /// <summary>
        /// Dll and CSharp share the label "DLL", and any other value returns null.
        /// </summary>
        public static string GetModuleTypeText(ModuleType moduleType)
        {
            switch(moduleType)
            {
                case ModuleType.Python:
                    return "Python";
                case ModuleType.Dll:
                case ModuleType.CSharp:
                    return "DLL";
                default:
                    return null;
            }
        }
    }
}
