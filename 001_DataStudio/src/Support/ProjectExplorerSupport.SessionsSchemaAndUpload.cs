/*
 * Loads project data from the local database into shared UI models, and moves captures, sessions,
 * labels and the project itself between the local copy and the cloud. Loaders such as LoadLabels,
 * LoadSessions and LoadVideoConfigurations clear or fill collections on MainWindowSupport,
 * SessionSupport and the partial class's own Model, and other views then read those collections.
 * The delete and upload methods follow one pattern. Each opens a cancelable progress dialog, walks
 * its list one item at a time while checking a CancellationTokenSource, reports each failure and
 * moves on, then closes the dialog. UploadProjectToCloud drives UploadProject and removes the
 * cloud project again if it does not succeed. UploadCaptures hands off to UploadCaptureBatchData,
 * which uploads the captures first and then their metadata and label values.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.Metadata;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace DataStudio.Support
{
    public static partial class ProjectExplorerSupport
    {
        /// <summary>
        /// Rebuilds the shared label list from the local database, then drops the SegmentID label
        /// from both the project and the list.
        /// </summary>
        public static void LoadLabels()
        {
            // The list is cleared before filling, so calling this again replaces the labels
            // instead of appending duplicates.
            MainWindowSupport.Model.ProjectPropertiesModel.Labels.Clear();
            var labels = GetLabels();
            foreach (var label in labels)
            {
                MainWindowSupport.Model.ProjectPropertiesModel.Labels.Add(label);
            }

            //Remove the SegmentID label
            var segmentIDLabel = MainWindowSupport.Model.ProjectPropertiesModel.Labels.FirstOrDefault(l => l.Name.Equals(Properties.Resources.SegmentIDLabelName));
            // The SegmentID label is removed from the project through its own Remove call and
            // taken out of the list; a failure is shown and the removal is tried again at the
            // next load.
            if (segmentIDLabel != null)
            {
                var  result = segmentIDLabel.Remove();
                if (!result.Success)
                {
                    result.PrintErrorToast("Could not sync label with cloud");
                }
                MainWindowSupport.Model.ProjectPropertiesModel.Labels.Remove(segmentIDLabel);
            }
        }

        /// <summary>
        /// Picks the header setup on the first load and only rebinds columns after that. A null
        /// LastSyncTime is treated as "never synced", which sends it to InitializeHeaders.
        /// </summary>
        public static void LoadColumns()
        {
            if (LastSyncTime is null)
            {
                InitializeHeaders();
                return;
            }
            ReloadProjectExplorerColumnBindings();
        }

        /// <summary>
        /// Removes each capture from the project first, and deletes its local file only after that
        /// succeeds. Nothing is rolled back.
        /// </summary>
        public static async Task DeleteCaptures(List<Capture> capturesToDelete)
        {
            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Deleting files...");
                // Cancel only sets the token, and the loop reads it before each capture, so a
                // capture already being removed still finishes.
                controller.SetCancelable(true);
                controller.AddCanceledEvent((s, args) =>
                {
                    tokenSource.Cancel();
                });

                // Collects only captures whose remote removal and local delete both succeeded; the
                // final toast count and the open-capture check use this list.
                List<Capture> capturesDeleted = new List<Capture>();
                int totalCaptures = capturesToDelete.Count;
                int progress = 0;
                await Task.Run(() =>
                {
                    foreach (var capture in capturesToDelete)
                    {
                        if (tokenSource.IsCancellationRequested)
                        {
                            break;
                        }

                        progress++;
                        try
                        {
                            controller.SetMessage("Deleting " + capture.NameNoExtension + "...");
                            // Dividing by total + 1 keeps the bar below full while work remains.
                            // For example, 3 captures give 1/4, 2/4, then 3/4.
                            controller.SetProgress((double)progress / (totalCaptures + 1));
                            // When this fails, the capture is skipped and its local file is left
                            // in place.
                            var result = capture.Remove();

                            if (!result.Success)
                            {
                                result.PrintErrorToast("Could not remove capture file");
                                continue;
                            }

                            // A capture with no local file still counts as deleted, because only a
                            // remote failure or an exception keeps it out of the list.
                            if (File.Exists(capture.LocalFilePath))
                            {
                                File.Delete(capture.LocalFilePath);
                            }
                            capturesDeleted.Add(capture);

                            // The model collection is changed through ObjectHelper.ThreadInvoke
                            // rather than directly from the Task.Run worker.
                            ObjectHelper.ThreadInvoke(new Action(() =>
                                Model.CaptureFileInfos.Remove(capture)));
                        }
                        catch (Exception e)
                        {
                            // An exception here comes after the remote removal succeeded, so that
                            // capture is not added to capturesDeleted and stays in
                            // Model.CaptureFileInfos.
                            LogManager.ErrorToast("Could not delete local capture file. " + e.Message);
                        }
                    }
                });
                await controller.CloseAsync();
                // Segment totals are recomputed for every session, because the deleted captures
                // may have held segments in any of them.
                SessionSupport.RefreshSessionSegmentTotals(SessionSupport.Model.ProjectSessions.ToList());

                LogManager.SuccessToast($"{capturesDeleted.Count} files deleted");

                // If the capture shown in the label explorer was deleted, it is closed so the view
                // does not keep working on a removed file.
                if (capturesDeleted.Contains(LabelExplorerSupport.Model.CurrentFileInfo))
                {
                    MainWindowSupport.CloseCapture();
                }
            }
        }

        /// <summary>
        /// Builds Session objects from the stored entities, leaving out any marked ToBeDeleted, so
        /// pending deletions never reach the UI.
        /// </summary>
        public static List<Session> GetSessions()
        {
            var sessions = new List<Session>();

            var entities = DatabaseSupport.GetSessionEntities()
                                          .Where(c => c.LocalStatus != LocalStatus.ToBeDeleted)
                                          .ToList();

            foreach (var entity in entities)
            {
                sessions.Add(new Session(entity));
            }

            return sessions;
        }

        /// <summary>
        /// Replaces the shared session list. Sessions are ordered by SessionType descending, then
        /// by Name.
        /// </summary>
        public static void LoadSessions()
        {
            SessionSupport.Model.ProjectSessions.Clear();
            var sessions = GetSessions();

            foreach (var session in sessions.OrderByDescending(s => s.SessionType).ThenBy(s => s.Name))
            {
                // Runs before each session is added, so an auto session whose algorithm Uuid gets
                // filled in is already up to date in the list.
                CheckSegmenterAlgorithmUuid(session);
                SessionSupport.Model.ProjectSessions.Add(session);
            }

            //Load preprocess steps
            SessionSupport.LoadPreprocessSteps();
        }

        /// <summary>
        /// Fills in a missing segmenter algorithm Uuid for auto sessions. It runs only while
        /// connected, because the lookup uses SegmenterAlgorithmsOnServer.
        /// </summary>
        private static void CheckSegmenterAlgorithmUuid(Session session)
        {
            if (session.IsAuto && MainWindowSupport.Model.ConnectModel.Connected)
            {
                var parameters = session.SegmenterInputDao;
                if (parameters is null) { return; }
                // Both null and Guid.Empty count as missing, and a Uuid that is already set is
                // never changed.
                if (parameters.Uuid is null || parameters.Uuid == Guid.Empty)
                {
                    // The match is by exact algorithm name, and the first server entry with that
                    // name wins.
                    var serverSegmenter = SessionSupport.Model.SegmenterAlgorithmsOnServer.FirstOrDefault(a => a.Name.Equals(parameters.Name));
                    if (serverSegmenter != null)
                    {
                        parameters.Uuid = serverSegmenter.Uuid;
                        // The parameters are serialized back into session.Parameters before
                        // Update, so the stored JSON carries the new Uuid.
                        session.Parameters = JsonConvert.SerializeObject(parameters);
                        var result = session.Update();
                        if (!result.Success)
                        {
                            result.PrintErrorToast("Could not sync auto session parameters in '" + session.Name + "'");
                        }
                    }
                    else
                    {
                        LogManager.ErrorToast("Could not find '" + parameters.Name + "' algorithm on the server");
                    }
                }
            }
        }

        /// <summary>
        /// Stores the trim bounds on the open capture and saves them at once through
        /// UpdateOfflineProperties. A capture must be open.
        /// </summary>
        public static void SaveSensorTrimValues(double trimSensorStart, double trimSensorEnd)
        {
            LabelExplorerSupport.Model.CurrentFileInfo.TrimSensorStart = trimSensorStart;
            LabelExplorerSupport.Model.CurrentFileInfo.TrimSensorEnd = trimSensorEnd;
            LabelExplorerSupport.Model.CurrentFileInfo.UpdateOfflineProperties();
        }

        public static void SaveVideoConfigurations(List<VideoInfo> videosToSave)
        {
            // Replaces the whole video list on the open capture instead of merging into it, then
            // saves it the same way as the trim values.
            LabelExplorerSupport.Model.CurrentFileInfo.VideoConfigurations = videosToSave;
            LabelExplorerSupport.Model.CurrentFileInfo.UpdateOfflineProperties();
        }

        /// <summary>
        /// Saves the remote capture sample schema locally when its column names differ from the
        /// local ones. Column order and duplicates do not count.
        /// </summary>
        public static void LoadProjectSchema()
        {
            //Remote columns
            var remoteSchemaColumns = MainWindowSupport.Model.ConnectModel.SelectedProject?.CaptureSampleSchema?.Keys.ToList();
            var localSchemaColumns = Model.CurrentProject?.CaptureSampleSchema?.Keys.ToList();
            // A missing project or schema on either side is treated as having no columns, so the
            // comparisons below never see null.
            if (remoteSchemaColumns is null) { remoteSchemaColumns = new List<string>(); }
            if (localSchemaColumns is null) { localSchemaColumns = new List<string>(); }

            //Save the remote schema when it differs from the local one
            if (remoteSchemaColumns.Count > 0)
            {
                // The set difference is checked both ways. For example, local {a,b} and remote
                // {b,c} differ in both directions, while local {a,b} and remote {b,a} do not
                // differ, so nothing is saved.
                if (localSchemaColumns.Except(remoteSchemaColumns).Count() > 0
                    || remoteSchemaColumns.Except(localSchemaColumns).Count() > 0)
                {
                    LogManager.Info("Syncing project schema");
                    // The remote column names are saved in alphabetical order.
                    ProjectSelectSupport.SaveProjectSchema(remoteSchemaColumns.OrderBy(s => s).ToList());
                }
            }
        }

        /// <summary>
        /// Returns the current project's ProjectSchema. With a cloud project linked and no local
        /// schema yet, it first refreshes the selected project and syncs its schema.
        /// </summary>
        public static List<string> GetProjectSchema()
        {
            if(MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                if (Model.CurrentProject?.CaptureSampleSchema == null)
                {
                    // Refresh runs before LoadProjectSchema so the comparison uses the server's
                    // current columns.
                    MainWindowSupport.Model.ConnectModel.SelectedProject.Refresh();
                    ProjectExplorerSupport.LoadProjectSchema();
                }
            }
            return Model.CurrentProject.ProjectSchema;
        }

        /// <summary>
        /// Adds the given videos to the shared video sources and selects the first source as the
        /// one displayed. Null is treated as an empty list.
        /// </summary>
        public static void LoadVideoConfigurations(List<VideoInfo> videoConfigurations)
        {
            videoConfigurations ??= new List<VideoInfo>();

            foreach (var currentVideo in videoConfigurations)
            {
                // A video whose AbsoluteFilePath is already among the sources is not added again,
                // so loading the same list twice adds nothing.
                if (!MainWindowSupport.Model.MediaDataModel.VideoSources.Select(sources => sources.AbsoluteFilePath).ToList().Contains(currentVideo.AbsoluteFilePath))
                {
                    MainWindowSupport.Model.MediaDataModel.VideoSources.Add(currentVideo);
                }

                // A missing file is only logged. The video was already added above, so it stays in
                // the sources.
                if (!File.Exists(currentVideo.AbsoluteFilePath))
                {
                    LogManager.Error("Path not found: '" + currentVideo.AbsoluteFilePath + "'");
                }
            }
            // With no sources, the current display becomes null.
            MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay = MainWindowSupport.Model.MediaDataModel.VideoSources.FirstOrDefault();
            LogElapsedTime("load_video_configuration", "Load Video Configuration");
        }

        /// <summary>
        /// Creates a cloud project from the first project row in the local database, named after
        /// the file. For example, "Gestures.proj" gives "Gestures".
        /// </summary>
        public static async Task<bool> UploadProject(string projectFilePath, CustomDialogController controller)
        {
            controller.SetCancelable(true);
            var tokenSource = new CancellationTokenSource();
            controller.AddCanceledEvent((s, args) =>
            {
                tokenSource.Cancel();
            });

            controller.SetMessage("Uploading project...");

            // First throws if the database holds no project row; UploadProjectToCloud catches that
            // and treats it as a failed upload.
            var projectEntity = DatabaseSupport.GetProjectEntities().First();
            var newProject = new Project(projectEntity)
            {
                Name = Path.GetFileNameWithoutExtension(projectFilePath)
            };
            var result = newProject.Upload();
            if (!result.Success)
            {
                result.PrintErrorToast("Could not create project");
                return false;
            }
            // The new cloud project becomes the linked one: the callers open it with it, and a later
            // failure removes it again.
            MainWindowSupport.Model.ConnectModel.SetSelectedProject(MainWindowSupport.Model.ConnectModel.ProjectList.FirstOrDefault(p => p.Uuid == newProject.Uuid));

            return await Task.Run(() =>
            {
                return true;
            });
        }

        /// <summary>
        /// Runs the steps in a fixed order: create the local database, clear dependencies, upload
        /// through a progress dialog, then refresh the project list. It returns false at the first
        /// failure.
        /// </summary>
        public static async Task<bool> UploadProjectToCloud(string localProjectPath)
        {
            var isSuccessful = false;

            try
            {
                // The database has to exist before ClearDependencies and UploadProject read from
                // it.
                DatabaseSupport.CreateProjectDatabase(localProjectPath);
            }
            catch (Exception)
            {
                LogManager.ErrorToast("Could not create project");
                return false;
            }

            //Remove labels/sensors that need to be redownloaded
            var clearSuccessful = DatabaseSupport.ClearDependencies();
            if (!clearSuccessful) { return false; }

            var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Loading project information...");
            try
            {
                isSuccessful = await UploadProject(localProjectPath, controller);
            }
            catch (Exception e)
            {
                LogManager.ErrorToast("Could not upload project. See event log for details");
                LogManager.Error(e.Message);
                LogManager.ServerLog("Upload project", e);
            }
            // The dialog is closed on success and on failure, before any cleanup.
            await controller.CloseAsync();

            if (!isSuccessful)
            {
                // Cleanup runs only if a cloud project ended up linked. It removes that project
                // from the server, drops it from ProjectList if the removal worked, and then
                // closes the project.
                if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
                {
                    var result = MainWindowSupport.Model.ConnectModel.SelectedProject.Remove();
                    if (!result.Success)
                    {
                        result.PrintErrorToast("Failed to revert project from cloud");
                    }
                    else if (MainWindowSupport.Model.ConnectModel.SelectedProject != null)
                    {
                        MainWindowSupport.Model.ConnectModel.ProjectList.Remove(MainWindowSupport.Model.ConnectModel.SelectedProject);
                    }
                    await MainWindowSupport.CloseProject();
                }
                return false;
            }

            // A failed refresh returns false even though the project was already uploaded, and
            // recent projects are then not reloaded.
            var refreshSuccess = MainWindowSupport.Model.ConnectModel.RefreshProjects();
            if (!refreshSuccess.Success) { return false; }
            ProjectSelectSupport.LoadRecentProjects();

            return true;
        }

        /// <summary>
        /// Removes the server copies of the given captures so they can be uploaded again. Returns
        /// the captures whose server copy was removed.
        /// </summary>
        public static async Task<List<Capture>> DeleteTryAgainFilesFromServer(List<Capture> capturesToRemove)
        {
            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                int progress = 0;
                int totalFiles = capturesToRemove.Count;
                List<Capture> capturesToTryAgain;

                //Remove registered captures from server
                var captureDaoList = MainWindowSupport.Model.ConnectModel.CaptureList;
                // Only captures whose Uuid matches an entry in CaptureList are processed; the
                // others are skipped without a message. The join is lazy and runs inside the
                // Task.Run loop.
                var failedFileQuery = capturesToRemove.Join(captureDaoList,
                                                            captureFileInfo => captureFileInfo.Uuid,
                                                            captureDao => captureDao.Uuid,
                                                            (captureFileInfo, captureDao) => new { captureFileInfo, captureDao });

                var controller = await ObjectHelper.LoadProgressDialogController("Please Wait...", "Reloading files");
                controller.SetCancelable(true);
                controller.AddCanceledEvent((s, args) =>
                {
                    tokenSource.Cancel();
                });
                try
                {
                    capturesToTryAgain = new List<Capture>();
                    await Task.Run(() =>
                    {
                        var allRemoved = true;
                        foreach (var files in failedFileQuery)
                        {
                            progress++;
                            if (tokenSource.IsCancellationRequested)
                            {
                                // On cancel, the list is replaced with an empty one, so the caller
                                // gets nothing back, even for captures whose server copy and Uuid
                                // were already cleared in this run.
                                capturesToTryAgain = new List<Capture>();
                                break;
                            }
                            var captureDao = files.captureDao;
                            var captureFileInfo = files.captureFileInfo;
                            controller.SetMessage("Reloading '" + captureFileInfo.NameWithExtension + "'...");
                            // Progress uses the full input count, not the joined count. With 3
                            // inputs and 2 matches, the bar stops at 2/4.
                            controller.SetProgress(progress / ((double)totalFiles + 1));
                            var result = captureDao.Remove();
                            if (!result.Success)
                            {
                                result.PrintError("Could not remove '" + captureFileInfo.NameWithExtension + "'");
                                allRemoved = false;
                            }
                            else
                            {
                                MainWindowSupport.Model.ConnectModel.CaptureList.Remove(captureDao);
                                // Clearing Uuid and UploadState makes the capture look never
                                // uploaded, which is what lets a later upload send it again.
                                captureFileInfo.Uuid = null;
                                captureFileInfo.UploadState = null;
                                capturesToTryAgain.Add(captureFileInfo);
                            }
                        }
                        if (!allRemoved)
                        {
                            LogManager.ErrorToast("One or more files could not be removed. See log for details");
                        }
                    });

                    return capturesToTryAgain;
                }
                finally
                {
                    // The finally block closes the dialog even when the removal loop throws.
                    await controller.CloseAsync();
                }
            }
        }

        /// <summary>
        /// Checks that there is something to upload and that a cloud project is linked, then
        /// reports any error from UploadCaptureBatchData as one toast.
        /// </summary>
        public static async Task UploadCaptures(List<Capture> capturesToUpload)
        {
            if (capturesToUpload.Count() == 0)
            {
                LogManager.InfoToast("There are no local capture files to upload.");
                return;
            }

            //Make sure we are syncing with the cloud
            if(!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                LogManager.InfoToast("Enable cloud sync to upload files to the cloud");
                return;
            }

            var hasUploadErrors = await UploadCaptureBatchData(capturesToUpload);
            if (hasUploadErrors)
            {
                LogManager.ErrorToast("There was an error uploading some of the capture data to your project. Please see the event log for details");
            }
        }

        /// <summary>
        /// Uploads each capture, then the metadata and label values of the captures that made it.
        /// Returns true if anything failed, and false for a null or empty list.
        /// </summary>
        public static async Task<bool> UploadCaptureBatchData(List<Capture> capturesToUpload)
        {
            if (capturesToUpload is null || capturesToUpload.Count == 0)
            {
                LogManager.Info("No files to upload");
                return false;
            }

            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                //Open dialog
                var controller = await ObjectHelper.LoadProgressDialogController("Please Wait...", "Uploading project data");
                controller.SetCancelable(true);
                controller.AddCanceledEvent((s, args) =>
                {
                    tokenSource.Cancel();
                    LogManager.InfoToast("Upload canceled");
                });

                await Task.Delay(500);
                int progress = 0;
                int totalFiles = capturesToUpload.Count;
                bool isErrorsUploading = false;

                //Upload all local capture file info as captures
                var capturesToSync = new List<Capture>();
                // The loop runs on the calling context, not on Task.Run, and checks cancellation
                // only at the top of each pass.
                foreach (var capture in capturesToUpload)
                {
                    // Progress counts the current capture. For example, 4 files show 1/5 through
                    // 4/5.
                    progress++;
                    if (tokenSource.IsCancellationRequested)
                    {
                        break;
                    }
                    controller.SetMessage("Uploading '" + capture.NameWithExtension + "'...");
                    controller.SetProgress(progress / ((double)totalFiles + 1));

                    //Make sure the capture still exists
                    if (string.IsNullOrEmpty(capture.LocalFilePath) || !File.Exists(capture.LocalFilePath))
                    {
                        LogManager.Error("Capture file does not exist");
                        isErrorsUploading = true;
                        continue;
                    }

                    await Task.Delay(50);
                    var captureResult = capture.Upload();
                    if (!captureResult.Success)
                    {
                        captureResult.PrintError("Could not upload capture");
                        isErrorsUploading = true;
                    }
                    else
                    {
                        // Only captures in capturesToSync get their metadata and label values
                        // uploaded below, and their last-modified times refreshed.
                        capturesToSync.Add(capture);
                        LogManager.Success("Added capture " + capture.NameNoExtension + " to " + Model.CurrentProject.Name);
                    }
                }

                var labels = MainWindowSupport.Model.ProjectPropertiesModel.Labels;

                //Upload capture metadata
                var metadataEntities = DatabaseSupport.GetCaptureMetadataValueEntities(capturesToSync)
                                                      .Where(c => c.LocalStatus != LocalStatus.ToBeDeleted)
                                                      .ToList();
                var metadataToUpload = DatabaseSupport.GetCaptureMetadataValues(metadataEntities, capturesToSync, labels);
                controller.SetMessage("Uploading metadata...");
                // All metadata goes up in a single batch call, so one failure marks the whole
                // metadata step as failed.
                var metadataResult = Model.CurrentProject.UploadCaptureMetadataValuesBatch(metadataToUpload);
                if (!metadataResult.Success)
                {
                    metadataResult.PrintError("Could not save metadata");
                    isErrorsUploading = true;
                }

                //Upload capture label values
                var captureLabelValueEntities = DatabaseSupport.GetCaptureLabelValueEntities(capturesToSync)
                                                   .Where(c => c.LocalStatus != LocalStatus.ToBeDeleted)
                                                   .ToList();

                var sessionList = SessionSupport.Model.ProjectSessions.ToList();
                var labelsToUpload = DatabaseSupport.GetCaptureLabelValues(captureLabelValueEntities, sessionList, capturesToSync, labels);

                // Label values are sent per session, each batch filtered by the session's LocalId.
                // A failing session is reported, and the remaining sessions are still tried.
                foreach (var session in SessionSupport.Model.ProjectSessions)
                {
                    controller.SetMessage("Uploading segments in session '" + session.Name + "'...");
                    var labelResult = Model.CurrentProject.UploadCaptureLabelValuesBatch(labelsToUpload.Where(c => c.Session.LocalId == session.LocalId).ToList(), session);
                    if (!labelResult.Success)
                    {
                        labelResult.PrintError("Could not save segments in session '" + session.Name + "'");
                        isErrorsUploading = true;
                    }
                }

                // Runs even when some uploads failed, covering only the captures that were
                // uploaded.
                MainWindowSupport.Model.ConnectModel.RefreshLastModified(capturesToSync);
                StartUploadStatusTimer();
                await controller.CloseAsync();
                return isErrorsUploading;
            }
        }

        /// <summary>
        /// Writes sensor readings as CSV, using the sample index as the first column. Returns false
        /// on any exception after logging it, and the file may then be partly written.
        /// </summary>
        public static bool CreateCSVFileFromDictionary(string filePath, Dictionary<string, List<short>> sensorData)
        {
            try
            {
                using (StreamWriter sw = File.CreateText(filePath))
                {
                    // Header and row values both come from enumerating the same dictionary, so
                    // every value lines up under its sensor name.
                    string headerTitle = Properties.Resources.ServerTimeColumn + "," + String.Join(",", sensorData.Keys);
                    sw.WriteLine(headerTitle);

                    // The row count comes from the first sensor's list. An empty dictionary makes
                    // First throw, and a shorter list for another sensor throws when indexed; both
                    // end in the catch.
                    var totalDataPoints = sensorData.Values.First().Count();
                    for (int i = 0; i < totalDataPoints; i++)
                    {
                        // For example, keys A and B with values [1,2] and [3,4] give the rows
                        // "0,1,3" and "1,2,4".
                        var dataPoint = String.Format("{0},", i);
                        foreach (var sensor in sensorData)
                        {
                            dataPoint += String.Format("{0},", sensor.Value[i]);
                        }
                        // Each value is written with a trailing comma, and cutting at the last
                        // comma removes the final one.
                        dataPoint = dataPoint.Remove(dataPoint.LastIndexOf(","));
                        sw.WriteLine(dataPoint);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Error(e.Message);
                return false;
            }
            return true;
        }
    }
}
