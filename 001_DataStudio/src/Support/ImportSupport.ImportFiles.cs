/*
 * Runs a two-phase import on a background task while a cancelable progress dialog is shown. The
 * first phase updates captures already in the project from ImportModel.FilesToBeUpdated (segments,
 * metadata, video info). The second adds ImportModel.FilesToBeAdded and then applies paired
 * metadata, metadata and segments to them. Local flags captured by the lambda carry the outcome
 * back to the code after the await, which rebinds views, reloads any capture open in the label
 * explorer, closes the dialog and shows one toast. Cancellation is cooperative: the dialog's
 * cancel event sets the token, which is checked only before the update work and before each added
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.DataAccess.Local;
using DataStudio.Models.Import;
using DataStudio.Properties;
using MahApps.Metro.Controls.Dialogs;
using NAudio.Wave;
using Newtonsoft.Json;

namespace DataStudio.Support
{
    public partial class ImportSupport
    {
        public static async Task ImportFiles()
        {
            // Disposed in the finally block once the whole import, including the post-task
            // refreshes, has finished or thrown.
            CancellationTokenSource tokenSource = new CancellationTokenSource();

            try
            {
                CustomDialogController controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Starting import...");
                // Pressing cancel only requests cancellation; work already in progress for a file
                // completes before the token is next checked.
                controller.SetCancelable(true);
                controller.AddCanceledEvent((s, args) =>
                {
                    tokenSource.Cancel();
                });

                await Task.Delay(500);

                // These flags are written inside the Task.Run lambda and read only after it is
                // awaited, so the toast choice at the end sees the final values.
                bool reloadMetadata = false;
                bool isErrors = false;
                bool isCanceled = false;
                bool hasDroppedPackets = false;

                DateTime startTimeImport = DateTime.Now;

                // All update and add work runs on a thread-pool thread; the dialog controller is
                // called from there to report messages and progress.
                await Task.Run(async () =>
                {
                    #region Update files

                    try
                    {
                        if (ImportModel.FilesToBeUpdated.Count > 0)
                        {
                            // Left outer join on the lowercased file name without extension, so
                            // "Run01.dai" pairs with a capture whose NameNoExtension is "run01"; a
                            // file with no match yields a row with a null capture, and a name
                            // shared by two captures yields two rows.
                            var capturesToUpdateCheck = from fileToUpdate in ImportModel.FilesToBeUpdated
                                                        join capture in ProjectExplorerSupport.Model.CaptureFileInfos
                                                        on Path.GetFileNameWithoutExtension(fileToUpdate.FileName).ToLower() equals capture.NameNoExtension.ToLower() into c
                                                        from capture in c.DefaultIfEmpty()
                                                        select new { fileToUpdate, capture };

                            // Unmatched files are logged and flagged but do not stop the other
                            // files from being updated.
                            foreach (var c in capturesToUpdateCheck.Where(c => c.capture == null))
                            {
                                LogManager.Error($"File '{c.fileToUpdate.FileName}' could not be found in the current project. Skipping import for this file");
                                isErrors = true;
                            }

                            // This query is deferred, so the join is re-run each time it is
                            // enumerated below (ToList, the length loop, the video filter and the
                            // sync list).
                            var capturesToUpdate = capturesToUpdateCheck.Where(c => c.capture != null);

                            //check for cancel
                            if (tokenSource.IsCancellationRequested)
                            {
                                isCanceled = true;
                                // Returning here leaves the whole lambda, so the add phase is
                                // skipped as well as the remaining update steps.
                                return;
                            }

                            List<ImportFile> importFilesToUpdate = capturesToUpdate.Select(c => c.fileToUpdate).ToList();

                            if (ImportModel.ImportSegments) // import segments
                            {
                                controller.SetMessage("Loading capture information...");

                                // Lengths are fetched for every matched pair before UpdateSegments
                                // runs on the list of import files.
                                foreach (var c in capturesToUpdate)
                                    await GetFileLength(c.capture, c.fileToUpdate);

                                // A false result only marks the import as having errors; metadata
                                // and video updates still run.
                                bool success = UpdateSegments(importFilesToUpdate, controller);
                                if (!success)
                                    isErrors = true;
                            }

                            if (ImportModel.ImportMetadata) // import metadata
                            {
                                bool success = UpdateMetadata(importFilesToUpdate, controller);

                                if (!success)
                                    isErrors = true;
                            }

                            if (ImportModel.ImportVideoInformation) // import video information
                            {
                                controller.SetMessage("Loading video data...");
                                List<Capture> capturesToUpdateVideos = new List<Capture>();

                                // Only files carrying a non-empty Videos list take part in the
                                // video update.
                                var capturesWithVideo = capturesToUpdate.Where(c => c.fileToUpdate.Videos != null && c.fileToUpdate.Videos.Count > 0).ToList();

                                if (capturesWithVideo.Count > 0)
                                {
                                    foreach (var v in capturesWithVideo)
                                    {
                                        // A capture whose video paths fail to process is left out
                                        // of the batch update, while the others continue.
                                        bool success = ProcessVideoPaths(v.fileToUpdate, v.capture);

                                        if (!success)
                                            isErrors = true;
                                        else
                                            capturesToUpdateVideos.Add(v.capture);
                                    }

                                    controller.SetMessage("Updating video data...");

                                    // One batch call for all captures that passed; it still runs,
                                    // with an empty list, if every capture failed
                                    // ProcessVideoPaths.
                                    DataAccessResults results = ProjectExplorerSupport.Model.CurrentProject.UpdateCaptureVideos(capturesToUpdateVideos);

                                    if (!results.Success)
                                    {
                                        results.PrintError($"{Resources.LogTagImport} Could not update video information");
                                        isErrors = true;
                                    }
                                }
                            }

                            controller.SetMessage("Cleaning up...");
                            var capturesToSync = capturesToUpdate.Select(c => c.capture).ToList();

                            if (capturesToSync.Count > 0)
                            {
                                // Blocks the background thread for half a second before refreshing
                                // the last-modified state of the matched captures.
                                Thread.Sleep(500);
                                MainWindowSupport.Model.ConnectModel.RefreshLastModified(capturesToSync);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Covers the whole update phase; after logging, execution continues into
                        // the add phase.
                        isErrors = true;
                        LogManager.Error($"Could not update DAI files");
                        LogManager.Error(e.Message);
                        LogManager.ServerLog("Import FilesToBeUpdated");
                    }

                    #endregion Update files

                    #region Add files

                    try
                    {
                        // progress counts files started, and dividing by totalFiles + 1 keeps the
                        // bar below full during the loop: with 3 files it shows 0.25, 0.5 and
                        // 0.75.
                        int progress = 0;

                        int totalFiles = ImportModel.FilesToBeAdded.Count();
                        List<Capture> capturesToSync = new List<Capture>();

                        foreach (var importFile in ImportModel.FilesToBeAdded)
                        {
                            try
                            {
                                //check token before import
                                if (tokenSource.IsCancellationRequested)
                                {
                                    isCanceled = true;
                                    // Breaking stops adding the remaining files, but the metadata
                                    // and segment steps below still run over the full
                                    // FilesToBeAdded list.
                                    break;
                                }

                                //update progress
                                progress++;
                                controller.SetProgress(progress / (totalFiles + 1.0));
                                controller.SetMessage($"Copying {importFile.FileName}...");

                                // The result reports errors separately from the capture, so a file
                                // can both flag an error and return a capture.
                                var result = await AddImportFile(importFile);

                                if (result.IsErrors)
                                    isErrors = true;

                                // Only files that produced a capture get their length loaded, are
                                // queued for the last-modified refresh, and are checked for
                                // dropped packets.
                                if (result.Capture != null)
                                {
                                    await GetFileLength(result.Capture, importFile);

                                    capturesToSync.Add(result.Capture);

                                    if (result.Capture.HasDroppedPackets)
                                        hasDroppedPackets = true;
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure on one file is logged and the loop moves on to the
                                // next file.
                                isErrors = true;
                                LogManager.Error($"Could not import file {Path.GetFileName(importFile.FilePath)}");
                                LogManager.Error(e.Message);
                                LogManager.ServerLog("Import FilesToBeAdded");
                            }
                        }

                        // Import Metadata and Segments for .qlsm captures
                        if (ImportModel.FilesToBeAdded.Count > 0)
                        {
                            #region import paired metadata

                            // The extension comparison ignores case, so ".QLSM" and ".qlsm" both
                            // count.
                            List<ImportFile> qLSMFiles = ImportModel.FilesToBeAdded.Where(c => Path.GetExtension(c.FilePath).Equals(Resources.ExtensionQlsm, StringComparison.OrdinalIgnoreCase)).ToList();

                            if (qLSMFiles.Count > 0)
                            {
                                // When any .qlsm file is present, paired metadata is imported over
                                // all added files, and isErrors is set when ImportPairedMetadata
                                // returns true.
                                if (ImportPairedMetadata(ImportModel.FilesToBeAdded))
                                    isErrors = true;

                                // Forces the metadata rebind after the task even when
                                // ImportModel.ImportMetadata is off.
                                reloadMetadata = true;
                            }
                            #endregion

                            if (ImportModel.ImportMetadata)
                            {
                                bool success = UpdateMetadata(ImportModel.FilesToBeAdded, controller);

                                if (!success)
                                    isErrors = true;
                            }

                            if (ImportModel.ImportSegments)
                            {
                                // Each item is a tuple of the import file (Item1), an object
                                // naming the session (Item2) and a segment with label name, value,
                                // start and end (Item3); a null result ends the lambda early,
                                // which also skips the last-modified refresh below.
                                var captureSegments = AutoCreateImportSegmentDependencies(ImportModel.FilesToBeAdded);

                                if (captureSegments == null)
                                {
                                    isErrors = true;
                                    return;
                                }

                                // Inner joins, all compared in lowercase: a segment whose file,
                                // session or label name/value pair has no match in the project is
                                // dropped without being logged, and a value matching more than one
                                // entry produces one row per match.
                                var sessionLabels = from importObject in captureSegments
                                                    join capture in ProjectExplorerSupport.Model.CaptureFileInfos
                                                        on Path.GetFileNameWithoutExtension(importObject.Item1.FileName).ToLower() equals capture.NameNoExtension.ToLower()
                                                    join session in SessionSupport.Model.ProjectSessions
                                                          on importObject.Item2.SessionName.ToLower() equals session.Name.ToLower()
                                                    join labelValue in MainWindowSupport.Model.ProjectPropertiesModel.LabelValues on
                                                        new { LabelName = importObject.Item3.Name.ToLower(), LabelValue = importObject.Item3.Value.ToLower() }
                                                        equals
                                                        new { LabelName = labelValue.Label.Name.ToLower(), LabelValue = labelValue.Value.ToLower() }
                                                    select new
                                                    {
                                                        importObject,
                                                        capture,
                                                        session,
                                                        labelValue
                                                    };

                                List<CaptureLabelValue> captureLabelValues = new List<CaptureLabelValue>();

                                foreach (var row in sessionLabels)
                                {
                                    // Rows that fail location validation are flagged and left out;
                                    // the rest are still added.
                                    bool success = ValidateImportSegmentLocation(row.importObject.Item3, row.importObject.Item1);

                                    if (!success)
                                        isErrors = true;
                                    else
                                    {
                                        // The segment's start and end become the capture's sample
                                        // sequence range for this label value.
                                        CaptureLabelValue captureLabelValue = new CaptureLabelValue(row.capture, row.session, row.labelValue.Label, row.labelValue)
                                        {
                                            CaptureSampleSequenceStart = row.importObject.Item3.Start,
                                            CaptureSampleSequenceEnd = row.importObject.Item3.End
                                        };

                                        captureLabelValues.Add(captureLabelValue);
                                    }
                                }

                                // All collected label values are added in a single call after
                                // validation finishes.
                                bool segmentsAdded = AddCaptureLabelValues(captureLabelValues, controller);

                                if (!segmentsAdded)
                                    isErrors = true;
                            }

                            if (capturesToSync.Count > 0)
                            {
                                Thread.Sleep(500);
                                MainWindowSupport.Model.ConnectModel.RefreshLastModified(capturesToSync);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Catches failures outside the per-file loop, such as in the segment joins
                        // or metadata steps, and ends the add phase.
                        isErrors = true;
                        LogManager.Error($"Could not import from {Resources.ExtensionDai} files");
                        LogManager.Error(e.Message);
                        LogManager.ServerLog("Import FilesToBeAdded");
                    }

                    #endregion Add files
                });

                // Runs after the background task, using the time taken before it started.
                LogImportInfo(startTimeImport);

                controller.SetProgress(0.0);

                //Rebind new metadata
                if (ImportModel.ImportMetadata || reloadMetadata)
                {
                    // Metadata values are reloaded for every capture in the project explorer, not
                    // only the imported ones, and column bindings are rebuilt.
                    ProjectExplorerSupport.LoadCaptureMetadataValues(ProjectExplorerSupport.Model.CaptureFileInfos);
                    ProjectExplorerSupport.ReloadProjectExplorerColumnBindings();
                }

                #region Update summaries

                // Segment totals for captures and every project session are recomputed only when
                // segments were part of the import.
                if (ImportModel.ImportSegments)
                {
                    ProjectExplorerSupport.RefreshProjectExplorerSegmentTotals();
                    SessionSupport.RefreshSessionSegmentTotals(SessionSupport.Model.ProjectSessions.ToList());
                }
                #endregion

                //if LabelExplorer has a capture open, reload it's data in case a new session has been added
                var currentCapture = LabelExplorerSupport.Model.CurrentFileInfo;
                if (currentCapture != null)
                {
                    // A false result closes the capture in the main window instead of leaving
                    // stale data open.
                    bool success = LabelExplorerSupport.LoadCaptureValues(currentCapture);

                    //The capture gets removed from temp when the close button is hit, especially in the case of corruption
                    if (!success)
                        MainWindowSupport.CloseCapture(); 
                }

                await controller.CloseAsync();

                // Only one toast is shown, in the order canceled, errors, dropped packets,
                // success; ImportModel.ClearModel runs only on the success branch, so a canceled
                // or failed import keeps its file lists.
                if (isCanceled)
                {
                    LogManager.InfoToast("Import canceled");
                }
                else if (isErrors)
                {
                    LogManager.ErrorToast("One or more files had errors importing. See event log for details");
                }
                else if (hasDroppedPackets)
                {
                    LogManager.ErrorToast("One or more files had dropped packets and cannot be uploaded. See event log for details");
                    // Dropped packets are also reported to the server log at INFO level with no
                    // tag.
                    LogManager.ServerLog(DataStudio.Common.Utilities.Enumerations.LogLevel.INFO, "Import Files - Dropped Packets", Common.Utilities.Enumerations.LogTag.None, "");
                }
                else if (!isErrors)
                {
                    LogManager.SuccessToast("Import complete");
                    ImportModel.ClearModel();
                }

                // These refreshes run whatever the outcome, including after a cancel.
                ProjectExplorerSupport.StartUploadStatusTimer();
                ImportModel.ClearUnsignedConversionObjects();
                ProjectExplorerSupport.Model.RefreshSelectedCaptureFiles();
                ProjectExplorerSupport.Model.CheckVideoColumnVisibility();
                EditLabelValueColorSupport.UpdateLabelsWithoutColor();
                CaptureDataSupport.RefreshLabelValueBindings();
            }
            finally
            {
                // Runs even when loading the dialog or the post-task refreshes throw, after which
                // the exception still propagates to the caller.
                tokenSource?.Dispose();
            }
        }
    }
}
