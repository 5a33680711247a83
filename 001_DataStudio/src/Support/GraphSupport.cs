/*
 * Keeps the graphing page's shared state in the static Model and coordinates it with the media
 * player, label explorer and transform support. Loading a capture goes through
 * LoadLocalSensorData, which extracts sensors, adds sensors derived from transforms, loads the
 * tracks and then builds the zoom, trim and packet-loss pieces. When a transform is added, rerun
 * or deleted, RemoteDeviceSensors is edited first. Afterwards, RemoveUnusedTimesSeriesTracks drops
 * any plotted series whose sensor name no longer exists. The track-management methods change
 * LiveGraphViewModels and then call SaveTrackConfiguration. Other helpers handle segment box
 * annotations, keeping the video timeline in sync, spectrogram heatmaps and number formats.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Controls.Graphing;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Transform = DataStudio.BusinessAccess.Transform;

namespace DataStudio.Support
{
    /// <summary>
    /// Every member is static and works on the single Model instance, so any caller anywhere in the
    /// application sees and changes the same graphing state.
    /// </summary>
    public static class GraphSupport
    {
        //stores ui and data state of graphing page
        public static readonly GraphModel Model = new GraphModel();
        //only controls if it runs, it always runs in a background thread. if it is set to less than 10ms things get wonky
        public const int MEDIA_PLAYER_THREAD_INTERVAL = 10; 

        /// <summary>
        /// Empties the sensor and track collections and nulls the visible ranges and both grips, so
        /// the next capture starts from a blank page.
        /// </summary>
        public static void ShutDown()
        {
            Model.RemoteDeviceSensors.Clear();
            Model.LiveGraphViewModels.Clear();
            Model.XVisibleRange = null;
            Model.XVisibleRangeLimit = null;
            // With TrimGrip null, AddTrimTimeMarker adds no trim marker to new tracks until a grip
            // is assigned again.
            Model.TrimGrip = null;
            Model.VideoGrip = null;
        }

        /// <summary>
        /// Each track updates its own references to the renamed transform. The configuration is
        /// then saved once, after all tracks are done, rather than once per track.
        /// </summary>
        public static void RenameTransformSensor(Transform transform)
        {
            foreach (GraphTrackModel graph in Model.LiveGraphViewModels)
            {
                graph.UpdateTransformName(transform);
            }

            Model.SaveTrackConfiguration();
        }

        /// <summary>
        /// Removes every sensor this transform produced, matched by Uuid, and prunes the tracks
        /// that showed them. The result is always true.
        /// </summary>
        public static bool DeleteTransformSensor(Transform transform)
        {
            // The null-conditional makes raw sensors with no Transform compare as null, so they
            // never match. ToList takes a snapshot, so the removals below do not change the
            // sequence being enumerated.
            List<Sensor> sensorsToDelete = Model.RemoteDeviceSensors.Where(s => s.Transform?.Uuid == transform.Uuid).ToList();
            foreach (Sensor deleteSensor in sensorsToDelete)
            {
                Model.RemoteDeviceSensors.Remove(deleteSensor);
            }

            RemoveUnusedTimesSeriesTracks();

            return true;
        }

        /// <summary>
        /// Removes plotted series whose DataSeries.SeriesName is not a current sensor name, and
        /// drops time-series or spectrogram tracks left with no series. For example, with sensors
        /// {AccX, AccY} and a track plotting AccX and Mag, only Mag is removed and the track stays.
        /// </summary>
        public static void RemoveUnusedTimesSeriesTracks()
        {
            ObjectHelper.ThreadInvoke(() =>
            {
                List<string> sensorNamesList = Model.RemoteDeviceSensors.Select(r => r.SensorName).ToList();
                // Iterates over a copy of LiveGraphViewModels because RemoveTrack below removes
                // entries from that collection.
                foreach (GraphTrackModel track in Model.LiveGraphViewModels.ToList())
                {
                    List<IRenderableSeries> sensorsToRemove = track.RenderableSeriesCollection.Where(l => !sensorNamesList.Contains(l.DataSeries.SeriesName)).ToList();

                    foreach (IRenderableSeries renderableSeries in sensorsToRemove)
                    {
                        track.RenderableSeriesCollection.Remove(renderableSeries);
                    }

                    // Only time-series and spectrogram tracks are removed when they become empty.
                    // RemoveTrack can still refuse, for example when this is the only track,
                    // leaving an empty track in place.
                    if (track.IsTimeSeriesOrSpectrogramTrack && track.RenderableSeriesCollection.Count == 0)
                    {
                        RemoveTrack(track);
                    }
                }
            });
        }

        /// <summary>
        /// Returns false when the file is missing (after an error toast and closing the capture) or
        /// when extraction yields no sensors, and true otherwise. The order of steps matters. The
        /// time limits are set from the extracted range, and transform sensors are appended before
        /// LoadTracks so that saved tracks can find them. SetupZoomSurfaceSeries runs after
        /// LoadTracks because it reads the first loaded track's series.
        /// </summary>
        public static bool LoadLocalSensorData(string filePath)
        {
            var result = false;

            if (!File.Exists(filePath))
            {
                LogManager.ErrorToast($"Capture file not found in directory: '{ProjectExplorerSupport.Model.CaptureFileDirectory}'");
                MainWindowSupport.CloseCapture();
                return result;
            }

            MainWindowSupport.Extractor.ExtractFromFile(filePath);

            // Replaces the collection with a new instance sorted by SensorName, instead of
            // refilling the old one.
            Model.RemoteDeviceSensors = new System.Collections.ObjectModel.ObservableCollection<Sensor>(
                MainWindowSupport.Extractor.Sensors.OrderBy(s => s.SensorName));

            if (Model.RemoteDeviceSensors != null && Model.RemoteDeviceSensors.Count > 0)
            {
                result = true;
                // The X limit spans the first through the last extracted time value, which bounds
                // how far the graphs can scroll or zoom.
                Model.XVisibleRangeLimit = new DoubleRange(MainWindowSupport.Extractor.FirstExtractedTimeValue, MainWindowSupport.Extractor.LastExtractedTimeValue);

                AddTransformSensors();

                Model.LoadTracks();
                ProjectExplorerSupport.LogElapsedTime("load_track_graphs", "Load Track Graphs");

                // The media controls are only initialised when the label-mode window exists.
                // Loading still continues without it.
                if (MainWindowSupport.LabelModeWindow != null)
                {
                    MainWindowSupport.LabelModeWindow.InitializeMediaGraphingControls();
                }
                ProjectExplorerSupport.LogElapsedTime("load_media_player", "Load Media Player");

                Model.RefreshSampleRates();

                // Requires at least one sensor, and this branch guarantees one, because the
                // fallback in SetupZoomSurfaceSeries takes the first sensor.
                SetupZoomSurfaceSeries();

                SetupVideoTrimPercentSeries();
                SetupZoomPercentSeries();
                ProjectExplorerSupport.LogElapsedTime("load_trim_values", "Load Trim Values");

                Model.AddPacketLossAnnotations();
                ProjectExplorerSupport.LogElapsedTime("load_packet_loss_annotations", "Load Packet Loss Annotations");
            }

            return result;
        }

        /// <summary>
        /// If the open capture has dropped packets, an error dialog is shown and no transform
        /// sensors are added at all. Otherwise each transform in TransformList runs in list order.
        /// </summary>
        private static void AddTransformSensors()
        {
            Capture capture = LabelExplorerSupport.Model.CurrentFileInfo;
            if (capture.HasDroppedPackets)
            {
                LogManager.ErrorDialog($"'{capture.NameWithExtension}' has dropped packets and cannot be used with transforms");
                return;
            }

            // create and add transform sensors
            foreach (Transform transform in TransformSupport.Model.TransformList)
            {
                // The input list is rebuilt on every iteration, so a transform later in the list
                // also receives the sensors produced by earlier transforms. A null result adds
                // nothing.
                List<Sensor> transformSensors = TransformSupport.RunTransform(transform, Model.RemoteDeviceSensors.ToList());
                if (transformSensors != null)
                {
                    foreach (Sensor sensor in transformSensors)
                    {
                        Model.RemoteDeviceSensors.Add(sensor);
                    }
                }
            }
        }

        /// <summary>
        /// With no capture open, the transform is only saved into the track settings. With a
        /// capture open, the transform's old output sensors are replaced with fresh ones and the
        /// tracks are updated to match. A new output sensor gets its own track only when no
        /// existing track claims it.
        /// </summary>
        public static void AddTransformSensor(Transform transform)
        {
            if (LabelExplorerSupport.Model.IsCaptureOpen)
            {
                // Removing the previous outputs before running keeps them out of the transform's
                // input list and prevents duplicate sensor names afterwards.
                List<Sensor> sensorsToDelete = Model.RemoteDeviceSensors.Where(r => r.Transform?.Uuid == transform.Uuid).ToList();
                foreach (Sensor deleteSensor in sensorsToDelete)
                {
                    Model.RemoteDeviceSensors.Remove(deleteSensor);
                }

                List<Sensor> transformSensors = TransformSupport.RunTransform(transform, Model.RemoteDeviceSensors.ToList());
                if (transformSensors != null)
                {
                    foreach (Sensor transformSensor in transformSensors)
                    {
                        Model.RemoteDeviceSensors.Add(transformSensor);
                    }

                    List<Sensor> newTransformSensors = new List<Sensor>();
                    // A nonzero count means this is a rerun. Each new sensor is offered to every
                    // track, and it gets a new track only if no track reports holding it. For
                    // example, if the old outputs A and B were plotted only as A on track 1, then
                    // after the rerun A updates track 1 in place and B gets a new track.
                    if (sensorsToDelete.Count > 0)
                    {
                        foreach (Sensor newSensor in transformSensors)
                        {
                            bool createSensor = true;
                            // There is no break after a match, so every track gets the chance to
                            // update its data source for the same sensor.
                            foreach (GraphTrackModel graph in Model.LiveGraphViewModels)
                            {
                                bool isSensorFoundInTrack = graph.UpdateTransformDataSource(transform, newSensor);
                                if (isSensorFoundInTrack)
                                {
                                    createSensor = false;
                                }
                            }

                            if (createSensor)
                            {
                                newTransformSensors.Add(newSensor);
                            }
                        }
                    }
                    else
                    {
                        // On a first run there are no earlier outputs on any track, so every
                        // produced sensor gets a new track.
                        newTransformSensors = transformSensors.ToList();
                    }

                    if (newTransformSensors.Count > 0)
                    {
                        Model.AddTrackFromSensors(newTransformSensors);
                    }

                    // Pruning afterwards removes series whose names the rerun no longer produces.
                    RemoveUnusedTimesSeriesTracks();
                }
            }
            else
            {
                Model.SaveTransformToTrackSettings(transform);
            }
        }

        #region Track Setup
        /// <summary>
        /// Picks the waveform shown on the zoom surface: the first series of the first time-series
        /// track, or else the first series of the first spectrogram track that has ShowTimeSeries
        /// set, or else the first sensor's data. The new series is appended; nothing is cleared
        /// first, so each call adds another series.
        /// </summary>
        public static void SetupZoomSurfaceSeries()
        {
            var waveformColor = Color.FromRgb(0, 0, 0); // black
            if (Application.Current != null)
            {
                // The resource colour replaces the black default only when an Application instance
                // exists.
                waveformColor = (Color)Application.Current.Resources["ZoomWaveFormColor"];
            }

            IDataSeries datasource;
            GraphTrackModel trackGraph = Model.LiveGraphViewModels.Where(m => m.IsTimeSeriesTrack).FirstOrDefault();
            GraphTrackModel spectrogramTrackGraph = Model.LiveGraphViewModels.Where(m => m.IsSpectrogramTrack).FirstOrDefault();
            if (trackGraph != null)
            {
                // First() requires the chosen track to hold at least one series.
                datasource = trackGraph.RenderableSeriesCollection.First().DataSeries;
            }
            else if (spectrogramTrackGraph != null && spectrogramTrackGraph.ShowTimeSeries)
            {
                datasource = spectrogramTrackGraph.RenderableSeriesCollection.First().DataSeries;
            }
            else
            {
                datasource = Model.RemoteDeviceSensors.First().DataSource;
            }

            var series = new FastLineRenderableSeries
            {
                Stroke = waveformColor,
                StrokeThickness = 1,
                DataSeries = datasource
            };

            MainWindowSupport.Model.MediaDataModel.ZoomSurfaceSeries.Add(series);
        }

        /// <summary>
        /// Rebuilds ZoomPercentSeries as one hidden, zero-thickness line with 100001 points: x runs
        /// from 0 to 100000 inclusive and every y is 0.0. Clearing first means repeated calls keep
        /// exactly one series.
        /// </summary>
        public static void SetupZoomPercentSeries()
        {
            MainWindowSupport.Model.MediaDataModel.ZoomPercentSeries.Clear();

            List<long> xvalues = new List<long>();
            for (var x = 0; x < 100001; x++)
            {
                xvalues.Add(x);
            }

            double[] yvalues = new double[100001];

            var ds = new XyDataSeries<long, double>() { AcceptsUnsortedData = true };
            ds.Append(xvalues.ToList(), yvalues);

            var percentageSeries = new FastLineRenderableSeries
            {
                StrokeThickness = 0,
                Visibility = Visibility.Hidden,
                DataSeries = ds
            };

            MainWindowSupport.Model.MediaDataModel.ZoomPercentSeries.Add(percentageSeries);
        }

        /// <summary>
        /// Builds the same hidden 100001-point, all-zero series as SetupZoomPercentSeries. Only the
        /// target collection differs, here VideoTrimPercentSeries, which is also cleared first.
        /// </summary>
        public static void SetupVideoTrimPercentSeries()
        {
            MainWindowSupport.Model.MediaDataModel.VideoTrimPercentSeries.Clear();

            List<long> xvalues = new List<long>();
            for (var x = 0; x < 100001; x++)
            {
                xvalues.Add(x);
            }

            double[] yvalues = new double[100001];

            var ds = new XyDataSeries<long, double>() { AcceptsUnsortedData = true };
            ds.Append(xvalues.ToList(), yvalues);

            var percentageSeries = new FastLineRenderableSeries
            {
                StrokeThickness = 0,
                Visibility = Visibility.Hidden,
                DataSeries = ds
            };

            MainWindowSupport.Model.MediaDataModel.VideoTrimPercentSeries.Add(percentageSeries);
        }

        /// <summary>
        /// Only tracks bound to the given SegmentExplorerModel receive boxes. A new
        /// BoxAnnotationSegment is created for each box on each track, so two matching tracks get
        /// separate annotation objects for the same box.
        /// </summary>
        public static void AddSegmentBoxesToTracks(SegmentExplorerModel sessionModel, List<SegmentBoxModel> segmentBoxes)
        {
            foreach (GraphTrackModel graphTrackModel in Model.LiveGraphViewModels.Where(t => t.SegmentExplorerModel == sessionModel))
            {
                foreach (SegmentBoxModel segmentBoxModel in segmentBoxes)
                {
                    var boxAnnotation = new BoxAnnotationSegment(segmentBoxModel);
                    graphTrackModel.GetSegmentAnnotations().Add(boxAnnotation);
                }
            }
        }

        /// <summary>
        /// Produces the same result as AddSegmentBoxesToTracks, but each track goes through
        /// AddSegmentBoxesToTrack.
        /// </summary>
        public static void AddSegmentBoxesToGraph(SegmentExplorerModel sessionModel, List<SegmentBoxModel> segmentBoxes)
        {
            foreach (GraphTrackModel graphTrackModel in Model.LiveGraphViewModels.Where(t => t.SegmentExplorerModel == sessionModel))
            {
                AddSegmentBoxesToTrack(segmentBoxes, graphTrackModel);
            }
        }

        /// <summary>
        /// Adds one annotation per box in list order, without checking whether that box already has
        /// an annotation on the track.
        /// </summary>
        public static void AddSegmentBoxesToTrack(List<SegmentBoxModel> segmentBoxes, GraphTrackModel graphTrackModel)
        {
            foreach (SegmentBoxModel segmentBoxModel in segmentBoxes)
            {
                var boxAnnotation = new BoxAnnotationSegment(segmentBoxModel);
                graphTrackModel.GetSegmentAnnotations().Add(boxAnnotation);
            }
        }

        /// <summary>
        /// On every track, moves the annotations whose DataContext is one of the given boxes either
        /// to the front (index 0) or to the back (last index). The last box processed ends up at
        /// the extreme position. For example, moving b and d in [a,b,c,d] to the back gives
        /// [a,c,d,b] and then [a,c,b,d]; moving them to the front gives [b,a,c,d] and then
        /// [d,b,a,c].
        /// </summary>
        public static void MoveZIndexLocation(List<SegmentBoxModel> segmentBoxModels, ZIndexDirection zIndexDirection)
        {
            foreach (GraphTrackModel track in Model.LiveGraphViewModels)
            {
                int newIndexLocation = 0;
                if (zIndexDirection == ZIndexDirection.Bottom0To1000)
                {
                    // On a track with no annotations this gives -1, but then the join is empty and
                    // Move is never called.
                    newIndexLocation = track.GetSegmentAnnotations().Count() - 1; // move the item to the back
                }

                // Matches each box with the annotation whose DataContext holds that same box.
                // Boxes with no annotation on this track are skipped.
                var annotations = segmentBoxModels.Join(track.GetSegmentAnnotations(),
                    segmentBoxModel => (object)segmentBoxModel,
                    annotation => annotation.DataContext,
                    (segmentBoxModel, annotation) => annotation);

                foreach (var annotation in annotations)
                {
                    int oldIndexLocation = track.GetSegmentAnnotations().IndexOf(annotation);
                    track.GetSegmentAnnotations().Move(oldIndexLocation, newIndexLocation);
                }

                // reorganize the box annotations on addition to new graph
                for (int i = 0; i < track.GetSegmentAnnotations().Count; i++)
                {
                    track.GetSegmentAnnotations().Move(i, i); // be sure they get reordered for on screen loading /onloaded event
                }
            }
        }

        /// <summary>
        /// Removes only BoxAnnotationSegment items, and only from tracks bound to the given model.
        /// Other annotation types, such as the time markers, stay. The ToList snapshot lets items
        /// be removed while looping.
        /// </summary>
        public static void ClearSegmentAnnotations(SegmentExplorerModel segmentExplorerModel)
        {
            foreach (GraphTrackModel graphTrackModel in Model.LiveGraphViewModels.Where(t => t.SegmentExplorerModel == segmentExplorerModel))
            {
                foreach (var items in graphTrackModel.GetSegmentAnnotations().Where(s => s is BoxAnnotationSegment).ToList())
                {
                    graphTrackModel.GetSegmentAnnotations().Remove(items);
                }
            }
        }

        /// <summary>
        /// Returns early when there is no label window, no extracted sensors or no total duration.
        /// TrimVideoStart and TrimVideoEnd are fractions of the total duration. For example, 60000
        /// ms with 0.1 and 0.9 gives trimStart 6000 and trimEnd 54000. Outside trim mode the slider
        /// covers only that window; in trim mode it covers the whole video.
        /// </summary>
        public static void UpdatePlotTimeLine(VideoTimeStatus videoTimePos)
        {
            if (MainWindowSupport.LabelModeWindow == null || MainWindowSupport.Extractor.Sensors == null || MainWindowSupport.Extractor.Sensors.Count == 0 || MainWindowSupport.Model.MediaDataModel.TotalDuration == null)
            {
                return;
            }

            MediaElement mediaView = MainWindowSupport.LabelModeWindow.MediaView;
            Slider slider = MainWindowSupport.LabelModeWindow.SliderMediaPlayback;
            MediaDataModel mediaDataModel = MainWindowSupport.Model.MediaDataModel;
            double totalDurationMilliseconds = MainWindowSupport.Model.MediaDataModel.TotalDuration.TotalMilliseconds;
            double trimStart = mediaDataModel.TrimVideoStart * totalDurationMilliseconds;
            double trimEnd = mediaDataModel.TrimVideoEnd * totalDurationMilliseconds;

            if (!mediaDataModel.IsTrimVideoMode)
            {
                // Outside trim mode, playback is kept inside the window. A position before
                // trimStart jumps forward to it. A position past trimEnd minus 21 ms, when the
                // slider is not being dragged, stops playback and rewinds to trimStart. With the
                // numbers above that threshold is 53979 ms.
                if (mediaView.Position.TotalMilliseconds < trimStart)
                {
                    mediaView.Position = new TimeSpan(0, 0, 0, 0, (int)trimStart);
                }

                double mediaTrimEnd = trimEnd - 20d - 1d;
                if (mediaView.Position.TotalMilliseconds > mediaTrimEnd && !mediaDataModel.IsDraggingSlider)
                {
                    mediaDataModel.PlayingVideo = false;
                    mediaView.Position = new TimeSpan(0, 0, 0, 0, (int)trimStart);
                }
            }

            // The slider fraction is the slider value over its maximum. With the example window, a
            // fraction of 0.25 maps to 48000 * 0.25 + 6000 = 18000 ms outside trim mode, or to
            // 60000 * 0.25 = 15000 ms in trim mode.
            var sliderPercentageValue = MainWindowSupport.Model.MediaDataModel.MediaSliderValue / slider.Maximum;

            var trimDuration = trimEnd - trimStart;

            double adjustedMillisecondsPosition = (trimDuration * sliderPercentageValue) + trimStart;

            TimeSpan currentTime = mediaView.Position;
            // The media is only moved when asked to calculate from the slider. Otherwise the
            // player's own position is taken as the current time. The int casts drop fractional
            // milliseconds.
            if (videoTimePos == VideoTimeStatus.CalculateTimeSpan)
            {
                if (mediaDataModel.IsTrimVideoMode)
                {
                    currentTime = new TimeSpan(0, 0, 0, 0, (int)((MainWindowSupport.Model.MediaDataModel.TotalDuration.TotalMilliseconds * sliderPercentageValue)));
                    mediaView.Position = currentTime;
                }
                else
                {
                    currentTime = new TimeSpan(0, 0, 0, 0, (int)adjustedMillisecondsPosition);
                    mediaView.Position = currentTime;
                }
            }

            MainWindowSupport.Model.MediaDataModel.CurrentPosition = currentTime;

            // The inverse of the mapping above turns the current time back into a slider value.
            // For example, 18000 ms outside trim mode gives (18000 - 6000) / 48000 = 0.25 of the
            // maximum.
            if (mediaDataModel.IsTrimVideoMode)
            {
                MainWindowSupport.Model.MediaDataModel.MediaSliderUpdate = (currentTime.TotalMilliseconds / MainWindowSupport.Model.MediaDataModel.TotalDuration.TotalMilliseconds) * slider.Maximum;
            }
            else
            {
                MainWindowSupport.Model.MediaDataModel.MediaSliderUpdate = ((currentTime.TotalMilliseconds - trimStart) / (trimEnd - trimStart)) * slider.Maximum;
            }

            MainWindowSupport.Model.MediaDataModel.Refresh();

            Model.RefreshCurrentPosition();
        }

        /// <summary>
        /// Clears every annotation on the zoom surface and nulls VideoGrip. From each track it
        /// removes only the first TimeMarkerVideo found. LabelModeWindow must be non-null.
        /// </summary>
        public static void RemoveMediaTimelines()
        {
            MainWindowSupport.LabelModeWindow.GraphingControl.ZoomSurface.Annotations.Clear();
            Model.VideoGrip = null;
            foreach (GraphTrackModel graphTrackModel in Model.LiveGraphViewModels)
            {
                var actualMarker = graphTrackModel.LiveAnnotations.FirstOrDefault(a => a is TimeMarkerVideo);
                if (actualMarker != null)
                {
                    graphTrackModel.LiveAnnotations.Remove(actualMarker);
                }
            }
        }

        /// <summary>
        /// Alpha is always 255. Random.Next treats its upper bound as exclusive, so each colour
        /// channel falls in 0 to 254.
        /// </summary>
        public static Color GetRandomColor()
        {
            Random random = new Random();
            return Color.FromArgb(255, (byte)random.Next(0, 255), (byte)random.Next(0, 255), (byte)random.Next(0, 255));
        }

        /// <summary>
        /// Counts 0 to 16 map to the resources WaveFormColor0 through WaveFormColor16. Any other
        /// count, negative ones included, returns a random colour, and so does every count when no
        /// Application instance exists.
        /// </summary>
        public static Color GetAColor(int count)
        {
            if (Application.Current == null)
            {
                return GetRandomColor();
            }

            switch (count)
            {
                case 0: return (Color)Application.Current.Resources["WaveFormColor0"];
                case 1: return (Color)Application.Current.Resources["WaveFormColor1"];
                case 2: return (Color)Application.Current.Resources["WaveFormColor2"];
                case 3: return (Color)Application.Current.Resources["WaveFormColor3"];
                case 4: return (Color)Application.Current.Resources["WaveFormColor4"];
                case 5: return (Color)Application.Current.Resources["WaveFormColor5"];
                case 6: return (Color)Application.Current.Resources["WaveFormColor6"];
                case 7: return (Color)Application.Current.Resources["WaveFormColor7"];
                case 8: return (Color)Application.Current.Resources["WaveFormColor8"];
                case 9: return (Color)Application.Current.Resources["WaveFormColor9"];
                case 10: return (Color)Application.Current.Resources["WaveFormColor10"];
                case 11: return (Color)Application.Current.Resources["WaveFormColor11"];
                case 12: return (Color)Application.Current.Resources["WaveFormColor12"];
                case 13: return (Color)Application.Current.Resources["WaveFormColor13"];
                case 14: return (Color)Application.Current.Resources["WaveFormColor14"];
                case 15: return (Color)Application.Current.Resources["WaveFormColor15"];
                case 16: return (Color)Application.Current.Resources["WaveFormColor16"];
                default: return GetRandomColor();
            }
        }
        #endregion Track Setup

        #region Segment Sample Shift
        /// <summary>
        /// Shifts every segment of the selected label values by sampleNumber samples, which may be
        /// negative. DistinctBy moves a segment shared by several selected values only once. The
        /// locked length is recorded before moving as EndSample minus StartSample, and the segments
        /// are re-sorted by start sample after all shifts.
        /// </summary>
        public static void MoveSegments(int sampleNumber)
        {
            foreach (CaptureLabelValue captureLabelValue in LabelExplorerSupport.Model.SelectedSessionModel.SelectedCaptureLabelValues.DistinctBy(c => c.SegmentModel))
            {
                captureLabelValue.SegmentModel.ResetFileStatus();
                captureLabelValue.SegmentModel.LockedSegmentLength = captureLabelValue.SegmentModel.EndSample - captureLabelValue.SegmentModel.StartSample;
                // The edge on the side the shift goes toward moves first, so the in-between state
                // never puts the start after the end. For example, shifting 100..110 by +20 passes
                // through 100..130 to reach 120..130; moving the start first would pass through
                // 120..110.
                if (sampleNumber > 0)
                {
                    captureLabelValue.SegmentModel.GraphEndLocation = (int)captureLabelValue.SegmentModel.GraphEndLocation + sampleNumber;
                    captureLabelValue.SegmentModel.GraphStartLocation = (int)captureLabelValue.SegmentModel.GraphStartLocation + sampleNumber;
                }
                else
                {
                    captureLabelValue.SegmentModel.GraphStartLocation = (int)captureLabelValue.SegmentModel.GraphStartLocation + sampleNumber;
                    captureLabelValue.SegmentModel.GraphEndLocation = (int)captureLabelValue.SegmentModel.GraphEndLocation + sampleNumber;
                }

                LabelExplorerSupport.Model.ReloadCaptureLabelValueTrim(captureLabelValue);
            }

            LabelExplorerSupport.Model.SelectedSessionModel.ReOrderSegmentsByStartSample();
        }
        #endregion

        #region Load Spectrogram
        /// <summary>
        /// Computes the spectrogram over the sensor's full data source, using the track's window
        /// size and overlap, and loads it as the track's heatmap.
        /// </summary>
        public static void LoadSpectrogramTrack(GraphTrackModel model, Sensor sensor)
        {
            model.SpectrogramSensor = sensor;
            model.AddSegmentSource(sensor);

            double[,] spectrogramBuffer = TransformSupport.RunSpectrogramTransform(model.WindowSize, model.OverlapPercentDecimal, sensor.DataSource);
            LoadHeatmap(model, spectrogramBuffer);
        }

        /// <summary>
        /// Builds one spectrogram per capture from that capture's slice of the sensor and joins
        /// them side by side along x. Any capture whose sample rate differs from the track's logs
        /// errors and returns false before the heatmap is touched. By then SpectrogramSensor and
        /// the segment source are already set.
        /// </summary>
        public static bool LoadSpectrogramTrackCompareFiles(GraphTrackModel model, Sensor sensor, List<Capture> captures)
        {
            model.SpectrogramSensor = sensor;
            model.AddSegmentSource(sensor);

            var spectrogramBuffers = new List<double[,]>();
            foreach (var capture in captures)
            {
                if (capture.SetSampleRate != model.SampleRate)
                {
                    LogManager.Error($"File: '{capture.NameWithExtension}'");
                    LogManager.Error("Files must have a matching sample rate to be used in a spectrogram track.");
                    return false;
                }

                // The slice runs from SequenceStart up to, but not including, SequenceEnd, and x
                // restarts at 0. For example, captures over 0..1000 and 1000..2500 give series of
                // 1000 and 1500 points, each transformed separately.
                var startSample = (int)capture.SequenceStart;
                var endSample = (int)capture.SequenceEnd;

                var captureDataSource = new XyDataSeries<long, double> { AcceptsUnsortedData = true };
                for (int i = startSample; i < endSample; i++)
                {
                    captureDataSource.Append(i - startSample, sensor.DataSource.YValues[i]);
                }

                var captureBuffer = TransformSupport.RunSpectrogramTransform(model.WindowSize, model.OverlapPercentDecimal, captureDataSource);
                spectrogramBuffers.Add(captureBuffer);
            }

            var mergedSpectrogramBuffer = MergeSpectrogramBuffers(spectrogramBuffers);

            LoadHeatmap(model, mergedSpectrogramBuffer);

            return true;
        }

        /// <summary>
        /// Rows are frequency bins from 0 up to half the sample rate. For example, WindowSize 256
        /// and SampleRate 1000 give 128 bins stepping 500 / 128 = 3.90625 Hz. Integer division
        /// means an odd window such as 255 gives 127 bins. Columns start at x = 0 with a step of 1.
        /// </summary>
        private static void LoadHeatmap(GraphTrackModel model, double[,] spectrogramBuffer)
        {
            int bufferLengthForDisplay = model.WindowSize / 2; // Nyquist Freqs
            int xStartSecond = 0; // where the graphing starts on the left
            double xIncrement = 1; // number of seconds per column
            int yStartFrequency = 0;

            var maxFrequency = ((double)model.SampleRate) / 2; // Nyquist Freqs
            var yStepFrequencyPerBuffer = maxFrequency / bufferLengthForDisplay;

            model.HeatmapDataSeries = new UniformHeatmapDataSeries<double, double, double>(
                spectrogramBuffer,
                xStartSecond,
                xIncrement,
                yStartFrequency,
                yStepFrequencyPerBuffer);

            // The heatmap's visible X limit runs from 0 to the series' XMax, so scrolling stops at
            // the last column.
            model.HeatMapMaxXValue = (double)model.HeatmapDataSeries.XMax;
            model.XVisibleRangeLimitHeatMap = new SciChart.Data.Model.DoubleRange(0d, model.HeatMapMaxXValue);
        }

        /// <summary>
        /// The row count comes from the first buffer, and the column counts of all buffers are
        /// summed. Each buffer is copied into the next block of columns. For example, 128x10 and
        /// 128x15 give 128x25, with the second buffer in columns 10 to 24. Every buffer must have
        /// at least as many rows as the first; any extra rows are dropped.
        /// </summary>
        private static double[,] MergeSpectrogramBuffers(List<double[,]> spectrogramBuffers)
        {
            var yLength = spectrogramBuffers.FirstOrDefault().GetUpperBound(0) + 1; // yLength of spectrogram view is same
            var xLength = spectrogramBuffers.Select(b => b.GetUpperBound(1) + 1).Sum();
            var mergedSpectrogramBuffer = new double[yLength, xLength];
            var startingLength = 0;

            // Merge all the buffers into one that has the same yLength and an xLength equal to the combined xlengths
            foreach (var spectrogramBuffer in spectrogramBuffers)
            {
                var xLengthToMerge = spectrogramBuffer.GetUpperBound(1) + 1;
                for (int y = 0; y < yLength; y++)
                {
                    for (int x = startingLength; x < startingLength + xLengthToMerge; x++)
                    {
                        var captureXIndex = x - startingLength;
                        mergedSpectrogramBuffer[y, x] = spectrogramBuffer[y, captureXIndex];
                    }
                }

                startingLength += xLengthToMerge;
            }

            return mergedSpectrogramBuffer;
        }
        #endregion

        /// <summary>
        /// Does nothing until media data is loaded. The marker starts hidden and spans the track
        /// from 0 up to its current Height.
        /// </summary>
        public static void AddVideoTimeMarkers(GraphTrackModel model)
        {
            if (!MainWindowSupport.Model.MediaDataModel.MediaDataLoaded)
            {
                return;
            }

            TimeMarkerVideo prop = new TimeMarkerVideo
            {
                Y1 = 0,
                Y2 = model.Height,
                Visibility = Visibility.Hidden
            };
            model.LiveAnnotations.Add(prop);
        }

        /// <summary>
        /// Does nothing while there is no TrimGrip. Otherwise adds a hidden trim marker spanning
        /// the track's height.
        /// </summary>
        public static void AddTrimTimeMarker(GraphTrackModel model)
        {
            if (Model.TrimGrip == null)
            {
                return;
            }

            TimeMarkerTrimSensorData prop = new TimeMarkerTrimSensorData
            {
                Y1 = 0,
                Y2 = model.Height,
                Visibility = Visibility.Hidden
            };
            model.LiveAnnotations.Add(prop);
        }

        #region Track Management
        /// <summary>
        /// Inserts the track and then decorates it: packet loss, the existing boxes of its session,
        /// and the video and trim markers. Heights are then reset across all tracks and the
        /// configuration is saved. The model's SegmentExplorerModel must be non-null.
        /// </summary>
        public static void AddTimeSeriesTrack(int index, GraphTrackModel model)
        {
            Model.LiveGraphViewModels.Insert(index, model);
            Model.AddPacketLossToTrack(model);
            AddSegmentBoxesToTrack(model.SegmentExplorerModel.SegmentBoxModels, model);
            AddVideoTimeMarkers(model);
            AddTrimTimeMarker(model);
            Model.ResetTrackHeights();
            Model.SaveTrackConfiguration();
        }

        /// <summary>
        /// Rebuilds a spectrogram track in place. It is taken out of the list, its heatmap ranges,
        /// series and annotations are cleared, and the heatmap is recomputed from
        /// SpectrogramSensor. It then goes back in at the given index with its earlier height. The
        /// annotations are added again because the clear removed them.
        /// </summary>
        public static void AddSpectrogramTrack(int index, GraphTrackModel model, bool resetHeight)
        {
            var height = model.Height;
            Model.LiveGraphViewModels.Remove(model);
            model.XAxisVisibleRangeHeatMap = null;
            model.XVisibleRangeLimitHeatMap = null;
            model.RenderableSeriesCollection.Clear();
            model.LiveAnnotations.Clear();

            LoadSpectrogramTrack(model, model.SpectrogramSensor);
            model.Height = height;
            
            // The index applies to the list after the removal, so passing the track's old position
            // returns it to the same slot.
            Model.LiveGraphViewModels.Insert(index, model);
            Model.AddPacketLossToTrack(model);
            AddSegmentBoxesToTrack(model.SegmentExplorerModel.SegmentBoxModels, model);
            AddVideoTimeMarkers(model);
            AddTrimTimeMarker(model);

            // Resetting recomputes every track's height. The other branch keeps the current
            // heights and only refreshes the bindings.
            if (resetHeight)
            {
                Model.ResetTrackHeights();
            }
            else
            {
                Model.RefreshTrackModelBindings();
            }

            Model.SaveTrackConfiguration();
        }


        /// <summary>
        /// Uses only the first selected column and sets SpectrogramSensor to the sensor with the
        /// same name, or to null when none matches. The list must not be empty. The heatmap is not
        /// rebuilt here; LoadSpectrogramTrack and AddSpectrogramTrack are the code that reads this
        /// property.
        /// </summary>
        public static void UpdateSpectrogramColumns(GraphTrackModel trackModel, List<SensorColumn> selectedColumns)
        {
            var selectedColumn = selectedColumns.First();
            trackModel.SpectrogramSensor = Model.RemoteDeviceSensors.FirstOrDefault(r => r.SensorName == selectedColumn.Text);
        }

        /// <summary>
        /// Replaces all of the track's series with one per selected column whose text equals a
        /// sensor name; columns with no match are skipped. String.Equals compares ordinally and
        /// with case, so differently cased names do not match. The configuration is saved whether
        /// or not heights are reset.
        /// </summary>
        public static void UpdateTimeSeriesColumns(GraphTrackModel trackModel, List<SensorColumn> selectedColumns, bool resetHeight)
        {
            trackModel.RenderableSeriesCollection.Clear();
            foreach (SensorColumn column in selectedColumns)
            {
                var sensor = Model.RemoteDeviceSensors.FirstOrDefault(c => c.SensorName.Equals(column.Text));
                if (sensor != null)
                {
                    trackModel.AddSensorColumn(sensor, column.ToTrackColumnDto());
                }
            }

            trackModel.LoadYAxisStringFormat();
            if (resetHeight)
            {
                Model.ResetTrackHeights();
            }

            Model.SaveTrackConfiguration();
        }

        /// <summary>
        /// Does nothing for the top track. The configuration is only saved when the track actually
        /// moves.
        /// </summary>
        public static void MoveTrackUp(GraphTrackModel model)
        {
            ObservableCollection<GraphTrackModel> graphs = Model.LiveGraphViewModels;
            int index = graphs.IndexOf(model);

            if (index - 1 >= 0)
            {
                graphs.Move(index, index - 1);
                Model.SaveTrackConfiguration();
            }
        }

        /// <summary>
        /// Does nothing for the bottom track, because index + 1 would equal Count.
        /// </summary>
        public static void MoveTrackDown(GraphTrackModel model)
        {
            ObservableCollection<GraphTrackModel> graphs = Model.LiveGraphViewModels;
            var index = graphs.IndexOf(model);

            if (index + 1 < graphs.Count)
            {
                graphs.Move(index, index + 1);
                Model.SaveTrackConfiguration();
            }
        }

        /// <summary>
        /// Three checks run in order, and each can refuse with a toast: the last track overall, the
        /// last primary (non-secondary) track, and the last primary track that shows segments. For
        /// example, with P1 (segments hidden), P2 and a secondary S1, removing P2 is refused by the
        /// third check, while S1 skips the last two checks and is removed.
        /// </summary>
        public static void RemoveTrack(GraphTrackModel model)
        {
            ObservableCollection<GraphTrackModel> graphs = Model.LiveGraphViewModels;
            if (graphs.Count == 1)
            {
                LogManager.InfoToast("Must have at least one track");
                return;
            }

            if (!model.IsSecondarySessionTrack)
            {
                int primaryTimeSeriesTracks = graphs.Where(t => !t.IsSecondarySessionTrack).Count();
                if (primaryTimeSeriesTracks == 1)
                {
                    LogManager.ErrorToast("Must have at least one primary session track");
                    return;
                }
            }

            if (!model.IsSegmentsHidden && !model.IsSecondarySessionTrack)
            {
                int primaryTimeVisibleSeriesTracks = graphs.Where(t => !t.IsSecondarySessionTrack && !t.IsSegmentsHidden).Count();
                if (primaryTimeVisibleSeriesTracks == 1)
                {
                    LogManager.ErrorToast("Must have at least one primary session track with segments");
                    return;
                }
            }

            // After removal, heights are reset, bindings refreshed and the configuration saved.
            // Secondary-session bindings in the label explorer are then refreshed as well.
            graphs.Remove(model);

            Model.ResetTrackHeights();
            Model.RefreshTrackModelBindings();
            Model.SaveTrackConfiguration();

            LabelExplorerSupport.Model.RefreshSecondarySessionBindings();
        }

        /// <summary>
        /// Finds the first track whose session LocalId matches; tracks without an explorer model or
        /// session are skipped by the null-conditionals. Nothing happens when there is no match.
        /// Removal goes through RemoveTrack, so its checks can still refuse.
        /// </summary>
        public static void RemoveSecondarySessionTrack(BusinessAccess.Session session)
        {
            var model = Model.LiveGraphViewModels.Where(c => c.SegmentExplorerModel?.CurrentSession?.LocalId == session.LocalId)
                    .FirstOrDefault();

            if (model == null)
            {
                return;
            }

            RemoveTrack(model);
        }
        #endregion Track Management

        #region Tools

        /// <summary>
        /// Chooses decimal places from the absolute value, so the sign does not matter: 0.05 gives
        /// N5, 0.3 gives N4, 1.5 gives N3, 7 gives N2, 15 gives N1, and 20 or -25 give
        /// defaultValue. NaN fails every comparison and also gets defaultValue.
        /// </summary>
        public static string GetStringFormat(double numberToCheck, string defaultValue = "N0")
        {
            double absNumber = Math.Abs(numberToCheck);

            if (absNumber < 0.1) // less than point 1- 4 zeros
            {
                return "N5";
            }

            if (absNumber < 0.5) // less than point 5
            {
                return "N4";
            }

            if (absNumber < 2) // less than 2
            {
                return "N3";
            }

            if (absNumber < 10) // less than 10
            {
                return "N2";
            }

            if (absNumber < 20) // less than 20
            {
                return "N1";
            }

            return defaultValue;
        }

        /// <summary>
        /// The type checks run in order. A line series with a point marker is reported as
        /// ScatterLine, and any type not listed falls back to Line.
        /// </summary>
        public static LineGraphStyle GetLineGraphStyle(IRenderableSeries series)
        {
            if (series is XyScatterRenderableSeries scatterRenderableSeries)
            {
                return LineGraphStyle.Scatter;
            }

            if (series is FastColumnRenderableSeries columnSeries)
            {
                return LineGraphStyle.Bar;
            }

            if (series is FastImpulseRenderableSeries impulseSeries)
            {
                return LineGraphStyle.ImpulseStem;
            }

            if (series is FastLineRenderableSeries lineSeries)
            {
                if (series.GetPointMarker() != null)
                {
                    return LineGraphStyle.ScatterLine;
                }

                return LineGraphStyle.Line;
            }

            return LineGraphStyle.Line;
        }

        /// <summary>
        /// A track with more than one series is split into one new track per series, copying each
        /// series' name, colour, stroke thickness and style. The original track is then passed to
        /// RemoveTrack. If RemoveTrack refuses, the original remains next to the new tracks.
        /// </summary>
        public static void SplitTrackColumns(GraphTrackModel track)
        {
            if(track.RenderableSeriesCollection.Count > 1)
            {
                foreach (IRenderableSeries renderableSeries in track.RenderableSeriesCollection.ToList())
                {
                    // Each series' DataSeries.Tag must hold a Sensor, because the next lines read
                    // the sensor's name and colour.
                    Sensor sensor = renderableSeries.DataSeries.Tag as Sensor;
                    TrackColumnDto columnDto = new TrackColumnDto()
                    {
                        ColumnName = sensor.SensorName,
                        ColumnColor = sensor.SensorColor.ToString(),
                        ColumnStrokeThickness = renderableSeries.StrokeThickness,
                        LineGraphStyle = GetLineGraphStyle(renderableSeries)
                    };
                    Model.AddTrackFromSensor(sensor, columnDto);
                }

                GraphSupport.RemoveTrack(track);
            }
        }
        #endregion Tools
    }
}
