/*
 * Builds the project explorer's file workflows: exporting audio to CSV, downloading cloud captures
 * to disk, polling cloud upload state on a timer, grouping and sorting the capture list view,
 * opening a capture, and replacing segment values. Downloads go through SaveCaptureDataFromCloud,
 * which checks the cloud task state and confines the target path to the chosen directory before
 * writing, then records the local path on the capture. Grouping and sorting share static state
 * (GroupColumnName, GroupLabelId, SortDescriptions, the last sorted header and its adorner) with
 * the CollectionViewSource. Binding paths address FileMetadata by label index, so label column
 * edits clear sorting and grouping first and keep each capture's metadata list in MetadataLabels
 * order. Opening a capture resets the timing log, loads data and label values, then sends a load
 * summary from a background thread.
 */
using DataStudio.Common.Extractors;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.ProjectExplorer;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using ToastNotifications.Lifetime;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Properties;
using Label = DataStudio.BusinessAccess.Label;

namespace DataStudio.Support
{
    public static partial class ProjectExplorerSupport
    {
        /// <summary>
        /// Writes one header row (time column, then each channel's header) and one row per sample
        /// index, taking the time from the first channel and the value at that index from every
        /// channel. For example, channels "L" and "R" with two samples give three lines: the header
        /// plus "t0,L0,R0" and "t1,L1,R1". Returns null when validation yields nothing or when
        /// building or writing fails, so callers can't tell those two cases apart.
        /// </summary>
        public static AudioResult CreateCSVFileFromAudioFile(string audioFilePath, string csvSavePath)
        {
            var audioResult = MainWindowSupport.Extractor.ValidateAudioData(audioFilePath, true, false);
            if (audioResult == null || audioResult.AudioData.Count == 0) { return null; }

            var lines = new List<string>();

            var firstLine = Resources.ServerTimeColumn + ",";
            firstLine +=
                string.Join(",", audioResult.AudioData.Select(channels => channels.Header).ToList());
            lines.Add(firstLine);

            try
            {
                // The first channel's sample count sets the row count; a shorter channel throws
                // inside this try and the method returns null.
                for (var a = 0; a < audioResult.AudioData.First().SensorData.Length; a++)
                {
                    var separator = ",";
                    var newLine = audioResult.AudioData.First().Time[a].ToString();
                    foreach (var channels in audioResult.AudioData)
                    {
                        newLine = newLine + separator + channels.SensorData[a];
                    }
                    lines.Add(newLine);
                }

                // Write the file
                using (var sw = File.CreateText(csvSavePath))
                {
                    foreach (var singleLine in lines)
                        sw.WriteLine(singleLine);
                }
            }
            catch (Exception)
            {
                LogManager.Error("Could not save audio file");
                return null;
            }

            return audioResult;
        }

