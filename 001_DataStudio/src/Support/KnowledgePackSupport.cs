/*
 * Loads, downloads, deletes and runs knowledge packs, which the app also calls models, for the
 * graph, project explorer and select window views. Pack records come from the local database and
 * are published to three static models, so location refresh and error text stay in step across
 * those views. Server operations start a job, then poll its status on a worker task behind a
 * progress dialog whose cancel handler sets a shared flag and token. Local runs load a runner for
 * a DLL or Python pack, check the session's segmenter settings, read each capture as WAV channels
 * or CSV columns, and map the returned segments to label values. A pack counts as present on disk
 * when a folder named by its Uuid exists under the models directory, which both the download and
 * the location refresh rely on.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common;
using DataStudio.Common.Exceptions;
using DataStudio.Common.Extractors;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.KnowledgePack;
using DataStudio.Models.LabelExplorer;
using DataStudio.Properties;
using DataStudio.Views.LabelExplorer;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WavValidator;
using Cursors = System.Windows.Input.Cursors;
using Capture = DataStudio.BusinessAccess.Capture;

// ReSharper disable InconsistentlySynchronizedField
// ReSharper disable InvertIf

namespace DataStudio.Support
{
    /// <summary>
    /// All members are static, so every caller shares the same three models, the same name regex
    /// and the same published pack list.
    /// </summary>
    public static class KnowledgePackSupport
    {
        #region Properties

        /// <summary>
        /// Each view gets its own model, tagged with the control source it serves, and
        /// LoadKnowledgePacks and SetError write to all three.
        /// </summary>
        public static readonly KnowledgePackModel ModelGraph = new KnowledgePackModel(ControlSource.Graph);
        public static readonly KnowledgePackModel ModelProjectExplorer = new KnowledgePackModel(ControlSource.ProjectExplorer);
        public static readonly KnowledgePackModel ModelSelectWindow = new KnowledgePackModel(ControlSource.SelectWindow);
        /// <summary>
        /// Accepts one or more ASCII letters, digits, underscores, spaces and hyphens; for example
        /// 'Gesture Model_2' passes and 'model.v2' fails on the dot.
        /// </summary>
        private static Regex ValidNameRegex = new Regex(@"^[a-zA-Z0-9_ -]+$");

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds the in-memory pack list from database entities that are not marked ToBeDeleted,
        /// publishes it to all three models and then resolves each pack's folder under directory.
        /// Returns the list it published.
        /// </summary>
        public static List<KnowledgePack> LoadKnowledgePacks(string directory)
        {
            var knowledgePacks = new List<KnowledgePack>();

            // Only load local knowledge packs
            var knowledgePackEntities = DatabaseSupport.GetKnowledgePackEntities().Where(c => c.LocalStatus != LocalStatus.ToBeDeleted).ToList();

            foreach (var knowledgePackEntity in knowledgePackEntities)
            {
                var knowledgePack = new KnowledgePack(knowledgePackEntity);
                knowledgePacks.Add(knowledgePack);
            }

            // The list is published before locations are resolved, because
            // RefreshKnowledgePackLocations walks ModelSelectWindow's list rather than the local
            // variable.
            ModelSelectWindow.KnowledgePackList = knowledgePacks;
            ModelGraph.KnowledgePackList = knowledgePacks;
            ModelProjectExplorer.KnowledgePackList = knowledgePacks;

            RefreshKnowledgePackLocations(directory);

            return knowledgePacks;
        }

        /// <summary>
        /// Sets each pack's LocalDirectoryPath to directory/&lt;Uuid&gt; when that folder exists
        /// and to null otherwise; for example a pack with Uuid 'abc' under a models folder gets
        /// '&lt;models&gt;\abc' only if that folder is present. Only packs in ModelSelectWindow's
        /// list are visited.
        /// </summary>
        public static void RefreshKnowledgePackLocations(string directory)
        {
            foreach (var knowledgePack in ModelSelectWindow.KnowledgePackList)
            {
                var path = Path.Combine(directory, knowledgePack.Uuid.ToString());
                if (Directory.Exists(path))
                {
                    knowledgePack.LocalDirectoryPath = path;
                }
                else
                {
                    knowledgePack.LocalDirectoryPath = null;
                }
            }
        }

        /// <summary>
        /// Refreshes packs without returning a task: shows a dialog, syncs packs with the server
        /// and reloads them from the database on a worker thread, then reports success or failure
        /// through SetError and a toast. The dialog closes in the finally.
        /// </summary>
        public static async void RefreshKnowledgePacks()
        {
            using (new CancellationTokenSource())
            {
                // The dialog cannot be canceled, so the refresh always runs until the sync and
                // load finish or fail.
                var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Loading models...");
                controller.SetCancelable(false);

                try
                {
                    // Sync and load run off the UI thread; the lambda catches its own exceptions
                    // so the awaited task completes normally.
                    await Task.Run(() =>
                    {
                        var isErrors = false;
                        try
                        {
                            // Sync default and user Knowledge Packs
                            DatabaseSupport.SyncKnowledgePacks();

                            // Reloading from the models directory after the sync gives newly
                            // synced packs their local paths.
                            LoadKnowledgePacks(ProjectExplorerSupport.Model.ModelsDirectory);
                        }
                        catch (SyncException error)
                        {
                            isErrors = true;
                            // A SyncException may carry the failed data-access result; when it
                            // does, that result prints the detailed error, otherwise only the
                            // message is logged. Both branches also send the exception to the
                            // server log.
                            if (error.DataAccessResult != null)
                            {
                                error.DataAccessResult.PrintError(error.Message ?? "");
                                LogManager.ServerLog(nameof(RefreshKnowledgePacks), error);
                            }
                            else
                            {
                                LogManager.Error(error.Message ?? "");
                                LogManager.ServerLog(nameof(RefreshKnowledgePacks), error);
                            }
                        }
                        catch (Exception error)
                        {
                            isErrors = true;
                            LogManager.Error(error.Message);
                            LogManager.ServerLog("Refresh Knowledge Pack Exception", error);
                        }

                        // On failure the previously published list stays in place and the same
                        // error text goes to all three models; success clears it by passing null.
                        if (isErrors)
                        {
                            SetError("Could not load Knowledge Packs. See event log for details.");
                            LogManager.ErrorToast("Could not refresh Knowledge Packs. See log for details.");
                            return;
                        }

                        SetError(null);
                        // The count comes from ModelSelectWindow's list, which LoadKnowledgePacks
                        // has just replaced.
                        LogManager.SuccessToast($"{ModelSelectWindow.KnowledgePackList.Count} models(s) Loaded");
                    });
                }
                finally
                {
                    await controller.CloseAsync();
                }
            }
        }

        public static void SetError(string errorMessage)
        {
            ModelSelectWindow.TextKnowledgePackMessage = errorMessage;
            ModelGraph.TextKnowledgePackMessage = errorMessage;
            ModelProjectExplorer.TextKnowledgePackMessage = errorMessage;
        }

        #endregion

        #region KP Action Methods

        /// <summary>
        /// Downloads, one at a time, every pack in the list whose ServerState is CloudOnly and
        /// stores each under the models directory. Returns false when cloud sync is off, when the
        /// user cancels or when any pack fails; returns true when all needed downloads succeeded,
        /// including when none were needed.
        /// </summary>
        public static async Task<bool> DownloadKnowledgePack(List<KnowledgePack> knowledgePacks)
        {
            if (!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                LogManager.ErrorToast("Enable cloud sync to download a Knowledge Pack");
                return false;
            }

            // These flags are written by the dialog's cancel handler and the worker lambda, then
            // read after the loop to choose the final toast.
            var isCanceled = false;
            var isErrors = false;
            var tokenSource = new CancellationTokenSource();

            try
            {
                var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Downloading Knowledge Packs...");
                controller.SetCancelable(true);
                // Cancel only sets the token and a flag; the worker notices them at its next poll,
                // and the outer loop then asks the server to stop.
                controller.AddCanceledEvent((sender, args) =>
                {
                    tokenSource.Cancel();
                    isCanceled = true;
                });

                // Packs already on disk are skipped. The query is deferred, so Count() and the
                // foreach below each evaluate the filter.
                var knowledgePacksToDownload = knowledgePacks.Where(k => k.ServerState == ServerState.CloudOnly);

                var progress = 0;
                var totalKnowledgePacks = knowledgePacksToDownload.Count();
                foreach (var knowledgePack in knowledgePacksToDownload)
                {
                    ++progress;
                    // Progress is divided by the total plus one, so the bar stays below full while
                    // packs are downloading; with 3 packs it shows 0.25, 0.5 and 0.75.
                    controller.SetProgress(progress / (totalKnowledgePacks + 1.0));
                    var knowledgePackDao = MainWindowSupport.Model.ConnectModel.GetKnowledgePackDao(knowledgePack);

                    var isSaved = await Task.Run(() =>
                    {
                        try
                        {
                            // Starts the server job; the status request below supplies the result
                            // that is acted on.
                            var result = knowledgePackDao.StartKnowledgePackDownload();
                            controller.SetCancelable(true);
                            controller.AddCanceledEvent((sender, args) =>
                            {
                                tokenSource.Cancel();
                                isCanceled = true;
                            });
                            result = knowledgePackDao.GetKnowledgePackDownloadStatus();
                            if (!result.Success)
                            {
                                result.PrintError("Could not get Knowledge Pack download status");
                                return false;
                            }
                            // An octet-stream response carries the pack archive itself, so it is
                            // treated as a finished task; any other response is read as a JSON
                            // status object.
                            var downloadStatusDao = result.ContentType == "application/octet-stream"
                                ? new KnowledgePackStatusDao { TaskState = CaptureUploadState.Success }
                                : JsonConvert.DeserializeObject<KnowledgePackStatusDao>(result.ResponseContent);
                            // Elapsed time is measured per pack, starting after the first status
                            // response.
                            var startTime = DateTime.Now;

                            // Polls every three seconds while the server reports Started or Sent,
                            // updating the elapsed-time message; any other state ends the loop.
                            while (downloadStatusDao.TaskState == CaptureUploadState.Started || downloadStatusDao.TaskState == CaptureUploadState.Sent)
                            {
                                // Returning true on cancel keeps the pack from being counted as an
                                // error; the outer loop then asks the server to stop the download.
                                if (tokenSource.IsCancellationRequested) { return true; }
                                Thread.Sleep(3000);
                                var timeElapsed = (int)(DateTime.Now - startTime).TotalMilliseconds;
                                // The 'n of m' wording uses the position among CloudOnly packs,
                                // while the choice between the two wordings uses the size of the
                                // whole input list.
                                if (knowledgePacks.Count > 1)
                                {
                                    controller.SetMessage($"Downloading Knowledge Pack {progress} of {totalKnowledgePacks}: '{knowledgePack.Name}'...\n\nTime elapsed: {ObjectHelper.GetTimeElapsed(timeElapsed)}");
                                }
                                else
                                {
                                    controller.SetMessage($"Downloading Knowledge Pack: '{knowledgePack.Name}'...\n\nTime elapsed: {ObjectHelper.GetTimeElapsed(timeElapsed)}");
                                }

                                result = knowledgePackDao.GetKnowledgePackDownloadStatus();

                                if (!result.Success)
                                {
                                    result.PrintError("Could not get Knowledge Pack download status");
                                    return false;
                                }
                                if (result.ContentType == "application/octet-stream")
                                {
                                    downloadStatusDao.TaskState = CaptureUploadState.Success;
                                }
                                else
                                {
                                    downloadStatusDao = JsonConvert.DeserializeObject<KnowledgePackStatusDao>(result.ResponseContent);
                                }
                            }

                            // Cancel may arrive after the last poll, so the flag is checked again
                            // before anything is written to disk.
                            if (isCanceled) { return true; }
                            bool downloadSuccess = true;

                            if (downloadStatusDao.TaskState == CaptureUploadState.Success)
                            {
                                // result holds the last response received, whose raw bytes are the
                                // archive when the server answered with octet-stream.
                                downloadSuccess = ExtractKnowledgePackDll(knowledgePack, result.RawBytes);
                            }
                            else
                            {
                                // Any final state other than Success counts as a failed build. The
                                // user may fetch the build log, which is saved as
                                // build_error_<Uuid>.txt in the models directory, sent to the
                                // server log and shown in Explorer.
                                downloadSuccess = false;
                                LogManager.Error(downloadStatusDao.TaskResult?.Trim() ?? "");
                                try
                                {
                                    var message = $"Knowledge Pack '{knowledgePackDao.Name}' failed to compile.\n\nDo you want to download the build log?";
                                    var yes = LogManager.ErrorDialogResponse("Error Downloading", message);

                                    if (yes)
                                    {
                                        var filePath = Path.Combine(ProjectExplorerSupport.Model.ModelsDirectory, $"build_error_{knowledgePackDao.Uuid}.txt");

                                        var downloadResult = knowledgePackDao.GetBuildLogs();
                                        if (!downloadResult.Success)
                                        {
                                            downloadResult.PrintError("Could not download the build log");
                                        }
                                        else
                                        {
                                            // The log is read back from the written file so its
                                            // text can be sent to the server log.
                                            var isWriteSuccessful = FileOperations.WriteToFile(filePath, downloadResult.RawBytes);
                                            if (isWriteSuccessful)
                                            {
                                                LogManager.Info($"Build log saved to '{filePath}'");

                                                var logText = File.ReadAllText(filePath);
                                                LogManager.ServerLog("KpDownloadBuildLog", logText);

                                                FileOperations.OpenInExplorer(filePath);
                                            }
                                        }
                                    }
                                }
                                catch (Exception error)
                                {
                                    // Failures while fetching or writing the build log are only
                                    // logged, so the pack is still reported as failed instead of
                                    // the worker throwing.
                                    LogManager.Error("Could not download build log: " + error.Message);
                                    LogManager.ServerLog("BuildLogDownloadFailed", error);
                                }


                                // The failed state goes to the server log whether or not the user
                                // fetched the build log.
                                LogManager.ServerLog($"DownloadKnowledgePack Failure State {downloadStatusDao.TaskState}");
                            }


                            // Usage telemetry is sent whenever polling completed, whether
                            // extraction succeeded or the build failed; a cancel, a status error
                            // or an exception returns before this point.
                            var properties = new Dictionary<string, object>
                            {
                                {"project_uuid", ProjectExplorerSupport.Model.CurrentProject?.Uuid},
                                {"knowledge_pack_uuid", knowledgePack.Uuid},
                                {"knowledge_pack_name", knowledgePack.Name},
                                {"classifier", knowledgePack.ClassifierName},
                                {"accuracy", knowledgePack.Accuracy},
                                {"is_imported", knowledgePack.IsImported},
                                {"action", LogKnowledgePackAction.Download},
                            };
                            LogManager.ServerLog(LogLevel.INFO, "knowledge_pack_usage", LogTag.None, JsonConvert.SerializeObject(properties));

                            return downloadSuccess;
                        }
                        catch (Exception error)
                        {
                            // An exception in the worker counts as one failed pack and does not
                            // end the batch.
                            LogManager.Error(error.Message);
                            LogManager.ServerLog("Download Knowledge Pack", error);
                            return false;
                        }
                    });

                    // After cancel the server job is stopped. Only a failed stop turns isSaved
                    // false, and neither case sets isErrors, so the final toast reports the
                    // cancellation.
                    if (isCanceled)
                    {
                        var result = knowledgePackDao.StopKnowledgePackDownload();
                        if (!result.Success)
                        {
                            result.PrintError("Could not cancel download");
                            isSaved = false;
                        }
                    }
                    else if (!isSaved)
                    {
                        isErrors = true;
                    }
                    else
                    {
                        // LocalDirectoryPath was set by ExtractKnowledgePackDll, since isSaved is
                        // only true here when extraction succeeded.
                        LogManager.Success("Knowledge Pack saved to: '" + knowledgePack.LocalDirectoryPath + "'");
                    }
                }

                await controller.CloseAsync();
            }
            finally
            {
                // The token source is disposed whether the loop finished or threw; exceptions
                // still reach the caller.
                tokenSource?.Dispose();
            }

            var multiple = knowledgePacks.Count > 1;

            // Cancellation takes precedence over errors when choosing the final toast.
            if (isCanceled)
            {
                LogManager.InfoToast("Download canceled");
                return false;
            }

            if (isErrors)
            {
                var packText = multiple ? "one or more Knowledge Packs" : "Knowledge Pack";
                LogManager.ErrorToast($"Could not download {packText} from the server. See event log for details");
                return false;
            }

            var packsText = multiple ? "Knowledge Packs" : "Knowledge Pack";
            LogManager.SuccessToast($"{packsText} saved");
            return true;
        }

        /// <summary>
        /// Writes the archive bytes to Temp_&lt;guid&gt;.zip, extracts it beside the zip, deletes
        /// the zip, then copies the pack DLL and its model JSON into a folder named by the pack's
        /// Uuid. LocalDirectoryPath is set only after every step succeeds, which matches the folder
        /// RefreshKnowledgePackLocations looks for.
        /// </summary>
        private static bool ExtractKnowledgePackDll(KnowledgePack knowledgePack, byte[] rawBytes)
        {
            // A new GUID per call keeps separate downloads from writing to the same temporary
            // archive.
            var path = Path.Combine(ProjectExplorerSupport.Model.ModelsDirectory, $"Temp_{Guid.NewGuid()}.zip");
            var isWriteSuccessful = FileOperations.WriteToFile(path, rawBytes);
            if (!isWriteSuccessful)
            {
                LogManager.Error("Knowledge Pack could not be saved");
                return false;
            }
            // The extraction target is the zip path without its extension, so Temp_<guid>.zip
            // extracts into a Temp_<guid> folder.
            var newPath = Path.Combine(ProjectExplorerSupport.Model.ModelsDirectory, Path.GetFileNameWithoutExtension(path));
            var isExtractSuccessful = FileOperations.ExtractToDirectory(path, newPath);
            if (!isExtractSuccessful)
            {
                LogManager.Error("Knowledge Pack could not be extracted");
                return false;
            }
            var cleanupSuccessful = FileOperations.DeleteFile(path);
            if (!cleanupSuccessful)
            {
                LogManager.Error("Could not cleanup Knowledge Pack directory");
                return false;
            }

            // The destination is <models>/<Uuid>; only the two copied files end up in it.
            var knowledgePackDllPath = Path.Combine(ProjectExplorerSupport.Model.ModelsDirectory, $"{knowledgePack.Uuid}");

            try
            {
                var isCreated = FileOperations.CreateDirectory(knowledgePackDllPath);
                if (!isCreated)
                {
                    LogManager.Error("Could not create Knowledge Pack directory");
                    return false;
                }

                // Copy dll
                var sourceDllFilePath = Path.Combine("knowledgepack", "norlerio", "lib", Resources.FileNameKnowledgePackDll);
                // The DLL must sit at this fixed relative path inside the archive; if it is
                // missing, the method returns false and LocalDirectoryPath is left unchanged.
                var sourceDllPath = Path.Combine(newPath, sourceDllFilePath);
                if (!File.Exists(sourceDllPath))
                {
                    LogManager.Error($"'{Resources.FileNameKnowledgePackDll}' was not found in Knowledge Pack download. Expected File Path: '{sourceDllFilePath}'");
                    return false;
                }

                var destDllPath = Path.Combine(knowledgePackDllPath, Resources.FileNameKnowledgePackDll);
                var isCopySuccessful = FileOperations.CopyFile(sourceDllPath, destDllPath);

                if (!isCopySuccessful)
                {
                    LogManager.Error($"Could not copy '{Resources.FileNameKnowledgePackDll}'");
                    return false;
                }

                // Copy model.json
                var modelJsonFilePath = Path.Combine("knowledgepack", Resources.FileNameKnowledgePackModelJson);
                // The model JSON is read from the archive's knowledgepack folder;
                // modelJsonFilePath is only the relative form shown in the error text.
                var sourceModelJsonPath = Path.Combine(newPath, "knowledgepack", Resources.FileNameKnowledgePackModelJson);
                if (!File.Exists(sourceModelJsonPath))
                {
                    LogManager.Error($"'{Resources.FileNameKnowledgePackModelJson}' was not found in Knowledge Pack download. Expected File Path: '{modelJsonFilePath}'");
                    return false;
                }

                var destModelJsonPath = Path.Combine(knowledgePackDllPath, Resources.FileNameKnowledgePackModelJson);
                isCopySuccessful = FileOperations.CopyFile(sourceModelJsonPath, destModelJsonPath);

                if (!isCopySuccessful)
                {
                    LogManager.Error($"Could not copy '{Resources.FileNameKnowledgePackModelJson}'");
                    return false;
                }
            }
            finally
            {
                // The extracted folder is removed on success and on every failure after the zip
                // was deleted; a failed cleanup is logged but does not change the return value.
                var isDeleted = FileOperations.DeleteDirectory(newPath);
                if (!isDeleted)
                {
                    LogManager.Error("Could not cleanup Knowledge Pack directory");
                }
            }

            knowledgePack.LocalDirectoryPath = knowledgePackDllPath;

            return true;
        }

        /// <summary>
        /// Removes only the pack's local folder and keeps its record and list entries, then clears
        /// LocalDirectoryPath so the pack reads as not on disk. Returns false with nothing changed
        /// when the folder delete fails.
        /// </summary>
        public static bool DeleteKnowledgePackFromDiskOnly(KnowledgePack knowledgePack)
        {
            var isDeleted = FileOperations.DeleteDirectory(knowledgePack.LocalDirectoryPath);

            if (!isDeleted)
            {
                LogManager.Error("Could not delete Knowledge Pack. See event log for details");
                return false;
            }

            LogManager.Success("Knowledge Pack deleted from disk - '" + knowledgePack.Name + "'");
            knowledgePack.LocalDirectoryPath = null;

            // Matching by LocalId deselects the pack even when the capture view holds a different
            // object for it.
            if (knowledgePack.LocalId == CaptureDataSupport.Model.SelectedKnowledgePack?.LocalId)
            {
                CaptureDataSupport.Model.SelectedKnowledgePack = null;
            }

            return true;
        }

        /// <summary>
        /// Removes the pack through its own Remove call, then drops it from all three models and
        /// clears any capture selection or last-run settings that refer to it by LocalId. On
        /// failure nothing local changes and the error is printed.
        /// </summary>
        public static bool DeleteKnowledgePack(KnowledgePack knowledgePack)
        {
            var result = knowledgePack.Remove();

            if (result.Success)
            {
                LogManager.Success("Knowledge Pack deleted - '" + knowledgePack.Name + "'");
                ModelSelectWindow.RemoveKnowledgePack(knowledgePack);
                ModelGraph.RemoveKnowledgePack(knowledgePack);
                ModelProjectExplorer.RemoveKnowledgePack(knowledgePack);

                if (knowledgePack.LocalId == CaptureDataSupport.Model.SelectedKnowledgePack?.LocalId)
                {
                    CaptureDataSupport.Model.SelectedKnowledgePack = null;
                }
                if (knowledgePack.LocalId == ProjectExplorerSupport.Model.LastRunModelModel?.SelectedKnowledgePack?.LocalId)
                {
                    ProjectExplorerSupport.Model.LastRunModelModel = new RunModelModel();
                }
                
                return true;
            }

            result.PrintError("Could not delete Knowledge Pack - '" + knowledgePack.Name + "'");
            return false;
        }

        /// <summary>
        /// Fetches the pack's server details on a worker thread and returns its first pipeline step
        /// of type 'segmenter'. Returns null when there is none or when the request or JSON parsing
        /// throws. The dialog is not cancelable and closes in the outer finally.
        /// </summary>
        public static async Task<RecognitionPipelineDao> LoadKnowledgePackDetails(KnowledgePack knowledgePack)
        {
            var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Loading Knowledge Pack details...");
            controller.SetCancelable(false);

            try
            {
                try
                {
                    var result = await Task.Run(() =>
                    {
                        var knowledgePackDao = MainWindowSupport.Model.ConnectModel.GetKnowledgePackDao(knowledgePack);

                        // PipelineView/PipelineDetail returns function parameters for knowledge pack
                        var dataAccessResult = knowledgePackDao.GetDetails();
                        var knowledgePackDetails = JsonConvert.DeserializeObject<KnowledgePackDetailsDao>(dataAccessResult.ResponseContent);
                        // The pipeline is searched for the literal type 'segmenter', the same
                        // match CheckAutoSessionParameters uses for local packs.
                        var segmenter = knowledgePackDetails.KnowledgePackSummary.RecogntionPipeline.FirstOrDefault(r => r.Type == "segmenter");

                        return segmenter;
                    });
                    return result;
                }
                catch (Exception error)
                {
                    LogManager.Error(error.Message);
                    LogManager.ErrorToast("Could not load Knowledge Pack details. See event log for details");
                    LogManager.ServerLog(nameof(LoadKnowledgePackDetails), error);
                    return null;
                }
            }
            finally
            {
                await controller.CloseAsync();
            }
        }

        /// <summary>
        /// Checks that a pack's segmenter matches the session's: the same algorithm, then the same
        /// value for each displayed parameter. Every mismatch found is appended to one message,
        /// which is logged only for a locked session; an unlocked session still gets false, so the
        /// caller can ask about unlocking. Any exception returns false with a toast.
        /// </summary>
        public static bool CompareSegmenterParameters(Session session, RecognitionPipelineDao recognitionPipeline)
        {
            var result = true;
            // The message starts with the general mismatch text, and specific reasons are appended
            // as they are found.
            var errorMessage = $"The Knowledge Pack segmenter does not match the segmenter in session '{session.Name}'. Unlock the session to use this Knowledge Pack with this session.";
            try
            {
                if (recognitionPipeline == null)
                {
                    errorMessage += $"\n\nKnowledge Pack segmenter is empty";
                    result = false;
                }

                var sessionSegmenter = session.SegmenterInputDao;

                // A pack segmenter without a Uuid is matched by algorithm name, one with a Uuid by
                // Uuid; for example a null Uuid with name 'Windowing' matches a session segmenter
                // named 'Windowing'.
                if (recognitionPipeline.Uuid == null && recognitionPipeline.Name != sessionSegmenter.Name)
                {
                    errorMessage += $"\n\nSegmenter algorithms do not match\nKnowledge Pack Segmenter: {recognitionPipeline.Name}\nSession Segmenter: {sessionSegmenter.Name}";
                    result = false;
                }
                else if (recognitionPipeline.Uuid != null && recognitionPipeline.Uuid != sessionSegmenter.Uuid)
                {
                    errorMessage += $"\n\nKnowledge Pack Segmenter: {recognitionPipeline.Name}\nSession Segmenter: {sessionSegmenter.Name}";
                    result = false;
                }


                // The parameter contracts come from the server's algorithm list for the session's
                // segmenter and supply each parameter's display name, type and visibility.
                var contractParameters = SessionSupport.Model.SegmenterAlgorithmsOnServer.FirstOrDefault(c => c.Uuid == sessionSegmenter.Uuid);

                if (contractParameters == null)
                {
                    errorMessage += "\n\nCould not load segmenter algorithm from the server";
                    result = false;
                }

                // Parameter errors are collected separately, so every mismatch is listed and not
                // just the first.
                var errors = "";
                var parametersMatch = true;
                // loop over KP segmenter params
                foreach (var pair in recognitionPipeline.Inputs)
                {
                    string knowledgePackInputName = pair.Key;
                    // Only pack parameters that the contract defines and displays are compared;
                    // hidden or unknown ones are skipped.
                    var contractParameterParameter = contractParameters.InputContracts.FirstOrDefault(i => i.Name == knowledgePackInputName);
                    if (contractParameterParameter == null || contractParameterParameter.NoDisplay) { continue; }

                    var sessionInput = sessionSegmenter.Inputs.FirstOrDefault(i => i.Key == knowledgePackInputName);
                    // A parameter the session segmenter does not have is skipped rather than
                    // reported.
                    if (string.IsNullOrEmpty(sessionInput.Key)) { continue; }


                    var name = contractParameterParameter.DisplayName;
                    var type = contractParameterParameter.Type;
                    var knowledgePackValue = pair.Value;
                    var sessionValue = sessionInput.Value;
                    var inputContractType = ObjectHelper.GetInputContractType(type);

                    if (inputContractType == InputContractType.List)
                    {
                        // List parameters are compared as sets in both directions, so order and
                        // repeats are ignored: {a, b} matches {b, a} and {a, a, b}, while {a, b}
                        // and {a, c} differ. A value that is not an enumerable of objects counts
                        // as an empty list.
                        var knowledgePackList = knowledgePackValue as IEnumerable<object> ?? new List<object>();
                        var sessionList = sessionValue as IEnumerable<object> ?? new List<object>();

                        if (knowledgePackList.Except(sessionList).Count() > 0 || sessionList.Except(knowledgePackList).Count() > 0)
                        {
                            errors += $"\nParameter Mismatch - '{name}'\nKnowledge Pack Value: '{knowledgePackValue}'\nSession Value: '{sessionValue}'\n";
                            parametersMatch = false;
                        }
                    }
                    else
                    {
                        // Scalar values are converted to the contract type before comparing. If
                        // both convert to null, this is only logged; a pack value that fails to
                        // convert is reported as invalid; otherwise Equals decides.
                        var kpValue = ObjectHelper.ConvertToValidType(name, type, knowledgePackValue);
                        var sessionConvertedValue = ObjectHelper.ConvertToValidType(name, type, sessionValue);

                        if (kpValue == null && sessionConvertedValue == null)
                        {
                            LogManager.ServerLog("Segmenter Comparison - NullConversion");
                        }
                        else if (kpValue == null)
                        {
                            errors += $"\nInvalid value '{knowledgePackValue}' for '{name}'. Expected '{type}'\n";
                            parametersMatch = false;
                        }
                        else if (!kpValue.Equals(sessionConvertedValue))
                        {
                            errors += $"\nParameter Mismatch - '{name}'\nKnowledge Pack Value: '{knowledgePackValue}'\nSession Value: '{sessionValue}'\n";
                            parametersMatch = false;
                        }
                    }
                }
                // The collected parameter errors are appended even when empty; the message is only
                // shown if result ends false.
                errorMessage += "\n" + errors;
                if (!parametersMatch) { result = false; }
            }
            catch (Exception error)
            {
                LogManager.Error(error.Message);
                LogManager.ErrorToast("Could not load segmenter parameters. See event log for details");
                LogManager.ServerLog("Compare Segmenter", error);
                return false;
            }

            // Only locked sessions get the log entry; both callers in this class then prompt
            // through CheckSessionLocked when the result is false.
            if (!result && session.IsLocked)
            {
                LogManager.Error(errorMessage);
            }

            return result;
        }

        /// <summary>
        /// Runs a pack on the server against the selected capture files. It validates the segmenter
        /// for auto sessions, starts the job and polls its status every two seconds behind a
        /// cancelable dialog. If results come back, it opens the save window with the mapped
        /// segments. Cancel asks the server to stop the job; an empty or failed run is reported by
        /// toast and event log.
        /// </summary>
        public static async Task RunModel(Session session, KnowledgePack knowledgePack)
        {
            // Validate segmenter parameters match
            if (session.IsAuto)
            {
                var recognitionPipeline = await LoadKnowledgePackDetails(knowledgePack);
                if (recognitionPipeline == null) { return; }

                var result = CompareSegmenterParameters(session, recognitionPipeline);
                if (!result)
                {
                    var isCurrentSessionLocked = SessionSupport.CheckSessionLocked(session, SessionLockType.Parameter);
                    // A mismatch ends the run only when CheckSessionLocked returns false; a true
                    // return lets the run go ahead.
                    if (!isCurrentSessionLocked) { return; }
                }
            }

            var captures = ProjectExplorerSupport.Model.SelectedCaptureFiles;
            // Only file names are sent to the server; the same captures list is used later to map
            // results back.
            var captureNames = captures.Select(c => c.NameWithExtension).ToList();
            // Start Assessment
            var knowledgePackDao = MainWindowSupport.Model.ConnectModel.GetKnowledgePackDao(knowledgePack);
            // The job is started synchronously on the calling thread, and a failure ends the
            // method before any dialog opens.
            var dataAccessResult = knowledgePackDao.RunModel(captureNames);

            if (!dataAccessResult.Success)
            {
                dataAccessResult.PrintErrorToast("Could not start model");
                LogManager.ServerLog("Start RunModel");
                return;
            }

            RecognizeSignalResultsDao recognizeSignalResults = null;
            var isCanceled = false;

            using (var tokenSource = new CancellationTokenSource())
            {
                var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Running model " + knowledgePackDao.Name + "...");
                controller.SetCancelable(true);
                controller.AddCanceledEvent((sender, args) =>
                {
                    tokenSource.Cancel();
                    isCanceled = true;
                });

                try
                {
                    recognizeSignalResults = await Task.Run(() =>
                    {
                        var modelStatusResults = knowledgePackDao.GetModelStatus();
                        if (!modelStatusResults.Success)
                        {
                            modelStatusResults.PrintError("Could not load model status");
                            return null;
                        }
                        // The lambda writes the captured outer variable as it polls, and its
                        // return value is assigned to it again, so after cancel or a status error
                        // the variable ends up null.
                        recognizeSignalResults = JsonConvert.DeserializeObject<RecognizeSignalResultsDao>(modelStatusResults.ResponseContent);

                        // Scheduled, Started, Success, Failure, Sent, NotRun
                        while ((string.Equals(recognizeSignalResults.Status, CaptureUploadState.Started.ToString(), StringComparison.OrdinalIgnoreCase) ||
                               string.Equals(recognizeSignalResults.Status, CaptureUploadState.Sent.ToString(), StringComparison.OrdinalIgnoreCase)))
                        {
                            // The server's progress message is shown before each wait, and cancel
                            // is checked before sleeping, so the dialog reacts within one poll.
                            controller.SetMessage("Running model " + knowledgePackDao.Name + "...\n\n" + recognizeSignalResults.Message);

                            if (tokenSource.IsCancellationRequested)
                            {
                                return null;
                            }

                            Thread.Sleep(2000);
                            modelStatusResults = knowledgePackDao.GetModelStatus();
                            if (!modelStatusResults.Success)
                            {
                                modelStatusResults.PrintError("Could not load model status");
                                return null;
                            }
                            recognizeSignalResults = JsonConvert.DeserializeObject<RecognizeSignalResultsDao>(modelStatusResults.ResponseContent);
                        }

                        return recognizeSignalResults;
                    });
                }
                finally
                {
                    await controller.CloseAsync();
                }
            }

            // The stop request is sent after the dialog has closed, outside the worker.
            if (isCanceled)
            {
                var stopResult = knowledgePackDao.StopModel();

                if (!stopResult.Success)
                {
                    stopResult.PrintErrorToast("There was an error stopping the model on the server");
                }
            }

            if (isCanceled)
            {
                LogManager.InfoToast("Run model canceled");
                return;
            }

            // Any non-empty result list is used regardless of the final status.
            if (recognizeSignalResults?.Results != null && recognizeSignalResults.Results.Count > 0)
            {
                LogManager.SuccessToast($"{recognizeSignalResults.Results.Count} segments found");

                // Map capture results
                var segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
                // Results are mapped using the captures and session that started the run, together
                // with the project's segment label values.
                var results = RecognizeSignalResultSupport.MapRecognizeResults(captures, session, segmentLabelValues, recognizeSignalResults.Results);
                await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SaveKnowledgePackResultsWindow(session, results, knowledgePack));
            }
            else
            {
                // Scheduled, Started, Success, Failure, Sent, NotRun
                if (!string.IsNullOrEmpty(recognizeSignalResults?.Status))
                {
                    // Status text is compared case-insensitively with the enum names, as in the
                    // polling loop.
                    if (recognizeSignalResults.Status.Equals(CaptureUploadState.Failure.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        LogManager.Error(recognizeSignalResults.Message?.Trim() ?? "");
                        LogManager.ErrorToast("Could not load Knowledge Pack results from the server. See event log for details");
                        LogManager.ServerLog("RunModel Failure");
                        return;
                    }
                }

                // Reached for a null response, a status other than Failure, or a finished run with
                // no segments.
                if (recognizeSignalResults?.Results == null || recognizeSignalResults.Results.Count == 0)
                {
                    // Log any server-side warning messages (e.g. segmentation failures) as INFO
                    var serverMessage = recognizeSignalResults?.Message?.Trim();
                    if (!string.IsNullOrEmpty(serverMessage))
                    {
                        LogManager.Info(serverMessage);
                        LogManager.ServerLog("RunModel Empty");
                    }

                    LogManager.InfoToast("No segments found");
                }
            }
        }

        /// <summary>
        /// Decodes a WAV file into one float list per channel, keyed
        /// '&lt;ColumnChannel&gt;_&lt;index&gt;'; a stereo file gives keys ending _0 and _1.
        /// Returns null after logging when decoding reports an error, the audio is not 16-bit, or
        /// reading throws. A file with zero channels gives an empty dictionary rather than null.
        /// </summary>
        private static Dictionary<string, List<float>> LoadAudioData(string filePath)
        {
            var fileName = Path.GetFileName(filePath);
            var results = new Dictionary<string, List<float>>();

            try
            {
                // The StreamReader is used only for its underlying stream, which is closed when
                // the reader is disposed.
                using (var inputFile = new StreamReader(filePath))
                {
                    var reader = new WavReader();
                    var waveAudio = reader.Decode(inputFile.BaseStream);

                    if (!string.IsNullOrEmpty(waveAudio.ErrorMessage))
                    {
                        LogManager.Error($"Could not open '{fileName}'");
                        LogManager.Error(waveAudio.ErrorMessage);
                        return null;
                    }

                    var numChannels = waveAudio.Channels;

                    if (numChannels > 0)
                    {

                        // The bit-depth check only runs when at least one channel exists.
                        if (waveAudio.BitsPerSample != 16)
                        {
                            LogManager.Error($"The data in the WAV file '{fileName}' is not 16 bit. Only 16 bit audio data is supported.");
                            return null;
                        }
                        for (int i = 0; i < numChannels; i++)
                        {
                            var channel = waveAudio.ChannelData(i);
                            var channelValues = new List<float>();

                            foreach (var value in channel)
                            {
                                channelValues.Add(value);
                            }
                            results.Add($"{Resources.ColumnChannel}_{i}", channelValues);
                        }
                    }

                    return results;
                }
            }
            catch (OutOfMemoryException)
            {
                LogManager.Error($"Out of memory exception opening '{fileName}'");
                return null;
            }
            catch (Exception error)
            {
                LogManager.Error(error.Message);
                LogManager.Error($"Could not open '{fileName}'");
                LogManager.ServerLog("LoadAudioData", error);
                return null;
            }
        }

        /// <summary>
        /// Reads a CSV capture into one float list per header column, leaving out the server-time
        /// column. The first line is taken as the header and removed before parsing. Returns null
        /// when the file has no lines, when a row's column count differs from the header's, or when
        /// a value cannot be converted to float.
        /// </summary>
        private static Dictionary<string, List<float>> LoadCsvData(string filePath)
        {
            var lines = CSVSensorExtractor.ReadFile(filePath, false);

            if (lines.Count == 0)
            {
                return null;
            }

            var results = new Dictionary<string, List<float>>();
            var serverTimeColumnIndex = -1;
            var headerColumns = CSVSensorExtractor.GetHeaders(lines);
            foreach (var header in headerColumns)
            {
                if (header == Resources.ServerTimeColumn)
                {
                    // IndexOf finds the first column with this name, and that position is skipped
                    // in every row.
                    serverTimeColumnIndex = headerColumns.IndexOf(header);
                }
                else
                {
                    results[header] = new List<float>();
                }
            }

            lines.RemoveAt(0);
            // rowNum counts data rows from 0, so the first row after the header is reported as row
            // 0.
            var rowNum = 0;
            foreach (var line in lines)
            {
                var columns = line.Split(CSVSensorExtractor.CsvSeparators);
                if (headerColumns.Count() != columns.Count())
                {
                    LogManager.Error("Parsing data: '" + line + "'");
                    LogManager.Error("Number of columns do not match number of header columns");
                    LogManager.Error($"File has invalid data in row {rowNum}");
                    return null;
                }

                try
                {
                    for (int i = 0; i < columns.Count(); i++)
                    {
                        if (i == serverTimeColumnIndex) continue;
                        var column = headerColumns[i];
                        // Convert.ToSingle parses using the current culture, so the decimal
                        // separator follows the machine's locale.
                        var value = Convert.ToSingle(columns[i]);
                        results[column].Add(value);
                    }
                }
                catch (FormatException)
                {
                    LogManager.Error("Parsing data: '" + line + "'");
                    LogManager.Error($"File has invalid data in row {rowNum}");
                    LogManager.Error("Sensor data values are expected to be Int16");
                    return null;
                }
                catch (OverflowException)
                {
                    LogManager.Error("Parsing data: '" + line + "'");
                    LogManager.Error($"File has invalid data in row {rowNum}");
                    LogManager.Error("Sensor data values are expected to be Int16");
                    return null;
                }
                rowNum++;
            }

            return results;
        }

        /// <summary>
        /// Runs a pack locally on the given captures and returns their segments mapped to label
        /// values. Returns null when the pack is not ready, the runner cannot load, the session
        /// check is declined or the runner fails. A new runner is created per call and disposed in
        /// the finally, where the wait cursor is also reset.
        /// </summary>
        public static List<CaptureLabelValue> RunLocalModel(Session session, KnowledgePack knowledgePack, List<Capture> captures)
        {
            var checkSuccessful = CaptureDataSupport.CheckKnowledgePackReady(knowledgePack);
            if (!checkSuccessful) { return null; }

            // Create a new instance of knowledgePackRunner and let the last one go out of scope
            ModelRunnerInterface knowledgePackRunner = LoadKnowledgePackRunner(knowledgePack);
            if (knowledgePackRunner == null) { return null; }

            // DLL packs compare their bundled segmenter with an auto session; Python packs ask
            // about the session lock instead, with the lock type depending on whether the session
            // is auto.
            if (knowledgePack.ModuleType == ModuleType.Dll)
            {
                // Validate segmenter parameters match
                var doParametersMatch = CheckAutoSessionParameters(session, knowledgePackRunner);
                if (!doParametersMatch) return null;
            }
            else
            {
                if (session.IsAuto)
                {
                    var check = SessionSupport.CheckSessionLocked(session, SessionLockType.PythonModel);
                    if (!check) { return null; }
                }
                else
                {
                    var check = SessionSupport.CheckSessionLocked(session, SessionLockType.Location);
                    if (!check) { return null; }
                }
            }

            // The wait cursor is set before the synchronous run and reset in the finally whatever
            // the outcome.
            MainWindowSupport.SetCursor(Cursors.Wait);
            try
            {
                var startTime = DateTime.Now;

                // Run knowledge pack on each file
                var recognizeSegments = RunKnowledgePack(knowledgePackRunner, captures);
                if (recognizeSegments == null) return null;

                var elapsed = DateTime.Now - startTime;
                var elapsedSeconds = elapsed.TotalSeconds;
                // Telemetry records the file and result counts and the run time in seconds,
                // measured around RunKnowledgePack only.
                var properties = new Dictionary<string, object>
                {
                    {"project_uuid", ProjectExplorerSupport.Model.CurrentProject?.Uuid},
                    {"knowledge_pack_uuid", knowledgePack.Uuid},
                    {"knowledge_pack_name", knowledgePack.Name},
                    {"classifier", knowledgePack.ClassifierName},
                    {"accuracy", knowledgePack.Accuracy},
                    {"total_files", captures.Count()},
                    {"total_results", recognizeSegments.Count()},
                    {"is_imported", knowledgePack.IsImported},
                    {"module_type", knowledgePack.ModuleType},
                    {"runtime", elapsedSeconds},
                };
                LogManager.ServerLog(LogLevel.INFO, "run_knowledge_pack", LogTag.None, JsonConvert.SerializeObject(properties));

                var segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
                var results = RecognizeSignalResultSupport.MapRecognizeResults(captures, session, segmentLabelValues, recognizeSegments);

                return results;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The runner is disposed here because a fresh one is created for each run.
                knowledgePackRunner.Dispose();
                MainWindowSupport.SetCursor(null);
            }
        }

        /// <summary>
        /// Reads the project explorer toggle for class-probability output on each call, so a change
        /// applies to the next run.
        /// </summary>
        public static bool GetClassProbability()
        {
            return ProjectExplorerSupport.Model.IsPrintClassProbabilityEnabled;
        }

        /// <summary>
        /// Reads the project explorer toggle for feature-vector output on each call, so a change
        /// applies to the next run.
        /// </summary>
        public static bool GetFeatureVector()
        {
            return ProjectExplorerSupport.Model.IsPrintFeatureVectorEnabled;
        }

        /// <summary>
        /// Feeds each capture to the runner and gathers its segments, skipping files that fail to
        /// load or lack the model's sensor columns. Returns null as soon as the runner returns null
        /// for any file, discarding results already gathered. Otherwise returns all kept segments,
        /// which may be an empty list.
        /// </summary>
        private static List<RecognizeSignalSegmentDao> RunKnowledgePack(ModelRunnerInterface modelRunner, List<Capture> captures)
        {
            #region Get Offline Knowledge Pack results 

            var isErrors = false;
            var recognizeSegments = new List<RecognizeSignalSegmentDao>();

            foreach (var capture in captures)
            {
                LogManager.Info($"Running '{capture.NameWithExtension}'...");

                var columnValues = new Dictionary<string, List<float>>();

                try
                {
                    // The file type is chosen by extension alone: WAV files go to LoadAudioData
                    // and everything else is parsed as CSV.
                    if (Path.GetExtension(capture.NameWithExtension).Equals(Resources.ExtensionWav, StringComparison.OrdinalIgnoreCase))
                    {
                        columnValues = LoadAudioData(capture.LocalFilePath);
                    }
                    else
                    {
                        columnValues = LoadCsvData(capture.LocalFilePath);
                    }
                }
                catch (Exception error)
                {
                    LogManager.Error(error.Message);
                    LogManager.ErrorToast("Could not load file data. See event log for details");
                    LogManager.ServerLog(nameof(RunLocalModel), error);
                    continue;
                }

                // A null from either loader means the errors were already logged; the file is
                // skipped and the next one runs.
                if (columnValues == null)
                {
                    LogManager.ErrorToast("Could not load file data. See event log for details");
                    continue;
                }
                if (modelRunner.KnowledgePack.ModuleType == ModuleType.Dll)
                {
                    // For DLL packs the required columns come from the first model description in
                    // the pack's model JSON; CSV headers or WAV channel keys must supply them.
                    var sensorsColumns = modelRunner.LocalModelDto.ModelDescriptions.First().SensorsColumns;
                    var hasColumns = InputContractHelper.HasSensorColumns(sensorsColumns, columnValues);

                    if (!hasColumns)
                    {
                        LogManager.ErrorToast("File doesn't have sensor columns needed by model. See event log for details");
                        continue;
                    }
                }

                // Offline runs pass 0 and 1 where the live path passes the device sequence number
                // and the running classification index, and the last argument is true here but
                // false for live data.
                var recognizeCaptureSegments = modelRunner.RecognizeCapture(capture.NameWithExtension, 0, 1, columnValues, GetClassProbability(), GetFeatureVector(), true);

                if (recognizeCaptureSegments == null)
                {
                    return null;
                }

                var hasInvalidResults = false;
                // remove segments outside file sample length
                var maxSampleValue = (capture.NumberSamples ?? 1) - 1;
                // A copy is iterated so that segments can be removed from the original list.
                foreach (var segment in recognizeCaptureSegments.ToList())
                {
                    var validResult = SessionSupport.CheckInvalidResult(0, maxSampleValue, segment.SegmentStart, segment.SegmentEnd);
                    if (validResult == false)
                    {
                        recognizeCaptureSegments.Remove(segment);
                        hasInvalidResults = true;
                        isErrors = true;
                    }
                }

                if (hasInvalidResults)
                {
                    // Names the file that had rejected segments; the summary toast is shown once,
                    // after all files.
                    LogManager.Error($"File '{capture.NameWithExtension}'");
                }

                recognizeSegments.AddRange(recognizeCaptureSegments);
            }

            #endregion

            if (isErrors)
            {
                LogManager.ErrorToast("One or more results were invalid. See event log for details");
            }

            return recognizeSegments;
        }

        /// <summary>
        /// Reads and validates a local pack's model JSON. There must be at least one model
        /// description, the first must list sensor columns, and every description must have a
        /// non-empty class map, whose values are trimmed in place. Returns null after logging on
        /// any missing part or parse error.
        /// </summary>
        public static LocalModelDto ParseModelJson(string filePath)
        {
            try
            {
                var json = File.ReadAllText(filePath);
                var localModelDto = JsonConvert.DeserializeObject<LocalModelDto>(json);

                if (localModelDto.ModelDescriptions == null || localModelDto.ModelDescriptions.Count == 0)
                {
                    LogManager.Error($"'{Resources.FileNameKnowledgePackModelJson}' is missing 'ModelDescriptions' property");
                    return null;
                }

                var sensorsColumns = localModelDto.ModelDescriptions.First().SensorsColumns;
                if (sensorsColumns == null || sensorsColumns.Count == 0)
                {
                    LogManager.Error($"'{Resources.FileNameKnowledgePackModelJson}' is missing 'sensors_columns' property");
                    return null;
                }

                foreach (var model in localModelDto.ModelDescriptions)
                {
                    if (model.ClassMap == null || model.ClassMap.Count == 0)
                    {
                        LogManager.Error($"'{Resources.FileNameKnowledgePackModelJson}' is missing 'ClassMaps' property");
                        return null;
                    }

                    // The keys are copied to a list because class-map entries are reassigned
                    // inside the loop.
                    var keys = model.ClassMap.Keys.ToList();
                    foreach (var key in keys)
                    {
                        // Trims each class name, so ' Walk ' becomes 'Walk'; null names stay null.
                        model.ClassMap[key] = model.ClassMap[key]?.Trim();
                    }

                }
                return localModelDto;
            }
            catch (JsonReaderException error)
            {
                LogManager.Error($"'{Resources.FileNameKnowledgePackModelJson}' could not be parsed. Check that the JSON properties are formatted correctly in the file");
                ObjectHelper.PrintJsonPropertyDetails(error);
            }
            catch (JsonSerializationException error)
            {
                LogManager.Error($"'{Resources.FileNameKnowledgePackModelJson}' could not be parsed. Check that the JSON properties are formatted correctly in the file");
                ObjectHelper.PrintJsonPropertyDetails(error);
            }
            catch (Exception error)
            {
                LogManager.Error($"'{Resources.FileNameKnowledgePackModelJson}' file could not be parsed. " + error.Message);
            }

            return null;
        }

        /// <summary>
        /// Classifies one batch of live sensor samples with the runner held by CaptureDataSupport.
        /// Returns the segments found, or null for empty input, no runner, missing columns or a
        /// runner failure. Each call advances ModelClassificationIndex by the number of segments
        /// returned, so numbering continues across batches.
        /// </summary>
        public static List<RecognizeSignalSegmentDao> RunLocalModelOnLiveData(Dictionary<string, object> sensorData)
        {
            // Empty input gives null rather than an empty list.
            if (sensorData.Count == 0) return null;

            var knowledgePackRunner = CaptureDataSupport.KnowledgePackRunner;
            if (knowledgePackRunner == null) return null;

            // Feature vectors and class probabilities are requested only when the toggle is on and
            // the runner reports support for them.
            var featureVector = GetFeatureVector() && knowledgePackRunner.HasFeatureVectorApi;
            var classProbability = GetClassProbability() && knowledgePackRunner.HasTensorOutput;

            var knowledgePackLocalModelDto = knowledgePackRunner.LocalModelDto;
            var sensorsColumns = knowledgePackLocalModelDto.ModelDescriptions.First().SensorsColumns;

            var channel = 0;
            var columnValues = new Dictionary<string, List<short>>();
            foreach (var pair in sensorData)
            {
                // The microphone stream is renamed '<ColumnChannel>_0', the same key LoadAudioData
                // gives a WAV file's first channel. Dictionary keys are unique, so at most one
                // entry is renamed and channel stays at 0 for it.
                if (pair.Key == Resources.ColumnMicrophone)
                {
                    columnValues.Add($"{Resources.ColumnChannel}_{channel}", (List<short>)pair.Value);
                    channel++;
                }
                else
                {
                    // Every value must be a List<short>; any other type throws
                    // InvalidCastException at this cast.
                    columnValues.Add(pair.Key, (List<short>)pair.Value);
                }
            }

            // The sensor-column check runs only while IsColumnsValidCheck is false. A pass sets
            // the flag, so later batches skip the check; a failure disconnects the pack on the UI
            // thread and returns null.
            if (!CaptureDataSupport.Model.IsColumnsValidCheck)
            {
                var hasColumns = InputContractHelper.HasSensorColumns(sensorsColumns, columnValues);
                if (!hasColumns)
                {
                    ObjectHelper.ThreadInvoke(() =>
                    {
                        // RunLocalModelOnLiveData is run on background thread
                        CaptureDataSupport.DisconnectFromKnowledgePack();
                    });

                    return null;
                }

                CaptureDataSupport.Model.IsColumnsValidCheck = true;
            }

            // The device formatter's current sequence number and the running classification index
            // are passed with each batch.
            var sequenceNum = CaptureDataSupport.Model.SelectedDeviceModel.DataFormatter.SequenceNum;

            var startSample = CaptureDataSupport.Model.ModelClassificationIndex;
            // The class-probability and feature-vector flags are passed in the same order as
            // RunKnowledgePack, using the API-gated values computed above.
            var recognizeSegments = knowledgePackRunner.RecognizeCapture(CaptureDataSupport.Model.FileNamePreview, sequenceNum, startSample, columnValues, classProbability, featureVector, false);
            if (recognizeSegments == null) return null;
            // For example, an index of 10 with 3 segments returned becomes 13.
            CaptureDataSupport.Model.ModelClassificationIndex = CaptureDataSupport.Model.ModelClassificationIndex + recognizeSegments.Count();

            return recognizeSegments;
        }

        /// <summary>
        /// Creates a runner for a DLL or Python pack and initializes it. Returns null when the
        /// module type is neither, when Initialize returns false, or when creation or
        /// initialization throws; only the throwing case shows an error dialog. Unlike
        /// LoadModelRunner, an unsupported type returns null without a dialog.
        /// </summary>
        public static ModelRunnerInterface LoadKnowledgePackRunner(KnowledgePack knowledgePack)
        {
            ModelRunnerInterface modelRunner = null;
            var isInitialized = false;

            try
            {
                if (knowledgePack.ModuleType == ModuleType.Dll)
                {
                    modelRunner = new KnowledgePackRunner(knowledgePack);
                }
                else if (knowledgePack.ModuleType == ModuleType.Python)
                {
                    modelRunner = new KnowledgePackPythonRunner(knowledgePack);
                }

                if (modelRunner != null)
                {
                    // Initialize is only called for a recognized module type; otherwise
                    // modelRunner stays null and isInitialized stays false, so null is returned
                    // below.
                    isInitialized = modelRunner.Initialize();
                }
            }
            catch (Exception error)
            {
                LogManager.ServerLog("Model Runner Initialization", error);
                LogManager.ErrorDialog("Model Initialization", error.Message);
                return null;
            }

            if (!isInitialized)
            {
                return null;
            }

            LogManager.Info($"Connecting to model '{knowledgePack.Name}' - '{knowledgePack.Uuid}'");

            return modelRunner;
        }

        /// <summary>
        /// Compares the segmenter stored in the pack's model JSON with an auto session's segmenter;
        /// non-auto and null sessions pass. A mismatch passes only when CheckSessionLocked returns
        /// true.
        /// </summary>
        public static bool CheckAutoSessionParameters(Session session, ModelRunnerInterface knowledgePackRunner)
        {
            // Validate segmenter parameters match
            if (session?.IsAuto == true)
            {
                // The pack segmenter is the first summary step of type 'segmenter' in the first
                // model description.
                var recognitionPipeline = knowledgePackRunner.LocalModelDto?.ModelDescriptions?.FirstOrDefault()?.KnowledgePackSummary?.FirstOrDefault(c => c.Type == "segmenter");
                var result = CompareSegmenterParameters(session, recognitionPipeline);
                if (!result)
                {
                    var isCurrentSessionLocked = SessionSupport.CheckSessionLocked(session, SessionLockType.Parameter);
                    if (!isCurrentSessionLocked) { return false; }
                }
            }

            return true;
        }

        /// <summary>
        /// Selects the pack in the capture view and saves its LocalId as the project's last-used
        /// pack. CurrentProject must be set, and the pack must be non-null because its LocalId is
        /// read back.
        /// </summary>
        public static void SetKnowledgePackSettings(KnowledgePack knowledgePack)
        {
            // Capture window
            CaptureDataSupport.Model.SelectedKnowledgePack = knowledgePack;
            ProjectExplorerSupport.Model.CurrentProject.Settings.LastKnowledgePackId = CaptureDataSupport.Model.SelectedKnowledgePack.LocalId;
            SettingsSupport.SaveProjectSettings();
        }

        /// <summary>
        /// Validates a new or changed name: it is trimmed, must not be empty, may contain only
        /// allowed characters and must not be used by another pack. The comparison is exact and
        /// case-sensitive, so 'Model' and 'model' can coexist. Each failure shows a dialog and
        /// returns false.
        /// </summary>
        public static bool RunValidationName(KnowledgePack knowledgePack, string name)
        {
            // The pack being validated is excluded by Uuid, so keeping its current name passes;
            // other packs come from the list that LoadKnowledgePacks publishes.
            var knowledgePackList = ModelSelectWindow.KnowledgePackList.Where(k => k.Uuid != knowledgePack?.Uuid).ToList();

            var knowledgePackName = name?.Trim();

            if (string.IsNullOrEmpty(knowledgePackName))
            {
                LogManager.ErrorDialog("Name cannot be empty");
                return false;
            }

            if (!ValidNameRegex.IsMatch(knowledgePackName))
            {
                LogManager.ErrorDialog("Invalid characters in name");
                return false;
            }

            var kpNameExists = knowledgePackList.Any(k => k.Name == knowledgePackName);

            if (kpNameExists)
            {
                LogManager.ErrorDialog($"A model named '{knowledgePackName}' already exists");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the model-build page for the current project in the browser after a Yes/No prompt;
        /// a project without a cloud Uuid only gets a toast.
        /// </summary>
        public static void OpenAnalayticsStudioBuildModel()
        {
            var uuid = ProjectExplorerSupport.Model.CurrentProject?.Uuid;
            if (uuid == null)
            {
                LogManager.InfoToast("Current project has not been connected to the cloud");
                return;
            }
            var message = "This will open the Analyics Studio in a new browser window.\n\nDo you want to continue?";
            var result = MessageBox.Show(message, "Analytics Studio", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (result == MessageBoxResult.Yes)
            {
                var analyticsStudioHost = Resources.UrlAnalyticsStudio;
                var url = $"https://{analyticsStudioHost}/model-build/{uuid}/select/";
                HyperLinkHelper.OpenHyperlink(url);
            }
        }

        /// <summary>
        /// Creates and initializes a runner the same way as LoadKnowledgePackRunner, but an
        /// unsupported module type shows a dialog. Returns null on any failure; the caller owns the
        /// returned runner.
        /// </summary>
        public static ModelRunnerInterface LoadModelRunner(KnowledgePack knowledgePack)
        {
            var isInitialized = false;
            ModelRunnerInterface modelRunner;
            try
            {
                if (knowledgePack.ModuleType == ModuleType.Dll)
                {
                    modelRunner = new KnowledgePackRunner(knowledgePack);
                    isInitialized = modelRunner.Initialize();
                }
                else if (knowledgePack.ModuleType == ModuleType.Python)
                {
                    modelRunner = new KnowledgePackPythonRunner(knowledgePack);
                    isInitialized = modelRunner.Initialize();
                }
                else
                {
                    LogManager.ErrorDialog("Model Extension", "Model extension not supported");
                    return null;
                }
            }
            catch (Exception error)
            {
                LogManager.ErrorDialog("Model Initialization", error.Message);
                LogManager.ServerLog("Model Runner Initialization", error);
                return null;
            }

            // modelRunner is always assigned when this check is reached, so the outcome depends on
            // Initialize.
            if (!isInitialized || modelRunner == null)
            {
                return null;
            }

            LogManager.Info($"Connecting to model '{knowledgePack.Name}' - '{knowledgePack.Uuid}'");

            return modelRunner;
        }

        #endregion
    }

}
