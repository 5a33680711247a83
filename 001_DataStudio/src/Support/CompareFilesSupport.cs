/*
 * Loads a set of captures into the shared static Model that drives the compare-files graph window,
 * then opens that window. SetupModel is the entry point: it checks the selection, shows a
 * cancellable progress dialog and extracts the CSV data on a Task.Run thread. It then builds the
 * sensors, transforms, graph tracks, header tracks, annotations and heights inside an
 * ObjectHelper.ThreadInvoke call. Every loader writes into Model, so Model must hold a fresh
 * CompareFilesModel before SetupModel runs. ZoomOut and ZoomToSegment later find the rendered
 * track surfaces through Model.Window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DataStudio.BusinessAccess;
using DataStudio.Common.Extractors;
using DataStudio.Common.Utilities;
using DataStudio.Controls.Graphing;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Models.ProjectExplorer;
using DataStudio.Properties;
using DataStudio.Views.ProjectExplorer;
using MahApps.Metro.SimpleChildWindow;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace DataStudio.Support
{
    /// <summary>
    /// All state lives in the static Model field, so every method here reads and writes the same
    /// instance, and only one compare session exists at a time.
    /// </summary>
    public static class CompareFilesSupport
    {
        /// <summary>
        /// LIVE GRAPH WINDOW DATA
        /// </summary>
        public static CompareFilesModel Model = new CompareFilesModel();

        #region Constants

        public const double PADDING_HEIGHT = 145; //50(Row), 5(Header), 65(Timeline), 25(Column Header);
        public const double HEIGHT_ANNOTATION_HEADER = 44; //19 * 2(padding) + 2(border) + 2 * 1(padding) + 2 * 1(border);
        public const double HEIGHT_SEGMENT_TRACK = 100;

        #endregion

        /// <summary>
        /// Replaces the shared model with an empty one so tracks, labels and annotations from an
        /// earlier comparison are not appended to. Objects that kept a reference to the old
        /// instance keep seeing the old data.
        /// </summary>
        public static void ResetModel()
        {
            Model = new CompareFilesModel();
        }

        /// <summary>
        /// Sets the model for the CompareFiles graph view.
        /// </summary>
        public static async Task SetupModel(List<BusinessAccess.Capture> captures)
        {
            // An empty selection stops before any dialog is shown, which also guarantees
            // captures.First() is valid in LoadSensorTrackInfo.
            if (captures.Count == 0)
            {
                LogManager.ErrorToast("No files selected");
                return;
            }

            // The total is summed over all captures, so two files of 70,000,000 samples each
            // trigger the prompt even though neither does alone.
            if (captures.Sum(c => c.NumberSamples) > 120000000)
            {
                var message = MessageBox.Show(
                    "There are over 120,000,000 samples in the selected data set. This may cause memory problems and will take a long time to load." +
                    "\n\nDo you want to continue?",
                    "Large Data Set",
                    MessageBoxButton.YesNoCancel);
                // Only an explicit Yes continues; No, Cancel or closing the box all abort the
                // load.
                if (message != MessageBoxResult.Yes) return;
            }

            //Creates a cancellation token and the dialog controller for the ShowProgressDialog method
            using (var tokenSource = new CancellationTokenSource())
            {
                // Receives the value returned by the Task.Run body, and only true opens the
                // window.
                bool isSuccessful;
                var controller =
                    await ObjectHelper.LoadProgressDialogController("Please Wait", "Loading file data...");
                // The dialog's cancel button only sets the token. The extraction code polls it at
                // fixed checkpoints, so a cancel takes effect at the next check rather than at
                // once.
                controller.SetCancelable(true);

                controller.AddCanceledEvent((sender, args) =>
                {
                    tokenSource.Cancel();
                });

                try
                {
                    // Extraction and parsing run off the calling thread so the progress dialog
                    // stays responsive. An exception thrown inside resurfaces at this await and is
                    // handled by the catch below.
                    isSuccessful = await Task.Run(() =>
                    {
                        //Extract the file data to lines
                        var fileContents = CSVSensorExtractor.ExtractFromFiles(captures, controller, tokenSource);

                        //Continue loading file if there were files extracted successfully
                        if (fileContents.Count == 0) return false;
                        // Extraction may have returned partial results when cancelled, so the
                        // token is checked before any of them are used.
                        if (tokenSource.IsCancellationRequested) return false;

                        //Check for files with zero EndSequence, that means their header was not able to be read and the file needs to be repaired
                        var invalidFiles = captures.Where(c => c.SequenceEnd == 0).ToList();
                        // One unreadable header fails the whole load rather than comparing only
                        // the readable files. The names are logged first so the toast's event-log
                        // reference has something to show.
                        if (invalidFiles.Count > 0)
                        {
                            foreach (var captureFile in invalidFiles)
                                LogManager.Error(captureFile.NameWithExtension ?? "");

                            LogManager.ErrorToast(
                                "One or more files could not be loaded. See event log for details");
                            return false;
                        }

                        //Get the headers
                        controller.SetMessage("Loading header data...");
                        var headers = CSVSensorExtractor.GetHeaders(fileContents);
                        // Locates the server time column, whose values become the shared X axis
                        // and the source for gap detection.
                        var timeDataOrdinal = headers.IndexOf(Resources.ServerTimeColumn);

                        //Get list of times from time data
                        var timeData = CSVSensorExtractor.GetTimeData(fileContents, timeDataOrdinal);

                        //Check if its cancelled
                        var packetLossGaps = new List<Tuple<long, long>>();
                        // Second cancellation checkpoint, after header and time parsing.
                        if (tokenSource.IsCancellationRequested) return false;

                        //Packet Loss - Check if hiden/deleted data
                        if (LabelExplorerSupport.Model.ShowPacketLoss)
                        {
                            var hasDroppedPackets = captures.Any(c => c.HasDroppedPackets);
                            if (hasDroppedPackets)
                            {
                                controller.SetMessage("Loading packet loss data...");

                                // Gap detection runs only when the label explorer asks for packet
                                // loss and at least one capture reports dropped packets, because
                                // it scans every timestamp.
                                packetLossGaps = GetPacketLossGaps(timeData);
                            }
                        }

                        //Check if its cancelled
                        if (tokenSource.IsCancellationRequested) return false;

                        //Read the file into the sensor data
                        controller.SetMessage("Loading sensor columns...");
                        // Cancellation is switched off from here on. The remaining steps replace
                        // Model.Sensors and build tracks, and stopping between them would leave
                        // Model half-filled.
                        controller.SetCancelable(false);
                        var sensorData = CSVSensorExtractor.ExtractFromLines(fileContents);
                        // Model.Sensors must be set before RunTransforms, which reads and appends
                        // to this list.
                        Model.Sensors = sensorData.Sensors;

                        //Run Transforms (Derived Fields)
                        ObjectHelper.ThreadInvoke(() => { RunTransforms(); });

                        //Load data
                        controller.SetMessage("Loading graph data...");
                        Task.Delay(100);
                        ObjectHelper.ThreadInvoke(() =>
                        {
                            //Extract data from tracks
                            var graphSensors = new List<Sensor>();
                            // Only sensors that have a matching entry in the segment statistics
                            // summary, compared by column name, are handed to the statistics
                            // loader.
                            foreach (var sensor in Model.Sensors)
                            {
                                var summaryStatistic = SegmentStatisticsSupport.Model.SensorStatisticSummaryList
                                    .FirstOrDefault(s => s.ColumnName.Equals(sensor.SensorName));

                                if (summaryStatistic != null) graphSensors.Add(sensor);
                            }

                            //Load Sensor Data - Segment Statistics
                            SegmentStatisticsSupport.LoadSensorData(graphSensors);

                            //Load Y Axis Sensor Tracks
                            var isSpectrogramLoaded = LoadSensorTrackInfo(sensorData, captures);
                            // Returns from the ThreadInvoke lambda only. The outer Task.Run body
                            // still returns true afterwards.
                            if (!isSpectrogramLoaded)
                            {
                                isSuccessful = false;
                                return;
                            }

                            //Add Packet Loss Gaps
                            if (packetLossGaps.Count > 0)
                                AddPacketLossGaps(packetLossGaps);


                            //Add Header Track Data
                            LoadHeaderTrackData(sensorData);

                            //Add Capture Separator Annotations
                            LoadCaptureSeparatorAnnotations(captures);



                            //Set Initial Visible Range
                            Model.XVisibleRangeLimit = new DoubleRange(timeData.First(), timeData.Last());

                            //Add Label Value Annotations
                            LoadCaptureLabelValueAnnotations(LabelExplorerSupport.ModelPrimarySession, captures);
                            // Primary and secondary label sessions are loaded one after the other
                            // into the same ComparedLabelList, so primary boxes come first in that
                            // list.
                            LoadCaptureLabelValueAnnotations(LabelExplorerSupport.ModelSecondarySession, captures);

                            //Set Y-Axis and Header Heights
                            LoadHeights();
                        });

                        // Reached after every step has run, including the graph-building block.
                        return true;
                    });

                    //Show Child WIndow if it was Successful
                    if (isSuccessful)
                        await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                            new CompareFilesWindow());
                }
                catch (Exception exception)
                {
                    // The message goes to the event log and the full exception to the server log,
                    // while the user only sees a generic toast.
                    LogManager.Error(exception.Message);
                    LogManager.ErrorToast("Could not load files. See event log for details.");
                    LogManager.ServerLog("CompareFiles Setup", exception);
                }
                finally
                {
                    // Runs on success, failure, cancellation or exception, so the progress dialog
                    // never stays open.
                    await controller.CloseAsync();
                }
            }
        }

        #region Calculations

        /// <summary>
        /// Runs all of the transforms in TransformList to see if any
        ///     of the columns exist in Sensors.First().SensorName.
        ///     If they do, then the transform is run and the results
        ///     is applied to the Sensors collection.
        /// </summary>
        static void RunTransforms()
        {
            //Check if the sensor exists for the transform
            foreach (var transform in TransformSupport.Model.TransformList)
            {
                // Each transform receives the live Model.Sensors list. Because its output is
                // appended before the next transform runs, later transforms can use sensors
                // derived by earlier ones. A null result adds nothing.
                var sensorList = TransformSupport.RunTransform(transform, Model.Sensors);
                if (sensorList != null)
                    foreach (var sensor in sensorList)
                        Model.Sensors.Add(sensor);
            }
        }

        /// <summary>
        /// Loads the heights of the trackes based on the main window height.
        ///     The height of the Spectrogram and Segment tracks will remain at a fixed height,
        ///     while all of the other tracks will have an equal height.
        /// </summary>
        public static void LoadHeights()
        {
            //Calculate Height of total GraphTracks
            var totalHeight = MainWindowSupport.CurrentWindow.ActualHeight - PADDING_HEIGHT;

            // The early return only guards against an exact zero. A window shorter than
            // PADDING_HEIGHT gives a negative total and continues.
            if (totalHeight == 0) return;

            // Space for the segment overview and the filter bar is removed before the tracks are
            // sized.
            if (Model.ShowSegmentOverview) totalHeight -= 105;
            if (Model.IsFilterEnabled) totalHeight -= 34;

            //Subtract the heights of the SegmentTracks
            var segmentCount = Model.LiveGraphViewModels.Count(t => t.IsSegmentTrack);
            var totalSegmentHeight = segmentCount * 144;
            // Each segment track is reserved 144 units of height before the rest is shared out.
            totalHeight -= totalSegmentHeight;

            //Divide the remaining height amongst the other types of tracks
            var graphTrackModels = Model.LiveGraphViewModels.Where(t => !t.IsSegmentTrack);
            // Worked example: ActualHeight 900 gives 755; with the overview shown 650; with the
            // filter on 616; one segment track leaves 472; four graph tracks get 118 each, or 74
            // after HEIGHT_ANNOTATION_HEADER. With no graph tracks the double division gives
            // Infinity or NaN, but the loop below then has nothing to set.
            var height = totalHeight / graphTrackModels.Count();

            //Set The Heights for each TrackType
            foreach (var graphTrackModel in graphTrackModels)
            {
                // graphTrackModels already excludes segment tracks, so in practice every track
                // here gets the shared height minus the header.
                if (graphTrackModel.IsSegmentTrack)
                    graphTrackModel.Height = HEIGHT_SEGMENT_TRACK;
                else
                    graphTrackModel.Height = height - HEIGHT_ANNOTATION_HEADER;
            }
        }

        #endregion

        #region Packet Loss

        /// <summary>
        /// Returns a list of packet loss gaps (start and end of each gap)
        /// </summary>
        public static List<Tuple<long, long>> GetPacketLossGaps(long[] timeData)
        {
            var ranges = new List<Tuple<long, long>>();

            // Compares each timestamp with the one before it. Consecutive values differ by 1, so
            // any larger step is a gap. For [1, 2, 3, 7, 8] the result is a single gap (3, 7).
            // Arrays of zero or one element give no gaps, and a backwards step is never reported.
            for (var i = 1; i < timeData.Count(); i++)
            {
                var nextValue = timeData[i];
                var currentValue = timeData[i - 1];

                if (nextValue - currentValue > 1)
                    ranges.Add(new Tuple<long, long>(currentValue, nextValue));
            }

            // Each tuple holds the last timestamp before the gap and the first one after it, and
            // these become the box's X1 and X2.
            return ranges;
        }

        /// <summary>
        /// Adds annotations for packet loss gaps with the dotted red line.
        /// </summary>
        public static void AddPacketLossGaps(List<Tuple<long, long>> packetLossGaps)
        {
            // Builds one annotation per gap per track, because each track surface needs its own
            // instance. The count grows as gaps times tracks.
            foreach (var (start, end) in packetLossGaps)
                foreach (var graphTrackModel in Model.LiveGraphViewModels)
                {
                    // Only X1 and X2 are set. The large MinHeight makes the box taller than any
                    // track, so it covers the whole track vertically.
                    var annotation = new CustomBoxAnnotation
                    {
                        IsEditable = false,
                        X1 = start,
                        X2 = end,
                        MinHeight = 10000,
                        Name = Resources.PacketLossGapName,
                        BorderBrush = Application.Current.FindResource("PacketLossGapColor") as SolidColorBrush,
                        Background = Application.Current.FindResource("PacketLossGapColor") as SolidColorBrush
                    };

                    graphTrackModel.LiveAnnotations.Add(annotation);
                }
        }

        #endregion

        #region Secondary Label Selection

        /// <summary>
        /// Adds one label box to every track bound to the given session, with a separate annotation
        /// instance for each track. Tracks whose segments are hidden are skipped, so the box never
        /// appears on them.
        /// </summary>
        public static void AddSegmentBoxModelAnnotation(SegmentExplorerModel sessionModel,
            SegmentBoxModel segmentBoxModel)
        {
            foreach (var graphTrackModel in Model.LiveGraphViewModels.Where(t => t.SegmentExplorerModel == sessionModel))
            {
                if (!graphTrackModel.IsSegmentsHidden)
                {
                    var segmentAnnotation = new BoxAnnotationSegmentCompareFiles(segmentBoxModel);
                    graphTrackModel.LiveAnnotations.Add(segmentAnnotation);
                }
            }
        }

        #endregion

        #region Data Loading

        public static bool LoadSensorTrackInfo(SensorData sensorData, List<BusinessAccess.Capture> captures)
        {
            // The sample rate of the first capture is used for every track, and a null rate
            // becomes 0.
            var sampleRate = captures.FirstOrDefault().SetSampleRate ?? 0;

            //Load All tracks
            var tracks = ProjectSelectSupport.LoadTrackConfiguration(ProjectExplorerSupport.Model.CurrentProject);
            // An empty project configuration skips straight to the default tracks below.
            if (tracks.Count > 0)
            {
                var isIssue = false;

                foreach (var track in tracks)
                {
                    var graphTrackModel = new GraphTrackModel(track, sampleRate);

                    // In each case below, continue drops the track and break keeps it: only tracks
                    // that reach the end of the switch get their Y format loaded and are added to
                    // the model.
                    switch (track.TrackType)
                    {
                        case Common.Utilities.Enumerations.TrackType.TimeSeries:
                            foreach (var column in track.TrackColumns)
                            {
                                if (column?.ColumnName == null) continue;
                                var sensor = sensorData.Sensors.FirstOrDefault(c =>
                                    c.SensorName.Equals(column.ColumnName));
                                if (sensor != null) graphTrackModel.AddSensorColumn(sensor, column);
                            }

                            // A time-series track whose configured columns matched no extracted
                            // sensor is dropped rather than shown empty.
                            if (graphTrackModel.RenderableSeriesCollection.Count == 0) continue;

                            break;
                        case Common.Utilities.Enumerations.TrackType.Segments:
                            // Segment tracks take the first sensor only as a data source for the X
                            // range, so any sensor will do.
                            var sensorSegments = sensorData.Sensors.FirstOrDefault();
                            if (sensorSegments == null) continue;

                            graphTrackModel.AddSegmentSource(sensorSegments);
                            break;
                        case Common.Utilities.Enumerations.TrackType.Spectrogram:
                            var columnName = track.TransformTrackSettingDto?.ColumnName;
                            var sensor2 = sensorData.Sensors.FirstOrDefault(s => s.SensorName.Equals(columnName));
                            if (sensor2 == null) continue;

                            var isLoaded = GraphSupport.LoadSpectrogramTrackCompareFiles(
                                graphTrackModel,
                                sensor2,
                                captures);
                            // A failed spectrogram load drops only that track. It is remembered so
                            // that one toast is shown after all tracks are processed.
                            if (!isLoaded)
                            {
                                isIssue = true;
                                continue;
                            }

                            break;
                        case Common.Utilities.Enumerations.TrackType.Secondary:
                            var sensorSecondary = sensorData.Sensors.FirstOrDefault();
                            // A secondary track also needs a selected secondary session, otherwise
                            // it is dropped.
                            if (sensorSecondary == null || LabelExplorerSupport.Model.SelectedSecondarySession == null) continue;

                            graphTrackModel.AddSegmentSource(sensorSecondary);
                            break;
                        default:
                            continue;
                    }

                    graphTrackModel.LoadYAxisStringFormat();
                    Model.LiveGraphViewModels.Add(graphTrackModel);
                }

                // Shown once, however many spectrogram tracks failed.
                if (isIssue)
                    LogManager.ErrorToast(
                        "One or more files have a mismatched sample rate. Sample rate must match to be used in a spectrogram track.");
            }

            //Create Default Tracks if no tracks were created
            if (Model.LiveGraphViewModels.Count == 0)
            {
                //Create accelerometer track with x, y, z axis' on one track
                var accelerometerSensorList = sensorData.Sensors
                    .Where(sensor => sensor.SensorName.Contains("Accelerometer"))
                    .ToList();

                if (accelerometerSensorList.Count > 0)
                {
                    //Add new graph track to LiveGraphViewModels
                    var graphTrackModel = new GraphTrackModel(Common.Utilities.Enumerations.TrackType.TimeSeries, sampleRate);
                    foreach (var sensor in accelerometerSensorList)
                        graphTrackModel.AddSensorColumn(sensor);

                    Model.LiveGraphViewModels.Add(graphTrackModel);
                }

                //Create gyro track with x, y, z axis' on one track
                var gyroSensorList = sensorData.Sensors
                    .Where(sensor => sensor.SensorName.Contains("Gyroscope"))
                    .ToList();

                if (gyroSensorList.Count > 0)
                {
                    //Add new graph track to LiveGraphViewModels
                    var graphTrackModel = new GraphTrackModel(Common.Utilities.Enumerations.TrackType.TimeSeries, sampleRate);
                    foreach (var sensor in gyroSensorList)
                        graphTrackModel.AddSensorColumn(sensor);

                    Model.LiveGraphViewModels.Add(graphTrackModel);
                }


                //Add any sensors that haven't been added
                var remainingGraphTrackModel = new GraphTrackModel(Common.Utilities.Enumerations.TrackType.TimeSeries, sampleRate);
                foreach (var sensor in sensorData.Sensors)
                {
                    // A sensor is matched by its name against the SeriesName of each series
                    // already placed, so sensors shown on the accelerometer or gyroscope tracks
                    // are not added again.
                    if (!Model.LiveGraphViewModels.Any(
                        t => t.RenderableSeriesCollection.Any(c => c.DataSeries.SeriesName.Equals(sensor.SensorName))))
                        remainingGraphTrackModel.AddSensorColumn(sensor);
                }

                // The catch-all track is added only if at least one sensor was left over.
                if (remainingGraphTrackModel.RenderableSeriesCollection.Count > 0)
                    Model.LiveGraphViewModels.Add(remainingGraphTrackModel);
            }

            // Requires at least one track whose first entry holds a series. First() throws
            // otherwise.
            SetupZoomSurfaceSeries();
            // Spectrogram failures are reported by toast above, so this return is true whenever
            // the method finishes.
            return true;
        }

        public static void LoadCaptureLabelValueAnnotations(SegmentExplorerModel model, List<BusinessAccess.Capture> captures)
        {
            var labelValues = new List<LabelValue>();

            //Check Primary and Secondary Graphs
            if (model.IsFilterEnabled)
                labelValues = model.FilteredLabelValues;
            else
                labelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;

            var session = model.CurrentSession;
            if (session == null) return;

            // All label records for these captures in this session are fetched at once, and the
            // grouping below then turns them into segments.
            var captureLabelValues = DatabaseSupport.GetCaptureLabelValues(captures, session, labelValues);

            //Group Them By Start/End
            var query = from captureLabelValue in captureLabelValues
                group captureLabelValue by new
                {
                    // Records that share a capture, start and end form one segment, so several
                    // labels on the same span become one segment holding several boxes.
                    captureLabelValue.CaptureSampleSequenceStart,
                    captureLabelValue.CaptureSampleSequenceEnd,
                    captureLabelValue.Capture
                }
                into newGroup
                select new
                {
                    // Sequences are stored relative to their capture, so the capture's
                    // SequenceStart is added to place them on the shared axis. With SequenceStart
                    // 1000 and a label at 50 to 150, the segment spans 1050 to 1150.
                    Capture = newGroup.Key.Capture,
                    CaptureLabelValueList = newGroup.ToList(),
                    GraphLocationStart = newGroup.Key.CaptureSampleSequenceStart + newGroup.Key.Capture.SequenceStart,
                    GraphLocationEnd = newGroup.Key.CaptureSampleSequenceEnd + newGroup.Key.Capture.SequenceStart
                };

            //Calculate Locations 
            var segmentBaseModels = new List<SegmentBoxModel>();
            // Segments are numbered from 1 in order of their position on the axis across all
            // captures, not per capture.
            var segmentNumber = 1;
            foreach (var grouping in query.OrderBy(c => c.GraphLocationStart))
            {
                var sampleRate = grouping.Capture.SetSampleRate ?? 0;
                var sequenceStart = (int)grouping.Capture.SequenceStart;
                var sequenceEnd = (int)grouping.Capture.SequenceEnd;

                // Convert.ToInt32 throws an OverflowException if a position exceeds the int range.
                var startSample = Convert.ToInt32(grouping.GraphLocationStart);
                var endSample = Convert.ToInt32(grouping.GraphLocationEnd);

                //Create SegmentBoxModels for each row
                var segmentModel = new SegmentModel(startSample, endSample, sampleRate, sequenceStart, sequenceEnd, model) {SegmentNumber = segmentNumber};
                foreach (var captureLabelValueModel in grouping.CaptureLabelValueList)
                {
                    // Each box points to its segment, and the segment lists its boxes, so
                    // navigation can move between a segment and its labels either way.
                    var segmentBoxModel = new SegmentBoxModel(segmentModel, captureLabelValueModel) {SegmentModel = segmentModel};
                    segmentBaseModels.Add(segmentBoxModel);
                    Model.ComparedLabelList.Add(segmentBoxModel);
                    segmentModel.LinkedSegmentBoxModels.Add(segmentBoxModel);
                }

                segmentNumber++;
            }

            //Graph The Label Boxes
            foreach (var segmentBaseModel in segmentBaseModels)
                AddSegmentBoxModelAnnotation(model, segmentBaseModel);

            // Points the current box at the first entry of the list, which is shared by both
            // sessions. After the secondary call it is still the primary's first box whenever the
            // primary produced any.
            Model.CurrentSegmentBoxModel = Model.ComparedLabelList.FirstOrDefault();
        }

        public static void LoadHeaderTrackData(SensorData sensorData)
        {
            // The first sensor's data source defines the header range. With no sensors, First()
            // throws.
            var sensor = sensorData.Sensors.First();

            foreach (var graphTrackModel in Model.LiveGraphViewModels)
            {
                // The collapsed, zero-width series draws nothing. It exists only so the header
                // surface has a data range that lines up with the tracks. A series belongs to one
                // surface, so each track gets its own over the same data.
                var lineSeries = new FastLineRenderableSeries
                {
                    Visibility = Visibility.Collapsed,
                    StrokeThickness = 0,
                    DataSeries = sensor.DataSource
                };

                graphTrackModel.HeaderRenderableSeriesCollection.Add(lineSeries);
            }
        }

        /// <summary>
        /// Each capture gets a header region, a header separator, a title and a separator through
        /// the track, on every track. The count grows as captures times tracks.
        /// </summary>
        public static void LoadCaptureSeparatorAnnotations(List<BusinessAccess.Capture> captures)
        {
            foreach (var capture in captures)
                foreach (var graphTrackModel in Model.LiveGraphViewModels)
                {
                    //Line emptyHeaderAnnotation 
                    var emptyHeaderAnnotation = new BoxAnnotationEmptyHeader()
                    {
                        X1 = capture.SequenceStart + 1,
                        X2 = capture.SequenceEnd - 1,
                    };

                    graphTrackModel.HeaderAnnotationCollection.Add(emptyHeaderAnnotation);

                    // Left Line 
                    var headerSeparatorLine = new VerticalLineAnnotation
                    {
                        X1 = capture.SequenceStart,
                        Stroke =  SolidColorBrushHelper.Load(Colors.Black),
                        StrokeThickness = 1,
                    };

                    // This line sits in the header collection. The matching line added to
                    // LiveAnnotations below draws the same boundary through the data area.
                    graphTrackModel.HeaderAnnotationCollection.Add(headerSeparatorLine);

                    //Header Annotations
                    var headerAnnotation = new TextAnnotationCompareFilesHeader(capture);
                    graphTrackModel.HeaderAnnotationCollection.Add(headerAnnotation);

                    //Annotation vertical line across sensor tracks 
                    var graphSeparatorLine = new VerticalLineAnnotation
                    {
                        X1 = capture.SequenceStart,
                        Stroke =  SolidColorBrushHelper.Load(Colors.Black),
                        StrokeThickness = 1
                    };

                    graphTrackModel.LiveAnnotations.Add(graphSeparatorLine);
                }
        }

        static void SetupZoomSurfaceSeries()
        {
            var defaultColor = Color.FromRgb(0, 0, 0);
            // Black is used when no WPF application is running. Otherwise the resource must exist
            // and be a Color, or the unboxing cast throws.
            if (Application.Current != null)
                defaultColor = (Color)Application.Current.Resources["ZoomWaveFormColor"];

            // The overview track mirrors only the first series of the first track, sharing its
            // data series rather than copying it.
            var dataSeries = Model
                .LiveGraphViewModels
                .First()
                .RenderableSeriesCollection
                .First()
                .DataSeries;

            var renderableSeries = new FastLineRenderableSeries
            {
                Stroke = defaultColor,
                StrokeThickness = 1,
                DataSeries = dataSeries
            };

            Model.OverviewTrackSeries.Add(renderableSeries);
        }

        /// <summary>
        /// Clearing LastZoomedSegment marks the view as no longer focused on a segment.
        /// </summary>
        public static void ZoomOut()
        {
            Model.LastZoomedSegment = null;
            //Get Total Range
            var axisSurfaces = new List<SciChartSurface>();
            // Searches the window's track list for surfaces named "TrackSurface", so Model.Window
            // must already be set. Only the first surface found is zoomed.
            DataGridHelper.FindChildGroup(Model.Window.LiveGraphList, "TrackSurface",
                ref axisSurfaces);

            var axisSurface = axisSurfaces.FirstOrDefault();

            // When no surface is found nothing happens. Otherwise the zoom to full extents is
            // animated over 500 ms.
            axisSurface?.AnimateZoomExtents(new TimeSpan(0, 0, 0, 0, 500));
        }

        public static void ZoomToSegment(SegmentModel segmentModel)
        {
            // The segment is recorded even if the zoom below returns early.
            Model.LastZoomedSegment = segmentModel;
            //Get Total Range
            var axisSurfaces = new List<SciChartSurface>();
            DataGridHelper.FindChildGroup(Model.Window.LiveGraphList, "TrackSurface",
                ref axisSurfaces);

            
            var axisSurface = axisSurfaces.FirstOrDefault();
            if (axisSurface == null) return;

            //Calculate a padding value
            var segmentSize = (segmentModel.EndSample - segmentModel.StartSample);
            // Pads each side by 10% of the segment length, cut down to a whole number. Start 1000
            // and end 2000 give padding 100, so the view spans 900 to 2100. A segment shorter than
            // 10 samples gets no padding.
            var padding = (int)(segmentSize * .1);

            // GetCoordinate turns data values into screen coordinates, which Zoom expects.
            var startValue = axisSurface.XAxis.GetCoordinate(segmentModel.StartSample - padding);
            var endValue = axisSurface.XAxis.GetCoordinate(segmentModel.EndSample + padding);
            // A NaN coordinate means no usable position, so the zoom is abandoned and the view
            // stays as it was.
            if (double.IsNaN(startValue) || double.IsNaN(endValue)) return;

            axisSurface.XAxis.Zoom(startValue, endValue, new TimeSpan(0, 0, 0, 0, 500));
        }

        #endregion
    }
}