        public static async Task<bool> SaveCapturesFromCloud(List<Capture> capturesToDownload, CustomDialogController controller)
        {
            // Downloads go into a data folder placed beside the capture directory (its parent plus
            // the resource folder name), not into the capture directory itself.
            var captureDataDirectory = Path.Combine(Path.GetDirectoryName(Model.CaptureFileDirectory), Resources.DirectoryCaptureData);
            var createDirectory = FileOperations.CreateDirectory(captureDataDirectory);
            if (!createDirectory)
            {
                LogManager.ErrorToast("Could not create capture directory");
                return false;
            }

            var tokenSource = new CancellationTokenSource();
            try
            {
                // The dialog's cancel event only sets the token; the loop checks it before each
                // file, so a file that is already downloading finishes first.
                controller.SetCancelable(true);

                EventHandler cancelHandler = (sender, e) =>
                {
                    tokenSource.Cancel();
                };
                controller.AddCanceledEvent(cancelHandler);

                await Task.Delay(1000);

                var isCancel = false;
                var isError = false;
                try
                {
                    // The loop runs off the UI thread; isCancel and isError are captured locals
                    // read after the await.
                    await Task.Run(() =>
                    {
                        for (var index = 0; index < capturesToDownload.Count; index++)
                        {
                            var file = capturesToDownload[index];

                            if (tokenSource.IsCancellationRequested)
                            {
                                isCancel = true;
                                break;
                            }

                            // Progress is the share of files done before this one plus 0.01 and is
                            // set only after a successful file. With 4 files the bar shows 0.01,
                            // 0.26, 0.51, 0.76.
                            var percentComplete = index / (double)capturesToDownload.Count;
                            controller.SetInfoMessage("Downloading " + (index + 1) + " of " + capturesToDownload.Count + " files");

                            var success = SaveCaptureDataFromCloud(file.Dao, captureDataDirectory, file);
                            if (!success)
                            {
                                isError = true;
                                // A failed file doesn't stop the batch; the remaining files are
                                // still tried and the error is reported at the end.
                                continue;
                            }

                            controller.SetProgress(percentComplete + 0.01);
                        }

                        // These messages are set whenever the loop exits, including after a cancel
                        // or a failed file.
                        controller.SetMessage("Download Complete!");
                        controller.SetInfoMessage("");
                    });
                }
                catch (Exception)
                {
                    LogManager.Error("There was an error downloading capture files");
                    isError = true;
                }

                // The handler is detached before the results are reported so later cancels on the
                // shared controller don't reach the disposed token source.
                controller.RemoveCanceledEvent(cancelHandler);

                // Errors are checked before cancel, so a run that both failed a file and was
                // canceled reports the error toast.
                if (isError)
                {
                    LogManager.InfoToast("Some of the data could not be saved from the cloud. See log for details.");
                    return false;
                }

                if (isCancel)
                {
                    LogManager.InfoToast("Download canceled");
                    return false;
                }

                LogManager.SuccessToast("Captures downloaded");
                return true;
            }
            finally
            {
                if (tokenSource != null)
                    tokenSource.Dispose();
            }
        }

        /// <summary>
        /// Returns false without writing when the capture or its Uuid is missing, when the cloud
        /// task isn't finished, when the name would resolve outside the directory, or when loading
        /// or writing fails. On success the optional Capture gets its LocalFilePath, which
        /// LoadCapture then reads.
        /// </summary>
        public static bool SaveCaptureDataFromCloud(CaptureDao capture, string captureFileDirectory, Capture captureFileInfo = null)
        {
            if (capture == null || capture.Uuid == null)
            {
                LogManager.Error("Cloud capture failed to load. Reload project and try again");
                return false;
            }

            var isReady = CheckTaskStateStatus(capture);
            if (!isReady) { return false; }

            var isSuccessful = true;
            var localPath = Path.Combine(captureFileDirectory, capture.Name);
            // The capture name comes from the cloud record, so the combined path is resolved and
            // rejected if it leaves the target directory.
            if (!IsPathInsideDirectory(localPath, captureFileDirectory))
            {
                LogManager.Error("Invalid capture file name: " + capture.Name);
                return false;
            }

            var writeSuccessful = false;

            // Start saving the file locally
            var loadResults = capture.LoadCaptureRawFile();
            if (loadResults.Success)
            {
                // The extension check is an exact, case-sensitive match: WAV files are written as
                // raw bytes, everything else as trimmed response text.
                if(Path.GetExtension(capture.Name).Equals(Resources.ExtensionWav))
                {
                    writeSuccessful = FileOperations.WriteToFile(localPath, loadResults.RawBytes);
                }
                else
                {
                    var fileString = loadResults.ResponseContent.Trim();
                    writeSuccessful = FileOperations.WriteToFile(localPath, fileString);
                }

                if (writeSuccessful)
                {
                    LogManager.Info(capture.Name + " downloaded successfully");
                    if (captureFileInfo != null) { captureFileInfo.LocalFilePath = localPath; }
                }
                else { isSuccessful = false; }
            }
            else
            {
                LogManager.Error(loadResults.ErrorMessage ?? "");
                isSuccessful = false;
            }

            return isSuccessful;
        }

