/*
 * Builds and applies lists of links between captures and video files, keeping every pending link
 * in the shared static Model so that a load step and a later save step can work on the same list.
 * One of the Load methods first fills Model.VideoLinkList from captures, from missing files or
 * from a folder search, and marks each link's IsVideoLinkUpdate flag. The user then adjusts the
 * flags or new paths, and AddMatchingVideoLinks, UpdateVideoLinks or RemoveVideoLinks acts only on
 * links whose IsVideoLinkUpdate flag is set. Those three methods change each capture's
 * VideoConfigurations in a Task.Run worker behind a cancelable progress dialog, then pass the
 * touched captures to UpdateCaptureVideos to be saved. When the affected capture is the one
 * currently open, they also update the main window's media sources.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.Metadata;
using DataStudio.Models.VideoManagement;
using DataStudio.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Capture = DataStudio.BusinessAccess.Capture;

namespace DataStudio.Support
{
    public static class VideoManagementSupport
    {
        /// <summary>
        /// Shared state for every method here: each Load method replaces VideoLinkList, and the
        /// search and relink methods read their options and selection from it.
        /// </summary>
        public static readonly VideoManagementModel Model = new VideoManagementModel();

        /// <summary>
        /// Builds one link per existing video of each capture, all enabled. When selectVideoPaths
        /// is null or empty, every link starts flagged for update. Otherwise only the listed
        /// absolute paths are flagged: with videos a.mp4 and b.mp4 and selectVideoPaths holding
        /// only a.mp4's path, b.mp4 gets IsVideoLinkUpdate false.
        /// </summary>
        public static void LoadVideoLinksToRemove(List<Capture> captures, List<string> selectVideoPaths = null)
        {
            var videoLinkList = new List<VideoLink>();

            foreach (var capture in captures)
            {
                // Captures with no video list add no links here, so they take no part in a later
                // remove.
                if (capture.VideoConfigurations != null)
                {
                    foreach (var videoInfo in capture.VideoConfigurations)
                    {
                        var videoLink = new VideoLink
                        {
                            Capture = capture,
                            VideoName = videoInfo.FileName,
                            VideoDirectoryPath = Path.GetDirectoryName(videoInfo.AbsoluteFilePath),
                            IsVideoLinkUpdate = true,
                            IsVideoLinkEnabled = true
                        };
                        // Matching uses List.Contains with exact string equality, so a path that
                        // differs only in letter case or separators is not selected.
                        if (selectVideoPaths != null && selectVideoPaths.Count > 0 &&
                            !selectVideoPaths.Contains(videoInfo.AbsoluteFilePath))
                        {
                            videoLink.IsVideoLinkUpdate = false;
                        }
                        videoLinkList.Add(videoLink);
                    }
                }
            }
            // The old list is replaced as a whole, not merged.
            Model.VideoLinkList = videoLinkList;
        }

        /// <summary>
        /// Lists only the videos whose absolute path no longer exists on disk. Each such link
        /// starts unflagged and disabled, with "Not selected" placeholders, until
        /// LocateMissingVideoLink gives it a new path.
        /// </summary>
        public static void LoadMissingVideoLinks(List<Capture> captureList)
        {
            var videoLinkList = new List<VideoLink>();

            foreach (var capture in captureList)
            {
                // File.Exists is checked at load time, so a file that comes back later still
                // appears in this list until it is loaded again.
                foreach (var videoInfo in capture.VideoConfigurations.Where(c => !File.Exists(c.AbsoluteFilePath)))
                {
                    var videoLink = new VideoLink
                    {
                        Capture = capture,
                        VideoName = videoInfo.FileName,
                        VideoDirectoryPath = Path.GetDirectoryName(videoInfo.AbsoluteFilePath),
                        IsVideoLinkUpdate = false,
                        IsVideoLinkEnabled = false,
                        NewVideoName = "Not selected",
                        NewVideoDirectoryPath = "Not selected"
                    };
                    videoLinkList.Add(videoLink);
                }
            }


            Model.VideoLinkList = videoLinkList;
        }

        /// <summary>
        /// Searches the top level of Model.VideoSearchDirectory for .mp4 and .mov files and pairs
        /// each capture with the first file whose name, normalized the same way, equals the capture
        /// name. Every capture gets exactly one link, either a flagged match or a disabled "Not
        /// found" placeholder, and the result replaces Model.VideoLinkList.
        /// </summary>
        public static async Task LoadMatchingVideoLinks(List<Capture> captureList)
        {
            // Without a search directory there is nothing to scan, so the method shows an error
            // toast and returns before any dialog opens.
            if (string.IsNullOrEmpty(VideoManagementSupport.Model.VideoSearchDirectory))
            {
                LogManager.ErrorToast("Select a video directory to search");
                return;
            }

            using (var tokenSource = new CancellationTokenSource())
            {
                var controller =
                    await ObjectHelper.LoadProgressDialogController("Please Wait", "Searching for matching videos...");
                controller.SetCancelable(true);
                // Canceling only sets the token; the worker checks it once per capture, so the
                // capture in progress finishes its file loop first.
                controller.AddCanceledEvent(((sender, args) =>
                {
                    tokenSource.Cancel();
                    LogManager.InfoToast("Search canceled");
                }));

                try
                {
                    // Directory.GetFiles without a SearchOption does not look in subfolders. The
                    // extension test ignores case, so ".MP4" also qualifies.
                    var videoFileList = Directory.GetFiles(VideoManagementSupport.Model.VideoSearchDirectory)
                        .Where(f =>
                            Path.GetExtension(f).Equals(Resources.ExtensionMp4, StringComparison.OrdinalIgnoreCase) ||
                            Path.GetExtension(f).Equals(Resources.ExtensionMov, StringComparison.OrdinalIgnoreCase)).ToList();
                    var progress = 0;
                    // The denominator below is the count plus one, so the bar never reaches full:
                    // with 3 captures it shows 1/4, 2/4 and 3/4.
                    var totalFiles = captureList.Count;
                    var videoCount = 0;
                    var videoLinkList = new List<VideoLink>();

                    await Task.Run(() =>
                    {
                        foreach (var capture in captureList)
                        {
                            controller.SetProgress(((double) (++progress)) / (totalFiles + 1));
                            // Returning here only leaves the lambda. The code after the await
                            // still runs, so a canceled search still shows a toast and stores the
                            // partial list built so far.
                            if (tokenSource.IsCancellationRequested) return;

                            // With IgnoreCase the class removes every character that is not a
                            // letter, digit or space, so "Run_01-A" becomes "Run01A" before
                            // lowering.
                            var regex = new Regex("[^a-z0-9 ]+", RegexOptions.IgnoreCase);

                            var captureName = capture.NameNoExtension;
                            if (VideoManagementSupport.Model.IgnoreWhiteSpace)
                            {
                                // Only the space character is removed, not tabs or other
                                // whitespace.
                                captureName = captureName.Replace(" ", string.Empty);
                            }
                            if (VideoManagementSupport.Model.IgnorePunctuation)
                            {
                                // Lowercasing happens only inside this branch. With
                                // IgnorePunctuation off, the comparison stays case-sensitive.
                                captureName = regex.Replace(captureName, string.Empty).ToLower();
                            }

                            var matchingFound = false;
                            foreach (var videoFilePath in videoFileList)
                            {
                                // The file name is normalized by the same steps as the capture
                                // name, so both sides are compared under the same options.
                                var videoFileName = Path.GetFileNameWithoutExtension(videoFilePath);
                                if (VideoManagementSupport.Model.IgnoreWhiteSpace)
                                {
                                    videoFileName = videoFileName.Replace(" ", string.Empty);
                                }
                                if (VideoManagementSupport.Model.IgnorePunctuation)
                                {
                                    videoFileName = regex.Replace(videoFileName, string.Empty).ToLower();
                                }

                                // An exact ordinal match is required; a name that only contains
                                // the capture name does not match.
                                var matches = videoFileName.Equals(captureName);
                                if (matches)
                                {
                                    var videoLink = new VideoLink
                                    {
                                        Capture = capture,
                                        VideoName = Path.GetFileName(videoFilePath),
                                        VideoDirectoryPath = Path.GetDirectoryName(videoFilePath),
                                        IsVideoLinkUpdate = true,
                                        IsVideoLinkEnabled = true
                                    };
                                    videoLinkList.Add(videoLink);
                                    matchingFound = true;
                                    videoCount++;
                                    // The first matching file in GetFiles order wins, and any
                                    // later duplicates are ignored for this capture.
                                    break;
                                }
                            }

                            if (!matchingFound)
                            {
                                // This placeholder keeps every capture visible in the result list.
                                // Both flags are false, so the save methods skip it.
                                var videoLink = new VideoLink
                                {
                                    Capture = capture,
                                    VideoName = "Not found",
                                    VideoDirectoryPath = "Not found",
                                    IsVideoLinkUpdate = false,
                                    IsVideoLinkEnabled = false
                                };
                                videoLinkList.Add(videoLink);
                            }
                        }
                    });

                    // videoCount counts only real matches, not placeholders.
                    if (videoCount > 0)
                    {
                        LogManager.SuccessToast($"Found {videoCount} matching video file(s)");
                    }
                    else
                    {
                        LogManager.InfoToast("No matching videos found");
                    }

                    // Reached only when nothing was thrown; after an exception the earlier list
                    // stays in place.
                    VideoManagementSupport.Model.VideoLinkList = videoLinkList;
                }
                catch (Exception e)
                {
                    LogManager.ErrorToast("Video search failed. " + e.Message);
                    LogManager.ServerLog("Video search failed", e);
                }
                finally
                {
                    // The dialog is closed on every path, including failure and cancel.
                    await controller.CloseAsync();
                }
            }
        }

        /// <summary>
        /// Lets the user pick one file. Anything other than .mp4 or .mov is dropped silently before
        /// the selected link is relinked.
        /// </summary>
        public static void LocateMissingVideoLink()
        {
            var openFileDialog = new OpenFileDialog {Multiselect = false, Filter = Resources.FilterVideo};

            if (openFileDialog.ShowDialog() == true)
            {
                var filenames = openFileDialog.FileName;

                if (!Path.GetExtension(filenames).Equals(Resources.ExtensionMp4, StringComparison.InvariantCultureIgnoreCase) &&
                    !Path.GetExtension(filenames).Equals(Resources.ExtensionMov, StringComparison.InvariantCultureIgnoreCase)) return;

                LocateMissingVideoLink(filenames);
            }
        }

        /// <summary>
        /// Points Model.SelectedVideoLink at videoFilePath. With IsAutoRelink on, it also tries to
        /// relink the other unflagged links on the guess that the same folder layout was moved to a
        /// new place.
        /// </summary>
        public static void LocateMissingVideoLink(string videoFilePath)
        {
            // With nothing selected, the chosen file is ignored and nothing is updated.
            if (Model.SelectedVideoLink == null) return;

            // Starts at 1 to count the selected link itself, so the toast total includes it.
            var count = 1;

            var newVideoDirectoryPath = Path.GetDirectoryName(videoFilePath);
            Model.SelectedVideoLink.UpdateVideoPath(videoFilePath);

            if (Model.IsAutoRelink)
            {
                // This value is read from the selected link after its UpdateVideoPath call.
                var oldVideoDirectoryPath = Model.SelectedVideoLink.VideoDirectoryPath;
                // The parent of the chosen file's folder is treated as the new root. For a chosen
                // file D:\New\Run1\x.mp4 the root is D:\New.
                var newRootDirectoryPath = Directory.GetParent(newVideoDirectoryPath).FullName;
                
                // Only links not yet flagged for update are tried.
                foreach (var videoLink in Model.VideoLinkList.Where(v => !v.IsVideoLinkUpdate))
                {
                    //Directory structure should remain the same, but it's new location
                    var subDirectoryName = Path.GetFileName(videoLink.VideoDirectoryPath);
                    // Keeps only the last folder name of the old location: an old path
                    // C:\Old\Run2\y.mp4 with root D:\New gives D:\New\Run2\y.mp4.
                    var newVideoFilePath = Path.Combine(newRootDirectoryPath, subDirectoryName, videoLink.VideoName);

                    if (File.Exists(newVideoFilePath))
                    {
                        videoLink.UpdateVideoPath(newVideoFilePath);
                        count++;
                    }
                    else if (videoLink.VideoDirectoryPath.Equals(oldVideoDirectoryPath))
                    {
                        var newVideoPath = Path.Combine(newVideoDirectoryPath, videoLink.VideoName);
                        if (File.Exists(newVideoPath))
                        {
                            videoLink.UpdateVideoPath(newVideoPath);
                            count++;
                        }
                    }
                }

                // count above 1 means at least one other link was relinked; relinking only the
                // selected file shows no toast.
                if (count > 1)
                {
                    LogManager.SuccessToast($"Found {count} matching video file(s)");
                }
            }
        }

        /// <summary>
        /// Shows a multi-select file dialog and keeps only .mp4 and .mov files. Canceling the
        /// dialog returns without any change, while confirming with no valid file passes an empty
        /// list on, which adds nothing.
        /// </summary>
        public static void AddVideoLinks(Capture capture)
        {
            var openFileDialog = new OpenFileDialog {Multiselect = true, Filter = Resources.FilterVideo};
            var selectedFiles = new List<string>();

            if (openFileDialog.ShowDialog() == true)
            {
                selectedFiles.AddRange(openFileDialog.FileNames
                    .Where(filenames =>
                    Path.GetExtension(filenames).Equals(Resources.ExtensionMp4, StringComparison.InvariantCultureIgnoreCase) ||
                    Path.GetExtension(filenames).Equals(Resources.ExtensionMov, StringComparison.InvariantCultureIgnoreCase)).ToList());
            }
            else return;

            AddVideoLinks(capture, selectedFiles);
        }

        /// <summary>
        /// Appends each new file as a video of the capture, then saves the capture's offline
        /// properties once if anything was added.
        /// </summary>
        public static void AddVideoLinks(Capture capture, List<string> selectedFiles)
        {
            var videoConfigurationsList = capture.VideoConfigurations;
            if (videoConfigurationsList == null)
            {
                // A fresh list is assigned to the capture only if at least one video is added, so
                // a capture with no videos stays null otherwise.
                videoConfigurationsList = new List<VideoInfo>();
            }

            var count = 0;
            foreach (var filepath in selectedFiles)
            {
                // Files already linked by the exact same absolute path are skipped, so selecting
                // the same file twice adds it once.
                if (!videoConfigurationsList.Any(v => v.AbsoluteFilePath.Equals(filepath)))
                {
                    // The stored FilePath is relative to the current project file, while
                    // AbsoluteFilePath keeps the full path the other methods compare against.
                    var videoFilePath = ObjectHelper.MakeRelativePath(ProjectExplorerSupport.Model.CurrentProjectFilePath, filepath);
                    var newVideoConfiguration = new VideoInfo
                    {
                        FilePath = videoFilePath,
                        AbsoluteFilePath = filepath,
                        TrimSensorStart = capture.TrimSensorStart.GetValueOrDefault(),
                        TrimSensorEnd = capture.TrimSensorEnd.GetValueOrDefault(),
                        TrimVideoStart = 0,
                        TrimVideoEnd = 1
                    };
                    videoConfigurationsList.Add(newVideoConfiguration);
                    count++;

                    // If the capture is open, the new source appears in the player at once. The
                    // first source becomes the display only when none is shown yet.
                    if (LabelExplorerSupport.Model.IsCurrentCapture(capture))
                    {
                        MainWindowSupport.Model.MediaDataModel.VideoSources.Add(newVideoConfiguration);
                        if (MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay == null)
                        {
                            MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay =
                                MainWindowSupport.Model.MediaDataModel.VideoSources.FirstOrDefault();
                        }
                    }
                }
            }

            if (count > 0)
            {
                // When the capture already had a list, items were added to that same list above;
                // this assignment matters for the null case.
                capture.VideoConfigurations = videoConfigurationsList;

                // The save result decides between a success toast with a refresh of the project
                // view and an error toast.
                var result = capture.UpdateOfflineProperties();
                if (result.Success)
                {
                    LogManager.SuccessToast($"{count} video(s) added");
                    ProjectExplorerSupport.Model.RefreshSelectedCaptureVideoStatus();
                    ProjectExplorerSupport.Model.CheckVideoColumnVisibility();
                }
                else
                {
                    result.PrintErrorToast("Could not save video information");
                }
            }
        }

        /// <summary>
        /// Saves the flagged links from Model.VideoLinkList, usually those produced by
        /// LoadMatchingVideoLinks, as new video configurations on their captures. Returns false if
        /// saving fails or an exception is thrown.
        /// </summary>
        public static async Task<bool> AddMatchingVideoLinks()
        {
            using (var tokenSource = new CancellationTokenSource())
            {
                var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Saving video links...");
                controller.SetCancelable(true);
                controller.AddCanceledEvent(((sender, args) =>
                {
                    tokenSource.Cancel();
                    LogManager.InfoToast("Save canceled");
                }));

                try
                {
                    var videoCount = 0;
                    var capturesToSave = new List<Capture>();
                    // Only flagged links are used, so "Not found" and unflagged entries are
                    // skipped.
                    var videosToSave = Model.VideoLinkList.Where(v => v.IsVideoLinkUpdate).ToList();

                    var progress = 0;
                    var totalFiles = videosToSave.Count;

                    await Task.Run(() =>
                    {
                        foreach (var videoLink in videosToSave)
                        {
                            // Same progress scheme as the search: with 2 links the steps are 1/3
                            // and 2/3.
                            controller.SetProgress(((double)(++progress)) / (totalFiles + 1));
                            // After a cancel, the links handled so far are still saved by the code
                            // that follows the await.
                            if (tokenSource.IsCancellationRequested) return;

                            var currentVideoConfigurations = new List<VideoInfo>();
                            if (videoLink.Capture.VideoConfigurations != null)
                            {
                                currentVideoConfigurations = videoLink.Capture.VideoConfigurations;
                            }

                            var videoFilePath = Path.Combine(videoLink.VideoDirectoryPath, videoLink.VideoName);
                            // A link already present by absolute path adds nothing but is still
                            // counted and its capture still saved below.
                            if (!currentVideoConfigurations.Any(v => v.AbsoluteFilePath.Equals(videoFilePath)))
                            {
                                var newVideoConfiguration = new VideoInfo
                                {
                                    FilePath = ObjectHelper.MakeRelativePath(ProjectExplorerSupport.Model.CurrentProjectFilePath, videoFilePath),
                                    AbsoluteFilePath = videoFilePath,
                                    TrimSensorStart = videoLink.Capture.TrimSensorStart.GetValueOrDefault(),
                                    TrimSensorEnd = videoLink.Capture.TrimSensorEnd.GetValueOrDefault(),
                                    TrimVideoStart = 0,
                                    TrimVideoEnd = 1
                                };

                                currentVideoConfigurations.Add(newVideoConfiguration);

                                if (LabelExplorerSupport.Model.IsCurrentCapture(videoLink.Capture))
                                {
                                    // The media model is changed through ThreadInvoke rather than
                                    // directly from inside the Task.Run worker.
                                    ObjectHelper.ThreadInvoke(() =>
                                    {
                                        MainWindowSupport.Model.MediaDataModel.VideoSources
                                            .Add(newVideoConfiguration);
                                        if (MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay == null)
                                        {
                                            MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay =
                                                MainWindowSupport.Model.MediaDataModel.VideoSources.FirstOrDefault();
                                        }
                                    });
                                }
                            }

                            videoLink.Capture.VideoConfigurations = currentVideoConfigurations;
                            // No duplicate check here, so a capture with several flagged links is
                            // added to the save list once per link.
                            capturesToSave.Add(videoLink.Capture);
                            videoCount++;
                        }
                    });

                    if (videoCount > 0)
                    {
                        LogManager.SuccessToast($"{videoCount} video(s) updated");
                        ProjectExplorerSupport.Model.RefreshSelectedCaptureVideoStatus();
                        ProjectExplorerSupport.Model.CheckVideoColumnVisibility();
                    }

                    // The save runs even when videoCount is zero or the loop was canceled, and
                    // then gets the partial or empty list.
                    var result = ProjectExplorerSupport.Model.CurrentProject.UpdateCaptureVideos(capturesToSave);
                    if (!result.Success)
                    {
                        result.PrintErrorToast("Could not save video information");
                        return false;
                    }

                    return true;
                }
                catch (Exception e)
                {
                    LogManager.Error("Updating video links failed. " + e.Message);
                    LogManager.ServerLog("Updating video links failed", e);
                    return false;
                }
                finally
                {
                    await controller.CloseAsync();
                }
            }
        }

        /// <summary>
        /// For each flagged link, finds the capture's video whose absolute path equals the old
        /// directory plus name, and moves it to NewVideoDirectoryPath plus NewVideoName. Changed
        /// captures are then saved, and the player is reloaded when the open capture is among them.
        /// </summary>
        public static async Task<bool> UpdateVideoLinks()
        {
            using (var tokenSource = new CancellationTokenSource())
            {
                var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Updating videos...");
                controller.SetCancelable(true);
                controller.AddCanceledEvent(((sender, args) =>
                {
                    tokenSource.Cancel();
                    LogManager.InfoToast("Update canceled");
                }));

                try
                {
                    var videoCount = 0;
                    var capturesToSave = new List<Capture>();
                    var videosToSave = Model.VideoLinkList.Where(v => v.IsVideoLinkUpdate).ToList();

                    var progress = 0;
                    var totalFiles = videosToSave.Count;

                    await Task.Run(() =>
                    {
                        foreach (var videoLink in videosToSave)
                        {
                            controller.SetProgress(((double)(++progress)) / (totalFiles + 1));
                            if (tokenSource.IsCancellationRequested) return;

                            var currentVideoConfigurations = new List<VideoInfo>();
                            if (videoLink.Capture.VideoConfigurations != null)
                            {
                                currentVideoConfigurations = videoLink.Capture.VideoConfigurations;
                            }

                            var originalFilePath = Path.Combine(videoLink.VideoDirectoryPath, videoLink.VideoName);
                            // Matching is by exact string equality of the absolute path; a link
                            // whose old path no longer matches any configuration is skipped and
                            // not counted.
                            var modifiedVideoConfiguration =
                                currentVideoConfigurations.FirstOrDefault(v => v.AbsoluteFilePath.Equals(originalFilePath));

                            if (modifiedVideoConfiguration != null)
                            {
                                // Path.Combine uses the New fields as they stand, so a link still
                                // holding the "Not selected" placeholders would get that text as
                                // its path.
                                var newVideoFilePath = Path.Combine(videoLink.NewVideoDirectoryPath, videoLink.NewVideoName);

                                // The stored project-relative FilePath and the AbsoluteFilePath
                                // that the player and the video status read both move.
                                modifiedVideoConfiguration.FilePath =
                                    ObjectHelper.MakeRelativePath(ProjectExplorerSupport.Model.CurrentProjectFilePath,
                                        newVideoFilePath);
                                modifiedVideoConfiguration.AbsoluteFilePath = newVideoFilePath;
                                videoLink.Capture.VideoConfigurations = currentVideoConfigurations;
                                videoCount++;

                                // Captures are deduplicated by NameNoExtension, so several videos
                                // of one capture lead to a single save entry.
                                if (!capturesToSave.Any(
                                    c => c.NameNoExtension.Equals(videoLink.Capture.NameNoExtension)))
                                {
                                    capturesToSave.Add(videoLink.Capture);
                                }
                            }
                        }
                    });

                    // The success toast is skipped when nothing matched, but the save below still
                    // runs.
                    if (videoCount > 0)
                    {
                        LogManager.SuccessToast($"{videoCount} video(s) updated");
                        ProjectExplorerSupport.Model.RefreshSelectedCaptureVideoStatus();
                    }

                    // The open capture is found by LocalId; its sources are cleared and rebuilt
                    // from the current file info instead of being edited one by one.
                    if (LabelExplorerSupport.Model.IsCaptureOpen &&
                        capturesToSave.Any(c => c.LocalId == LabelExplorerSupport.Model.CurrentFileInfo.LocalId))
                    {
                        MainWindowSupport.Model.MediaDataModel.VideoSources.Clear();
                        ProjectExplorerSupport.LoadVideoConfigurations(LabelExplorerSupport.Model.CurrentFileInfo.VideoConfigurations);
                    }

                    var result =
                        ProjectExplorerSupport.Model.CurrentProject.UpdateCaptureVideos(capturesToSave);
                    if (!result.Success)
                    {
                        result.PrintErrorToast("Could not save video information");
                        return false;
                    }
                    return true;
                }
                catch (Exception e)
                {
                    LogManager.Error("Updating videos failed. " + e.Message);
                    LogManager.ServerLog("Update video failed", e);
                    return false;
                }
                finally
                {
                    await controller.CloseAsync();
                }
            }
        }

        /// <summary>
        /// Removes the flagged links' videos from their captures and, if deleteFromDisk is set,
        /// deletes the files first. Returns false when any delete failed, the save failed or an
        /// exception was thrown.
        /// </summary>
        public static async Task<bool> RemoveVideoLinks(bool deleteFromDisk)
        {
            using (var tokenSource = new CancellationTokenSource())
            {
                var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Removing videos...");
                controller.SetCancelable(true);
                controller.AddCanceledEvent(((sender, args) =>
                {
                    tokenSource.Cancel();
                    LogManager.InfoToast("Remove canceled");
                }));

                try
                {
                    // Set inside the worker and read after the await; it collects failures without
                    // stopping the loop.
                    var hasErrors = false;
                    var videoCount = 0;
                    var capturesToSave = new List<Capture>();
                    var videosToSave = Model.VideoLinkList.Where(v => v.IsVideoLinkUpdate).ToList();

                    var progress = 0;
                    var totalFiles = videosToSave.Count;

                    await Task.Run(() =>
                    {
                        foreach (var videoLink in videosToSave)
                        {
                            controller.SetProgress(((double)(++progress)) / (totalFiles + 1));
                            if (tokenSource.IsCancellationRequested) return;

                            var currentVideoConfigurations = new List<VideoInfo>();
                            if (videoLink.Capture.VideoConfigurations != null)
                            {
                                currentVideoConfigurations = videoLink.Capture.VideoConfigurations;
                            }

                            var modifiedVideoConfiguration =
                                currentVideoConfigurations.FirstOrDefault(v => v.AbsoluteFilePath.Equals(Path.Combine(videoLink.VideoDirectoryPath, videoLink.VideoName)));

                            if (modifiedVideoConfiguration != null)
                            {
                                var videoPath = Path.Combine(videoLink.VideoDirectoryPath, videoLink.VideoName);
                                if (deleteFromDisk)
                                {
                                    // The file is deleted before the configuration is removed. On
                                    // failure, continue keeps the configuration, so the project
                                    // never loses a link to a file still on disk.
                                    var success = FileOperations.DeleteFile(videoPath);
                                    if (!success)
                                    {
                                        hasErrors = true;
                                        continue;
                                    }
                                }

                                currentVideoConfigurations.Remove(modifiedVideoConfiguration);
                                videoLink.Capture.VideoConfigurations = currentVideoConfigurations;
                                // No deduplication here either; a capture with several removed
                                // videos is listed once per video.
                                capturesToSave.Add(videoLink.Capture);

                                if (LabelExplorerSupport.Model.IsCurrentCapture(videoLink.Capture))
                                {
                                    // The open capture's player drops the same path that was
                                    // removed from the configuration.
                                    ObjectHelper.ThreadInvoke(() => MainWindowSupport.Model.MediaDataModel.RemoveVideo(videoPath));
                                }

                                videoCount++;
                            }
                        }
                    });

                    if (videoCount > 0)
                    {
                        LogManager.SuccessToast($"{videoCount} video(s) removed");
                        ProjectExplorerSupport.Model.RefreshSelectedCaptureVideoStatus();
                    }

                    // A failed save is reported through LogManager.Error, not a toast, and is
                    // merged into the false result.
                    var result =
                        ProjectExplorerSupport.Model.CurrentProject.UpdateCaptureVideos(capturesToSave);
                    if (!result.Success)
                    {
                        LogManager.Error("Could not save video information. " + result.ErrorMessage);
                        hasErrors = true;
                    }

                    if (hasErrors)
                    {
                        return false;
                    }
                    return true;
                }
                catch (Exception e)
                {
                    LogManager.Error("Removing videos failed. " + e.Message);
                    LogManager.ServerLog("Removing videos failed", e);
                    return false;
                }
                finally
                {
                    await controller.CloseAsync();
                }
            }
        }
    }
}
