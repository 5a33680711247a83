/*
 * Uploads a local project's configuration, labels and capture files to the cloud, and downloads
 * chosen captures from the cloud back into the local hub project. Each public method opens a
 * progress dialog, wires its Cancel event to a CancellationTokenSource, and does the work inside
 * Task.Run so the dialog stays live. Cancellation is only checked between phases or between
 * captures, so a transfer already in progress always finishes. Both methods reach the cloud state
 * through ConnectModel, taken from the main window's model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using System.Threading;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using static DataStudio.Support.MainWindowSupport;
using ToastNotifications.Messages;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Properties;
using WavValidator;
using CaptureLabelValue = DataStudio.BusinessAccess.CaptureLabelValue;
using CaptureMetadataValue = DataStudio.BusinessAccess.CaptureMetadataValue;
using KnowledgePack = DataStudio.BusinessAccess.KnowledgePack;
using KnowledgePackDao = DataStudio.DataAccess.Cloud.KnowledgePackDao;
using Label = DataStudio.BusinessAccess.Label;
using Session = DataStudio.BusinessAccess.Session;

namespace DataStudio.Support
{
    public static partial class ProjectExplorerSupport
    {
        /// <summary>
        /// The main window's connect model, which the uploads and downloads below use.
        /// </summary>
        private static Models.Connection.ConnectedModel ConnectModel => MainWindowSupport.Model.ConnectModel;

        /// <summary>
        /// Uploads in a fixed order: sensor configurations, sessions, labels with their values,
        /// capture files, then metadata and segment batches built from the captures that uploaded
        /// plus the sessions and labels gathered earlier.
        /// </summary>
        public static async Task UploadProject(Project newProject = null)
        {
            // With no project passed in, the user picks one through the open dialog, and closing
            // that dialog ends the method with nothing uploaded.
            if (newProject == null)
            {
                newProject = ProjectSupport.OpenProjectDialog();
                if (newProject == null) return;
            }

            string projectFilePath;
            try
            {
                // The returned path locates the capture data folder and is deleted after a
                // successful upload; if saving throws, the method logs and returns before any
                // dialog opens.
                projectFilePath = newProject.SaveSettingsFile();
            }
            catch (Exception e)
            {
                LogManager.Error($"Could not open project {e.Message}");
                return;
            }
            
            var controller = await LogManager.OpenProgressDialog();

            var didUpload = false;
            var tokenSource = new CancellationTokenSource();
            // Cancel only sets the token, and the worker polls it at the checks below; nothing
            // stops a call to Upload that has already started.
            EventHandler cancelHandler = (sender, args) => { tokenSource.Cancel(); };


            controller.Canceled += cancelHandler; ;
            try
            {
                // The worker returns false when the configuration, session or label phases fail or
                // are cancelled, and true otherwise, even when some captures failed.
                didUpload = await Task.Run(() =>
                {
                    ConnectModel.IsProjectSyncEnabled = true;
                    // FirstOrDefault yields null when the project Uuid is not in ProjectList yet,
                    // and that null is what gets selected.
                    var existingProject = ConnectModel.ProjectList.FirstOrDefault(p => p.Uuid == newProject.Uuid);
                    ConnectModel.SetSelectedProject(existingProject);

                    controller.SetMessage("Uploading sensor configurations...");
                    // Returning false here skips the rest of the phases and leaves the settings
                    // file on disk.
                    if (tokenSource.IsCancellationRequested) return false;
                    var captureConfigurations = GetCaptureConfigurations();
                    // The first configuration that fails to upload shows a toast and aborts the
                    // whole upload.
                    foreach (var captureConfiguration in captureConfigurations)
                    {
                        var dataAccessResults = captureConfiguration.Upload();

                        if (!dataAccessResults.Success)
                        {
                            dataAccessResults.PrintErrorToast("Could not upload sensor configuration");
                            return false;
                        }
                    }

                    controller.SetMessage("Uploading sessions...");
                    if (tokenSource.IsCancellationRequested) return false;
                    var sessions = GetSessions();
                    foreach (var session in sessions)
                    {
                        var dataAccessResults = session.Upload();

                        if (!dataAccessResults.Success)
                        {
                            dataAccessResults.PrintErrorToast("Could not upload session");
                            return false;
                        }
                    }

                    controller.SetMessage("Uploading labels...");
                    if (tokenSource.IsCancellationRequested) return false;
                    var labels = GetLabels();
                    // Label values are loaded into each label first so the inner loop below has
                    // LabelValues to upload.
                    LoadLabelValues(labels);

                    // A label's values are uploaded only after the label itself succeeds; a
                    // failure on either one aborts the upload.
                    foreach (var label in labels)
                    {
                        var dataAccessResults = label.Upload();
                        if (dataAccessResults.Success)
                        {
                            foreach (var labelValue in label.LabelValues)
                            {
                                var dataAccessResults2 = labelValue.Upload();
                                if (!dataAccessResults2.Success)
                                {
                                    dataAccessResults2.PrintErrorToast("Could not upload label values");
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            dataAccessResults.PrintErrorToast("Could not upload labels");
                            return false;
                        }
                    }

                    // Capture files are expected in the capture data folder beside the saved
                    // settings file.
                    var captureDataDirectory =
                        Path.Combine(Path.GetDirectoryName(projectFilePath), Resources.DirectoryCaptureData);
                    var capturesToUpload = new List<Capture>();

                    var isError = false;
                    var captures = GetCaptures(captureDataDirectory, captureConfigurations);
                    var capturesProcessed = 0;
                    // The total counts every capture, including ones skipped later, so progress
                    // moves for skipped files too.
                    var totalCaptures = captures.Count();
                    foreach (var capture in captures)
                    {
                        capturesProcessed++;
                        // Dividing by total plus one keeps the bar short of full inside the loop:
                        // with 3 captures it shows 0.25, 0.5 and 0.75.
                        controller.SetProgress(capturesProcessed / (totalCaptures+1d));
                        // A missing or unreadable path marks the run as errored and skips the
                        // file.
                        if (String.IsNullOrEmpty(capture.LocalFilePath) || !File.Exists(capture.LocalFilePath))
                        {
                            LogManager.Error($"File '{capture.NameWithExtension}' not found in local directory. Skipping file upload");
                            isError = true;
                            continue;
                        }

                        // Captures with dropped packets are skipped and logged but do not set
                        // isError.
                        if (capture.HasDroppedPackets)
                        {
                            LogManager.Error($"File '{capture.NameWithExtension}' has dropped packets. Skipping file upload");
                            continue;
                        }

                        controller.SetMessage($"Uploading file {capture.NameWithExtension}...");
                        // After a cancel the loop stops, but the metadata and segment batches
                        // below still run for the captures already uploaded, and the worker still
                        // returns true.
                        if (tokenSource.IsCancellationRequested)
                        {
                            LogManager.InfoToast("Capture upload canceled");
                            break;
                        }

                        LogManager.Info($"Uploading file '{capture.NameWithExtension}'");
                        var captureUploadResult = capture.Upload();
                        if (!captureUploadResult.Success)
                        {
                            captureUploadResult.PrintError("Could not upload file");
                            isError = true;
                            continue;
                        }

                        // Only captures whose file upload succeeded are collected, and only those
                        // feed the metadata and segment batches.
                        capturesToUpload.Add(capture);
                    }

                    // Metadata entities for the uploaded captures are turned into values using the
                    // labels uploaded above; a failed batch marks an error but does not stop the
                    // segment phase.
                    var captureMetadataValueEntities = DatabaseSupport.GetCaptureMetadataValueEntities(capturesToUpload);
                    var captureMetadataValues =
                        DatabaseSupport.GetCaptureMetadataValues(captureMetadataValueEntities, capturesToUpload, labels);

                    controller.SetMessage("Uploading metadata...");
                    var uploadCaptureMetadataValuesBatchResult =
                        newProject.UploadCaptureMetadataValuesBatch(captureMetadataValues);
                    if (!uploadCaptureMetadataValuesBatchResult.Success)
                    {
                        uploadCaptureMetadataValuesBatchResult.PrintError("Could not upload metadata");
                        isError = true;
                    }

                    // Segment entities are resolved against the sessions, uploaded captures and
                    // labels before being sent.
                    var captureLabelValueEntities = DatabaseSupport.GetCaptureLabelValueEntities(capturesToUpload);
                    var captureLabelValues =
                        DatabaseSupport.GetCaptureLabelValues(captureLabelValueEntities, sessions, capturesToUpload,
                            labels);


                    // One batch is sent per session, holding only the segments whose session
                    // LocalId matches; each failing session marks an error and the loop goes on.
                    foreach (var session in sessions)
                    {
                        controller.SetMessage($"Uploading segments in session '{session.Name}'...");
                        var uploadCaptureLabelValuesBatchResult = newProject.UploadCaptureLabelValuesBatch(
                            captureLabelValues.Where(c => c.Session.LocalId == session.LocalId).ToList(), session);
                        if (!uploadCaptureLabelValuesBatchResult.Success)
                        {
                            uploadCaptureLabelValuesBatchResult.PrintError($"Could not upload segments in session '{session.Name}'");
                            isError = true;
                        }
                    }


                    // The knowledge pack entities are only counted for the summary log below.
                    var packs = DatabaseSupport.GetKnowledgePackEntities();

                    //There is small delay since files are saved locally before uploading to the cloud
                    if (capturesToUpload.Count > 0)
                    {
                        // The pause blocks the worker thread, not the UI, and happens only when at
                        // least one capture was uploaded.
                        System.Threading.Thread.Sleep(500);
                        ConnectModel.RefreshLastModified(capturesToUpload);
                    }

                    // An error shows one toast pointing to the log; only a clean run sends the
                    // summary.
                    if (isError)
                    {
                        LogManager.ErrorToast("There was a problem uploading some of the capture data to your project. See log for details");
                    }
                    else
                    {
                        // The sums and total_files cover every capture found, including skipped
                        // ones, while total_segments counts only segments of uploaded captures.
                        var projectSamples = captures.Sum(c => c.Samples);
                        var projectSize = captures.Sum(c => c.FileSize);

                        var uploadProps = new Dictionary<string, Object>()
                        {
                            {"total_files", totalCaptures},
                            {"total_segments", captureLabelValueEntities.Count},
                            {"total_sessions", sessions.Count},
                            {"total_knowledge_packs", packs.Count},
                            {"total_project_samples", projectSamples},
                            {"project_size", projectSize},
                            {"project_name" , newProject.Name},
                            {"project_uuid" , newProject.Uuid}
                        };
                        // The summary dictionary is sent to the server log as a JSON string under
                        // the import_project event.
                        LogManager.ServerLog(LogLevel.INFO, "import_project", LogTag.None, JsonConvert.SerializeObject(uploadProps));
                    }

                    return true;
                });
            }
            catch (Exception e)
            {
                // An exception from the worker lands here, leaving didUpload false so the settings
                // file is kept.
                LogManager.Error($"Could not upload project {e.Message}");
            }
            finally
            {
                // The handler is removed before the dialog closes, on success and on failure
                // alike.
                controller.Canceled -= cancelHandler;

                await controller.CloseAsync();
            }

            // The settings file written at the start is removed only after a successful upload;
            // any error while deleting is swallowed.
            if (didUpload && projectFilePath != null)
            {
                try
                {
                    File.Delete(projectFilePath);
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Saves the given cloud captures into the hub project's capture data folder, and writes
        /// the project's files only if no capture failed and nothing was cancelled.
        /// </summary>
        public static async Task DownloadCapturesFromCloud(List<Capture> capturesToDownload)
        {
            // Same dialog and cancellation wiring as the upload: Cancel sets the token, and the
            // loop checks it once per capture.
            var controller = await LogManager.OpenProgressDialog();
            var tokenSource = new CancellationTokenSource();
            EventHandler cancelHandler = (sender, args) => { tokenSource.Cancel(); };

            controller.Canceled += cancelHandler; ;

            try
            {
                await Task.Run(() =>
                {
                    var dashboard = ConnectModel.SelectedProject;
                    // The hub project on disk is resolved from the selected cloud project and the
                    // current project; without one, nothing is downloaded or saved.
                    var project = ProjectSupport.GetSelectedHubProject(dashboard, ProjectSupport.CurrentProject);

                    if (project == null)
                    {
                        LogManager.ErrorToast("Could not save project files. Unable to find hub project on disk");
                        return;
                    }

                    // Downloaded files go into the capture data folder beside the hub project's
                    // settings file.
                    var captureDataDirectory = Path.Combine(
                        Path.GetDirectoryName(project.ProjectSettingsFilepath),
                        Resources.DirectoryCaptureData);

                    var isCancel = false;
                    var isError = false;
                    // The download loop runs on the worker thread, as in SaveCapturesFromCloud, so
                    // the dialog stays live and a cancel is seen between captures.
                    {
                        var capturesProcessed = 0;
                        var totalCaptures = capturesToDownload.Count;

                        // Only use CaptureDaos which are in the captures list
                        var intersection = capturesToDownload.Join(ConnectModel.CaptureList,
                        capture => capture.Uuid,
                        dao => dao.Uuid,
                        (capture, dao) => new {Capture = capture, Dao = dao});

                        // Requested captures with no matching Uuid in CaptureList are dropped, yet
                        // progress still divides by the requested count: with 4 requested and 2
                        // matched the bar stops at 2/5 = 0.4.
                        foreach (var fileInfo in intersection)
                        {
                            capturesProcessed++;
                            controller.SetProgress(capturesProcessed / (totalCaptures+1d));
                            var capture = fileInfo.Capture;
                            var captureDao = fileInfo.Dao;

                            controller.SetMessage($"Downloading file {captureDao.Name}...");
                            // The cancel check comes after the message is set, so the dialog can
                            // briefly name a file that is then never downloaded.
                            if (tokenSource.IsCancellationRequested)
                            {
                                LogManager.Info("Download canceled");
                                isCancel = true;
                                break;
                            }

                            try
                            {
                                // A false result and an exception are handled the same way: the
                                // error is recorded and the loop moves to the next capture.
                                var result = SaveCaptureDataFromCloud(captureDao, captureDataDirectory, capture);
                                if (!result)
                                {
                                    isError = true;
                                }
                            }
                            catch (Exception)
                            {
                                LogManager.Error($"Could not download capture {captureDao.Name}");
                                isError = true;
                            }

                        }
                    }

                    // A cancelled run shows no toast and writes no project files.
                    if (isCancel) return;

                    if (isError)
                    {
                        LogManager.ErrorToast("There was a problem downloading some of the project data. See log.");
                        return;
                    }

            
                    // The message reports the requested count, which can exceed the number of
                    // captures actually matched and saved.
                    LogManager.SuccessToast($"Downloaded {capturesToDownload.Count} files to local project");

                    // Project files are saved only after every matched capture downloaded without
                    // error.
                    ProjectSupport.SaveSettingsFile();
                    ProjectSupport.SaveCaptureDataFile();
                    ProjectSupport.SavePipelineFiles();
                    ProjectSupport.SavePackFiles();
                    ProjectSupport.SaveModelFiles();
                });
            }
            catch (Exception e)
            {
                // Exceptions escaping the worker are logged here, and the finally block still
                // closes the dialog.
                LogManager.Error($"Could getting snapshots {e.Message}");
            }
            finally
            {
                // Removing the handler before closing keeps a late Cancel from touching this run's
                // token.
                controller.Canceled -= cancelHandler;
                await controller.CloseAsync();
            }
        }
    }
}