        /// <summary>
        /// Both paths are resolved to full form and the directory gets a trailing separator before
        /// the prefix test. Without it, "C:\data" would also match "C:\data2\x"; with it only paths
        /// under "C:\data\" pass. An empty directory resolves against the current directory. The
        /// comparison ignores case.
        /// </summary>
        private static bool IsPathInsideDirectory(string path, string directory)
        {
            var baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDirectory += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Refreshes the state from the cloud first. Success or no state at all counts as ready;
        /// Failure, Revoked and Retry log the task result; any other state means the file is still
        /// processing. Every state except Success and null returns false.
        /// </summary>
        private static bool CheckTaskStateStatus(CaptureDao capture)
        {
            capture.RefreshCaptureTaskState();
            if (capture.TaskState == CaptureUploadState.Success || capture.TaskState == null) { return true; }

            if (capture.TaskState == CaptureUploadState.Failure || 
                capture.TaskState == CaptureUploadState.Revoked || 
                capture.TaskState == CaptureUploadState.Retry)
            {
                LogManager.Error("File status: " + capture.TaskResult);
                return false;
            }

            LogManager.Info($"File is still processing on the cloud. Current status: {capture.TaskState}");
            return false;
        }

        /// <summary>
        /// Must run before StartUploadStatusTimer or StopUploadStatusTimer, which use the field it
        /// creates. The interval is 10,000 ms, so one check runs every 10 seconds.
        /// </summary>
        public static void InitializeUploadStatusTimer()
        {
            uploadStatusTimer = new System.Timers.Timer();
            uploadStatusTimer.Elapsed += OnTimedEvent;
            uploadStatusTimer.Interval = 10000;
        }

        /// <summary>
        /// Refreshes the status once right away, then enables polling only if it isn't already
        /// running, so repeated calls don't restart the interval.
        /// </summary>
        public static void StartUploadStatusTimer()
        {
            Model.RefreshUploadStatus();
            if (!uploadStatusTimer.Enabled) { uploadStatusTimer.Enabled = true; }
        }

        public static void StopUploadStatusTimer()
        {
            uploadStatusTimer.Enabled = false;
        }

        /// <summary>
        /// Runs on a thread pool thread. The timer is disabled first so a slow refresh can't
        /// overlap the next tick. It is re-enabled only while some capture is Sent, Started or
        /// Received; otherwise polling stays off until StartUploadStatusTimer is called again.
        /// </summary>
        private static void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            uploadStatusTimer.Enabled = false;

            // Check for pending upload jobs, stop the timer if there are no pending jobs
            var anyPendingJobs = MainWindowSupport.Model.ConnectModel.CaptureList.Any(captures =>
            {
                return captures.TaskState == CaptureUploadState.Sent ||
                       captures.TaskState == CaptureUploadState.Started ||
                       captures.TaskState == CaptureUploadState.Received;
            });

            if (!anyPendingJobs) { return; }

            // The cloud capture states are refreshed before the model's upload status so the
            // status reflects the new states.
            MainWindowSupport.Model.ConnectModel.RefreshCaptureState();
            Model.RefreshUploadStatus();

            uploadStatusTimer.Enabled = true;
        }

        /// <summary>
        /// Groups the list by the label's value, found by the label's position in MetadataLabels.
        /// The binding path, for example "FileMetadata[2].LabelValue.Value" for the third label,
        /// only works while each capture's FileMetadata keeps that order. When no label name
        /// matches, grouping state is cleared and only the name filter is refreshed.
        /// </summary>
        public static void SetGroupColumnInfo(Label label)
        {
            ClearCollectionGroupDescriptions();
            var labels = MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels.Select(l => l.Name).ToList();
            var labelIndex = labels.IndexOf(label?.Name);
            if (labelIndex >= 0)
            {
                GroupLabelId = label.LocalId;
                GroupColumnName = $"FileMetadata[{labelIndex}].LabelValue.Value";
                var groupDescription = new PropertyGroupDescription(GroupColumnName);
                CollectionViewSource.GroupDescriptions.Add(groupDescription);

                // An ascending sort on the group column is added only when no sort is active, so
                // existing user sorts are kept.
                if (SortDescriptions.Count == 0)
                {
                    var sortDescription = new SortDescription(GroupColumnName, ListSortDirection.Ascending);
                    SortDescriptions.Add(new CustomSortDescription { SortDescription = sortDescription, Label = label });
                    CollectionViewSource.SortDescriptions.Add(sortDescription);
                }
            }
            else
            {
                GroupColumnName = null;
                GroupLabelId = null;
            }

            Model.RefreshCaptureNameFilter();
        }

