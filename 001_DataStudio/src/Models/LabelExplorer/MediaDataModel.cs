using System;
using System.Collections.ObjectModel;
using System.Linq;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.Metadata;
using DataStudio.Support;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace DataStudio.Models.LabelExplorer
{
    /// <summary>
    /// Playback of the open capture's video, or of a WAV capture's own audio, in step with the
    /// graph. The label window's media player plays and pauses on PlayRequested and PauseRequested,
    /// which PlayingVideo raises. The trimmed part of the media (TrimVideoStart to TrimVideoEnd,
    /// fractions of its duration) runs alongside the trimmed sensor samples (TrimSensorStart to
    /// TrimSensorEnd).
    /// </summary>
    public class MediaDataModel : ObservableContent
    {
        /// <summary>
        /// The percent series and trim bar run from 0 to this value.
        /// </summary>
        private const int PERCENT_SCALE = 100000;

        private string currentMediaSourcePath;
        private VideoInfo currentVideoDisplay;
        private bool playingVideo;
        private bool isLooping;
        private bool isTrimVideoMode;
        private double mediaSliderValue;
        private double trimVideoStart;
        private double trimVideoEnd = 1;
        private IndexRange videoTrimSelectedRange = new IndexRange(0, PERCENT_SCALE);

        public event EventHandler PlayRequested;

        public event EventHandler PauseRequested;

        /// <summary>
        /// The video views of the open capture.
        /// </summary>
        public ObservableCollection<VideoInfo> VideoSources { get; } = new ObservableCollection<VideoInfo>();

        public ObservableCollection<IRenderableSeries> ZoomSurfaceSeries { get; } = new ObservableCollection<IRenderableSeries>();

        public ObservableCollection<IRenderableSeries> ZoomPercentSeries { get; } = new ObservableCollection<IRenderableSeries>();

        public ObservableCollection<IRenderableSeries> VideoTrimPercentSeries { get; } = new ObservableCollection<IRenderableSeries>();

        /// <summary>
        /// The video view shown. Without one, a WAV capture plays its own audio.
        /// </summary>
        public VideoInfo CurrentVideoDisplay
        {
            get => currentVideoDisplay;
            set
            {
                currentVideoDisplay = value;
                OnPropertyChanged(nameof(CurrentVideoDisplay));
                TotalDuration = TimeSpan.Zero;
                var capture = LabelExplorerSupport.Model.CurrentFileInfo;
                CurrentMediaSourcePath = value?.AbsoluteFilePath ?? (LabelExplorerSupport.Model.IsCaptureAudio ? capture.LocalFilePath : null);

                // The view list raises no change when it stays empty, so the audio is loaded here.
                if (value == null && CurrentMediaSourcePath != null)
                {
                    MainWindowSupport.LabelModeWindow?.ChangeMediaSource();
                }
            }
        }

        public string CurrentMediaSourcePath
        {
            get => currentMediaSourcePath;
            set
            {
                currentMediaSourcePath = value;
                OnPropertyChanged(nameof(CurrentMediaSourcePath));
                OnPropertyChanged(nameof(MediaDataLoaded));
            }
        }

        public TimeSpan TotalDuration { get; set; }

        public double VideoFps { get; set; }

        /// <summary>
        /// Position of the media player, set on every time line update.
        /// </summary>
        public TimeSpan CurrentPosition { get; set; }

        public bool MediaDataLoaded => !string.IsNullOrEmpty(CurrentMediaSourcePath) && TotalDuration > TimeSpan.Zero;

        /// <summary>
        /// Playing or paused; a change asks the media player to play or pause.
        /// </summary>
        public bool PlayingVideo
        {
            get => playingVideo;
            set
            {
                playingVideo = value;
                OnPropertyChanged(nameof(PlayingVideo));
                if (playingVideo)
                {
                    PlayRequested?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    PauseRequested?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// While set, playback jumps back to the current segment's start when it passes its end.
        /// </summary>
        public bool IsLooping
        {
            get => isLooping;
            set
            {
                isLooping = value;
                OnPropertyChanged(nameof(IsLooping));
            }
        }

        public bool IsDraggingSlider { get; set; }

        /// <summary>
        /// While set, the whole media is reachable so the video trim can be placed.
        /// </summary>
        public bool IsTrimVideoMode
        {
            get => isTrimVideoMode;
            set
            {
                isTrimVideoMode = value;
                OnPropertyChanged(nameof(IsTrimVideoMode));
                GraphSupport.Model.RefreshCurrentPosition();
            }
        }

        /// <summary>
        /// The playback slider. A change by the user moves the media player there.
        /// </summary>
        public double MediaSliderValue
        {
            get => mediaSliderValue;
            set
            {
                mediaSliderValue = value;
                OnPropertyChanged(nameof(MediaSliderValue));
                GraphSupport.UpdatePlotTimeLine(VideoTimeStatus.CalculateTimeSpan);
            }
        }

        /// <summary>
        /// Moves the slider to the media player's position without moving the player; ignored
        /// while the slider is dragged.
        /// </summary>
        public double MediaSliderUpdate
        {
            get => mediaSliderValue;
            set
            {
                if (IsDraggingSlider)
                {
                    return;
                }
                mediaSliderValue = value;
                OnPropertyChanged(nameof(MediaSliderValue));
            }
        }

        public double TrimVideoStart
        {
            get => trimVideoStart;
            set
            {
                trimVideoStart = value;
                OnPropertyChanged(nameof(TrimVideoStart));
            }
        }

        public double TrimVideoEnd
        {
            get => trimVideoEnd;
            set
            {
                trimVideoEnd = value;
                OnPropertyChanged(nameof(TrimVideoEnd));
            }
        }

        /// <summary>
        /// The video trim on the trim bar's 0 to 100,000 scale. Moving it in video trim mode moves
        /// the trim.
        /// </summary>
        public IndexRange VideoTrimSelectedRange
        {
            get => videoTrimSelectedRange;
            set
            {
                videoTrimSelectedRange = value;
                OnPropertyChanged(nameof(VideoTrimSelectedRange));
                if (IsTrimVideoMode && value != null)
                {
                    TrimVideoStart = (double)value.Min / PERCENT_SCALE;
                    TrimVideoEnd = (double)value.Max / PERCENT_SCALE;
                }
            }
        }

        /// <summary>
        /// The sensor sample the media player is at: the trimmed media maps linearly onto the
        /// trimmed sensor samples. Setting it moves the player to that sample.
        /// </summary>
        public double RawSensorDataVideoPosition
        {
            get
            {
                double trimStart = TrimVideoStart * TotalDuration.TotalMilliseconds;
                double trimEnd = TrimVideoEnd * TotalDuration.TotalMilliseconds;
                double sensorStart = LabelExplorerSupport.Model.TrimSensorStart;
                double sensorEnd = LabelExplorerSupport.Model.TrimSensorEnd;
                if (trimEnd <= trimStart)
                {
                    return sensorStart;
                }
                return sensorStart + (CurrentPosition.TotalMilliseconds - trimStart) / (trimEnd - trimStart) * (sensorEnd - sensorStart);
            }
            set
            {
                double sensorStart = LabelExplorerSupport.Model.TrimSensorStart;
                double sensorEnd = LabelExplorerSupport.Model.TrimSensorEnd;
                if (sensorEnd <= sensorStart || MainWindowSupport.LabelModeWindow == null)
                {
                    return;
                }
                double fraction = Math.Max(0, Math.Min(1, (value - sensorStart) / (sensorEnd - sensorStart)));
                MediaSliderValue = fraction * MainWindowSupport.LabelModeWindow.SliderMediaPlayback.Maximum;
            }
        }

        /// <summary>
        /// Tells bindings that the position or the loaded media changed.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(nameof(CurrentPosition));
            OnPropertyChanged(nameof(RawSensorDataVideoPosition));
            OnPropertyChanged(nameof(MediaDataLoaded));
        }

        /// <summary>
        /// Shows the trim values on the trim bar and the time line.
        /// </summary>
        public void LoadTrimVideoValues()
        {
            videoTrimSelectedRange = new IndexRange((int)(TrimVideoStart * PERCENT_SCALE), (int)(TrimVideoEnd * PERCENT_SCALE));
            OnPropertyChanged(nameof(VideoTrimSelectedRange));
            GraphSupport.UpdatePlotTimeLine(VideoTimeStatus.Update);
        }

        /// <summary>
        /// Starts the video trim at the player's position, if that is before the trim end.
        /// </summary>
        public void PlaceTrimVideoStart()
        {
            double position = GetPositionFraction();
            if (position >= TrimVideoEnd)
            {
                LogManager.InfoToast("The trim start must be before the trim end");
                return;
            }
            TrimVideoStart = position;
            LoadTrimVideoValues();
        }

        /// <summary>
        /// Ends the video trim at the player's position, if that is after the trim start.
        /// </summary>
        public void PlaceTrimVideoEnd()
        {
            double position = GetPositionFraction();
            if (position <= TrimVideoStart)
            {
                LogManager.InfoToast("The trim end must be after the trim start");
                return;
            }
            TrimVideoEnd = position;
            LoadTrimVideoValues();
        }

        private double GetPositionFraction()
        {
            if (TotalDuration <= TimeSpan.Zero)
            {
                return 0;
            }
            return Math.Max(0, Math.Min(1, CurrentPosition.TotalMilliseconds / TotalDuration.TotalMilliseconds));
        }

        /// <summary>
        /// Keeps the video trim with the video view once trim mode is left.
        /// </summary>
        public void SaveTrimVideoValues()
        {
            if (IsTrimVideoMode || CurrentVideoDisplay == null)
            {
                return;
            }
            CurrentVideoDisplay.TrimVideoStart = TrimVideoStart;
            CurrentVideoDisplay.TrimVideoEnd = TrimVideoEnd;
            ProjectExplorerSupport.SaveVideoConfigurations(VideoSources.ToList());
            LoadTrimVideoValues();
        }

        /// <summary>
        /// Drops a video view whose link was removed; the first view left is shown instead.
        /// </summary>
        public void RemoveVideo(string videoPath)
        {
            var videoInfo = VideoSources.FirstOrDefault(v => v.AbsoluteFilePath == videoPath);
            if (videoInfo == null)
            {
                return;
            }
            VideoSources.Remove(videoInfo);
            if (CurrentVideoDisplay == videoInfo)
            {
                CurrentVideoDisplay = VideoSources.FirstOrDefault();
            }
        }
    }
}
