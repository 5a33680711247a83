/*
 * Code-behind for the label-mode window: it drives a MediaElement video player against the shared
 * media model, keeps the trim and zoom graph surfaces and their time markers in step with
 * playback, and routes a long list of button and menu clicks to static support classes. The shared
 * media model raises play and pause requests, which the constructor turns into player calls and
 * into starting or stopping a 10 ms DispatcherTimer. Each tick, while the mediaPlaying flag is
 * set, loops playback inside the current segment and refreshes the plot timeline.
 * ChangeMediaSource resets position, reads frame rate and duration from the file's shell
 * properties, applies stored trim values, then adds video annotations. Slider drags save and
 * restore the playing state through wasVideoPlaying, and closing the window runs save, recording,
 * device and camera checks before shutting the application down.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Controls.Common;
using DataStudio.Controls.Graphing;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.Metadata;
using DataStudio.Models.Capture;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using DataStudio.Views.Common;
using DataStudio.Views.VideoManagement;
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.WindowsAPICodePack.Shell;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace DataStudio.Views.LabelExplorer
{
    using Project = DataStudio.BusinessAccess.Project;
    using Session = DataStudio.BusinessAccess.Session;
    public partial class LabelDataWindow : MetroWindow
    {
        /// <summary>
        /// Ensures PlotCanvas_Resize is subscribed to VideoSurface.SizeChanged only once, because
        /// InitializeMediaGraphingControls is called again from that same handler on every resize.
        /// </summary>
        private bool resizedRegistered;
        /// <summary>
        /// Tick-line ruler drawn on PlotCanvas; kept so its old tick lines can be removed before a
        /// new one is drawn at the current width, and set to null by ResetLabelWindow.
        /// </summary>
        private TimeLine videoTrimTimeLine;
        /// <summary>
        /// Playback timer: its interval is set to 10 ms in the constructor, it is started by play
        /// requests and stopped by pause requests and ResetLabelWindow, and each tick runs
        /// Timer_Tick.
        /// </summary>
        readonly DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Whether this window last told MediaView to play; Timer_Tick does nothing while it is
        /// false, and ChangeMediaSource clears it before switching files.
        /// </summary>
        private bool mediaPlaying;

        /// <summary>
        /// Indicates the video state when user begins to drag the media position slider - since we should
        /// not be dragging any media when video is actually playing we store the pre-drag state and then restore
        /// on when the user releases the drag.
        /// </summary>
        private bool wasVideoPlaying;


        public LabelDataWindow()
        {
            InitializeComponent();
            // Binding to the shared MainWindowSupport.Model means this window shows and edits the
            // same state that the support classes read and write.
            DataContext = MainWindowSupport.Model;

            // Frame rate stays 0 until ChangeMediaSource reads a real value from the loaded file.
            MainWindowSupport.Model.MediaDataModel.VideoFps = 0;

            // Runs when the model asks for playback; it restarts media that has stopped at its
            // end, starts the player and makes sure the tick timer is running.
            MainWindowSupport.Model.MediaDataModel.PlayRequested += delegate
            {
                //when media is looping the user may hit "play" to resume playing - in this case
                //we have to reload the media for some reason. EG
                //media pos 5 sec  -> set to 10min, pos = 0 -> play -> pos = 10min -> restart -> pos = 5 sec -> play -> pos <stuff that's wrong>

                if (MediaView.Source == null)
                {
                    // With no source there is nothing to play, so the flag and timer are left
                    // untouched.
                    return;
                }

                // Position equal to the natural duration means the media finished; after the
                // reload the player is moved back to the model's CurrentPosition so playback
                // resumes from the model's position, not from 0.
                if (MediaView.NaturalDuration.HasTimeSpan && MediaView.Position == MediaView.NaturalDuration)
                {
                    ReloadSourcePath();
                    MediaView.Position = MainWindowSupport.Model.MediaDataModel.CurrentPosition;
                }

                // Focus goes to the player for Play, then back to the window itself.
                MediaView.Focus();
                MediaView.Play();
                mediaPlaying = true;
                Focus();

                // The timer is only started when it is not already running, so repeated play
                // requests do not start it twice.
                if (!timer.IsEnabled)
                {
                    timer.Start();
                }
            };

            MainWindowSupport.Model.MediaDataModel.PauseRequested += delegate
            {
                // The timer is stopped before pausing so no tick runs against a player that is
                // being paused.
                timer.Stop();
                MediaView.Pause();
                mediaPlaying = false;
                Focus();
            };

            ProjectExplorerSupport.InitializeUploadStatusTimer();
            // Five-argument TimeSpan is days, hours, minutes, seconds, milliseconds: 10 ms, about
            // 100 ticks per second.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            timer.Tick += Timer_Tick;

            // The capture file list's view is handed over with an as-cast, so
            // ProjectExplorerSupport gets null if that view is not a GridView.
            ProjectExplorerSupport.LabelModeFileGridView = CaptureFileTree.ListViewCaptureFiles.View as GridView;
        }

        /// <summary>
        /// Returns the window to an empty state: graph annotations and axis ranges are cleared, the
        /// trim selection is reset, the player is stopped and closed, the timer is stopped and the
        /// ruler is dropped.
        /// </summary>
        public void ResetLabelWindow()
        {

            // Detaching the overview from its parent surface stops it following the trim surface
            // while that surface is being cleared.
            GraphingControl.TrimOverview.ParentSurface = null;
            GraphingControl.TrimSurface.Annotations.Clear();
            GraphingControl.TrimSurface.XAxis.VisibleRange = null;
            // Null visible range and range limit let the next loaded data set the X axis range
            // from scratch.
            GraphingControl.TrimSurface.XAxis.VisibleRangeLimit = null;

            GraphingControl.ZoomSurface.Annotations.Clear();
            GraphingControl.ZoomScrollbar.SelectedRange = null;

             // Same default trim selection, 0 to 100000, that ResetVideoPosition uses.
             MainWindowSupport.Model.MediaDataModel.VideoTrimSelectedRange = new IndexRange(0, 100000);

            MediaView.Stop();
            // Stop followed by Close unloads the current media from the player.
            MediaView.Close();
            timer.Stop();
            videoTrimTimeLine = null;
            // A forced generation-2 collection runs after the large graph and media objects have
            // been released.
            GC.Collect(2, GCCollectionMode.Forced);
        }

        /// <summary>
        /// Switches the player to the model's CurrentMediaSourcePath, reloading shell metadata,
        /// trim values and annotations, and restores the previous slider position when it was a
        /// number.
        /// </summary>
        public void ChangeMediaSource()
        {
            mediaPlaying = false;
            // Read before ResetVideoPosition, which sets MediaSliderValue to 0, so the old
            // position can be restored at the end.
            double pos = MainWindowSupport.Model.MediaDataModel.MediaSliderValue;
            ResetVideoPosition();
            // No path means no media for this file: timeline markers are removed and the method
            // returns with position reset to 0.
            if (MainWindowSupport.Model.MediaDataModel.CurrentMediaSourcePath == null)
            {
                GraphSupport.RemoveMediaTimelines();
                return;
            }

            ShellFile shellFile = ShellFile.FromFilePath(MainWindowSupport.Model.MediaDataModel.CurrentMediaSourcePath);

            try
            {
                // The Windows property System.Video.FrameRate is stored as frames per 1000
                // seconds, so dividing by 1000 gives frames per second; for example 29970 becomes
                // 29.97.
                if (shellFile.Properties.System.Video.FrameRate.Value.HasValue)
                {
                    MainWindowSupport.Model.MediaDataModel.VideoFps =
                        shellFile.Properties.System.Video.FrameRate.Value.Value / 1000d;
                }

                object durationObj = shellFile.Properties.System.Media.Duration.ValueAsObject;
                if (durationObj != null)
                {
                    // System.Media.Duration is a count of 100-nanosecond units, the same unit as
                    // TimeSpan ticks; the value is boxed as ulong, so it must be unboxed as ulong
                    // before the cast to long. For example 600000000 becomes 60 seconds.
                    MainWindowSupport.Model.MediaDataModel.TotalDuration = TimeSpan.FromTicks((long)((ulong)durationObj));
                }
            }
            catch (Exception)
            {
                // Any failure while reading properties is only logged; values already set before
                // the failure are kept and loading continues.
                LogManager.Error("Could not load part(s) of video properties");
            }

            LogManager.Info("Media file loaded: " + System.IO.Path.GetFileName(MainWindowSupport.Model.MediaDataModel.CurrentMediaSourcePath));

            shellFile.Dispose();
            // Trim values come from the currently displayed video entry; LoadVideoTrimValues
            // returns at once when there is none.
            LoadVideoTrimValues(MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay);

            // Blocks the calling thread for 1.5 seconds before focus is set and the video
            // annotations are added.
            Thread.Sleep(1500);
            Focus();
            // Video annotations are added through the window held in
            // MainWindowSupport.LabelModeWindow; LoadVideoAnnotations returns early unless
            // MediaDataLoaded is set.
            MainWindowSupport.LabelModeWindow.LoadVideoAnnotations();
            GraphSupport.UpdatePlotTimeLine(VideoTimeStatus.Update);
            MainWindowSupport.Model.MediaDataModel.PlayingVideo = true;
            MainWindowSupport.Model.MediaDataModel.PlayingVideo = false;
            //only set media position if we got a valid value
            if (!double.IsNaN(pos))
            {
                MainWindowSupport.Model.MediaDataModel.MediaSliderValue = pos;
            }

        }

        /// <summary>
        /// Copies a video's stored trim fractions into the media model, forcing them into range
        /// first, then copies its sensor trim values to the extractor and loads them into the label
        /// model.
        /// </summary>
        private void LoadVideoTrimValues(VideoInfo videoInfo)
        {
            if (videoInfo == null)
            {
                // This happens when there's no video for the file
                return;
            }

            var mediaDataModel = MainWindowSupport.Model.MediaDataModel;
            // Start must lie in [0, 1); anything else becomes 0. For example 0.25 is kept, while
            // 1.2 or -0.1 become 0.
            if (videoInfo.TrimVideoStart >= 1 || videoInfo.TrimVideoStart < 0)
                mediaDataModel.TrimVideoStart = 0;
            else
                mediaDataModel.TrimVideoStart = videoInfo.TrimVideoStart;

            // End must lie between the already-corrected start and 1, otherwise it becomes 1; for
            // example start 0.25 with a stored end of 0.1 gives end 1.
            if (videoInfo.TrimVideoEnd > 1 || videoInfo.TrimVideoEnd < mediaDataModel.TrimVideoStart)
                mediaDataModel.TrimVideoEnd = 1;
            else
                mediaDataModel.TrimVideoEnd = videoInfo.TrimVideoEnd;

            MainWindowSupport.Model.MediaDataModel.LoadTrimVideoValues();

            // Sensor trim values are passed on without the range checks applied to the video trim
            // values.
            MainWindowSupport.Extractor.SavedTrimSensorStart = videoInfo.TrimSensorStart;
            MainWindowSupport.Extractor.SavedTrimSensorEnd = videoInfo.TrimSensorEnd;
            LabelExplorerSupport.Model.LoadTrimSensorValues();
        }

        /// <summary>
        /// Subscribes the resize handler on the first call, then redraws the ruler at the current
        /// width and refreshes the plot timeline with playback stopped.
        /// </summary>
        public void InitializeMediaGraphingControls()
        {
            if (!resizedRegistered)
            {
                VideoSurface.SizeChanged += PlotCanvas_Resize;
                resizedRegistered = true;
            }

            // Redrawn on every call so the tick spacing follows PlotCanvas.ActualWidth.
            UpdateVideoTrimPlotCanvas();
            GraphSupport.UpdatePlotTimeLine(VideoTimeStatus.Update);
            MainWindowSupport.Model.MediaDataModel.PlayingVideo = false;
        }

        private void PlotCanvas_Resize(object sender, SizeChangedEventArgs e)
        {
            InitializeMediaGraphingControls();
        }

        public void LoadTrimTimeMarkers()
        {
            // The trim position starts one unit after TrimSensorStart.
            LabelExplorerSupport.Model.SensorDataTrimPosition = LabelExplorerSupport.Model.TrimSensorStart + 1;

            GraphModel model = GraphSupport.Model;
            // Grip and marker are only created while TrimGrip is null, so repeated calls do not
            // add a second set of annotations.
            if (model.TrimGrip == null)
            {
                model.TrimGrip = new GripTrimSensorData();
                // Marker spans Y from 0 to 55 on the trim surface.
                TimeMarkerTrimSensorData marker = new TimeMarkerTrimSensorData
                {
                    Y1 = 0,
                    Y2 = 55
                };
                GraphingControl.TrimSurface.Annotations.Add(marker);
                GraphingControl.TrimSurface.Annotations.Add(model.TrimGrip);

                // Each live graph track also gets its own trim time marker.
                foreach (var track in GraphSupport.Model.LiveGraphViewModels)
                {
                    GraphSupport.AddTrimTimeMarker(track);
                }
            }
        }

        /// <summary>
        /// Adds the video grip and position marker to the zoom surface and to each track, once, and
        /// only after media data has been loaded.
        /// </summary>
        public void LoadVideoAnnotations()
        {
            if (!MainWindowSupport.Model.MediaDataModel.MediaDataLoaded)
            {
                return;
            }
            GraphModel model = GraphSupport.Model;
            if (model.VideoGrip == null)
            {
                model.VideoGrip = new GripVideo();
                // Marker height is ZoomSurface.ActualHeight at this moment, which is 0 if the
                // surface has not yet been laid out.
                TimeMarkerVideo marker = new TimeMarkerVideo
                {
                    Y1 = 0,
                    Y2 = GraphingControl.ZoomSurface.ActualHeight
                };
                GraphingControl.ZoomSurface.Annotations.Add(marker);
                GraphingControl.ZoomSurface.Annotations.Add(model.VideoGrip);

                foreach (var track in GraphSupport.Model.LiveGraphViewModels)
                {
                    GraphSupport.AddVideoTimeMarkers(track);
                }
            }
        }

        /// <summary>
        /// Runs every 10 ms; when looping is on it sends the video back to the segment start once
        /// it passes the segment end, and it always refreshes the timeline without a full update.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (!mediaPlaying)
            {
                return;
            }

            try
            {
                // Reading the current segment throws NullReferenceException when no session model
                // is selected; that exception is caught below and the tick continues.
                SegmentModel segment = LabelExplorerSupport.Model.SelectedSessionModel.CurrentSegmentModel;
                // Example: with a segment from sample 1000 to 2000, a position of 2010 is set back
                // to 1000 and the timeline gets a full update.
                if (MainWindowSupport.Model.MediaDataModel.IsLooping && segment != null &&
                    MainWindowSupport.Model.MediaDataModel.RawSensorDataVideoPosition > segment.EndSample)
                {
                    MainWindowSupport.Model.MediaDataModel.RawSensorDataVideoPosition = segment.StartSample;
                    GraphSupport.UpdatePlotTimeLine(VideoTimeStatus.Update);
                }
            }
            catch (NullReferenceException)
            {
                //there's no segment initialized but we have no way to check that via api
            }
            catch (IndexOutOfRangeException)
            {
                //this is just show the video is ending and theres an exception
            }

            // Runs on every playing tick, including right after a loop jump.
            GraphSupport.UpdatePlotTimeLine(VideoTimeStatus.DoNotUpdate);
        }

        /// <summary>
        /// Stops playback, leaves trim mode, moves the slider to 0, resets video trim to the full
        /// range 0 to 1 and the selection to 0 to 100000, pauses the player and fully updates the
        /// plot timeline.
        /// </summary>
        private void ResetVideoPosition()
        {
            MainWindowSupport.Model.MediaDataModel.PlayingVideo = false;
            MainWindowSupport.Model.MediaDataModel.IsTrimVideoMode = false;
            MainWindowSupport.Model.MediaDataModel.MediaSliderValue = 0;
            MainWindowSupport.Model.MediaDataModel.TrimVideoStart = 0;
            MainWindowSupport.Model.MediaDataModel.TrimVideoEnd = 1;
            GraphSupport.Model.RefreshCurrentPosition();

            MainWindowSupport.Model.MediaDataModel.VideoTrimSelectedRange = new IndexRange(0, 100000);
            MediaView.Pause();
            GraphSupport.UpdatePlotTimeLine(VideoTimeStatus.Update);
        }

        /// <summary>
        /// The old ruler's tick lines are removed from PlotCanvas before a new ruler is built at
        /// the canvas's current width and added to it.
        /// </summary>
        private void UpdateVideoTrimPlotCanvas()
        {
            if (videoTrimTimeLine != null)
            {
                videoTrimTimeLine.RemoveTickLines(PlotCanvas);
            }
            videoTrimTimeLine = new TimeLine(PlotCanvas.ActualWidth);
            videoTrimTimeLine.AddContentsToCanvas(PlotCanvas);
        }

        /// <summary>
        /// All key presses go to the label model's KeyDown handling.
        /// </summary>
        private async void Window_KeyDown(object sender, KeyEventArgs e)
        {
            await LabelExplorerSupport.Model.KeyDown(e);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Key-up events are marked handled at window level so they are not routed further.
            e.Handled = true;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A resize during playback stops playback through the model.
            if (mediaPlaying)
                MainWindowSupport.Model.MediaDataModel.PlayingVideo = false;
        }

        private void AlternateViewsBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing another alternate view reloads the player from the model's current media
            // path.
            ChangeMediaSource();
        }

        private void AddVideoViewsButton_Click(object sender, RoutedEventArgs e)
        {
            VideoManagementSupport.AddVideoLinks(LabelExplorerSupport.Model.CurrentFileInfo);
        }

        /// <summary>
        /// Queues the displayed video's link, and the current capture, for removal and opens the
        /// remove-videos dialog.
        /// </summary>
        private async void RemoveVideoViewsButton_Click(object sender, RoutedEventArgs e)
        {
            if(MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay == null)
            {
                return;
            }

            List<string> paths = new List<string>();
            // The path is added only when present, so the removal list may be empty.
            string path = MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay?.AbsoluteFilePath;
            if (path != null)
            {
                paths.Add(path);
            }
            List<BusinessAccess.Capture> selectedFiles = new List<BusinessAccess.Capture>
            {
                LabelExplorerSupport.Model.CurrentFileInfo
            };
            VideoManagementSupport.LoadVideoLinksToRemove(selectedFiles, paths);
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new RemoveVideosWindow());
        }

        private void PreviousSegmentButton_Click(object sender, RoutedEventArgs e)
        {
            LabelExplorerSupport.Model.SelectedSessionModel.SelectPreviousSegment();
        }

        private void NextSegmentButton_Click(object sender, RoutedEventArgs e)
        {
            LabelExplorerSupport.Model.SelectedSessionModel.SelectNextSegment();
        }

        /// <summary>
        /// Before the application shuts down, pending label changes, an active recording, a
        /// connected device and a connected camera are each handled in turn.
        /// </summary>
        private async void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (LabelExplorerSupport.Model.CaptureNeedSaving)
            {
                // Cancel has to be set before the first await, because WPF reads it as soon as the
                // handler yields.
                e.Cancel = true;
                await LabelExplorerSupport.CheckForChanges();
            }

            if (CaptureDataSupport.Model.IsRecording)
            {
                e.Cancel = true;
                string message = "You are currently recording sensor data from a device.\n\n" +
                                 "Do you want to stop the current recording now?";
                await CaptureDataSupport.StopRecordingPrompt(message);
                // While recording, only the stop prompt runs and the method returns without
                // shutting down.
                return;
            }

            if (CaptureDataSupport.Model.IsDeviceConnected)
            {
                e.Cancel = true;
                await CaptureDataSupport.Model.DisconnectFromCaptureObjects();
            }

            if (WebcamSupport.Model.IsCameraConnected)
            {
                e.Cancel = true;
                await WebcamSupport.CameraOffDialog();
            }

            // Reached after the other checks complete, so the whole application shuts down from
            // this window's close.
            System.Windows.Application.Current.Shutdown();
        }


        /// <summary>
        /// Playback is suspended during the drag and the earlier playing state is kept in
        /// wasVideoPlaying for DragCompleted.
        /// </summary>
        private void SliderMediaPlayback_DragStarted(object sender, DragStartedEventArgs e)
        {
            MainWindowSupport.Model.MediaDataModel.IsDraggingSlider = true;
            wasVideoPlaying = MainWindowSupport.Model.MediaDataModel.PlayingVideo;
            MainWindowSupport.Model.MediaDataModel.PlayingVideo = false;
        }

        private void SliderMediaPlayback_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            MainWindowSupport.Model.MediaDataModel.IsDraggingSlider = false;
            // A full timeline update applies the new slider position before playback may resume.
            GraphSupport.UpdatePlotTimeLine(VideoTimeStatus.Update);
            if (wasVideoPlaying) MainWindowSupport.Model.MediaDataModel.PlayingVideo = true;
        }

        private void ButtonTrimStartSensorData_Click(object sender, RoutedEventArgs e)
        {
            LabelExplorerSupport.Model.PlaceTrimSensorStart();
        }

        private void ButtonTrimEndSensorData_Click(object sender, RoutedEventArgs e)
        {
            LabelExplorerSupport.Model.PlaceTrimSensorEnd();
        }

        /// <summary>
        /// Outside trim mode, saves the current sensor trim range to the project and the extractor,
        /// then stores it on the current video entry or, for audio captures with no video entry, as
        /// audio trim values.
        /// </summary>
        private void ButtonTrimSensorData_Click(object sender, RoutedEventArgs e)
        {
            if (!LabelExplorerSupport.Model.IsTrimSensorDataMode)
            {
                double start = LabelExplorerSupport.Model.TrimSensorStart;
                double end = LabelExplorerSupport.Model.TrimSensorEnd;
                ProjectExplorerSupport.SaveSensorTrimValues(start, end);
                MainWindowSupport.Extractor.SavedTrimSensorStart = start;
                MainWindowSupport.Extractor.SavedTrimSensorEnd = end;

                // The video entry is preferred; audio trim values are set only when there is no
                // video entry, a media path exists and the capture is audio.
                if (MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay != null)
                {
                    MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay.TrimSensorStart = start;
                    MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay.TrimSensorEnd = end;
                    // Every video source is saved, not only the one whose trim changed.
                    ProjectExplorerSupport.SaveVideoConfigurations(MainWindowSupport.Model.MediaDataModel.VideoSources.ToList());
                }
                else if (MainWindowSupport.Model.MediaDataModel.CurrentMediaSourcePath != null && LabelExplorerSupport.Model.IsCaptureAudio)
                {
                    LabelExplorerSupport.Model.SetAudioTrimValues();
                }
            }
        }

        private void LabelWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any show or hide of the window stops playback.
            MainWindowSupport.Model.MediaDataModel.PlayingVideo = false;
        }

        private void ButtonExpandTrackHeight_Click(object sender, RoutedEventArgs e)
        {
            GraphSupport.Model.ResetTrackHeights();
        }

        private async void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.SaveChanges();
        }

        private async void ButtonDiscard_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.DiscardAllChanges();
        }

        /// <summary>
        /// At the end of the media, playback is stopped, the source is reloaded and the slider
        /// returns to 0.
        /// </summary>
        private void MediaView_MediaEnded(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.Model.MediaDataModel.PlayingVideo = false;
            ReloadSourcePath();
            MainWindowSupport.Model.MediaDataModel.MediaSliderValue = 0;
        }

        private void ReloadSourcePath()
        {
            //0 -> play -> pos=length -> reload -> play -> pos=0
            string path = MainWindowSupport.Model.MediaDataModel.CurrentMediaSourcePath;
            // The same path is cleared and set again so that anything observing
            // CurrentMediaSourcePath sees a change even though the file is the same.
            MainWindowSupport.Model.MediaDataModel.CurrentMediaSourcePath = null;
            MainWindowSupport.Model.MediaDataModel.CurrentMediaSourcePath = path;
            // Play followed at once by Pause leaves the reloaded media paused.
            MediaView.Play();
            MediaView.Pause();
        }

        private async void ButtonLabelSettings_Click(object sender, RoutedEventArgs e)
        {
            Project project = ProjectExplorerSupport.Model.CurrentProject;

            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SettingsWindow(project, SettingsWindowTab.LabelExplorer, null));
        }

        private void ButtonProjectExplorer_Click(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.ToggleFlyout(FlyoutIndexes.ProjectExplorer);
        }

        private void LabelWindowModeFlyout_IsOpenChanged(object sender, RoutedEventArgs e)
        {
            var flyout = sender as Flyout;
            // A sender that is not a Flyout counts as closed.
            ProjectExplorerSupport.Model.IsProjectExplorerOpen = flyout?.IsOpen ?? false;
            ProjectExplorerSupport.CheckChildWindowState();
        }

        private async void ButtonLabelMode_Click(object sender, RoutedEventArgs e)
        {
            await MainWindowSupport.ChangeMode(ApplicationMode.Label);
        }

        private async void ButtonCaptureMode_Click(object sender, RoutedEventArgs e)
        {
            await MainWindowSupport.ChangeMode(ApplicationMode.LiveCapture);
        }

        private void ButtonManage_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuHelper.OpenContextMenu(sender, PlacementMode.Right);
        }

        private void ButtonAddMarker_Click(object sender, RoutedEventArgs e)
        {
            // The label value comes from the clicked button's DataContext; other senders are
            // ignored.
            var labelValue = (sender as Button)?.DataContext as TimeMarkerLabelValue;
            if (labelValue == null)
            {
                return;
            }

            CaptureDataSupport.AddMarker(labelValue);
        }

        private async void ButtonCaptureSettings_Click(object sender, RoutedEventArgs e)
        {
            // Capture mode: attempt to save labels here
            CaptureDataSupport.SetLastUsedLabels();

            // Save project path from Label mode when going to Settings
            SettingsSupport.SaveProjectSettings();

            Project project = ProjectExplorerSupport.Model.CurrentProject;
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new SettingsWindow(project, SettingsWindowTab.Capture, null));
        }

        private async void ButtonDeviceConnection_Click(object sender, RoutedEventArgs e)
        {
            await CaptureDataSupport.Model.ChangeDeviceConnection();
        }

        /// <summary>
        /// Handle the action for editing the configuration
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MenuItemEditConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // The action goes ahead only when the stop-recording prompt does not return false.
            bool stopRecordingCanceled = await CaptureDataSupport.StopRecordingPrompt() is false;
            if (stopRecordingCanceled)
            {
                return;
            }

            // Capture objects are disconnected before the configuration chooser opens.
            await CaptureDataSupport.Model.DisconnectFromCaptureObjects();

            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new Views.CaptureConfiguration.SelectCaptureConfigurationWindow(WindowOriginSensorConfiguration.DataCollection));
        }

        /// <summary>
        /// Handle the action for showing sensor details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MenuItemViewSensorDetails_Click(object sender, RoutedEventArgs e)
        {
            // In the event of an invalid data source, verify the loaded plug-in instance was created, if not, display error message and quit
            if (CaptureDataSupport.Model.SelectedPluginHelper == null)
            {
                LogManager.InfoToast($"The device plugin saved to '{CaptureDataSupport.Model.CurrentCaptureConfiguration?.Name}' " +
                                     "could not be loaded");
                return;
            }

            // The second argument is passed as true to the configuration window.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new Views.CaptureConfiguration.CaptureConfigurationWindow(CaptureDataSupport.Model.CurrentCaptureConfiguration, true));
        }


        /// <summary>
        /// Handle the action for selecting a live graphing sensor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemHideSensorsFromGraph_Click(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.ToggleFlyout(FlyoutIndexes.SensorSelect);
        }

        /// <summary>
        /// Handle the action for changing connection settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MenuItemConnectionSettings_Click(object sender, RoutedEventArgs e)
        {
            await CaptureDataSupport.ChangeConnectionSettings();
        }

        /// <summary>
        /// Clears device association
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MenuItemClearDevice_Click(object sender, RoutedEventArgs e)
        {
            bool stopRecordingCanceled = await CaptureDataSupport.StopRecordingPrompt() is false;
            if (stopRecordingCanceled)
            {
                return;
            }

            await CaptureDataSupport.Model.DisconnectFromCaptureObjects();

            // The device selection is cleared only after a successful prompt and disconnect.
            CaptureDataSupport.Model.SelectedDeviceModel = null;
        }

        private async void ButtonKnowledgePackConnect_Click(object sender, RoutedEventArgs e)
        {
            bool stopRecordingCanceled = await CaptureDataSupport.StopRecordingPrompt() is false;
            if (stopRecordingCanceled)
            {
                return;
            }

            // A false result from the knowledge pack setup check also ends the click.
            bool setupCanceled = await CaptureDataSupport.CheckKnowledgePackSetup() is false;
            if (setupCanceled)
            {
                return;
            }

            // Toggles the knowledge pack connection based on its current state.
            if (CaptureDataSupport.Model.IsKnowledgePackConnected)
            {
                CaptureDataSupport.DisconnectFromKnowledgePack();
            }
            else
            {
                CaptureDataSupport.ConnectToKnowledgePack();
            }
        }

        private async void ButtonStartRecording_Click(object sender, RoutedEventArgs e)
        {
            await CaptureDataSupport.Record();
        }

        /// <summary>
        /// After the recording prompt, disconnects a connected camera, connects the selected source
        /// if there is one, or opens the webcam settings otherwise.
        /// </summary>
        private async void ButtonWebcamSettings_Click(object sender, RoutedEventArgs e)
        {
            bool stopRecordingCanceled = await CaptureDataSupport.StopRecordingPrompt() is false;
            if (stopRecordingCanceled)
            {
                return;
            }

            if (WebcamSupport.Model.IsCameraConnected)
            {
                await WebcamSupport.Disconnect();
                // The status timer is stopped only if the disconnect actually left the camera
                // disconnected, and started only if connecting succeeded.
                if (WebcamSupport.Model.IsCameraConnected == false)
                {
                    WebcamSupport.StopWebcamStatusTimer();
                }
            }
            else if (WebcamSupport.Model.SelectedVideoSource != null)
            {
                await WebcamSupport.CameraOn(WebcamSupport.Model.SelectedVideoSource);
                if (WebcamSupport.Model.IsCameraConnected)
                {
                    WebcamSupport.StartWebcamStatusTimer();
                }
            }
            else
            {
                OpenWebcamSettingsScreen();
            }
        }

        /// <summary>
        /// Stops the webcam status timer, checks the camera app and then opens the webcam settings
        /// window; a cancelled check returns without opening it.
        /// </summary>
        private async void OpenWebcamSettingsScreen()
        {
            WebcamSupport.StopWebcamStatusTimer();

            bool cameraAppExternalSuccess;
            try
            {
                cameraAppExternalSuccess = await WebcamSupport.CheckCameraStatusDialog();
            }
            catch (TaskCanceledException)
            {
                return;
            }

            if (cameraAppExternalSuccess == false)
            {
                // A failed check leaves an empty source list, so the settings window shows no
                // sources.
                WebcamSupport.Model.AvailableVideoSourceList = new List<VideoSourceDao>();
            }
            else if (cameraAppExternalSuccess && WebcamSupport.Model.IsCameraConnected == false)
            {
                // Sources are loaded only when the check succeeded and no camera is connected;
                // with a connected camera the current list is kept.
                await WebcamSupport.LoadAvailableVideoSources();
            }

            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new Views.Capture.WebcamSettingsWindow());
        }

        #region Event Handlers

        /// <summary>
        /// Opens the camera settings button context menu on a left mouse click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuHelper.OpenContextMenu(sender, PlacementMode.MousePoint);
        }

        private void ListViewLabel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ObjectHelper.ScrollViewMousePreviewOffset(ScrollViewerLabels, e);
        }

        private async void MenuItem_CameraConnectionSettings_Click(object sender, RoutedEventArgs e)
        {
            bool stopRecordingCanceled = await CaptureDataSupport.StopRecordingPrompt() is false;
            if (stopRecordingCanceled)
            {
                return;
            }

            OpenWebcamSettingsScreen();
        }

        private void MenuItem_CameraPreview_Click(object sender, RoutedEventArgs e)
        {
            string message = "This will open the Camera Preview in a new browser window.\n\n" +
                             "Do you want to continue?";
            MessageBoxResult result = MessageBox.Show(message, "Camera Preview", MessageBoxButton.YesNo, MessageBoxImage.Information);

            if (result == MessageBoxResult.Yes)
            {
                // The preview address is the webcam BaseUrl followed by "stream-video", opened
                // only after the user answers Yes.
                string fullUrl = WebcamSupport.Model.BaseUrl + @"stream-video";
                HyperLinkHelper.OpenHyperlink(fullUrl);
            }
        }

        private async void MenuItem_ChangeKnowledgePack_Click(object sender, RoutedEventArgs e)
        {
            bool stopRecordingCanceled = await CaptureDataSupport.StopRecordingPrompt() is false;
            if (stopRecordingCanceled)
            {
                return;
            }

            // The current knowledge pack is disconnected before a new one is chosen.
            CaptureDataSupport.DisconnectFromKnowledgePack();

            KnowledgePack selectedKnowledgePack = CaptureDataSupport.Model.SelectedKnowledgePack;
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SelectKnowledgePackWindow(selectedKnowledgePack, WindowOrigin.CaptureModeKnowledgePack));
        }

        private async void MenuItem_ClearKnowledgePack_Click(object sender, RoutedEventArgs e)
        {
            bool stopRecordingCanceled = await CaptureDataSupport.StopRecordingPrompt() is false;
            if (stopRecordingCanceled)
            {
                return;
            }

            CaptureDataSupport.DisconnectFromKnowledgePack();
            // Clearing disconnects first, then removes the selected knowledge pack.
            CaptureDataSupport.Model.SelectedKnowledgePack = null;
        }

        /// <summary>
        /// Method called from open properties from segments
        /// </summary>
        private async void OpenSegmentLabelConfigButton_Click(object sender, RoutedEventArgs e)
        {
            // open the project properties window
            await MainWindowSupport.Model.ProjectPropertiesModel.OpenProjectPropertiesWindow(Models.ProjectProperties.ProjectPropertiesViewModel.Tab.SegmentLabels);
        }
        /// <summary>
        /// The literal 0 converts implicitly to the tab enum's zero value.
        /// </summary>
        private async void MenuItemProjectProperties_Click(object sender, RoutedEventArgs e)
        {
            // open the project properties window
            await MainWindowSupport.Model.ProjectPropertiesModel.OpenProjectPropertiesWindow(0);
        }

        private async void MenuItemSettings_Click(object sender, RoutedEventArgs e)
        {
            Project project = ProjectExplorerSupport.Model.CurrentProject;

            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SettingsWindow(project, SettingsWindowTab.LabelExplorer, null));
        }

        private async void ButtonRunModel_Click(object sender, RoutedEventArgs e)
        {
            // With several active sessions, the button opens a menu of sessions instead, and
            // MenuItem_Click runs the model for the chosen one.
            if (LabelExplorerSupport.Model.HasMultipleActiveSessions)
            {
                ContextMenuHelper.OpenContextMenu(sender, PlacementMode.Right);
                return;
            }

            // Get the current model to run as a session
            Session session = LabelExplorerSupport.Model.SelectedPrimarySession;

            await LabelExplorerSupport.Model.RunModelOnCurrentFile(session);
        }

        private void ButtonImportModel_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuHelper.OpenContextMenu(sender, PlacementMode.MousePoint);
        }

        /// <summary>
        /// Open the import from file dialog box and import a .zip KnowledgePack. Open project dialog box if project is not currently set.
        /// </summary>
        /// <remarks>Menu Action clicked: "Import KnowledgePack"</remarks>
        private void ButtonImportKnowledgePack_Click(object sender, RoutedEventArgs e)
        {
            ImportKnowledgePackSupport.OpenImportKnowledgePackWindow();
        }

        private void ButtonRefreshKnowledgePack_Click(object sender, RoutedEventArgs e)
        {
            KnowledgePackSupport.RefreshKnowledgePacks();
        }

        private async void ButtonDisconnectFromDevice_Click(object sender, RoutedEventArgs e)
        {
            await CaptureDataSupport.Model.DisconnectFromDevice();
        }

        private async void ButtonTestModelMode_Click(object sender, RoutedEventArgs e)
        {
            await MainWindowSupport.ChangeMode(ApplicationMode.TestModel);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            KnowledgePackSupport.OpenAnalayticsStudioBuildModel();
        }

        private void TestModelFileNameTemplateControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ObjectHelper.ScrollViewMousePreviewOffset(ScrollViewerFileSettingsTestModel, e);
        }

        private void LiveCaptureFileNameTemplateControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ObjectHelper.ScrollViewMousePreviewOffset(ScrollViewerFileSettingsLiveCapture, e);
        }

        private async void MenuItemImportCsvFiles_Click(object sender, RoutedEventArgs e)
        {
            await ImportSupport.SelectFiles(FileType.Csv);
        }

        private async void MenuItemImportWavFiles_Click(object sender, RoutedEventArgs e)
        {
            await ImportSupport.SelectFiles(FileType.Wav);
        }

        private async void MenuItemImportQlsmFiles_Click(object sender, RoutedEventArgs e)
        {
            await ImportSupport.SelectFiles(FileType.Qlsm);
        }

        private async void MenuItemImportFromDai_Click(object sender, RoutedEventArgs e)
        {
            await ImportSupport.ImportFromDai();
        }

        #endregion Event Handlers

        private void Hyperlink_ImportFiles_Click(object sender, RoutedEventArgs e)
        {
            // The context menu is opened on the hyperlink's parent element, not on the hyperlink
            // itself.
            var element = (sender as System.Windows.Documents.Hyperlink).Parent;
            ContextMenuHelper.OpenContextMenu(element, PlacementMode.MousePoint);
        }

        private async void Hyperlink_SelectPrimarySession_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.ChangePrimarySession(false, WindowOrigin.Graph);
        }

        private async void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The session to run is the clicked menu item's DataContext.
            Session session = (sender as MenuItem).DataContext as Session;

            await LabelExplorerSupport.Model.RunModelOnCurrentFile(session);
        }

        private async void Hyperlink_EditConfusionMatrixThreshold(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new EditConfusionMatrixThresholdWindow());
        }

        private async void Hyperlink_SelectSecondarySession_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.ChangeSecondarySession(false);
        }

        private void ButtonImportPython_Click(object sender, RoutedEventArgs e)
        {
            ImportPythonModelSupport.OpenImportModelWindow();
        }
    }
}