        /// <summary>
        /// Returns null when the source is missing, when its view isn't a ListCollectionView, or
        /// when reading the view throws InvalidOperationException.
        /// </summary>
        public static ListCollectionView GetListCollectionView()
        {
            try
            {
                return CollectionViewSource?.View as ListCollectionView;
            }
            catch (InvalidOperationException)
            {
                LogManager.Info("Invalid operation");
                return null;
            }
        }

        /// <summary>
        /// A clear that throws InvalidOperationException is logged and ignored, leaving the
        /// existing descriptions in place.
        /// </summary>
        private static void ClearCollectionSortDescriptions()
        {
            try { CollectionViewSource.SortDescriptions.Clear(); }
            catch (InvalidOperationException) { LogManager.Info("Clear operation"); }
        }

        private static void ClearCollectionGroupDescriptions()
        {
            try { CollectionViewSource.GroupDescriptions.Clear(); }
            catch (InvalidOperationException) { LogManager.Info("Clear operation"); }
        }

        /// <summary>
        /// Clears both view collections and the stored group state, and deselects the group label
        /// in project properties. The static SortDescriptions list is not cleared here.
        /// </summary>
        public static void ClearSortingDescriptions()
        {
            ClearCollectionSortDescriptions();
            ClearCollectionGroupDescriptions();
            GroupLabelId = null;
            GroupColumnName = null;
            MainWindowSupport.Model.ProjectPropertiesModel.SelectedGrouplabel = null;
        }

        /// <summary>
        /// The enabled headers are copied to a list before removal so the collection isn't changed
        /// while it is enumerated.
        /// </summary>
        public static void ClearEnabledColumnHeaders()
        {
            var enabledHeaders = Model.ProjectExplorerColumnHeaders.Where(c => c.IsHeaderEnabled).ToList();
            foreach (var enabledHeader in enabledHeaders) { Model.ProjectExplorerColumnHeaders.Remove(enabledHeader); }
            ClearEnabledColumns(LabelModeFileGridView);
        }

        /// <summary>
        /// Sets the matching value to null instead of removing the metadata entry, so every
        /// capture's FileMetadata keeps one entry per label in index order. Sorting is cleared
        /// first because the index-based binding paths are rebuilt afterwards.
        /// </summary>
        public static void DeleteLabelValueRows(LabelValue labelValue)
        {
            ClearSortingDescriptions();
            foreach (var captureFileInfo in Model.CaptureFileInfos)
            {
                var fileMetadata = captureFileInfo.FileMetadata.FirstOrDefault(m => m.LabelValue?.LocalId == labelValue.LocalId);
                if (fileMetadata != null) { fileMetadata.LabelValue = null; }
            }

            ReloadProjectExplorerColumnBindings();
        }

        /// <summary>
        /// Removes this label's entries from every capture, which shifts the indexes of later
        /// labels; sorting and grouping are cleared before that and the bindings reloaded after it.
        /// </summary>
        public static void DeleteLabelColumn(Label label)
        {
            ClearSortingDescriptions();
            RemoveColumn(label);

            foreach (var captureFileInfo in Model.CaptureFileInfos)
            {
                captureFileInfo.FileMetadata.RemoveAll(m => m.Label.LocalId == label.LocalId);
            }

            ReloadProjectExplorerColumnBindings();
            SaveColumnHeaders();
        }

