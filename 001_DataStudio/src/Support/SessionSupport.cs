/*
 * Manages segmentation sessions: it lists and deletes them, edits their segmenter inputs and
 * magnitude preprocess steps, and runs segmenter algorithms on the server. To run an algorithm it
 * builds a temporary sandbox whose pipeline is a capture file step, optional transforms and a
 * segmenter step. It then posts the sandbox, polls its status every two seconds and loads the
 * paged results into segments. GenerateAutoSession instead posts an optimization job over the
 * user's labeled segments and turns the returned values into a new, unsaved session. All methods
 * share the static SessionModel, and RefreshStreamInputContracts and SaveSession read the stream
 * models that InitializeSessionParametersModels builds. Background loading of session details uses
 * one shared task, token source and dispatcher timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DataStudio.BusinessAccess;
using DataStudio.Common.Extractors;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Cloud.StepManagement;
using DataStudio.DataAccess.Local;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Models.Session;
using DataStudio.Properties;
using DataStudio.Views;
using DataStudio.Views.LabelExplorer;
using DataStudio.Views.Session;
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using Newtonsoft.Json;

namespace DataStudio.Support
{
    public static class SessionSupport
    {
        #region Properties

        /// <summary>
        /// The one SessionModel that every method here reads and writes. It holds the project's
        /// sessions, the algorithms listed by the server, the stream and parameter models of the
        /// edit view, the known transforms, and the loading task with its cancellation source.
        /// Because it is static, a change made from one view is seen by all the others.
        /// </summary>
        public static readonly SessionModel Model = new SessionModel();

        /// <summary>
        /// These identifiers are compared with SegmenterAlgorithmDao.Uuid of the algorithms the
        /// server lists. Within this class only UUID_GENERAL_THRESHOLD is read: GenerateAutoSession
        /// uses it to pick the algorithm whose input contracts receive the optimized values. The
        /// properties have setters, so assigning a new value changes that lookup.
        /// </summary>
        public static Guid UUID_ADAPTIVE_THRESHOLD { get; set; } = new Guid("5f8cf01a-a3b9-4fda-844f-4a40f557bd79");
        public static Guid UUID_WINDOWING_THRESHOLD { get; set; } = new Guid("8a4c1b01-240e-423c-a80d-dcbd78561fce");
        public static Guid UUID_MAX_MIN { get; set; } = new Guid("0b49d80a-5a6a-4cf3-b5ef-73f125b1991c");
        public static Guid UUID_DOUBLE_PEAK { get; set; } = new Guid("c7782ccb-5bce-4e9c-8555-9bcb4468cefe");
        public static Guid UUID_GENERAL_THRESHOLD { get; set; } = new Guid("5d685c61-26d7-4298-b309-615732d7fb62");

        /// <summary>
        /// This timer polls the loading state while session details load. It fires every
        /// CHECK_LOADING_STATUS_TIME_MILLISECONDS at Background priority and is bound to
        /// Dispatcher.CurrentDispatcher. That dispatcher belongs to whichever thread first touches
        /// this class, so the class must first be used on the UI thread for ticks to run there.
        /// CheckIsLoadingSessionDetails starts the timer and the tick handler stops it.
        /// </summary>
        public static DispatcherTimer CheckLoadingSessionDetailsStatusTimer { get; set; } = new DispatcherTimer(TimeSpan.FromMilliseconds(CHECK_LOADING_STATUS_TIME_MILLISECONDS), DispatcherPriority.Background, CheckLoadingSessionDetailsStatusEvent, Dispatcher.CurrentDispatcher);

        #endregion Properties

        #region Constants

        /// <summary>
        /// Polling interval of the loading timer. 400 ms gives two and a half checks per second
        /// while a load is running.
        /// </summary>
        const int CHECK_LOADING_STATUS_TIME_MILLISECONDS = 400;

        #endregion Constants

        #region Methods

        #region Public

        /// <summary>
        /// Tick handler. It refreshes the loading state on the session-select and label-explorer
        /// models first, then stops the timer once this class's model no longer reports loading.
        /// Polling therefore lasts only as long as a load does, and the views get one last refresh
        /// when it ends.
        /// </summary>
        static void CheckLoadingSessionDetailsStatusEvent(object source, EventArgs e)
        {
            SessionSelectSupport.Model.CheckIsLoadingSessionDetails();
            LabelExplorerSupport.Model.CheckIsLoadingSessionDetails();
            if (!Model.IsLoadingSessionDetails)
            {
                CheckLoadingSessionDetailsStatusTimer.Stop();
            }
        }

        /// <summary>
        /// The timer starts only when a load is already flagged on the model. The two view models
        /// are refreshed right away as well, so they show the current state without waiting the 400
        /// ms for the first tick.
        /// </summary>
        public static void CheckIsLoadingSessionDetails()
        {
            if (Model.IsLoadingSessionDetails)
            {
                CheckLoadingSessionDetailsStatusTimer.Start();
            }
            SessionSelectSupport.Model.CheckIsLoadingSessionDetails();
            LabelExplorerSupport.Model.CheckIsLoadingSessionDetails();
        }

        /// <summary>
        /// Resolves one input value into the data columns it needs. A project schema column
        /// resolves to itself, for example "AccelerometerX" gives ["AccelerometerX"]. Any other
        /// value is taken as a preprocess step name and expands to that step's input columns, for
        /// example a magnitude step over the three accelerometer axes gives all three. When neither
        /// applies, the error is logged and an empty list comes back, so the input adds no columns.
        /// </summary>
        static List<string> GetInputStreamColumns(Session session, string inputStream, string inputContractDisplayName, List<string> projectSchema)
        {
            List<string> result = new List<string>();
            //The input contract parameters can represent one input which may be a sensor or a preprocess step
            //Note: Input cannot be an output. Only the output produced by a preprocess step can be considered an input for another preprocess step
            string projectSchemaName = projectSchema.FirstOrDefault(c => c.Equals(inputStream));
            // The value is not a schema column, so it is looked up as the ActualName of a
            // preprocess step, which is the name SetupPreprocessStep writes into contract values.
            if (projectSchemaName == null)
            {
                List<string> preprocessColumns = GetPreprocessSensorColumns(session, inputStream);
                // Null covers two cases: no step has that name, or one of the step's columns is
                // missing from the project. Both end with an empty result for this parameter.
                if (preprocessColumns == null)
                {
                    LogManager.Error("Sensor data missing for the parameter: " + inputContractDisplayName);
                    return result;
                }
                foreach (string column in preprocessColumns)
                {
                    result.Add(column);
                }
            }
            else
            {
                result.Add(projectSchemaName);
            }

            return result;
        }

        /// <summary>
        /// This will find all columns for all input and preprocess input contracts
        /// </summary>
        /// <returns>
        /// A list of columns that must be loaded for the session to work
        /// </returns>
        static List<string> GetSelectedSegmenterDataColumns(Session session)
        {
            // Only the contracts returned by GetStreamInputContract are read, because their values
            // name schema columns or preprocess steps. The other parameters are passed to the
            // segmenter separately by CreateTemporarySandbox.
            IEnumerable<ContractParameterDao> inputs = session.GetStreamInputContract();
            List<string> columns = new List<string>();
            // The schema is fetched once and shared by every lookup below, so all inputs are
            // checked against the same list.
            List<string> projectSchema = ProjectExplorerSupport.GetProjectSchema();
            foreach (ContractParameterDao input in inputs)
            {
                //The input can return a list of columns or a single column name
                //If the input has a list of columns, iterate over the columns
                if (input.Type.Equals("list"))
                {
                    // If a list contract's Value is not an enumerable of objects, it is treated as
                    // empty. The empty case is logged, but unlike the scalar branch nothing is
                    // skipped, because the loop over no values adds no columns anyway.
                    IEnumerable<object> inputValues = input.Value as IEnumerable<object> ?? new List<object>();
                    if (inputValues.Count() == 0)
                    {
                        LogManager.Error("Segmenter parameter '" + input.DisplayName + "' is empty");
                    }
                    foreach (object columnName in inputValues)
                    {
                        List<string> inputColumns = GetInputStreamColumns(session, columnName.ToString(), input.DisplayName, projectSchema);
                        columns.AddRange(inputColumns);
                    }
                }
                else
                {
                    // A null value becomes an empty string, so the check below treats null and
                    // blank values alike: both are logged and the parameter is skipped.
                    object value = input.Value ?? "";
                    if (String.IsNullOrEmpty(value?.ToString()))
                    {
                        LogManager.Error("Segmenter parameter '" + input.DisplayName + "' is empty");
                        continue;
                    }
                    List<string> inputColumns = GetInputStreamColumns(session, value.ToString(), input.DisplayName, projectSchema);
                    columns.AddRange(inputColumns);
                }
            }

            // Distinct removes columns that more than one input asks for. For example, a raw
            // AccelerometerX input together with a magnitude step over X, Y and Z yields X, Y and
            // Z once each. An empty result makes BuildSandbox log an error and return null.
            return columns.Distinct().ToList();
        }

        /// <summary>
        /// Asks for confirmation with a modal message box. Answering No leaves everything
        /// unchanged. The bool returned by DeleteSession is not used here, because DeleteSession
        /// shows its own toasts.
        /// </summary>
        public static void DeleteSessionPrompt(Session session)
        {
            string message = "Are you sure you want to delete the session '" + session.Name + "'?" +
                "\n\nThis will permanently delete all segments that were created with this session.";
            MessageBoxResult result = MessageBox.Show(message, "Delete session", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                DeleteSession(session);
            }
        }

        public static bool DeleteSession(Session session)
        {
            // The session's segment entities and the captures they affect are gathered before
            // Remove. ProjectSelectSupport can then be told afterwards which captures had label
            // values that existed before the removal.
            List<CaptureLabelValueEntity> deletedCaptureLabelValueEntities = DatabaseSupport.GetCaptureLabelValueEntities(session).ToList();
            List<Tuple<Capture, int>> changedCaptures = ProjectSelectSupport.GetChangedCaptureList(deletedCaptureLabelValueEntities.Select(c => c.Capture).ToList());

            var result = session.Remove();
            if (result.Success)
            {
                // After a successful removal, the session is dropped from every model that may
                // hold it. Changed captures are rechecked, the label-explorer and live-event
                // models remove its objects, and the project list and session-select view are
                // updated. On failure none of this runs; an error toast is shown and false is
                // returned.
                LogManager.SuccessToast("Session '" + session.Name + "' deleted");
                ProjectSelectSupport.CheckChangedCaptureLabelValues(changedCaptures);
                LabelExplorerSupport.RemoveSessionModelObjects(session);
                CaptureSaveLiveEventsSupport.RemoveSessionModelObjects(session);

                Model.ProjectSessions.Remove(session);
                SessionSelectSupport.Model.SessionListChanged();
                return true;
            }
            else
            {
                result.PrintErrorToast("Could not delete session");
                return false;
            }
        }

        static List<string> GetPreprocessSensorColumns(Session session, string inputValue)
        {
            // Matches on ActualName. Each input column of the step must be in the project schema,
            // and every missing one is logged. Any miss returns null instead of a partial list,
            // and so does a name that matches no step.
            PreprocessStep preprocessStep = session.PreprocessSteps.Values.FirstOrDefault(v => v.ActualName.Equals(inputValue));
            if (preprocessStep != null)
            {
                bool error = false;
                // A step without Inputs gives an empty list, which passes the check below and
                // comes back as an empty list rather than null.
                List<string> columns = preprocessStep.Params.Inputs?.InputColumns ?? new List<string>();
                foreach (string column in columns)
                {
                    List<string> projectSchema = ProjectExplorerSupport.GetProjectSchema();
                    if (!projectSchema.Contains(column))
                    {
                        LogManager.Error("Column " + column + " is missing from the current project");
                        error = true;
                    }
                }

                if (error)
                {
                    return null;
                }

                return columns;
            }
            return null;
        }
        
        #endregion Public

        #region Helper Methods

        static SandboxDao CreateSandboxForFindingSegmenterParams(ProjectDao project, List<string> captureFileNames,
            List<string> columnHeaders, List<TransformStep> transformSteps)
        {
            // Name of the capture step's output. When a session has no transforms,
            // CreateTemporarySandbox uses this same name as the segmenter's input.
            string outputPath = "temp.raw";
            var sandbox = new SandboxDao();
            try
            {
                CaptureFileStep captureFileStep = new CaptureFileStep(captureFileNames, new List<string> { outputPath }, columnHeaders);

                sandbox.Initialize(MainWindowSupport.Model.ConnectModel.Connection, project);
                // A new GUID on each call makes each generated sandbox name distinct.
                sandbox.name = $"DataStudio_AutoGen_Sandbox_{Guid.NewGuid()}";
                sandbox.pipeline.Add(captureFileStep);
                
                foreach (var transformStep in transformSteps)
                {
                    sandbox.pipeline.Add(transformStep);
                }
                // Any exception in this block, including one from Add, is logged, and the sandbox
                // object is still returned. GenerateAutoSession treats a null uuid as failure and
                // closes its dialog.
                sandbox.Add();
            }
            catch (Exception e)
            {
                LogManager.Error($"Could not create sandbox");
                LogManager.Error(e.Message);
            }

            return sandbox;
        }
        
        /// <summary>
        /// Builds one magnitude step per sensor whose three axis columns are all present. Keys
        /// count up from 0 in the order the sensors are found. Headers with both full triples give
        /// {0: accelerometer, 1: gyroscope}; headers with only the gyroscope triple give {0:
        /// gyroscope}. A single missing axis, such as no AccelerometerZ, skips that sensor
        /// entirely, and no matching headers give an empty dictionary.
        /// </summary>
        static Dictionary<int, PreprocessStep> GetPreprocessSteps(List<string> columnHeaders)
        {
            Dictionary<int, PreprocessStep> preprocessSteps = new Dictionary<int, PreprocessStep>();
            int stepNumber = 0;

            List<string> accelerometerColumns = new List<string> { "AccelerometerX", "AccelerometerY", "AccelerometerZ" };
            if (columnHeaders.Contains("AccelerometerX") &&
                columnHeaders.Contains("AccelerometerY") &&
                columnHeaders.Contains("AccelerometerZ"))
            {
                LogManager.Info("Found accelerometer columns. Adding accelerometer transform step");
                preprocessSteps.Add(stepNumber, new PreprocessStep(stepNumber, "Magnitude", accelerometerColumns));
                stepNumber++;
            }

            List<string> gyroscopeColumns = new List<string> { "GyroscopeX", "GyroscopeY", "GyroscopeZ" };
            if (columnHeaders.Contains("GyroscopeX") &&
                columnHeaders.Contains("GyroscopeY") &&
                columnHeaders.Contains("GyroscopeZ"))
            {
                LogManager.Info("Found gyroscope columns. Adding gyroscope transform step");
                preprocessSteps.Add(stepNumber, new PreprocessStep(stepNumber, "Magnitude", gyroscopeColumns));
                stepNumber++;
            }
            return preprocessSteps;
        }

        #endregion

        #region Sandbox

        /// <summary>
        /// Builds the sandbox that runs a session's algorithm. The pipeline is the capture file
        /// step writing "temp.raw", the session's transforms, and the segmenter step reading the
        /// last transform's output. Errors are logged and the sandbox is returned anyway, so
        /// callers decide success by checking its uuid. The segmenter receives every displayed
        /// input contract as a parameter, keyed by its Name.
        /// </summary>
        public static SandboxDao CreateTemporarySandbox(ProjectDao project, List<string> captureNames, List<string> sensorColumns, List<ContractParameterDao> inputContracts,
            Dictionary<int, PreprocessStep> preprocessSteps, string segmenterAlgorithmName, ConnectionDao connection)
        {
            string outputPath = "temp.raw";

            LogManager.Info("Creating pipeline...");

            string lastPreprocessOutput = outputPath;
            SandboxDao sandbox = new SandboxDao();
            try
            {
                CaptureFileStep captureFileStep = new CaptureFileStep(captureNames, new List<string> { outputPath }, sensorColumns);

                //Debug pipeline inputs
                string inputDisplay = "Inputs:";
                // Only contracts that are shown in the UI become segmenter parameters. If two
                // contracts share a Name, Dictionary.Add throws, and the catch below logs it.
                Dictionary<string, object> inputParameters = new Dictionary<string, object>();
                foreach (ContractParameterDao input in inputContracts)
                {
                    if (!input.NoDisplay)
                    {
                        inputParameters.Add(input.Name, input.Value);
                        inputDisplay += "\n  " + input.DisplayName + "(" + input.Name + "): " + input.Value;
                    }
                }
                LogManager.Info(inputDisplay);

                string transformDisplay = "Transforms:";
                //Build the transforms in a separate step because we aren't guaranteed they will be in order. We need to take the final output of the preprocess and set it as the input for the segmenter
                List<TransformStep> transforms = new List<TransformStep>();
                // lastPreprocessOutput ends up as the first output of the last step in enumeration
                // order, and becomes the segmenter's input. With no steps it stays "temp.raw", so
                // the segmenter reads the capture output directly.
                foreach (KeyValuePair<int, PreprocessStep> preprocess in preprocessSteps)
                {
                    TransformStep transformStep = preprocess.Value.Params;
                    transforms.Add(transformStep);

                    transformDisplay += "\n  Name: " + preprocess.Value.ActualName;
                    transformDisplay += "\n  Type: " + transformStep.Name;
                    transformDisplay += "\n  Columns: " + string.Join(", ", transformStep.Inputs.InputColumns) + "\n";
                    lastPreprocessOutput = preprocess.Value.Params.Outputs.First();
                }
                if (preprocessSteps.Count > 0)
                {
                    LogManager.Info(transformDisplay);
                }

                // Spaces in the algorithm name become underscores in the output name; for example,
                // "My Segmenter" writes to "temp.My_Segmenter". The single grouping column
                // "Subject" is what CreateRecognizeSignalResultsFromSegmenterAlgorithmResults
                // later reads back as the capture name.
                SegmenterStep segmenterStep = new SegmenterStep(segmenterAlgorithmName, lastPreprocessOutput, new List<string> {
                //Note: subject is currently the capture name which should be unique. It is important to use the temp name to ensure the capture name is not used in identifiable data
                //This cannot be an ID because the toolkit's segmenter algorithm does not currently support storing numbers
                                "Subject"
                            }, inputParameters, new List<string> { "temp." + segmenterAlgorithmName.Replace(" ", "_") });
                // The sandbox is bound to the connection and project, given its three kinds of
                // steps, and then created on the server. A failed Add is only logged here.
                sandbox.Initialize(connection, project);
                sandbox.SetupSandbox(captureFileStep, segmenterStep, transforms);
                DataAccessResults addResult = sandbox.Add();
                if (!addResult.Success)
                {
                    addResult.PrintError("Could not create sandbox");
                }
            }
            catch (Exception e)
            {
                LogManager.Error($"Could not create sandbox");
                LogManager.Error(e.Message);
            }

            return sandbox;
        }

        #endregion

        #region Auto Session

        /// <summary>
        /// Builds a new auto session by fitting segmenter parameters to segments the user already
        /// labeled. It returns null after a toast on each failure or cancel. On success it returns
        /// a named, unsaved Session whose Preprocess holds the magnitude steps and whose Parameters
        /// hold the fitted algorithm inputs.
        /// </summary>
        public static async Task<Session> GenerateAutoSession(List<Capture> captures, Session session)
        {
            if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
            {
                LogManager.InfoToast("Must have an active subscription to use this feature");
                return null;
            }

            // Three guards run in turn: an active subscription, every capture uploaded to the
            // server, and every capture downloaded locally. No dialog is open yet, so nothing
            // needs closing on these returns.
            if (captures.Any(c => c.ServerState == Enumerations.ServerState.LocalOnly))
            {
                LogManager.InfoToast("All files must be uploaded to the cloud in order to be used in the auto session");
                return null;
            }

            List<string> fileListDownloadRequired = captures.Where(c => String.IsNullOrEmpty(c.LocalFilePath))
                .Select(c => c.NameNoExtension).ToList();

            if (fileListDownloadRequired.Count() > 0)
            {
                LogManager.InfoToast("Selected files must be downloaded in order to be used in the auto session");
                LogManager.Info("Files: " + String.Join(", ", fileListDownloadRequired));
                return null;
            }

            using (var tokenSource = new CancellationTokenSource())
            {
                // The dialog's Cancel button cancels tokenSource. Both the CSV extraction and the
                // later result polling check that token.
                CustomDialogController controller =
                    await ObjectHelper.LoadProgressDialogController("Please Wait", "Building pipeline...");

                controller.SetCancelable(true);
                controller.AddCanceledEvent((sender, args) =>
                {
                    tokenSource.Cancel();
                });

                await Task.Delay(1000);

                List<string> fileContents = CSVSensorExtractor.ExtractFromFiles(captures, controller, tokenSource);
                //The extraction only fails if the user cancels the process
                if (fileContents.Count == 0)
                {
                    await controller.CloseAsync();
                    return null;
                }

                // The headers found in the files decide which magnitude steps are created; see
                // GetPreprocessSteps.
                List<string> columnHeaders = CSVSensorExtractor.GetHeaders(fileContents);
                Dictionary<int, PreprocessStep> preprocessSteps = GetPreprocessSteps(columnHeaders);
                List<TransformStep> transformSteps = new List<TransformStep>();
                foreach (KeyValuePair<int, PreprocessStep> preprocess in preprocessSteps)
                {
                    TransformStep transformStep = preprocess.Value.Params;
                    transformSteps.Add(transformStep);

                    List<string> columns = transformStep.Inputs?.InputColumns ?? new List<string>();
                    TransformInfo transformInfo = new TransformInfo
                    {
                        Type = "Magnitude",
                        InputColumns = columns
                    };

                    // TransformInfoList is keyed by InputColumnString, so a magnitude transform
                    // over the same columns is added only once. The edit view then offers it
                    // through GetColumnsOfInterest.
                    if (!Model.TransformInfoList.Any(p => p.InputColumnString.Equals(transformInfo.InputColumnString)))
                    {
                        Model.TransformInfoList.Add(transformInfo);
                    }
                }

                List<int[]> fileSegments = new List<int[]>();
                foreach (Capture file in captures)
                {
                    // Only this session's label values count, and those marked ToBeDeleted are
                    // skipped. Grouping by start and end collapses several labels on one range
                    // into a single segment.
                    List<CaptureLabelValue> allSegments = file.GetCaptureLabelValues(new ObservableCollection<Session>{session}, MainWindowSupport.Model.ProjectPropertiesModel.Labels);

                    IEnumerable<List<CaptureLabelValue>> segmentGroups = allSegments
                        .Where(captureLabelValue => captureLabelValue.ServerState != Enumerations.ServerState.ToBeDeleted)
                        .OrderBy(captureLabelValue => captureLabelValue.CaptureSampleSequenceStart)
                        .GroupBy(captureLabelValue => new { captureLabelValue.CaptureSampleSequenceStart, captureLabelValue.CaptureSampleSequenceEnd })
                        .Select(newGroup => newGroup.ToList());

                    foreach (List<CaptureLabelValue> segmentGroup in segmentGroups)
                    {
                        // Positions are shifted by the capture's SequenceStart. For example,
                        // SequenceStart 1000 and a segment from 20 to 80 give [1020, 1080].
                        fileSegments.Add(new[]
                        {
                            segmentGroup.First().CaptureSampleSequenceStart + (int)file.SequenceStart,
                            segmentGroup.First().CaptureSampleSequenceEnd + (int)file.SequenceStart
                        });
                    }
                }

                // With no segments the optimizer has nothing to fit to, so the dialog is closed
                // and null returned before any sandbox is created.
                if (fileSegments.Count == 0)
                {
                    LogManager.ErrorToast("No segments found in selected files");
                    await controller.CloseAsync();
                    return null;
                }

                List<string> captureNames = captures.Select(s => s.NameWithExtension).ToList();
                SandboxDao sandbox = CreateSandboxForFindingSegmenterParams(MainWindowSupport.Model.ConnectModel.SelectedProject, captureNames,
                    columnHeaders, transformSteps);

                // A null uuid means the sandbox was not created. The dialog is closed here because
                // the try/finally that removes the sandbox and closes the dialog has not been
                // entered yet.
                if (sandbox.uuid == null)
                {
                    await controller.CloseAsync();
                    return null;
                }
                try
                {
                    // Fixed optimizer settings: initial_population_size 100 and
                    // generation_iterations 5. "segments" carries the shifted ranges gathered
                    // above, one [start, end] pair each.
                    Dictionary<string, object> inputParameters = new Dictionary<string, object>
                    {
                        {"initial_population_size", 100},
                        {"generation_iterations", 5},
                        {"segments", fileSegments}
                    };

                    DataAccessResults postResults = sandbox.PostOptimizeSegmenterPipeline(inputParameters);

                    if (!postResults.Success)
                    {
                        LogManager.ErrorToast("Could not post segmenter step to queue");
                        return null;
                    }

                    // Polls until the step leaves Started/Sent, the user cancels, or a poll fails.
                    // In the last two cases the returned step usually has no results, so the else
                    // branch below reports that nothing was found.
                    SegmenterPipelineStep segmenterStepProgress =
                        await CheckServerForSegmenterStepResults(sandbox, controller, tokenSource);

                    if (segmenterStepProgress.Results != null && segmenterStepProgress.Results.Count() > 0)
                    {
                        controller.SetMessage("Received results. Now opening segmenter...");
                        controller.SetCancelable(false);
                        // Fitted values go onto the input contracts of the algorithm whose Uuid
                        // equals UUID_GENERAL_THRESHOLD. These contract objects sit in
                        // SegmenterAlgorithmsOnServer itself, so assigning Value below changes
                        // them there.
                        SegmenterAlgorithmDao segmenterAlgorithmModel = Model.SegmenterAlgorithmsOnServer.FirstOrDefault(segmenters => segmenters.Uuid.Equals(UUID_GENERAL_THRESHOLD));
                        List<ContractParameterDao> parameters = new List<ContractParameterDao>();
                        foreach (KeyValuePair<string, List<object>> result in segmenterStepProgress.Results)
                        {
                            // Result keys with no contract of the same Name are ignored. For each
                            // match, only the first value of its list is used, converted to the
                            // contract's Type by ObjectHelper.ConvertToValidType.
                            ContractParameterDao inputModel = segmenterAlgorithmModel.InputContracts.FirstOrDefault(inputs => inputs.Name.Equals(result.Key));
                            if (inputModel != null)
                            {
                                object value = ObjectHelper.ConvertToValidType(inputModel.Name, inputModel.Type, result.Value.First());
                                inputModel.Value = value;
                                parameters.Add(inputModel);
                            }
                        }
                        SegmenterInputDao inputParametersModel = new SegmenterInputDao(parameters, segmenterAlgorithmModel);
                        List<string> sessionNames = Model.ProjectSessions.Select(c => c.Name).ToList();
                        // The base name "Generated Session" is passed with every existing project
                        // session name, so FindUniqueName can produce a name that is not already
                        // taken.
                        string sessionName = ObjectHelper.FindUniqueName("Generated Session", sessionNames, Enumerations.UniqueNameType.None);

                        // The session is only built here, not added or saved, so the caller must
                        // persist it. Custom set to false makes SaveSession clear its generated
                        // segments whenever the session is updated later.
                        var newSession = new Session
                        {
                            Preprocess = JsonConvert.SerializeObject(preprocessSteps),
                            Parameters = JsonConvert.SerializeObject(inputParametersModel, Formatting.None),
                            Name = sessionName,
                            Custom = false
                        };

                        return newSession;
                    }
                    else
                    {
                        // A FAILURE whose message does not contain "exitcode" has that message
                        // logged for the user. Any other outcome without results gets the generic
                        // hint to add more segments.
                        if(segmenterStepProgress.Status == "FAILURE" && segmenterStepProgress.Message != null && !segmenterStepProgress.Message.Contains("exitcode"))
                        {
                            LogManager.InfoToast("No results found. See log for details.");
                            LogManager.Info(segmenterStepProgress.Message.Trim());
                        }
                        else
                        {
                            LogManager.InfoToast("No results found. Try adding more segments to the selected session");
                        }

                        return null;
                    }
                }
                catch (Exception e)
                {
                    LogManager.ErrorToast("Error detecting segments. See event log for details.");
                    LogManager.Error(e.Message);
                    return null;
                }
                finally
                {
                    // Runs on every exit from the try, including the early returns and exceptions:
                    // the temporary sandbox is deleted and the dialog is closed.
                    sandbox.Remove();
                    await controller.CloseAsync();
                }
            }
        }

        #endregion

        #region Session Explorer
        
        /// <summary>
        /// Marks every segment of the current session DeleteCheck, which
        /// UpdateCurrentFileSessionTotals then leaves out of its counts. It then clears the graph
        /// annotations and the segment models. A forced generation-2 collection runs while the wait
        /// cursor is still shown.
        /// </summary>
        public static void ClearSelectedSessionSegments(SegmentExplorerModel segmentExplorerModel)
        {
            MainWindowSupport.SetCursor(Cursors.Wait);

            foreach (CaptureLabelValue captureLabelValue in segmentExplorerModel.CurrentSessionCaptureLabelValues)
            {
                captureLabelValue.SaveStatus = Enumerations.SaveStatus.DeleteCheck;
            }

            GraphSupport.ClearSegmentAnnotations(segmentExplorerModel);
            segmentExplorerModel.ClearSegmentsModels();
            GC.Collect(2, GCCollectionMode.Forced);
            MainWindowSupport.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Runs a session's algorithm on the server over the given captures and loads the segments
        /// it returns. All server work happens inside Task.Run and is reported through local flags,
        /// which are read after the dialog closes. The project explorer receives every result in a
        /// save window. The label explorer instead replaces the open file's segments with the
        /// results.
        /// </summary>
        public static async Task RunSegmenterAlgorithm(Session session, List<Capture> captures, bool isProjectExplorer)
        {
            DateTime startTime = DateTime.Now;
            string errorMessage = "";
            bool isSinglePageError = false;
            bool isError = false;
            bool isCanceled = false;
            bool isMethodAllowed = true;
            List<CaptureLabelValue> captureLabelValueResults = new List<CaptureLabelValue>();
            using (var tokenSource = new CancellationTokenSource())
            {
                CustomDialogController controller =
                    await ObjectHelper.LoadProgressDialogController("Please Wait", "Building pipeline...");

                controller.SetCancelable(true);
                // Besides cancelling, the handler sets isCanceled, because a cancelled worker just
                // returns and leaves isError false. This flag is what tells a cancel apart from a
                // normal finish afterwards.
                controller.AddCanceledEvent((sender, args) =>
                {
                    tokenSource.Cancel();
                    isCanceled = true;
                });

                try
                {
                    // Everything inside runs on a pool thread. The captured locals (flags,
                    // errorMessage and captureLabelValueResults) carry the outcome back after the
                    // await.
                    await Task.Run(() =>
                    {
                        List<string> captureNames = captures.Select(c => c.NameWithExtension).ToList();
                        SandboxDao sandbox = BuildSandbox(session, captureNames);
                        // A null sandbox means BuildSandbox found no columns; a null uuid means
                        // creation failed. Both end as the general error.
                        if (sandbox?.uuid == null)
                        {
                            isError = true;
                            return;
                        }
                        else
                        {
                            try
                            {
                                DataAccessResults postResults = sandbox.PostSegmenterPipeline();
                                if (!postResults.Success)
                                {
                                    errorMessage = postResults.ErrorMessage;
                                    // HTTP 405 shows its own toast at once and clears
                                    // isMethodAllowed. The method then ends quietly later instead
                                    // of showing the general error toast or logging to the server.
                                    if(postResults.HttpStatusCode == HttpStatusCode.MethodNotAllowed)
                                    {
                                        isMethodAllowed = false;
                                        LogManager.ErrorToast(errorMessage);
                                        return;
                                    }
                                    postResults.PrintError("Could not post segmenter step to queue");
                                    isError = true;
                                    return;
                                }

                                // Reads the first status. The loop below polls every 2 seconds
                                // while the status equals Started or Sent, compared without regard
                                // to case.
                                DataAccessResults pipelineResult = sandbox.GetSegmenterPipelineResult();
                                SegmenterPipelineStep segmenterStep =
                                    JsonConvert.DeserializeObject<SegmenterPipelineStep>(pipelineResult.ResponseContent);

                                controller.SetCancelable(true);
                                while (string.Equals(segmenterStep.Status, Enumerations.CaptureUploadState.Started.ToString(), StringComparison.OrdinalIgnoreCase) ||
                                       string.Equals(segmenterStep.Status, Enumerations.CaptureUploadState.Sent.ToString(), StringComparison.OrdinalIgnoreCase))
                                {
                                    // Cancellation is checked once per pass, so it takes effect
                                    // within about one 2-second sleep. The finally block below
                                    // still removes the sandbox.
                                    if (tokenSource.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                    Thread.Sleep(2000);
                                    double totalMilliseconds = (DateTime.Now - startTime).TotalMilliseconds;
                                    string message = "Time elapsed: " + ObjectHelper.GetTimeElapsed(totalMilliseconds) + "\n\n" + segmenterStep.Message;
                                    controller.SetMessage(message);
                                    pipelineResult = sandbox.GetSegmenterPipelineResult();
                                    // A failed poll stops polling and marks the run as an error,
                                    // with the server's error message kept for the server log.
                                    if (!pipelineResult.Success)
                                    {
                                        errorMessage = pipelineResult.ErrorMessage;
                                        LogManager.Error(errorMessage);
                                        isError = true;
                                        return;
                                    }

                                    segmenterStep = JsonConvert.DeserializeObject<SegmenterPipelineStep>(pipelineResult.ResponseContent);
                                }

                                // Cancel is disabled once the status has left Started/Sent, so
                                // result pages load without interruption.
                                controller.SetCancelable(false);
                                if (segmenterStep.Status == "SUCCESS")
                                {
                                    // Results arrive in NumberOfPages pages, fetched by index. A
                                    // page that fails to download, or whose content is invalid,
                                    // sets isSinglePageError and is skipped so the rest still
                                    // load. For example, with 3 pages and page 1 failing, the
                                    // results of pages 0 and 2 are kept.
                                    for (int pageIndex = 0; pageIndex < segmenterStep.NumberOfPages; pageIndex++)
                                    {
                                        double totalMilliseconds = (DateTime.Now - startTime).TotalMilliseconds;
                                        controller.SetMessage(
                                            $"Time Elapsed: {ObjectHelper.GetTimeElapsed(totalMilliseconds)}\n\nLoading results... Status: {pageIndex} of {segmenterStep.NumberOfPages}");
                                        DataAccessResults pipelineResults = sandbox.GetSegmenterPipelineResult(pageIndex);
                                        if (!pipelineResults.Success)
                                        {
                                            isSinglePageError = true;
                                            pipelineResults.PrintError($"Error loading page {pageIndex}");
                                            continue;
                                        }

                                        SegmenterPipelineStep pipeline =
                                            JsonConvert.DeserializeObject<SegmenterPipelineStep>(pipelineResults.ResponseContent);
                                        List<RecognizeSignalSegmentDao> recognizeSignalResults =
                                            CreateRecognizeSignalResultsFromSegmenterAlgorithmResults(pipeline.Results);
                                        // Null means the page content was invalid. An empty list,
                                        // which comes from a page with no results dictionary, adds
                                        // nothing and is not an error.
                                        if (recognizeSignalResults != null)
                                        {
                                            List<LabelValue> labelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
                                            List<CaptureLabelValue> mappedResults = RecognizeSignalResultSupport.MapRecognizeResults(captures, session, labelValues, recognizeSignalResults);
                                            captureLabelValueResults.AddRange(mappedResults);
                                        }
                                        else
                                        {
                                            isSinglePageError = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // Any final status other than SUCCESS counts as an error. The
                                    // server's message, trimmed, becomes errorMessage when one is
                                    // present.
                                    isError = true;
                                    if (!string.IsNullOrEmpty(segmenterStep.Message))
                                    {
                                        errorMessage = segmenterStep.Message.Trim();
                                        LogManager.Error(errorMessage);
                                    }
                                    else
                                    {
                                        LogManager.Error("Pipeline failed for an unknown reason");
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Exceptions thrown inside the worker, such as int.Parse failing
                                // on a result value, become the error flag here instead of
                                // escaping Task.Run.
                                errorMessage = "Unhandled exception: " + e.Message;
                                LogManager.Error(e.Message);
                                isError = true;
                            }
                            finally
                            {
                                // The sandbox is deleted as soon as the worker leaves this block,
                                // whether the run succeeded, failed or was cancelled.
                                sandbox.Remove();
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    LogManager.Error(e.Message);
                    isError = true;
                }
                finally
                {
                    await controller.CloseAsync();
                }
            }

            // Reporting order: an error wins over a cancel, and a cancel wins over the 405 case. A
            // run that failed and was also cancelled therefore shows only the error toast. Page
            // errors only add a toast here and do not stop the method.
            if (isError)
            {
                LogManager.ErrorToast("There was an error using the segmenter algorithm. See event log for details");
                LogManager.ServerLog(nameof(RunSegmenterAlgorithm), errorMessage);
                return;
            }

            if (isCanceled)
            {
                LogManager.InfoToast("Pipeline canceled");
                return;
            }

            if (!isMethodAllowed)
            {
                return;
            }

            if (isSinglePageError)
            {
                LogManager.ErrorToast("One or more files had an error loading the results. See event log for details");
            }

            // Runtime, inputs and counts are logged to the server as JSON only when the run was
            // not an error, not cancelled and not refused with 405.
            double timeElapsedSeconds = (DateTime.Now - startTime).TotalSeconds;

            List<Guid?> captureUuids = captures.Select(c => c.Uuid).ToList();
            var logResult = new Dictionary<string, object>
            {
                {"project_uuid", ProjectExplorerSupport.Model.CurrentProject?.Uuid},
                {"capture_uuids", captureUuids},
                {"session_id", session.ServerId},
                {"segmenter_algorithm", session.Segmenter},
                {"inputs", session.Parameters},
                {"preprocess", session.Preprocess},
                {"total_files", captureUuids.Count},
                {"total_results", captureLabelValueResults.Count},
                {"is_project_explorer", isProjectExplorer},
                {"runtime", timeElapsedSeconds}
            };
            LogManager.ServerLog(Enumerations.LogLevel.INFO, "run_segmenter_algorithm", Enumerations.LogTag.None,
                JsonConvert.SerializeObject(logResult));

            // A project explorer run covers many captures and hands all results to a save window.
            // A run with no results shows a toast instead.
            if (isProjectExplorer)
            {
                if (captureLabelValueResults.Count == 0)
                {
                    LogManager.InfoToast("No segments found");
                    return;
                }
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                    new SaveKnowledgePackResultsWindow(session, captureLabelValueResults), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }
            else
            {
                // The label-explorer path accepts results only when every page loaded, because
                // AddPendingSegmentResults clears the session's current segments before adding the
                // new ones.
                if (isSinglePageError)
                {
                    return;
                }
                List<Tuple<int,int>> segmentSamples = new List<Tuple<int, int>>();
                // Start/end pairs repeated across labels collapse to one pair each; Distinct works
                // here because Tuple compares by value.
                List<Tuple<int, int>> segmentResultSamples = captureLabelValueResults.Select(c => new Tuple<int, int>(c.CaptureSampleSequenceStart, c.CaptureSampleSequenceEnd)).Distinct().ToList();
                foreach (Tuple<int, int> segmentResultSample in segmentResultSamples)
                {
                    int startSample = segmentResultSample.Item1;
                    int endSample = segmentResultSample.Item2;
                    // Sample indices must fall inside Extractor.TimeData. Pairs outside it are
                    // logged and skipped; for example, with 1,000 time values an end sample of
                    // 1,000 is rejected.
                    if (startSample >= MainWindowSupport.Extractor.TimeData.Count() ||
                        endSample >= MainWindowSupport.Extractor.TimeData.Count())
                    {
                        LogManager.Error("Detected segment not inside bounds of CSV file");
                        continue;
                    }

                    int timeIndexStart = (int)MainWindowSupport.Extractor.TimeData[startSample];
                    int timeIndexEnd = (int)MainWindowSupport.Extractor.TimeData[endSample];
                    segmentSamples.Add(new Tuple<int, int>(timeIndexStart, timeIndexEnd));
                }
                
                Capture currentCapture = LabelExplorerSupport.Model.CurrentFileInfo;
                // Default label values are built for the open capture from the sample pairs.
                // AddPendingSegmentResults then checks and shows them, and the tab index is reset
                // last.
                List<CaptureLabelValue> captureLabelValueList = LabelExplorerSupport.GetDefaultCaptureLabelValues(segmentResultSamples, currentCapture, session);
                await AddPendingSegmentResults(session, captureLabelValueList);
                LabelExplorerSupport.Model.ResetTabIndex();
            }
        }

        /// <summary>
        /// Returns true when the range is usable, and false with a logged reason otherwise. Start
        /// may equal minIndex and end may equal maxIndex, but start must be strictly below end.
        /// With min 0 and max 499, (0, 499) passes while (10, 10) and (10, 500) fail. The checks
        /// run in order, so only the first problem is logged.
        /// </summary>
        public static bool CheckInvalidResult(int minIndex, int maxIndex, int startIndex, int endIndex)
        {
            if (startIndex < minIndex)
            {
                LogManager.Error("Invalid start index: " + startIndex.ToString("N0") + ". Min index is " + minIndex.ToString("N0"));
                return false;
            }

            if (endIndex > maxIndex)
            {
                LogManager.Error("Invalid end index: " + endIndex.ToString("N0") + ". Max index is " + maxIndex.ToString("N0"));
                return false;
            }

            if (startIndex >= endIndex)
            {
                LogManager.Error("End index must be greater than start index: " +
                    "Start: " + startIndex.ToString("N0") + ". End: " + endIndex.ToString("N0"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks segment results. If the segment is valid, it will add it as a segment.
        /// If the segment is invalid, it will remove the capture label value and print an error.
        /// </summary>
        public static async Task AddPendingSegmentResults(Session session, List<CaptureLabelValue> captureLabelValueResults)
        {
            // The session's existing segments are cleared first, so the results replace them
            // instead of adding to them.
            SegmentExplorerModel segmentExplorerModel = LabelExplorerSupport.GetSegmentExplorerModelFromSession(session);
            ClearSelectedSessionSegments(segmentExplorerModel);
            await Task.Delay(50);
            List<CaptureLabelValue> captureLabelValuesToRemove = new List<CaptureLabelValue>();
            foreach (CaptureLabelValue captureLabelValue in captureLabelValueResults)
            {
                // Bounds come from the extracted file. FirstExtractedTimeValue 0 and
                // LastExtractedTimeValue 500, for example, allow 0 to 499 inclusive.
                int minTimeIndex = MainWindowSupport.Extractor.FirstExtractedTimeValue;
                int maxTimeIndex = MainWindowSupport.Extractor.LastExtractedTimeValue - 1;
                bool isValid = CheckInvalidResult(minTimeIndex, maxTimeIndex, captureLabelValue.CaptureSampleSequenceStart, captureLabelValue.CaptureSampleSequenceEnd);
                if (!isValid)
                {
                    // Invalid entries are collected and removed after the loop, because a list
                    // cannot change while it is being enumerated. The removal changes the caller's
                    // list.
                    captureLabelValuesToRemove.Add(captureLabelValue);
                    continue;
                }
                //Since segments are generated from an algorithm, they will not have an ID and they need to be saved
                captureLabelValue.SaveStatus = Enumerations.SaveStatus.UpdateCheck;
                LabelExplorerSupport.Model.CaptureLabelValueList.Add(captureLabelValue);
                LabelExplorerSupport.Model.ReloadCaptureLabelValueTrim(captureLabelValue);
            }

            if (captureLabelValuesToRemove.Count > 0)
            {
                LogManager.ErrorToast("One or more results were invalid. See event log for details");

                foreach (CaptureLabelValue captureLabelValue in captureLabelValuesToRemove)
                {
                    captureLabelValueResults.Remove(captureLabelValue);
                }
            }

            // Results that share one start and end form one group, so several labels on one range
            // become one segment model with several linked boxes.
            var segmentResultGroups = captureLabelValueResults
                .OrderBy(captureLabelValue => captureLabelValue.CaptureSampleSequenceStart)
                .GroupBy(captureLabelValue => new { captureLabelValue.CaptureSampleSequenceStart, captureLabelValue.CaptureSampleSequenceEnd })
                .Select(newGroup => new
                {
                    CaptureLabelValueList = newGroup.ToList(),
                    StartSample = newGroup.Key.CaptureSampleSequenceStart,
                    EndSample = newGroup.Key.CaptureSampleSequenceEnd
                });

            var segmentBoxModelList = new List<SegmentBoxModel>();
            foreach (var segmentResults in segmentResultGroups)
            {
                var segment = segmentExplorerModel.SetupSegmentModel(segmentResults.StartSample, segmentResults.EndSample, segmentResults.CaptureLabelValueList);
                segmentBoxModelList.AddRange(segment.LinkedSegmentBoxModels);
            }

            // Flags the capture as needing a save, in line with the UpdateCheck status given to
            // each added value.
            LabelExplorerSupport.Model.CaptureNeedSaving = true;

            segmentExplorerModel.LoadSegmentModels(segmentBoxModelList);

            // Counts distinct segment models, not boxes, so a range carrying two labels counts
            // once.
            IEnumerable<SegmentModel> segmentModels = segmentBoxModelList.Select(c => c.SegmentModel).Distinct();
            if (segmentModels.Count() > 0)
            {
                LogManager.SuccessToast("Found " + segmentModels.Count().ToString("N0") + " segments");
            }
            else
            {
                LogManager.InfoToast("No segments found");
            }
        }

        /// <summary>
        /// Resolves the session's columns, preprocess steps and algorithm name, then delegates to
        /// CreateTemporarySandbox. It returns null only when no column resolves. A creation failure
        /// comes back as a sandbox without a uuid.
        /// </summary>
        static SandboxDao BuildSandbox(Session session, List<string> captureNames)
        {
            List<string> sensorColumns = GetSelectedSegmenterDataColumns(session);
            if (sensorColumns.Count == 0)
            {
                LogManager.Error("Input stream columns could not be loaded");
                return null;
            }

            SandboxDao sandbox = CreateTemporarySandbox(MainWindowSupport.Model.ConnectModel.SelectedProject, captureNames, sensorColumns,
                session.InputContracts, session.PreprocessSteps, session.SegmenterAlgorithmDao.Name,
                MainWindowSupport.Model.ConnectModel.Connection);

            return sandbox;
        }

        /// <summary>
        /// Guards run in order: cloud project connected, selected tab an auto session, open file
        /// uploaded. Only then is the algorithm run on the single open capture through the
        /// label-explorer path, with isProjectExplorer false.
        /// </summary>
        public static async Task Detect()
        {
            if (!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                LogManager.InfoToast("Cloud sync must be enabled to use segmentation algorithms");
                return;
            }

            Session selectedSession = LabelExplorerSupport.Model.GetSelectedSessionTab();
            if (!selectedSession.IsAuto)
            {
                LogManager.InfoToast("Select a session with a segmentation algorithm to detect segments");
                return;
            }

            if (LabelExplorerSupport.Model.CurrentFileInfo.ServerState == Enumerations.ServerState.LocalOnly)
            {
                LogManager.InfoToast("Upload file to the cloud to use with a segmentation algorithm");
                return;
            }

            await RunSegmenterAlgorithm(selectedSession, new List<Capture> { LabelExplorerSupport.Model.CurrentFileInfo }, false);
        }
        /// <summary>
        /// The first status is read on the caller's thread; polling then runs on a pool thread
        /// every 2 seconds while the status is Started or Sent. The last step read is returned.
        /// After a cancel or a failed poll that step still shows Started or Sent, which
        /// GenerateAutoSession reports as no results.
        /// </summary>
        static async Task<SegmenterPipelineStep> CheckServerForSegmenterStepResults(SandboxDao sandbox, CustomDialogController controller, CancellationTokenSource tokenSource)
        {
            controller.SetCancelable(true);
            DataAccessResults segmenterPipelineResponse = sandbox.GetSegmenterPipelineResult();
            SegmenterPipelineStep segmenterPipelineStep = JsonConvert.DeserializeObject<SegmenterPipelineStep>(segmenterPipelineResponse.ResponseContent);
            await Task.Run(() =>
            {
                DateTime startTime = DateTime.Now;
                while (string.Equals(segmenterPipelineStep.Status, Enumerations.CaptureUploadState.Started.ToString(), StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(segmenterPipelineStep.Status, Enumerations.CaptureUploadState.Sent.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    if (tokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    Thread.Sleep(2000);
                    double totalMilliseconds = (DateTime.Now - startTime).TotalMilliseconds;
                    string message = "Time elapsed: " + ObjectHelper.GetTimeElapsed(totalMilliseconds) + "\n\n" + segmenterPipelineStep.Message;
                    controller.SetMessage(message);
                    segmenterPipelineResponse = sandbox.GetSegmenterPipelineResult();
                    if (!segmenterPipelineResponse.Success)
                    {
                        LogManager.Error(segmenterPipelineResponse.ErrorMessage);
                        return;
                    }

                    segmenterPipelineStep = JsonConvert.DeserializeObject<SegmenterPipelineStep>(segmenterPipelineResponse.ResponseContent);
                }
            });
            return segmenterPipelineStep;
        }

        /// <summary>
        /// Turns one page of results into segments. A null dictionary gives an empty list. A
        /// missing Subject, Seg_Begin or Seg_End key, an empty subject, or unequal lengths give
        /// null, which callers count as a page error. Seg_Begin [10, 200] with Seg_End [90, 260]
        /// gives the segments (10, 90) and (200, 260).
        /// </summary>
        static List<RecognizeSignalSegmentDao> CreateRecognizeSignalResultsFromSegmenterAlgorithmResults(Dictionary<string, List<object>> results)
        {
            if (results == null)
            {
                return new List<RecognizeSignalSegmentDao>();
            }

            if (!results.ContainsKey("Subject") || !results.ContainsKey("Seg_Begin") || !results.ContainsKey("Seg_End"))
            {
                LogManager.Error("The segment results are invalid");
                return null;
            }

            var fileNames = results["Subject"];
            // Only the first Subject value is read, so every segment on the page is assigned that
            // one capture name.
            string fileName = fileNames.FirstOrDefault()?.ToString();
            if (string.IsNullOrEmpty(fileName))
            {
                LogManager.Error("File name could not be found in the segment results");
                return null;
            }

            List<object> startList = results["Seg_Begin"];
            List<object> endList = results["Seg_End"];
            if (startList.Count != endList.Count)
            {
                LogManager.Error("Segment pairs do not match");
                return null;
            }

            List<RecognizeSignalSegmentDao> segmentList = new List<RecognizeSignalSegmentDao>();
            for (int index = 0; index < startList.Count(); index++)
            {
                // Values arrive as deserialized objects and are parsed through their text. A value
                // that is not an integer makes int.Parse throw FormatException.
                int start = int.Parse(startList[index].ToString());
                int end = int.Parse(endList[index].ToString());

                RecognizeSignalSegmentDao newSegment = new RecognizeSignalSegmentDao { SegmentStart = start, SegmentEnd = end, Capture = fileName };
                segmentList.Add(newSegment);
            }

            return segmentList;
        }

        #endregion

        /// <summary>
        /// The list is cleared before the connection check, so while disconnected it stays empty
        /// and GetSegmenterAlgorithm finds nothing. A null reply from the server also leaves it
        /// empty. An exception shows a toast and keeps whatever was added before it.
        /// </summary>
        public static void GetSegmenterAlgorithms()
        {
            Model.SegmenterAlgorithmsOnServer.Clear();

            if (!MainWindowSupport.Model.ConnectModel.Connected)
            {
                return;
            }

            SegmenterAlgorithms algorithms = new SegmenterAlgorithms(MainWindowSupport.Model.ConnectModel.Connection);
            try
            {
                List<SegmenterAlgorithmDao> newSegmenterAlgorithms = algorithms.GetAvailableSegmenterAlgorithms();
                if (newSegmenterAlgorithms == null)
                {
                    return;
                }
                foreach (SegmenterAlgorithmDao segmenterAlgorithmModel in newSegmenterAlgorithms)
                {
                    Model.SegmenterAlgorithmsOnServer.Add(segmenterAlgorithmModel);
                }
            }
            catch (Exception)
            {
                LogManager.ErrorToast("Error loading segmenter algorithms");
            }
        }

        /// <summary>
        /// Gets capture label value entities for the capture and session
        /// </summary>
        public static List<CaptureLabelValueEntity> GetCaptureLabelValueEntities(Session session, Capture capture)
        {
            // Rows marked ToBeDeleted are dropped. The inner join keeps only rows whose LabelValue
            // equals the LocalId of a segment label value, and the last filter keeps this
            // session's rows.
            List<CaptureLabelValueEntity> captures =
                DatabaseSupport.GetCaptureLabelValueEntities(capture).Where(c => c.LocalStatus != Enumerations.LocalStatus.ToBeDeleted).ToList();
            List<LabelValue> segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
            var captureLabelValueEntities = captures
                .Join(
                    segmentLabelValues,
                    captureLabelValueEntity => captureLabelValueEntity.LabelValue,
                    segmentLabelValue => segmentLabelValue.LocalId,
                    (captureLabelValueEntity, segmentLabelValue) => new
                    {
                        captureLabelValueEntity,
                        segmentLabelValue
                    })
                .Where(a => a.captureLabelValueEntity.Session == session.LocalId)
                .Select(a => a.captureLabelValueEntity).ToList();

            return captureLabelValueEntities;
        }

        public static List<CaptureLabelValueEntity> GetCaptureLabelValueEntities(Session session)
        {
            // The same join as the overload above but without the session filter, because these
            // rows already come from a query by session.
            List<CaptureLabelValueEntity> captures =
                DatabaseSupport.GetCaptureLabelValueEntities(session).Where(c => c.LocalStatus != Enumerations.LocalStatus.ToBeDeleted).ToList();
            List<LabelValue> segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;

            var captureLabelValueEntities = captures
                .Join(
                    segmentLabelValues,
                    captureLabelValueEntity => captureLabelValueEntity.LabelValue,
                    segmentLabelValue => segmentLabelValue.LocalId,
                    (captureLabelValueEntity, segmentLabelValue) => captureLabelValueEntity).ToList();

            return captureLabelValueEntities;
        }

        /// <summary>
        /// Deletes the given captures' segments for the session and label values in one batch
        /// behind a progress dialog that cannot be cancelled.
        /// </summary>
        public static async Task RemoveSegments(List<Capture> captures, Session session, List<LabelValue> labelValues)
        {
            CustomDialogController controller =
                await ObjectHelper.LoadProgressDialogController("Please Wait", "Clearing segments...");
            controller.SetCancelable(false);

            try
            {
                // The removal runs off the UI thread. On failure the lambda returns after its
                // toast, so last-modified times and segment totals are not refreshed.
                await Task.Run(() =>
                {
                    List<CaptureLabelValue> captureLabelValues = DatabaseSupport.GetCaptureLabelValues(captures, session, labelValues);
                    DataAccessResults results = ProjectExplorerSupport.Model.CurrentProject.RemoveCaptureLabelValuesBatch(captureLabelValues);
                    if (!results.Success)
                    {
                        results.PrintErrorToast("Could not clear segments from session");
                        return;
                    }

                    MainWindowSupport.Model.ConnectModel.RefreshLastModified(captures);
                    ProjectExplorerSupport.LoadSegmentTotals(session);
                    LogManager.SuccessToast($"{captureLabelValues.Count} segments deleted");
                });

                // Runs after the background work whether or not the batch removal succeeded.
                ProjectExplorerSupport.RefreshCurrentFile(captures);
            }
            finally
            {
                // The dialog is closed even when the work throws; since there is no catch, the
                // exception still reaches the caller.
                await controller.CloseAsync();
            }
        }

        #endregion Helper Methods

        #region Adding / Editing Session

        /// <summary>
        /// Returns the ActualName of a preprocess step whose input columns match the selected
        /// transform's, and creates a Magnitude step when none matches. Two Except calls test for
        /// the same set, ignoring order and repeats: [X, Y, Z] matches [Z, X, Y] but not [X, Y].
        /// </summary>
        public static string SetupPreprocessStep(ColumnOfInterest columnOfInterest, Session session)
        {
            string preprocessStepName;
            {
                PreprocessStep foundPreprocess = null;
                foreach (KeyValuePair<int, PreprocessStep> pair in session.PreprocessSteps)
                {
                    List<string> inputColumns = pair.Value.Params.Inputs.InputColumns;
                    List<string> foundTransformInputColumns = columnOfInterest.TransformInfo.InputColumns;

                    if ((inputColumns.Except(foundTransformInputColumns).Count() == 0) && (foundTransformInputColumns.Except(inputColumns).Count() == 0))
                    {
                        foundPreprocess = pair.Value;
                        break;
                    }
                }

                if (foundPreprocess != null)
                {
                    preprocessStepName = foundPreprocess.ActualName;
                }
                else
                {
                    // The new key is the current count, so steps 0 and 1 give key 2. This assumes
                    // keys run from 0 to Count - 1, because Dictionary.Add throws on a key that is
                    // already taken.
                    int stepNumber = session.PreprocessSteps.Count();
                    var preprocessStep = new PreprocessStep(
                        stepNumber,
                        "Magnitude",
                        columnOfInterest.TransformInfo.InputColumns);
                    session.PreprocessSteps.Add(stepNumber, preprocessStep);
                    preprocessStepName = preprocessStep.ActualName;
                }
            }

            return preprocessStepName;
        }

        /// <summary>
        /// This is async void, so its exceptions do not reach the caller. It fills
        /// ColumnSelectSupport's available columns with every schema column, each with TrackType
        /// Null, before the window opens.
        /// </summary>
        public static async void LoadPreProcessTransformWindow(StreamModel streamModel)
        {
            List<SensorColumn> availableColumns = new List<SensorColumn>();
            List<string> projectSchema = ProjectExplorerSupport.GetProjectSchema();
            foreach(string columnName in projectSchema)
            {
                var sensorColumn = new SensorColumn
                {
                    Text = columnName,
                    TrackType = Enumerations.TrackType.Null
                };
                availableColumns.Add(sensorColumn);
            }

            ColumnSelectSupport.Model.AvailableColumns = availableColumns;

            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new AddPreprocessTransformWindow(streamModel),
                ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        /// <summary>
        /// Order of the result: schema columns sorted by name, then one entry per known transform,
        /// then the add-new entry last. AddTransform relies on that last position and moves the
        /// entry back there after appending.
        /// </summary>
        public static List<ColumnOfInterest> GetColumnsOfInterest()
        {
            List<string> schema = ProjectExplorerSupport.GetProjectSchema();
            schema.Sort();

            var columnsOfInterest = new List<ColumnOfInterest>();
            foreach (string columnName in schema)
            {
                var columnOfInterest = new ColumnOfInterest { ColumnName = columnName };
                columnsOfInterest.Add(columnOfInterest);
            }

            foreach (TransformInfo transformInfo in Model.TransformInfoList)
            {
                var columnOfInterest = new ColumnOfInterest(transformInfo);
                columnsOfInterest.Add(columnOfInterest);
            }

            var magnitudeButton = new ColumnOfInterest { ColumnName = "+ Add Magnitude Transform", IsAddNew = true };
            columnsOfInterest.Add(magnitudeButton);
            return columnsOfInterest;
        }

        #region Session Details

        /// <summary>
        /// An extension on the session list. It cancels and waits for any earlier load, starts a
        /// new one bound to the fresh token, and then starts the polling timer if loading is
        /// flagged.
        /// </summary>
        public static void RefreshSessionSegmentTotals(this List<Session> sessions)
        {
            CancelLoadSessionDetailsTask();

            CancellationToken token = Model.CancellationTokenLoadingSessionDetails.Token;
            // Task.Run unwraps the async lambda, so the stored task completes only when loading
            // finishes and the cancel-and-wait above waits for the full load.
            Model.TaskLoadingSessionDetails = Task.Run(async () =>
            {
                await LoadSessionDetails(sessions, token);
            }, token);
            CheckIsLoadingSessionDetails();
        }

        /// <summary>
        /// Sets each session's segment count and label distribution for the open file from the
        /// file's segments that are not being deleted, most frequent label value first.
        /// </summary>
        public static void UpdateCurrentFileSessionTotals(this List<Session> sessions)
        {
            foreach (var session in sessions)
            {
                var captureLabelValues = LabelExplorerSupport.Model.CaptureLabelValueList
                    .Where(c => c.Session?.LocalId == session.LocalId
                                && c.LabelValue != null
                                && c.LocalStatus != Enumerations.LocalStatus.ToBeDeleted
                                && c.SaveStatus != Enumerations.SaveStatus.DeleteCheck)
                    .ToList();

                // For example, three "walk" and one "run" give 4 segments, listed as walk 0.75
                // then run 0.25. Equal counts are ordered by label Value. With no segments the
                // grouping is empty, so the division never sees a zero count.
                session.CurrentFileNumberOfSegments = captureLabelValues.Count;
                session.CurrentFileLabelDistribution = captureLabelValues
                    .GroupBy(c => c.LabelValue)
                    .OrderByDescending(g => g.Count())
                    .ThenBy(g => g.Key.Value)
                    .Select(g => new DataAccess.DataTransferObjects.Project.LabelDistributionDto
                    {
                        LabelValue = g.Key,
                        LabelDistributionCount = g.Count(),
                        LabelDistributionPercent = (double)g.Count() / captureLabelValues.Count
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// Totals are skipped when cancellation arrives during the load, so a cancelled load does
        /// not update the sessions.
        /// </summary>
        public static async Task LoadSessionDetails(List<Session> sessions, CancellationToken token)
        {
            await DatabaseSupport.LoadCaptureLabelValues(sessions, token);
            if (token.IsCancellationRequested)
            {
                return;
            }
            DatabaseSupport.UpdateSessionTotals(sessions);
        }

        /// <summary>
        /// If a load is still running, it is cancelled and the calling thread blocks until it
        /// finishes. A new CancellationTokenSource is always installed, so tokens taken afterwards
        /// start uncancelled.
        /// </summary>
        public static void CancelLoadSessionDetailsTask()
        {
            if (Model.TaskLoadingSessionDetails?.IsCompleted == false)
            {
                Model.CancellationTokenLoadingSessionDetails.Cancel();
                Model.TaskLoadingSessionDetails.Wait();
            }

            Model.CancellationTokenLoadingSessionDetails = new CancellationTokenSource();
        }

        /// <summary>
        /// Sets IsSessionSegmentsEmpty. With a capture open, the flag is true when every segment of
        /// the session belongs to the open file, including when the session has none. For example,
        /// 5 segments all on the open file give true, while 5 segments with one on another file
        /// give false. With no capture open, the flag is true only when the session has no
        /// segments.
        /// </summary>
        static void LoadSessionSegments(Session session)
        {
            List<CaptureLabelValue> captureLabelValues = session.CaptureLabelValues;
            if (LabelExplorerSupport.Model.IsCaptureOpen)
            {
                List<CaptureLabelValue> captureLabelValuesCurrentFile = captureLabelValues
                    .Where(c => c.Capture.LocalId == LabelExplorerSupport.Model.CurrentFileInfo.LocalId).ToList();
                if (captureLabelValues.Count() == captureLabelValuesCurrentFile.Count())
                {
                    Model.IsSessionSegmentsEmpty = true;
                }
                else
                {
                    Model.IsSessionSegmentsEmpty = false;
                }
            }
            else
            {
                if (captureLabelValues.Count > 0)
                {
                    Model.IsSessionSegmentsEmpty = false;
                }
                else
                {
                    Model.IsSessionSegmentsEmpty = true;
                }
            }
        }

        /// <summary>
        /// Only auto sessions on a connected client get an algorithm. A set, non-empty Uuid in the
        /// saved parameters is matched first; otherwise the algorithm is found by Name. No match
        /// shows a toast and returns null.
        /// </summary>
        public static SegmenterAlgorithmDao GetSegmenterAlgorithm(Session session)
        {
            if (session == null || !MainWindowSupport.Model.ConnectModel.Connected)
            {
                return null;
            }

            if (session.IsAuto)
            {
                SegmenterInputDao parameters = session?.SegmenterInputDao;
                if (parameters != null)
                {
                    SegmenterAlgorithmDao result = parameters.Uuid != null && parameters.Uuid != Guid.Empty ?
                        Model.SegmenterAlgorithmsOnServer.FirstOrDefault(segmenters => segmenters.Uuid.Equals(parameters.Uuid)) :
                        Model.SegmenterAlgorithmsOnServer.FirstOrDefault(segmenters => segmenters.Name.Equals(parameters.Name));

                    if (result == null)
                    {
                        LogManager.ErrorToast("Could not find " + parameters.Name + " algorithm on the server");
                    }
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Resets the session's input contracts to the algorithm's defaults, using clones so the
        /// server list keeps its own objects. Old contracts are discarded, and the UI models are
        /// rebuilt from the new values.
        /// </summary>
        public static void ClearInputContractValues(Session session, SegmenterAlgorithmDao segmenterAlgorithm)
        {
            session.InputContracts.Clear();

            foreach (ContractParameterDao inputContract in segmenterAlgorithm.InputContracts)
            {
                ContractParameterDao input = inputContract.Clone();
                if (input.Type.Equals("list"))
                {
                    List<object> values = new List<object>();
                    // For list types, Default holds JSON text. A null Default is deserialized from
                    // an empty string, which gives null, so the value falls back to an empty list.
                    List<object> defaultValues = JsonConvert.DeserializeObject<List<object>>(input.Default == null ? string.Empty : input.Default.ToString());
                    if (defaultValues != null)
                    {
                        values = defaultValues;
                    }
                    input.Value = values;
                }
                else
                {
                    object value = input.Default ?? string.Empty;
                    input.Value = value;
                }
                session.InputContracts.Add(input);
            }
            SetupInputContractModels(session);
        }

        /// <summary>
        /// Same matching and step creation as the overload that takes the column first.
        /// RefreshStreamInputContracts calls this one.
        /// </summary>
        public static string SetupPreprocessStep(Session session, ColumnOfInterest columnOfInterest)
        {
            string preprocessStepName;
            {
                PreprocessStep foundPreprocess = null;
                foreach (KeyValuePair<int, PreprocessStep> pair in session.PreprocessSteps)
                {
                    List<string> inputColumns = pair.Value.Params.Inputs.InputColumns;
                    List<string> foundTransformInputColumns = columnOfInterest.TransformInfo.InputColumns;

                    if ((inputColumns.Except(foundTransformInputColumns).Count() == 0) && (foundTransformInputColumns.Except(inputColumns).Count() == 0))
                    {
                        foundPreprocess = pair.Value;
                        break;
                    }
                }

                if (foundPreprocess != null)
                {
                    preprocessStepName = foundPreprocess.ActualName;
                }
                else
                {
                    int stepNumber = session.PreprocessSteps.Count();
                    var preprocessStep = new PreprocessStep(
                        stepNumber,
                        "Magnitude",
                        columnOfInterest.TransformInfo.InputColumns);
                    session.PreprocessSteps.Add(stepNumber, preprocessStep);
                    preprocessStepName = preprocessStep.ActualName;
                }
            }

            return preprocessStepName;
        }

        /// <summary>
        /// Clears every preprocess step and recreates only those the current selections use, so
        /// steps of deselected transforms disappear and keys restart at 0 in selection order. List
        /// streams get a list of names, possibly empty. A single-value stream with nothing selected
        /// keeps its previous Value.
        /// </summary>
        public static void RefreshStreamInputContracts(Session session)
        {
            session.PreprocessSteps.Clear();
            foreach (StreamModel streamModel in Model.StreamModels)
            {
                if (streamModel.IsList)
                {
                    var values = new List<string>();
                    var columnOfInterests = streamModel.AvailableColumnsOfInterest.Where(c => c.IsSelected).ToList();
                    foreach (ColumnOfInterest columnOfInterest in columnOfInterests)
                    {
                        if (columnOfInterest.IsTransform)
                        {
                            string preprocessStepName = SetupPreprocessStep(session, columnOfInterest);
                            values.Add(preprocessStepName);
                        }
                        else
                        {
                            values.Add(columnOfInterest.ColumnName);
                        }
                    }

                    streamModel.ContractParameterDao.Value = values;
                }
                else
                {
                    ColumnOfInterest columnOfInterest = streamModel.SelectedColumnOfInterest;
                    if (columnOfInterest != null)
                    {
                        if (columnOfInterest.IsTransform)
                        {
                            string preprocessStepName = SetupPreprocessStep(session, columnOfInterest);
                            streamModel.ContractParameterDao.Value = preprocessStepName;
                        }
                        else
                        {
                            streamModel.ContractParameterDao.Value = columnOfInterest.ColumnName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the edited session, then its segment-empty flag, then the stream and parameter
        /// models, and finally loads its algorithm into the model.
        /// </summary>
        public static void InitializeSessionParametersModels(Session session)
        {
            Model.SelectedEditSession = session;
            LoadSessionSegments(session);
            SetupInputContractModels(session);
            Model.LoadSegmenterAlgorithm(session);
        }

        /// <summary>
        /// Both lists are emptied first, so a null or manual session leaves no leftover models in
        /// the edit view.
        /// </summary>
        static void SetupInputContractModels(Session session)
        {
            Model.StreamModels.Clear();
            Model.ParameterModels.Clear();
            if (session == null || !session.IsAuto)
            {
                return;
            }
            Model.AvailableColumnsOfInterest = GetColumnsOfInterest();
            IEnumerable<ContractParameterDao> inputStreamList = session.GetStreamInputContract();
            foreach (ContractParameterDao inputContract in inputStreamList)
            {
                var streamModel = new StreamModel(inputContract);
                if (streamModel.IsList)
                {
                    // Saved values reselect their columns: each value of a list stream, or the
                    // single value, with null read as an empty string.
                    IEnumerable<object> values = inputContract.Value as IEnumerable<object> ?? new List<object>();
                    foreach (object value in values)
                    {
                        SelectInputStream(session, value.ToString(), streamModel);
                    }
                }
                else
                {
                    object value = inputContract.Value ?? "";
                    SelectInputStream(session, value.ToString(), streamModel);
                }
                Model.StreamModels.Add(streamModel);
            }
            foreach (ContractParameterDao inputContract in session.InputContracts)
            {
                // Parameter models are built only for displayed contracts that are not streams;
                // stream contracts are handled in the loop above.
                if (!inputContract.NoDisplay && !inputContract.Streams)
                {
                    var inputContractParameterModel = new InputContractParameterModel(inputContract);
                    Model.ParameterModels.Add(inputContractParameterModel);
                }
            }
        }

        /// <summary>
        /// Marks the column of interest that matches a saved value as selected. A value naming a
        /// preprocess step matches the transform entry with the same set of input columns; any
        /// other value matches by column name. For single-value streams the match, even null, also
        /// becomes the selected column.
        /// </summary>
        static void SelectInputStream(Session session, string inputStream, StreamModel model)
        {
            ColumnOfInterest selectedColumn = null;
            PreprocessStep foundPreprocess = session.PreprocessSteps.Values.FirstOrDefault(v => v.ActualName.Equals(inputStream));
            if (foundPreprocess != null)
            {
                // Null Params or Inputs give an empty list. An empty list then matches only a
                // transform entry that also has no columns.
                List<string> inputColumns = foundPreprocess.Params?.Inputs?.InputColumns ?? new List<string>();
                selectedColumn = model.AvailableColumnsOfInterest
                    .FirstOrDefault(c => c.TransformInfo != null && c.TransformInfo.InputColumns.Except(inputColumns).Count() == 0 && inputColumns.Except(c.TransformInfo.InputColumns).Count() == 0);
            }
            else
            {
                selectedColumn = model.AvailableColumnsOfInterest.FirstOrDefault(c => c.ColumnName.Equals(inputStream));
            }

            if (selectedColumn != null)
            {
                selectedColumn.LoadSavedColumnSelection(true);
            }

            if (!model.IsList)
            {
                model.LoadSavedColumnOfInterest(selectedColumn);
            }
        }

        /// <summary>
        /// Validates the edit view's selections, writes the algorithm inputs and preprocess steps
        /// as JSON, and then adds or updates the session on the server. It returns false after a
        /// toast on the first problem, and true otherwise.
        /// </summary>
        public static bool SaveSession(Session session, bool isNewSession, bool isSecondarySession)
        {
            // The non-short-circuit | on two bools gives the same result as ||. When nothing
            // changed and the session is not new, nothing is checked or saved, and true is
            // returned.
            if (Model.IsChanges | isNewSession)
            {
                foreach (StreamModel streamModel in Model.StreamModels)
                {
                    if (streamModel.IsList)
                    {
                        // Every stream needs a selection: at least one column for list streams and
                        // exactly one for the others. Only the first empty stream is reported.
                        if (streamModel.AvailableColumnsOfInterest.Count(c => c.IsSelected) == 0)
                        {
                            LogManager.ErrorToast("Select one or more values for '" + streamModel.InputContractDisplayName + "'");
                            return false;
                        }
                    }
                    else
                    {
                        if (streamModel.SelectedColumnOfInterest == null)
                        {
                            LogManager.ErrorToast("Select a value for '" + streamModel.InputContractDisplayName + "'");
                            return false;
                        }
                    }
                }

                if (session.IsAuto)
                {
                    if (Model.SelectedSegmenterAlgorithm == null)
                    {
                        LogManager.ErrorToast("Select an algorithm");
                        return false;
                    }
                    SegmenterInputDao inputParameters = new SegmenterInputDao(session.InputContracts, Model.SelectedSegmenterAlgorithm);
                    session.Parameters = JsonConvert.SerializeObject(inputParameters, Formatting.None);
                    session.Preprocess = JsonConvert.SerializeObject(session.PreprocessSteps);
                    // Only new auto sessions are locked. Saving an existing session leaves its
                    // lock state unchanged.
                    if (isNewSession)
                    {
                        session.IsLocked = true;
                    }
                }

                if (isNewSession)
                {
                    var result = session.Add();
                    if (result.Success)
                    {
                        Model.ProjectSessions.Add(session);
                        SessionSelectSupport.Model.SelectedSession = session;
                        if (isSecondarySession)
                        {
                            LabelExplorerSupport.Model.SelectedSecondarySession = session;
                        }
                    }
                    else
                    {
                        result.PrintErrorToast("Could not add session");
                        return false;
                    }
                }
                else
                {
                    var result = session.Update();
                    if (!result.Success)
                    {
                        result.PrintErrorToast("Could not update session");
                        return false;
                    }

                    SegmentExplorerModel segmentExplorerModel = LabelExplorerSupport.GetSegmentExplorerModelFromSession(session);

                    // Updating a session with Custom false that already shows segments marks those
                    // segments for deletion, as the toast tells the user.
                    if (!session.Custom && segmentExplorerModel.SegmentBoxModels.Count > 0)
                    {
                        LogManager.InfoToast(session.Name + " updated. Clearing previous auto-generated segments.");
                        ClearSelectedSessionSegments(segmentExplorerModel);
                    }
                }

                SessionSelectSupport.Model.SessionListChanged();
                // The change flag is reset only after a successful add or update; the early
                // returns above leave it set.
                Model.IsChanges = false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds TransformInfoList from the preprocess steps of every project session. A step is
        /// kept when its Params has a Type and its Name is "Magnitude", and duplicates are removed
        /// by InputColumnString. The list is replaced, not merged, so transforms added only through
        /// AddTransform are dropped.
        /// </summary>
        public static void LoadPreprocessSteps()
        {
            List<TransformInfo> columnsOfInterest = new List<TransformInfo>();

            foreach (Session session in Model.ProjectSessions)
            {
                if(session.PreprocessSteps != null)
                {
                    foreach (KeyValuePair<int, PreprocessStep> pair in session.PreprocessSteps)
                    {
                        TransformStep transform = pair.Value?.Params;
                        if (transform?.Type != null && transform.Name.Equals("Magnitude"))
                        {
                            List<string> columns = transform.Inputs?.InputColumns ?? new List<string>();
                            TransformInfo transformInfo = new TransformInfo
                            {
                                Type = "Magnitude",
                                InputColumns = columns
                            };

                            if (!columnsOfInterest.Any(p => p.InputColumnString.Equals(transformInfo.InputColumnString)))
                            {
                                columnsOfInterest.Add(transformInfo);
                            }
                        }
                    }
                }
            }

            Model.TransformInfoList = columnsOfInterest;
        }

        /// <summary>
        /// Offers a magnitude transform over the given columns. If one with the same
        /// InputColumnString exists, the requesting stream simply selects it. Otherwise the
        /// transform is appended to TransformInfoList and the shared column list, and a copy is
        /// added to every stream, selected only in the requesting one.
        /// </summary>
        public static void AddTransform(List<string> columns, StreamModel streamModel)
        {
            List<TransformInfo> columnsOfInterest = Model.TransformInfoList.ToList();
            var transformInfo = new TransformInfo
            {
                Type = "Magnitude",
                InputColumns = columns
            };

            TransformInfo foundTransform = columnsOfInterest
                .FirstOrDefault(p => p.InputColumnString.Equals(transformInfo.InputColumnString));
            if (foundTransform != null)
            {
                ColumnOfInterest foundColumnOfInterest = streamModel.AvailableColumnsOfInterest
                    .FirstOrDefault(c => c.TransformInfo != null && c.TransformInfo.InputColumnString.Equals(transformInfo.InputColumnString));
                streamModel.SelectColumnOfInterest(foundColumnOfInterest);
            }
            else
            {
                columnsOfInterest.Add(transformInfo);
                Model.TransformInfoList = columnsOfInterest;
                var columnOfInterest = new ColumnOfInterest(transformInfo);
                Model.AvailableColumnsOfInterest.Add(columnOfInterest);

                // The add-new entry is moved back to the end so it stays after the newly added
                // transform.
                var addNewButton = Model.AvailableColumnsOfInterest.FirstOrDefault(c => c.IsAddNew);
                Model.AvailableColumnsOfInterest.Remove(addNewButton);
                Model.AvailableColumnsOfInterest.Add(addNewButton);

                foreach (StreamModel eachStreamModel in Model.StreamModels)
                {
                    // Each stream model gets its own Copy, so selecting the entry in one stream
                    // does not select it in another. Only streams with the requesting contract's
                    // name select it.
                    ColumnOfInterest newButton = columnOfInterest.Copy();
                    eachStreamModel.AddColumnOfInterest(newButton);
                    if (eachStreamModel.InputContractName == streamModel.InputContractName)
                    {
                        eachStreamModel.SelectColumnOfInterest(newButton);
                    }
                }

                LogManager.SuccessToast("Added transform '" + columnOfInterest.ColumnName + "'");
            }
        }

        /// <summary>
        /// Returns true when the session is unlocked or the user agrees to unlock it, and false
        /// when they decline. The prompt is built from the lock type, an extra note for auto
        /// sessions (a separate text for the python model case) and the optional error text. A lock
        /// type with no case leaves the base message empty.
        /// </summary>
        public static bool CheckSessionLocked(Session session, Enumerations.SessionLockType sessionLockType, string errorMessage = null)
        {
            if (session.IsLocked)
            {
                bool isParameterSync = false;
                string message = "";
                switch (sessionLockType)
                {
                    case Enumerations.SessionLockType.Location:
                        message = "Segment location adjustments are locked in the session '" + session.Name + "'.";
                        break;
                    case Enumerations.SessionLockType.Parameter:
                        message = "Session parameters are locked in the session '" + session.Name + "'." +
                            "\n\nThe selected model algorithm does not match the session parameters. View event log for missing or mismatched parameters.";
                        // The Parameter and Dai lock types pass true to the dialog as
                        // isParameterSync.
                        isParameterSync = true;
                        break;
                    case Enumerations.SessionLockType.Dai:
                        message = "Session parameters are locked in the session '" + session.Name + "'. View event log for missing or mismatched parameters.";
                        isParameterSync = true;
                        break;
                    case Enumerations.SessionLockType.CopySegments:
                        message = "Session '" + session.Name + "' is currently locked.";
                        break;
                    case Enumerations.SessionLockType.PythonModel:
                        message = "Session parameters are locked in the session '" + session.Name + "'.";
                        break;
                    case Enumerations.SessionLockType.LiveLabels:
                        message = "Session '" + session.Name + "' is currently locked.";
                        break;
                }
                if (session.IsAuto)
                {
                    if (sessionLockType == Enumerations.SessionLockType.PythonModel)
                    {
                        message += "\n\nThe " + Resources.AppTitle + " defaults auto-sessions to be locked which means segments can only be moved or created through the segmenter algorithm. " +
                                "\n\nPython model parameters cannot be verified to match the segmenter algorithm parameters, but you can unlock the session to use a python model with an auto-session.";
                    }
                    else
                    {
                        message += "\n\nThe " + Resources.AppTitle + " defaults auto-sessions to be locked which means segments can only be moved or created through the segmenter algorithm. " +
                                "\n\nYou can unlock the session to make manual adjustments, but this may cause unintended effects on accuracy if you use the segmenter algorithm in a model.";
                    }
                }

                if (!String.IsNullOrEmpty(errorMessage))
                {
                    message += "\n\n" + errorMessage;
                }

                message += "\n\nDo you want to unlock this session?";

                bool unlockSession = LogManager.InfoDialogResponse("Session Locked", message, isParameterSync);
                if (unlockSession)
                {
                    // Unlocking is saved at once through Update, before the caller continues with
                    // the action that was locked.
                    session.IsLocked = false;
                    session.Update();
                }
                return unlockSession;
            }

            return true;
        }

        #endregion Addition / Editing

        #endregion Methods
    }
}
