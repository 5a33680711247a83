using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Controls.Graphing;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Properties;
using DataStudio.Support;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DataStudio.Models.Graphing
{
    using Capture = DataStudio.BusinessAccess.Capture;
    using Transform = DataStudio.BusinessAccess.Transform;
    /// <summary>
    /// The model for graphs and the main viewer for data.
    /// The ability to view, edit, and label sensor data.
    /// </summary>
    public class GraphModel: ObservableContent
    {
        /// <summary>
        /// Remove the segment from the graph
        /// This is necessary when looking at one session 
        /// with another session in a different mode
        /// </summary>
        /// <param name="segmentBoxModel"></param>
        public void RemoveSegmentFromGraph(SegmentBoxModel segmentBoxModel)
        {
            foreach (GraphTrackModel model in GraphSupport.Model.LiveGraphViewModels)
            {
                // ToList takes a snapshot first, because removing items from the collection while
                // enumerating the query over it would throw.
                var segmentAnnotations = model.GetSegmentAnnotations().Where(s => s.DataContext == segmentBoxModel).ToList();
                foreach(IAnnotation annotation in segmentAnnotations) 
                    model.GetSegmentAnnotations().Remove(annotation);
            }
        }

        /// <summary>
        /// Remove the segment from the graph
        /// This is necessary when looking at one session 
        /// with another session in a different mode
        /// </summary>
        /// <param name="segmentBoxModels"></param>
        public void RemoveSegmentFromGraph(List<SegmentBoxModel> segmentBoxModels)
        {
            foreach (GraphTrackModel model in GraphSupport.Model.LiveGraphViewModels)
            {
                // The join matches annotations whose DataContext is one of the given segment
                // boxes, using default equality, so only annotations bound to those exact objects
                // are removed.
                var annotationsToRemove = segmentBoxModels.Join(
                        model.GetSegmentAnnotations(),
                        segmentBoxModel => segmentBoxModel,
                        annotation => annotation.DataContext,
                        (segmentBoxModel, annotation) => annotation
                    );
                // The join is lazy and reads the annotation collection while items are being
                // removed from it.
                foreach(var annotation in annotationsToRemove)
                    model.GetSegmentAnnotations().Remove(annotation);
            }
        }

        public GripTrimSensorData TrimGrip { get; set; }

        /// <summary>
        /// Indicates whether to show each point for a data series; helps when zooming in fully and seeing data
        /// </summary>
        public bool ShowPointMarkers
        {
            get { return showPointMarkers; }
            set
            {
                showPointMarkers = value;
                // Each track redraws its markers after the field changes, so the tracks read the
                // new value.
                foreach (GraphTrackModel model in LiveGraphViewModels)
                {
                    model.RefreshPointMarkers();
                }
                OnPropertyChanged(nameof(ShowPointMarkers));
            }
        }
        private bool showPointMarkers;

        /// <summary>
        /// Indicates whether the left and right arrows should change segments or positions
        /// when in select segment mode.
        /// </summary>
        public bool IsKeyboardSegmentSelectMode
        {
            get { return isKeyboardSegmentSelectMode; }
            set
            {
                isKeyboardSegmentSelectMode = value;
                if (isKeyboardSegmentSelectMode)
                {
                    // Setting the other property, not its field, makes its setter run and raise
                    // its own change notifications.
                    IsKeyboardSegmentMoveMode = false;
                }
                // The two keyboard modes are mutually exclusive and one is always on: turning
                // select off while move is also off snaps select back to true. The private field
                // is written here, not the property, so the setter does not recurse.
                if (!isKeyboardSegmentMoveMode && !isKeyboardSegmentSelectMode)
                {
                    isKeyboardSegmentSelectMode = true;
                }
                OnPropertyChanged(nameof(IsKeyboardSegmentSelectMode));
                // The tooltip texts depend on the move mode, so they are raised whenever either
                // mode changes.
                OnPropertyChanged(nameof(ToolTipSegmentRightArrow));
                OnPropertyChanged(nameof(ToolTipSegmentLeftArrow));
            }
        }
        private bool isKeyboardSegmentSelectMode = true;

        /// <summary>
        /// Indicates whether the left and right arrows should change segments or positions
        /// when in move mode.
        /// </summary>
        public bool IsKeyboardSegmentMoveMode
        {
            get { return isKeyboardSegmentMoveMode; }
            set
            {
                isKeyboardSegmentMoveMode = value;
                // Setting one mode to true always clears the other through its setter, which then
                // finds this flag already set and does not flip it back.
                if (isKeyboardSegmentMoveMode)
                {
                    IsKeyboardSegmentSelectMode = false;
                }
                // Mirror of the select-mode rule: clearing move while select is off forces move
                // back on, so clearing both flags is never possible.
                if (!isKeyboardSegmentMoveMode && !isKeyboardSegmentSelectMode)
                {
                    isKeyboardSegmentMoveMode = true;
                }
                OnPropertyChanged(nameof(IsKeyboardSegmentMoveMode));
                OnPropertyChanged(nameof(ToolTipSegmentRightArrow));
                OnPropertyChanged(nameof(ToolTipSegmentLeftArrow));
            }
        }
        private bool isKeyboardSegmentMoveMode;

        /// <summary>
        /// Tool tip for next segment key.
        /// </summary>
        public string ToolTipSegmentRightArrow
        {
            get { return IsKeyboardSegmentMoveMode ? "Next Segment" : "Next Segment (Keyboard shortcut: Right Arrow)"; }
        }

        /// <summary>
        /// Tool tip for previous segment key.
        /// </summary>
        public string ToolTipSegmentLeftArrow
        {
            get { return IsKeyboardSegmentMoveMode ? "Previous Segment" : "Previous Segment (Keyboard shortcut: Left Arrow)"; }
        }

        /// <summary>
        /// This method will add packet loss segments to each track.
        /// </summary>
        public void AddPacketLossAnnotations()
        {
            // Nothing is drawn until the label mode window exists and at least one sensor is
            // known.
            if (MainWindowSupport.LabelModeWindow == null || RemoteDeviceSensors.Count() == 0)
                return;

            foreach (GraphTrackModel model in GraphSupport.Model.LiveGraphViewModels)
            {
                AddPacketLossToTrack(model);
            }
        }

        /// <summary>
        /// Add Packet loss to track.
        /// </summary>
        /// <param name="model">The graph track to add packet loss to.</param>
        public void AddPacketLossToTrack(GraphTrackModel model)
        {
            // Packet loss boxes are not added for audio captures, or when the user has turned the
            // gap display off.
            if (LabelExplorerSupport.Model.IsCaptureAudio || !LabelExplorerSupport.Model.ShowPacketLoss)
            {
                return;
            }

            // The time data is copied into a new list, so later changes to the extractor's time
            // data do not affect this loop.
            var timeAnnotations = MainWindowSupport.Extractor.TimeData.ToList();

            // Starts at 1 so each sample is compared with the one before it; an empty or
            // single-sample list adds no boxes.
            for (var annotationIndex = 1; annotationIndex < timeAnnotations.Count(); annotationIndex++)
            {
                // The difference below is positive when time moves forward. A gap is any step
                // larger than 1 between neighbouring samples, e.g. times 10, 11, 15 give one box
                // from 11 to 15.
                var currentTime = timeAnnotations[annotationIndex];
                var previousTime = timeAnnotations[annotationIndex - 1];

                // Only gaps wider than one time unit are marked; consecutive samples one unit
                // apart count as continuous data.
                if (currentTime - previousTime > 1)
                {
                    var annotation = new CustomBoxAnnotation()
                    {
                        IsEditable = false,
                        X1 = previousTime,
                        X2 = currentTime,
                        Name = Resources.PacketLossGapName,
                        BorderBrush = Application.Current.FindResource("PacketLossGapColor") as SolidColorBrush,
                        Background = Application.Current.FindResource("PacketLossGapColor") as SolidColorBrush
                    };

                    // The boxes go into LiveAnnotations, not the segment annotations, so the
                    // segment removal methods above never touch them.
                    model.LiveAnnotations.Add(annotation);
                }
            }
        }

        public void SaveTrackConfiguration(List<TrackInfoDto> trackInfoDtos)
        {
            ProjectExplorerSupport.Model.CurrentProject.TrackConfiguration = trackInfoDtos;
            DataAccessResults results = ProjectExplorerSupport.Model.CurrentProject.UpdateOfflineProperties();
            // A failed save is only reported with a toast; the in-memory TrackConfiguration keeps
            // the new value anyway.
            if (!results.Success)
            {
                results.PrintErrorToast("Could not save track configurations");
            }
        }

        public void SaveTrackConfiguration()
        {
            // Nothing is saved when no project file is open or no tracks exist yet. Without this
            // check an empty layout could overwrite the saved one while the view is still loading.
            if (string.IsNullOrEmpty(ProjectExplorerSupport.Model.CurrentProjectFilePath) || LiveGraphViewModels.Count == 0)
                return;

            var configuration = new List<TrackInfoDto>();
            foreach (GraphTrackModel track in LiveGraphViewModels)
            {
                TrackInfoDto trackDto = track.ToTrackSetting();
                configuration.Add(trackDto);
            }
            ProjectExplorerSupport.Model.CurrentProject.TrackConfiguration = configuration;
            DataAccessResults results = ProjectExplorerSupport.Model.CurrentProject.UpdateOfflineProperties();
            if (!results.Success)
            {
                results.PrintErrorToast("Could not save track configurations");
            }
        }

        /// <summary>
        /// This is the list of sensors that currently available for the remote device.
        /// We want to to allow columns with statistics in the list
        /// </summary>
        public ObservableCollection<Sensor> RemoteDeviceSensors
        {
            get { return sensors; }
            set
            {
                sensors = value;

                List<Sensor> updatedRemoteDevices = new List<Sensor>();
                foreach (var sensor in sensors)
                {
                    // Only sensors that already have a statistics summary column with the same
                    // name are passed on to the statistics view. The full collection is still
                    // stored and exposed.
                    var sensorStatistic = SegmentStatisticsSupport.Model.SensorStatisticSummaryList.FirstOrDefault(s => s.ColumnName.Equals(sensor.SensorName));
                    if (sensorStatistic != null)
                        updatedRemoteDevices.Add(sensor);
                }

                SegmentStatisticsSupport.LoadSensorData(updatedRemoteDevices);

                OnPropertyChanged(nameof(RemoteDeviceSensors));
            }
        }
        private ObservableCollection<Sensor> sensors = new ObservableCollection<Sensor>();

        public ObservableCollection<GraphTrackModel> LiveGraphViewModels { get; } = new ObservableCollection<GraphTrackModel>();

        /// <summary>
        /// The visible range on the x axis.
        /// This will be used for the range selector chart at the bottom 
        /// and used for display on the progress bar in the bottom of label mode 
        /// showign what part of the chart is visible
        /// </summary>
        public DoubleRange XVisibleRange
        {
            get => xAxisVisibleRange;
            set
            {
                // Setting an equal range does nothing and raises no notification.
                if (Equals(xAxisVisibleRange, value))
                {
                    return;
                }

                xAxisVisibleRange = value;
                OnPropertyChanged(nameof(XVisibleRange));
            }
        }
        private DoubleRange xAxisVisibleRange;

        /// <summary>
        /// The domain range for the X Axis the total time the data spans
        /// </summary>
        public DoubleRange XVisibleRangeLimit 
        {
            get => xVisibleRangeLimit;
            set
            {
                xVisibleRangeLimit = value;
                OnPropertyChanged(nameof(XVisibleRangeLimit));
            }
        }

        private DoubleRange xVisibleRangeLimit;

        /// <summary>
        /// Save the transform data column of the track.
        /// </summary>
        public void SaveTransformToTrackSettings(Transform transform)
        {
            // A version 2 entry with no columns: on load, its sensor columns come from every
            // sensor whose transform has this Uuid.
            TrackInfoDto newTransformTrackDto = new TrackInfoDto()
            {
                Version = 2,
                TrackType = TrackType.TimeSeries,
                AddTransformUuid = transform.Uuid,
                TrackColumns = new List<TrackColumnDto>{},
            };

            List<TrackInfoDto> tracks = ProjectSelectSupport.LoadTrackConfiguration(ProjectExplorerSupport.Model.CurrentProject);
            tracks.Add(newTransformTrackDto);
            GraphSupport.Model.SaveTrackConfiguration(tracks);
        }

        /// <summary>
        /// Loads segment tracks into memory that are then used for graph generation.
        /// </summary>
        public void LoadTracks()
        {
            // No sensors have been extracted, so no tracks can be built and the current tracks are
            // kept as they are.
            if (MainWindowSupport.Extractor.SensorNames.Count == 0)
                return;

            LiveGraphViewModels.Clear();

            Capture fileInfo = LabelExplorerSupport.Model.CurrentFileInfo;

            List<GraphTrackModel> models = new List<GraphTrackModel>();

            List<TrackInfoDto> tracks = ProjectSelectSupport.LoadTrackConfiguration(ProjectExplorerSupport.Model.CurrentProject);

            if (tracks.Count() > 0)
            {
                foreach (TrackInfoDto trackInfo in tracks)
                {
                    GraphTrackModel model = new GraphTrackModel(trackInfo, SampleRate);

                    switch (trackInfo.TrackType)
                    {
                        case TrackType.TimeSeries:
                            if (trackInfo.AddTransformUuid.HasValue)
                            {
                                // A transform track picks up every sensor produced by that
                                // transform, including sensors added after the layout was saved.
                                var sensors = RemoteDeviceSensors.Where(s => s.Transform?.Uuid == trackInfo.AddTransformUuid).ToList();
                                foreach (Sensor s in sensors)
                                {
                                    model.AddSensorColumn(s);
                                }
                            }

                            foreach (TrackColumnDto column in trackInfo.TrackColumns)
                            {
                                if (column != null && column.ColumnName != null)
                                {
                                    Sensor sensorRemote;
                                    // Add Transform is not null so we need to add sensor columns
                                    if (column.TransformUuid != null)
                                    {
                                        // This is for transform columns.
                                        sensorRemote = RemoteDeviceSensors.FirstOrDefault(s => {
                                            if (s.SensorName == column.ColumnName)
                                            {
                                                return s.Transform?.Uuid == column.TransformUuid;
                                            }
                                            return false;

                                            }
                                        );
                                        if (sensorRemote != null) 
                                            model.AddSensorColumn(sensorRemote, column);
                                    }
                                    else
                                    {
                                        //There is a chance for sensor columns that the ColumnName has "(Smooth)" so therefor we search ContainsKey
                                        sensorRemote = RemoteDeviceSensors.FirstOrDefault(sensor => sensor.SensorName == column.ColumnName)
                                            ?? RemoteDeviceSensors.Where(sensor => column.ColumnName.Contains(sensor.SensorName)).OrderByDescending(sensor => sensor.SensorName.Length).FirstOrDefault();
                                        if (sensorRemote != null)
                                            model.AddSensorColumn(sensorRemote, column);
                                    }
                                }
                            }

                            // A time-series track left with no series is dropped. The continue
                            // goes to the next track, so the model is never added.
                            if (model.RenderableSeriesCollection.Count == 0)
                                continue;
                            break;
                        case TrackType.Spectrogram:
                            {
                                string sensorName = trackInfo.TransformTrackSettingDto?.ColumnName;
                                Sensor sensorRemote = RemoteDeviceSensors.FirstOrDefault(sensor => sensor.SensorName.Equals(sensorName));
                                // A spectrogram whose source sensor is missing from this capture
                                // is skipped.
                                if (sensorRemote == null)
                                    continue;
                                GraphSupport.LoadSpectrogramTrack(model, sensorRemote);
                            }
                            break;
                        case TrackType.Segments:
                            model.AddSegmentSource();
                            break;
                        case TrackType.Secondary: //Skip Secondary track. A new track will be created when loading second session
                            // A saved secondary track is kept only while a secondary session is
                            // selected. Otherwise it is left out, and a new one is made when that
                            // session loads.
                            if (LabelExplorerSupport.Model.SelectedSecondarySession == null)
                            {
                                continue;
                            }
                            model.AddSegmentSource();
                            break;
                    }

                    models.Add(model);
                }

                // Layouts saved before version 2 had no spectrogram entry, so one is added for WAV
                // captures using the first sensor.
                if (tracks.Any(t => t.Version < 2) && fileInfo.IsWavFile)
                {
                    GraphTrackModel model = new GraphTrackModel(TrackType.Spectrogram, SampleRate);
                    Sensor sensorRemote = RemoteDeviceSensors.FirstOrDefault();
                    if (sensorRemote != null)
                    {
                        GraphSupport.LoadSpectrogramTrack(model, sensorRemote);
                        models.Add(model);

                    }
                }

                foreach (GraphTrackModel model in models)
                {
                    model.LoadYAxisStringFormat();
                    LiveGraphViewModels.Add(model);
                }
            }

            //No database tracks were found build the track models and add to db
            if (models.Count == 0)
            {
                GraphTrackModel segmentModel = new GraphTrackModel(TrackType.Segments, SampleRate);
                segmentModel.AddSegmentSource();
                models.Add(segmentModel);

                List<Sensor> remoteSensers = RemoteDeviceSensors.Where(sensor => sensor.SensorName.Contains("Accelerometer")).ToList();
                if (remoteSensers.Count() > 0)
                {
                    GraphTrackModel line1Model = new GraphTrackModel(TrackType.TimeSeries, SampleRate);

                    foreach (Sensor s in remoteSensers)
                    {
                        line1Model.AddSensorColumn(s);
                    }

                    models.Add(line1Model);
                }

                remoteSensers = RemoteDeviceSensors.Where(sensor => sensor.SensorName.Contains("Gyroscope")).ToList();
                if (remoteSensers.Count() > 0)
                {
                    GraphTrackModel line2Model = new GraphTrackModel(TrackType.TimeSeries, SampleRate);

                    foreach (Sensor s in remoteSensers)
                    {
                        line2Model.AddSensorColumn(s);
                    }

                    models.Add(line2Model);
                }

                remoteSensers = RemoteDeviceSensors.Where(sensor => sensor.SensorName.Contains("Magnetometer")).ToList();
                if (remoteSensers.Count() > 0)
                {
                    GraphTrackModel line3Model = new GraphTrackModel(TrackType.TimeSeries, SampleRate);

                    foreach (Sensor s in remoteSensers)
                    {
                        line3Model.AddSensorColumn(s);
                    }

                    models.Add(line3Model);
                }

                // Add any other sensors that were not included.
                GraphTrackModel otherModel = new GraphTrackModel(TrackType.TimeSeries, SampleRate);
                foreach (Sensor sensor in RemoteDeviceSensors)
                {
                    // Add a sensor that has not been added yet.
                    if (!models.Any(t => t.RenderableSeriesCollection.Any(c => c.DataSeries.SeriesName.Equals(sensor.SensorName))))
                    {
                        otherModel.AddSensorColumn(sensor);
                    }
                }
                if (otherModel.RenderableSeriesCollection.Count() > 0)
                    models.Add(otherModel);

                if (fileInfo.IsWavFile)
                {
                    GraphTrackModel model = new GraphTrackModel(TrackType.Spectrogram, SampleRate);
                    Sensor sensorRemote = RemoteDeviceSensors.FirstOrDefault();
                    if (sensorRemote != null)
                    {
                        GraphSupport.LoadSpectrogramTrack(model, sensorRemote);
                        models.Add(model);
                    }
                }

                foreach (GraphTrackModel model in models)
                {
                    model.LoadYAxisStringFormat();
                    LiveGraphViewModels.Add(model);
                }

                // The heights are reset, which also saves this default layout to the project
                // through ResetTrackHeights.
                ResetTrackHeights();
            }

            // Is track added for second graph, only needed when one is not in the DB
            if (LabelExplorerSupport.Model.SelectedSecondarySession != null && !LabelExplorerSupport.Model.IsSecondarySessionTrackAdded)
            {
                LabelExplorerSupport.AddSecondarySessionTrack();
                ResetTrackHeights();
            }

            // A height of 0 means the layout was loaded without sizes, so all tracks are sized
            // evenly.
            if (LiveGraphViewModels.Any(s => s.Height == 0))
            {
                ResetTrackHeights();
            }

            LabelExplorerSupport.Model.RefreshSecondarySessionBindings();
        }

        /// <summary>
        /// This adjustment is used because with the amount we reduce the height of the track we will have some tracks that are hidden around the edges
        /// </summary>
        public readonly int TRACK_ADJUSTMENT_VALUE = 65;

        /// <summary>
        /// This method will be used to equally set the heights of all of the tracks.
        /// </summary>
        public void ResetTrackHeights()
        {
            if (MainWindowSupport.LabelModeWindow == null)
                return;

            // The usable height is the graph area minus a fixed 65 pixel margin.
            double totalHeight = MainWindowSupport.LabelModeWindow.GridGraphArea.ActualHeight - TRACK_ADJUSTMENT_VALUE;
            double segmentHeight = 190;
            
            double heightByIteam = totalHeight / LiveGraphViewModels.Count();
            // Segment-style tracks take at most 190 pixels, or 75% of an even share if that is
            // smaller. For example, 700 usable pixels over 5 tracks gives 140 each, so segment
            // tracks get 105.
            if(heightByIteam * 0.75 < segmentHeight)
            {
                segmentHeight = heightByIteam * 0.75;
            }

            int segmentCount = LiveGraphViewModels.Where(t => t.IsSegmentTrack).Count();
            double heightSum = segmentCount * segmentHeight;

            int secondarySessionHeight = LiveGraphViewModels.Where(t => t.IsSecondarySessionTrack).Count();
            double secondarySessionTotalHeight = segmentHeight * secondarySessionHeight;

            int totalRegularTracks = LiveGraphViewModels.Count() - segmentCount - secondarySessionHeight;

            // Regular tracks share what is left: with 700 pixels, one segment track at 105 and 4
            // regular tracks, each gets 148.75. If every track is a segment or secondary track,
            // this divides by zero and gives infinity or NaN.
            double newHeight = (totalHeight - heightSum - secondarySessionTotalHeight) / totalRegularTracks;

            foreach (GraphTrackModel model in LiveGraphViewModels)
            {
                double updatedHeight = newHeight;
                // Segment and secondary tracks take the smaller of the regular height and
                // segmentHeight.
                if (model.IsSegmentTrack || model.IsSecondarySessionTrack)
                {
                    if (newHeight < segmentHeight)
                    {
                        updatedHeight = newHeight;
                    }
                    else
                    {
                        updatedHeight= segmentHeight;
                    }
                }
                // No track is ever set below its own MinHeight, so the total can exceed the
                // available height.
                if(updatedHeight < model.MinHeight)
                {
                    updatedHeight = model.MinHeight;
                }
                model.Height = updatedHeight;
            }
            RefreshTrackModelBindings();
            // Changing the heights also saves the layout to the project.
            SaveTrackConfiguration();
        }

        /// <summary>
        /// This will reload all of the track bindings by removing existing track view models and adding them back.
        /// </summary>
        public void RefreshTrackModelBindings()
        {
            if (MainWindowSupport.LabelModeWindow != null)
            {
                // The trim overview is detached from its surface before the tracks are removed and
                // added back.
                MainWindowSupport.LabelModeWindow.GraphingControl.TrimOverview.ParentSurface = null;
            }

            // The collection is cleared and filled again with the same instances, which makes the
            // bound views rebuild.
            List<GraphTrackModel> models = LiveGraphViewModels.ToList();
            LiveGraphViewModels.Clear();
            foreach (GraphTrackModel model in models)
            {
                LiveGraphViewModels.Add(model);
            }
        }

        public GripVideo VideoGrip { get; set; }
        /// <summary>
        /// This method refetches sensor sample rate, time, and estimated.
        /// This is so that the bindings still exist but also the changes.
        /// </summary>
        public void RefreshSampleRates()
        {
            RefreshCurrentPosition();
            OnPropertyChanged(nameof(SensorSampleTotal));
            OnPropertyChanged(nameof(FileTime));
            OnPropertyChanged(nameof(HasFileTime));
            OnPropertyChanged(nameof(EstimatedFileTime));
            OnPropertyChanged(nameof(HasEstimatedFileTime));
            OnPropertyChanged(nameof(SampleRate));
            OnPropertyChanged(nameof(CalculatedSampleRate));
            OnPropertyChanged(nameof(ShowCalculatedSampleRate));
        }

        /// <summary>
        /// This method refetches current position for the indicator in the sensor track data
        /// </summary>
        public void RefreshCurrentPosition()
        {
            OnPropertyChanged(nameof(CurrentSensorPosition));
            OnPropertyChanged(nameof(ShowCurrentSensorPosition));
            OnPropertyChanged(nameof(ZoomGripColor));
            OnPropertyChanged(nameof(ZoomGripWidth));
        }

        /// <summary>
        /// The sensor data position that has been processed in the time domain.
        /// It will indicate to the user where the video is in the sensor data.
        /// </summary>
        public int CurrentSensorPosition
        {
            get
            {
                if (LabelExplorerSupport.Model.IsTrimSensorDataMode)
                    return (int)Math.Round(LabelExplorerSupport.Model.SensorDataTrimPosition);
                // The position is rounded to the nearest whole sample for the indicator.
                return (int)Math.Round(MainWindowSupport.Model.MediaDataModel.RawSensorDataVideoPosition);
            }
        }

        /// <summary>
        /// This property indicates if the data preview should be shown.
        /// We don't want to show it when the media is empty but the data still is.
        /// </summary>
        public bool ShowCurrentSensorPosition
        {
            get
            {
                return (MainWindowSupport.Model.MediaDataModel.MediaDataLoaded && !MainWindowSupport.Model.MediaDataModel.IsTrimVideoMode) || LabelExplorerSupport.Model.IsTrimSensorDataMode;
            }
        }

        public int SensorSampleTotal
        {
            get
            {
                if (!MainWindowSupport.Extractor.Initialized)
                    return 0;
                return MainWindowSupport.Extractor.GetTotalExtractedTimeDuration();
            }
        }

        /// <summary>
        /// This property will get the file time for sensor data by getting the total samples / sample rate to get total seconds. 
        /// This is the actual time that should have passed given all of the samples.
        /// </summary>
        public string FileTime
        {
            get
            {
                if (SampleRate <= 0)
                {
                    return null;
                }

                // Seconds are total samples divided by the header rate. For example, 6000 samples
                // at 100 Hz gives 60 seconds. A non-positive rate gives null, which hides the
                // value.
                var timeSpan = TimeSpan.FromSeconds((double)SensorSampleTotal / SampleRate);

                return ObjectHelper.FormatTimeSeconds(timeSpan);
            }
        }

        /// <summary>
        /// This property indicates if the file time property has a significant value.
        /// </summary>
        public bool HasFileTime
        {
            get
            {
                return !string.IsNullOrEmpty(FileTime);
            }
        }


        /// <summary>
        /// This property will get the estimated file time for sensor data by calculating the estimated sample rate / total samples to get a potentially more accurate number.
        /// </summary>
        public string EstimatedFileTime
        {
            get
            {
                // When the calculated rate equals the header rate, null hides the estimate. When
                // the extractor reports a non-positive rate, CalculatedSampleRate falls back to
                // the header rate, so the estimate is hidden as well.
                if (SampleRate == CalculatedSampleRate)
                {
                    return null;
                }

                // Dividing by the double rate gives a fractional result. For example, 6000 samples
                // at 98.5 Hz gives about 60.9 seconds.
                var timeSpan = TimeSpan.FromSeconds(SensorSampleTotal / CalculatedSampleRate);

                return ObjectHelper.FormatTimeSeconds(timeSpan);
            }
        }

        /// <summary>
        /// This property indicates if the estimated file time property has a significant value
        /// </summary>
        public bool HasEstimatedFileTime
        {
            get
            {
                return !string.IsNullOrEmpty(EstimatedFileTime);
            }
        }


        /// <summary>
        /// This property returns the base sample rate get from the extractor while parsing the header of the file.
        /// 
        /// This number is never changed so it is safe to just return it.
        /// </summary>
        public int SampleRate
        {
            get
            {
                return MainWindowSupport.Extractor.SampleRate;
            }
        }

        public long MouseLocationStart { get; set; } = -1;
        public long MouseLocationEnd { get; set; } = -1;


        /// <summary>
        /// This property calculates the sample rate by divding the extracted total sample count by the time.
        /// 
        /// It uses the metadata/header sample rate as a fallback if the calculated sample rate is 0 something went wrong here.
        /// </summary>
        public double CalculatedSampleRate
        {
            get
            {
                if (MainWindowSupport.Extractor.CalculatedSampleRate <= 0)
                {
                    return MainWindowSupport.Extractor.SampleRate;
                }

                return MainWindowSupport.Extractor.CalculatedSampleRate;
            }
        }

        /// <summary>
        /// This property indicates if the show calculated sample rate should be on. 
        /// In the ui its not worth showing if they both get the same value and have no difference.
        /// </summary>
        public bool ShowCalculatedSampleRate
        {
            get
            {
                // Exact double comparison: any difference at all from the integer header rate
                // shows the calculated rate.
                return CalculatedSampleRate != SampleRate;
            }
        }

        /// <summary>
        /// This property gets the color of the artificial zoom handle.
        /// </summary>
        public SolidColorBrush ZoomGripColor
        {
            get
            {
                if (LabelExplorerSupport.Model.IsTrimSensorDataMode)
                    return SolidColorBrushHelper.Load(Colors.Black);
                else
                    return SolidColorBrushHelper.Load("#EDEDED");
            }
        }

        /// <summary>
        /// This property gets the width of the artificial zoom handle. Values could be 9 or 4px
        /// depending if its in trim sensor data mode.
        /// </summary>
        public int ZoomGripWidth
        {

            get
            {
                if (LabelExplorerSupport.Model.IsTrimSensorDataMode)
                    return 4;
                else
                    return 9;
            }
        }

        /// <summary>
        /// Add a new track based on sensors
        /// </summary>
        /// <param name="sensors"></param>
        public void AddTrackFromSensors(List<Sensor> sensors)
        {
            GraphTrackModel model = new GraphTrackModel(TrackType.TimeSeries, SampleRate);
            foreach (var sensor in sensors)
            {
                model.AddSensorColumn(sensor);
            }
            // The new track is appended after all existing tracks.
            int newIndex = LiveGraphViewModels.Count;
            GraphSupport.AddTimeSeriesTrack(newIndex, model);
        }

        /// <summary>
        /// Add a new track based on a sensors
        /// </summary>
        /// <param name="sensor"></param>
        public void AddTrackFromSensor(Sensor sensor, TrackColumnDto trackColumnDto)
        {
            GraphTrackModel model = new GraphTrackModel(TrackType.TimeSeries, SampleRate);
            model.AddSensorColumn(sensor, trackColumnDto);
            int newIndex = LiveGraphViewModels.Count;
            GraphSupport.AddTimeSeriesTrack(newIndex, model);
        }
    }
}