        /// <summary>
        /// The label must already be in MetadataLabels, because its index there is where an empty
        /// metadata entry is inserted in each capture. A label that isn't found gives index -1.
        /// </summary>
        public static void NewLabelColumn(Label label)
        {
            ClearSortingDescriptions();

            var labels = MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels.Select(l => l.LocalId).ToList();
            var labelIndex = labels.IndexOf(label.LocalId);

            foreach (var captureFileInfo in Model.CaptureFileInfos)
            {
                captureFileInfo.FileMetadata.Insert(labelIndex, new CaptureFileMetadata { Label = label });
            }

            AddColumn(label, labelIndex);
            ReloadProjectExplorerColumnBindings();
            SaveColumnHeaders();
        }

        public static void ClearSortAdorner()
        {
            // Removes the arrow from the previously sorted header, if that header is still in an
            // adorner layer.
            if(LastHeaderSortColumn != null && ListViewSortAdorner != null && AdornerLayer.GetAdornerLayer(LastHeaderSortColumn) != null)
            {
                AdornerLayer.GetAdornerLayer(LastHeaderSortColumn).Remove(ListViewSortAdorner);
            }
        }

        /// <summary>
        /// Sorts by sortBy and keeps earlier sorts as secondary keys. Clicking the same header
        /// while it is ascending switches it to descending; any other click sorts ascending. While
        /// grouped, the group column is always the first key, ascending.
        /// </summary>
        public static void SortByColumn(string sortBy, GridViewColumnHeader headerColumn, Label label)
        {
            ClearSortAdorner();
            var sortDirection = ListSortDirection.Ascending;

            if (LastHeaderSortColumn == headerColumn && LastSortDirection == ListSortDirection.Ascending)
            {
                sortDirection = ListSortDirection.Descending;
            }

            LastSortDirection = sortDirection;
            LastHeaderSortColumn = headerColumn;
            ListViewSortAdorner = new SortAdorner(LastHeaderSortColumn, sortDirection);
            AdornerLayer.GetAdornerLayer(LastHeaderSortColumn).Add(ListViewSortAdorner);

            // The previous sort keys are copied before the shared list is rebuilt; a key on the
            // clicked column is dropped so it appears once, in its new position.
            var descriptions = SortDescriptions.ToList();
            SortDescriptions.Clear();
            ClearCollectionSortDescriptions();

            if (!string.IsNullOrEmpty(GroupColumnName) && !sortBy.Equals(GroupColumnName))
            {
                var groupSortDescription = descriptions.FirstOrDefault(s => s.SortDescription.PropertyName.Equals(GroupColumnName));
                if (groupSortDescription != null) { descriptions.Remove(groupSortDescription); }
                SortDescriptions.Add(
                    new CustomSortDescription
                    {
                        SortDescription = new SortDescription(GroupColumnName, ListSortDirection.Ascending)
                    });
            }

            var existingSortDescription = descriptions.FirstOrDefault(s => s.SortDescription.PropertyName.Equals(sortBy));
            if (existingSortDescription != null) { descriptions.Remove(existingSortDescription); }

            SortDescriptions.Add(
                new CustomSortDescription
                    { SortDescription = new SortDescription(sortBy, sortDirection), Label = label });

            // Earlier keys are kept only up to a total that falls as the list grows: 3 keys above
            // 500 files, 2 above 5,000 and 1 above 20,000. The total counts the group key and the
            // new key. For example, with 6,000 files and grouping on, the list already holds 2
            // keys, so every earlier key is dropped. Dropped keys are not kept for later clicks.
            foreach (var sortDescription in descriptions)
            {
                if (Model.CaptureFileInfos.Count > 500 && SortDescriptions.Count >= 3) { break; }
                if (Model.CaptureFileInfos.Count > 5000 && SortDescriptions.Count >= 2) { break; }
                if (Model.CaptureFileInfos.Count > 20000 && SortDescriptions.Count >= 1) { break; }

                SortDescriptions.Add(sortDescription);
            }

            // The view is filled only from the rebuilt list, after the view's own descriptions
            // were cleared above.
            foreach (var sortDescription in SortDescriptions)
            {
                CollectionViewSource.SortDescriptions.Add(sortDescription.SortDescription);
            }

            Model.RefreshCaptureNameFilter();
        }

        /// <summary>
        /// Sets the current file before anything else, so it stays set even when a later step
        /// returns false. A cloud-only capture is downloaded into the capture directory first,
        /// which sets LocalFilePath for the sensor load.
        /// </summary>
        public static bool LoadCapture(Capture captureFileInfo)
        {
            LabelExplorerSupport.Model.CurrentFileInfo = captureFileInfo;

            if(captureFileInfo.ServerState == ServerState.CloudOnly)
            {
                var isSuccessful = DownloadFromServer(captureFileInfo);
                if (!isSuccessful) { return false; }
            }

            // The timing log is reset here so entries added through LogElapsedTime during this
            // load belong to this capture.
            var openCaptureStartTime = DateTime.Now;
            LastUpdateTime = DateTime.Now;
            CaptureUpdates.Clear();

            var isCaptureSuccessful = GraphSupport.LoadLocalSensorData(captureFileInfo.LocalFilePath);
            if (!isCaptureSuccessful) { return false; }

            LoadVideoConfigurations(captureFileInfo.VideoConfigurations);
            // Trim bounds come from the current video display when there is one, otherwise from
            // the capture, where a missing bound is 0.
            if(MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay != null)
            {
                MainWindowSupport.Extractor.SavedTrimSensorStart = MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay.TrimSensorStart;
                MainWindowSupport.Extractor.SavedTrimSensorEnd = MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay.TrimSensorEnd;
            }
            else
            {
                MainWindowSupport.Extractor.SavedTrimSensorStart = captureFileInfo.TrimSensorStart ?? 0;
                MainWindowSupport.Extractor.SavedTrimSensorEnd = captureFileInfo.TrimSensorEnd ?? 0;
            }

            var isLabelValueSuccessful = LabelExplorerSupport.LoadCaptureValues(captureFileInfo);
            if (!isLabelValueSuccessful) { return false; }

            // The load summary is sent on a background thread after a successful load, so the open
            // isn't delayed by it.
            ObjectHelper.RunBackgroundThread(() =>
            {
                LogCaptureInfo(openCaptureStartTime);
            });

            return true;
        }

        /// <summary>
        /// The cloud capture is matched by Uuid; when none matches, SaveCaptureDataFromCloud
        /// receives null and returns false.
        /// </summary>
        public static bool DownloadFromServer(Capture selectedInfo)
        {
            if (!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                LogManager.InfoToast("This file has not been saved to your computer. Enable cloud sync to download files from the cloud");
                return false;
            }

            var selectedCloudCapture = MainWindowSupport.Model.ConnectModel.CaptureList.FirstOrDefault(c => c.Uuid == selectedInfo.Uuid);
            return SaveCaptureDataFromCloud(selectedCloudCapture, Model.CaptureFileDirectory, selectedInfo);
        }

        /// <summary>
        /// Time of the previous LogElapsedTime call, or of the start of the current capture load.
        /// </summary>
        private static DateTime LastUpdateTime { get; set; }

        /// <summary>
        /// Records the seconds since the previous entry, rounded to milliseconds, then moves the
        /// mark. Calls at 0.2 s and 1.5 s after a reset log 0.2 and 1.3.
        /// </summary>
        public static void LogElapsedTime(string tag, string message)
        {
            var elaspedTime = Math.Round((DateTime.Now - LastUpdateTime).TotalSeconds, 3);
            var updateDetail = new LogDetailDto { Time = elaspedTime, Tag = tag, Message = message };
            CaptureUpdates.Add(updateDetail);
            LastUpdateTime = DateTime.Now;
        }

        /// <summary>
        /// Gathers counts from the loaded graph and label models and sends them to the server log
        /// as a JSON object, including the per-step timings in CaptureUpdates. Exceptions are sent
        /// to the server log and not rethrown, because this runs on a background thread.
        /// </summary>
        private static void LogCaptureInfo(DateTime timeStartLoading)
        {
            #region LogTime

            try
            {
                var timeEnd = DateTime.Now;
                var t = timeEnd - timeStartLoading;
                var timeElapsedSeconds = t.TotalSeconds;
                // A fixed en-US culture keeps "." as the decimal separator and "," as the
                // thousands separator whatever the user's locale, so 1234567 becomes "1,234,567".
                var timeElapsed = timeElapsedSeconds.ToString("0.0000",
                    new CultureInfo("en-US"));

                var totalTracks = GraphSupport.Model.LiveGraphViewModels.Count;

                var totalColumns = 0;
                var columnsPerTrack = new List<int>();

                foreach (var track in GraphSupport.Model.LiveGraphViewModels)
                {
                    var total = track.RenderableSeriesCollection.Count;
                    totalColumns += total;
                    columnsPerTrack.Add(total);
                }

                var totalSegments = LabelExplorerSupport.Model.CaptureLabelValueList.Count;
                var totalSegmentsFormat = string.Format(new CultureInfo("en-US"), @"{0:N0}", totalSegments);

                var totalSamples = LabelExplorerSupport.Model.CurrentFileInfo?.NumberSamples ?? 0;
                var totalSamplesFormat = string.Format(new CultureInfo("en-US"), @"{0:N0}", totalSamples);

                var fileSize = LabelExplorerSupport.Model.CurrentFileInfo.FileSize ?? 0;

                var sampleRate = GraphSupport.Model.SampleRate;
                double totalSeconds = 0;
                var lengthTime = "";
                // Length is samples divided by the rate, for example 48,000 samples at 16,000 Hz
                // gives 3 s, shown as "00:00:03:000". With a rate of 0 or less the length stays
                // empty and 0.
                if (sampleRate > 0)
                {
                    totalSeconds = ((double)totalSamples / sampleRate);
                    var ts = TimeSpan.FromSeconds(totalSeconds);
                    lengthTime = ts.ToString(@"hh\:mm\:ss\:fff");
                }

                var logMessage = totalSegmentsFormat + " segments | " +
                                 totalSamplesFormat + " samples " +
                                 $"| {sampleRate} hz | {lengthTime} " +
                                 @"| " + timeElapsed + " seconds elapsed";

                var properties = new Dictionary<string, object>
                {
                    { "summary", logMessage },
                    { "total_samples", totalSamples },
                    { "sample_rate", sampleRate },
                    { "file_length_time", lengthTime },
                    { "total_seconds", totalSeconds },
                    { "total_segments", totalSegments },
                    { "total_tracks", totalTracks },
                    { "total_columns", totalColumns },
                    { "file_size", fileSize },
                    { "project_uuid", Model.CurrentProject?.Uuid },
                    { "capture_uuid", LabelExplorerSupport.Model.CurrentFileInfo?.Uuid },
                    { "time_elapsed", timeElapsedSeconds },
                    { "log_details", JsonConvert.SerializeObject(CaptureUpdates) },
                };

                LogManager.ServerLog(LogLevel.INFO, "load_capture", LogTag.None, JsonConvert.SerializeObject(properties));
            }
            catch (Exception ex)
            {
                LogManager.ServerLog("LogCaptureInfo", ex);
            }
            #endregion
        }

        /// <summary>
        /// Reloads label values only when the open capture is among the selected files, matched by
        /// LocalId, and closes it if that reload fails. Returns true when nothing needed reloading.
        /// </summary>
        public static bool RefreshCurrentFile(List<Capture> selectedCaptureFiles)
        {
            var capture = LabelExplorerSupport.Model.CurrentFileInfo;

            if (capture != null)
            {
                if (selectedCaptureFiles.Select(f => f.LocalId).Contains(capture.LocalId))
                {
                    var refreshLabelValues = LabelExplorerSupport.LoadCaptureValues(capture);
                    if (!refreshLabelValues)
                    {
                        MainWindowSupport.CloseCapture();
                    }

                    return refreshLabelValues;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs in order: confirm a reload is allowed, reload the project's captures, then reload
        /// label values. The first two stop the method on failure. A failed value load closes the
        /// capture, but the file count is still reported.
        /// </summary>
        public static async Task RefreshAllFilesInCaptureList()
        {
            var isReady = await LabelExplorerSupport.IsReloadProjectReady("refresh project files");
            if (!isReady) { return; }

            var successful = await ProjectSelectSupport.LoadProjectChildren();
            if (!successful) { return; }

            var isLoaded = await LabelExplorerSupport.LoadCaptureValuesDialog();
            if (!isLoaded)
            {
                MainWindowSupport.CloseCapture();
            }

            var total = Model.CaptureFileInfos.Count();
            if (total > 0)
            {
                LogManager.SuccessToast("Loaded " + total.ToString("N0") + " file(s)");
            }
        }

        /// <summary>
        /// Any open capture is closed first. An invalid system date closes the project and the
        /// connection and returns to the main window. A failed load closes the partly loaded
        /// capture.
        /// </summary>
        public static async Task<bool> OpenCaptureFile(Capture captureFileInfo)
        {
            MainWindowSupport.CloseCapture();

            var isAccountValid = MainWindowSupport.CheckSystemDateValid();
            if (!isAccountValid)
            {
                MessageBox.Show("Refresh account status to continue", "Account Status", MessageBoxButton.OK);
                await MainWindowSupport.CloseProject();
                MainWindowSupport.Model.ConnectModel.CloseConnection();
                await MainWindowSupport.ChangeWindow(ApplicationWindow.Main);
                return false;
            }

            var loadCapture = LoadCapture(captureFileInfo);
            if (!loadCapture)
            {
                MainWindowSupport.CloseCapture();
                return false;
            }

            MainWindowSupport.Model.RefreshLabelWindowTitle();

            return true;
        }

        /// <summary>
        /// Only cloud-only captures are downloaded. With none, it returns true without opening a
        /// dialog; otherwise the progress dialog is closed after the download whatever the result.
        /// </summary>
        public static async Task<bool> Download(List<Capture> captures)
        {
            if (!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                LogManager.InfoToast("Enable cloud sync to download the selected file(s) from the cloud");
                return false;
            }

            var capturesToDownload = captures.Where(files => files.ServerState == ServerState.CloudOnly).ToList();
            if (capturesToDownload.Count == 0) { return true; }

            var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Getting capture list...");
            var isSuccessful = await SaveCapturesFromCloud(capturesToDownload, controller);
            await controller.CloseAsync();

            return isSuccessful;
        }

        /// <summary>
        /// Replaces values: existing values matching these captures, session and label values are
        /// removed first, then the new batch is added. The two steps are separate batches, so a
        /// failed add leaves the earlier removal in place. Last-modified times are refreshed only
        /// for a connected cloud project.
        /// </summary>
        public static bool AddCaptureLabelValues(List<CaptureLabelValue> captureLabelValueResults, List<Capture> captures, Session session, List<LabelValue> labelValues)
        {
            var removeSuccessful = RemoveCaptureLabelValues(captures, session, labelValues);
            if (!removeSuccessful) { return false; }

            var createResults = Model.CurrentProject.AddCaptureLabelValuesBatch(captureLabelValueResults, session, true);
            if (!createResults.Success)
            {
                createResults.PrintError("Could not save segments");
                return false;
            }

            if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                MainWindowSupport.Model.ConnectModel.RefreshLastModified(captures);
            }

            return true;
        }

        /// <summary>
        /// Returns true without calling the batch delete when no values match.
        /// </summary>
        public static bool RemoveCaptureLabelValues(List<Capture> captures, Session session, List<LabelValue> labelValues)
        {
            var captureLabelValuesToRemove =
                DatabaseSupport.GetCaptureLabelValues(captures, session, labelValues);

            if (captureLabelValuesToRemove.Count > 0)
            {
                var deleteResults = Model.CurrentProject.RemoveCaptureLabelValuesBatch(captureLabelValuesToRemove);
                if (!deleteResults.Success)
                {
                    deleteResults.PrintError("Could not delete segments");
                    return false;
                }
            }

            return true;
        }
    }
}
