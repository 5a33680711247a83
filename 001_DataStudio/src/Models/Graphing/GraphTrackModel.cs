/*
 * Holds the state behind one graph track in a WPF SciChart view: its track type, the renderable
 * series and annotations it shows, Y-axis lock and range settings for time-series and spectrogram
 * display, and spectrogram settings such as window size, overlap and dB colour limits. A track is
 * built either from a type, which applies defaults, or from a saved TrackInfoDto, which restores
 * settings; both paths then run BusinessRules to pick the segment explorer and correct settings
 * that cannot apply. Series are added by the AddSensorColumn and AddSegmentSource methods, and
 * each one's data series carries its Sensor in Tag so later transform updates and ToTrackSetting
 * can recover it. Most setters raise PropertyChanged for themselves and for every derived property
 * that reads them, so bound views refresh.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Controls.Graphing;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DataStudio.Models.Graphing {

    public class GraphTrackModel : ObservableContent {

        /// <summary>
        /// Stores segment annotations taken out of LiveAnnotations while segments are hidden, so
        /// HideSegments can restore them when they are shown again.
        /// </summary>
        public AnnotationCollection HiddenSegmentsHolder { get; set; } = new AnnotationCollection();

        /// <summary>
        /// Created on first read by HeaderAnnotationCollection, so it is never null to callers.
        /// </summary>
        private AnnotationCollection headerAnnotationCollection;

        private ObservableCollection<IRenderableSeries> headerRenderableSeriesCollection = new ObservableCollection<IRenderableSeries>();

        public ObservableCollection<IRenderableSeries> renderableSeriesCollection = new ObservableCollection<IRenderableSeries>();

        /// <summary>
        /// Starting height in device-independent units for a new track; Load replaces it with the
        /// saved height.
        /// </summary>
        private double height = 200;

        private bool isYAxisLockedTimeSeries;

        /// <summary>
        /// Set from outside and read only by UpdateYAxisFromCurrentRange; its setter raises no
        /// change notification.
        /// </summary>
        private DoubleRange currentYRange;

        private double yAxisMinimumTimeSeries;

        private double yAxisMaximumTimeSeries;

        private DoubleRange yAxisVisibleRangeTimeSeries;

        private bool isYAxisLockedSpectrogram;

        private double yAxisMinimumSpectrogram;

        private double yAxisMaximumSpectrogram;

        /// <summary>
        /// Starts as an empty range so YAxisVisibleRangeSpectrogram is not null before any limits
        /// are set.
        /// </summary>
        private DoubleRange spectrogramVisibleRange = new DoubleRange();

        private AnnotationCollection liveAnnotations;

        private long xAxisRolloverValue;

        private string yAxisRolloverValue;

        /// <summary>
        /// Both formats start as "N0" (whole numbers with group separators) until
        /// LoadYAxisStringFormat measures the data.
        /// </summary>
        private string yCoordinateHoverStringFormat = "N0";
        private string yAxisStringFormat = "N0";

        private TrackType trackType;

        private SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries.IHeatmapDataSeries heatmapDataSeries;

        private double dbColorMinimum;

        private double dbColorMaximum;

        private HeatmapColorProfile heatmapColorProfile;

        private int windowSize;

        private double overlapPercent;

        private DoubleRange xAxisVisibleRangeHeatMap;

        private DoubleRange xVisibleRangeLimitHeatMap;

        private bool isSegmentsHidden;
        private bool isLegendHidden;
        private bool isTimeSeriesHidden;
        private bool showXAxisLabels;

        private Color timeSeriesColor;

        /// <summary>
        /// Builds a new track of the given type. SampleRate is assigned before Initialize because
        /// the spectrogram window size is chosen from it.
        /// </summary>
        public GraphTrackModel(TrackType trackType, int sampleRate) {
            TrackType = trackType;
            SampleRate = sampleRate;
            Initialize();
            BusinessRules();
        }

        /// <summary>
        /// Restores a track from saved settings. SampleRate is set first so that
        /// MaxSpectrogramYAxisValue is correct while Load and BusinessRules validate spectrogram
        /// limits. Initialize is not called, so when a spectrogram track has no saved transform
        /// settings its spectrogram values remain at their field defaults.
        /// </summary>
        public GraphTrackModel(TrackInfoDto dto, int sampleRate) {
            SampleRate = sampleRate;
            Load(dto);
            BusinessRules();
        }

        /// <summary>
        /// Copies saved track settings onto this model through the public setters so every change
        /// notification fires. The lock flag is set before the minimum and maximum, which means the
        /// range it builds uses the old limits; the minimum and maximum setters then rebuild the
        /// visible range from the loaded values.
        /// </summary>
        public void Load(TrackInfoDto dto) {
            Height = dto.Height;
            IsSegmentsHidden = dto.IsSegmentsHidden;
            IsLegendHidden = dto.IsLegendHidden;
            IsTimeSeriesHidden = dto.IsTimeSeriesHidden;
            TrackType = dto.TrackType;
            ShowXAxisLabels = dto.ShowXAxis;
            IsYAxisLockedTimeSeries = dto.IsYAxisLockedTimeSeries;
            YAxisMinimumTimeSeries = dto.YAxisMinimumTimeSeries;
            YAxisMaximumTimeSeries = dto.YAxisMaximumTimeSeries;
            // Spectrogram settings are read only for spectrogram tracks. TrackType is set on the
            // line above, so this test sees the loaded type.
            if (TrackType == TrackType.Spectrogram) {
                LoadSpectrogramSettings(dto.TransformTrackSettingDto);
            }
        }

        /// <summary>
        /// Applies the defaults for a newly created track of the current TrackType. Types not
        /// handled here keep their field defaults.
        /// </summary>
        private void Initialize() {
            switch (TrackType) {
                case TrackType.TimeSeries:
                    IsTimeSeriesHidden = false;
                    break;

                case TrackType.Spectrogram:
                    // The window size follows the sample rate: 32000 Hz or more gives 2048, 8000
                    // or more gives 1024, 400 or more gives 128, and anything lower gives 64. For
                    // example, 16000 Hz gives 1024 and 250 Hz gives 64.
                    var windowSize = 0;
                    if (SampleRate >= 32000) {
                        windowSize = 2048;
                    } else if (SampleRate >= 8000) {
                        windowSize = 1024;
                    } else if (SampleRate >= 400) {
                        windowSize = 128;
                    } else {
                        windowSize = 64;
                    }
                    WindowSize = windowSize;
                    OverlapPercent = 50;
                    DbColorMinimum = -80;
                    DbColorMaximum = 20;
                    // A new spectrogram shows only the heatmap; its time-series line and segments
                    // start hidden.
                    IsTimeSeriesHidden = true;
                    IsSegmentsHidden = true;
                    HeatmapColorProfile = HeatmapColorProfile.Volcano;
                    // The line colour is taken from the colour profile so the line stands out
                    // against that heatmap.
                    TimeSeriesColor = SpectrogramSettingsSupport.GetDefaultTimeSeriesColor(HeatmapColorProfile);
                    break;

                case TrackType.Segments:
                    IsSegmentsHidden = false;
                    IsTimeSeriesHidden = true;
                    break;

                case TrackType.Secondary:
                    IsSegmentsHidden = false;
                    IsTimeSeriesHidden = true;
                    break;
            }
        }

        /// <summary>
        /// Runs after either constructor and enforces rules that hold regardless of where the
        /// settings came from. Each handled type gets a segment explorer: the secondary-session
        /// track gets the secondary one and the other three types get the primary one.
        /// </summary>
        private void BusinessRules() {
            switch (TrackType) {
                case TrackType.TimeSeries:
                    IsTimeSeriesHidden = false;
                    SegmentExplorerModel = LabelExplorerSupport.ModelPrimarySession;
                    break;

                case TrackType.Spectrogram:
                    // A saved spectrogram lock can hold a maximum above half the sample rate, for
                    // example 30000 in a file sampled at 44100 Hz, where the limit is 22050. The
                    // maximum setter keeps such a value in its field, so this check can see it;
                    // the lock is then cleared so the axis goes back to auto range.
                    if (IsYAxisLockedSpectrogram
                        && YAxisMaximumSpectrogram > MaxSpectrogramYAxisValue) {
                        LogManager.WarnToast("The spectrogram Y-Axis was above the maximum graph range in the current file.");
                        LogManager.InfoToast("Setting spectrogram Y-Axis to default range");
                        IsYAxisLockedSpectrogram = false;
                    }
                    SegmentExplorerModel = LabelExplorerSupport.ModelPrimarySession;
                    break;

                case TrackType.Segments:
                    IsSegmentsHidden = false;
                    IsTimeSeriesHidden = true;
                    SegmentExplorerModel = LabelExplorerSupport.ModelPrimarySession;
                    break;

                case TrackType.Secondary:
                    IsSegmentsHidden = false;
                    IsTimeSeriesHidden = true;
                    SegmentExplorerModel = LabelExplorerSupport.ModelSecondarySession;
                    break;
            }
        }

        /// <summary>
        /// Copies saved spectrogram settings. A null dto leaves every spectrogram value unchanged.
        /// The lock is set before the limits, so the range built by the lock setter uses the
        /// previous limits and is then replaced by the limit setters when the new values pass
        /// ValidateSpectrogramRange.
        /// </summary>
        private void LoadSpectrogramSettings(TransformTrackSettingDto dto) {
            if (dto == null) {
                return;
            }
            OverlapPercent = dto.OverlapPercent;
            WindowSize = dto.WindowSize;
            DbColorMinimum = dto.DbColorMinimum;
            DbColorMaximum = dto.DbColorMaximum;
            HeatmapColorProfile = dto.HeatmapColorProfile;
            TimeSeriesColor = dto.TimeSeriesColor;
            IsYAxisLockedSpectrogram = dto.IsYAxisLockedSpectrogram;
            YAxisMinimumSpectrogram = dto.YAxisMinimumSpectrogram;
            YAxisMaximumSpectrogram = dto.YAxisMaximumSpectrogram;
        }

        public SegmentExplorerModel SegmentExplorerModel { get; set; }

        public int SampleRate { get; set; }

        /// <summary>
        /// Creates the collection on first read, so bindings never receive null; assigning null
        /// causes a new empty collection on the next read.
        /// </summary>
        public AnnotationCollection HeaderAnnotationCollection {
            get { return headerAnnotationCollection ?? (headerAnnotationCollection = new AnnotationCollection()); }
            set {
                headerAnnotationCollection = value;
                OnPropertyChanged(nameof(HeaderAnnotationCollection));
            }
        }

        public ObservableCollection<IRenderableSeries> HeaderRenderableSeriesCollection {
            get { return headerRenderableSeriesCollection; }
            set {
                headerRenderableSeriesCollection = value;
                OnPropertyChanged(nameof(HeaderRenderableSeriesCollection));
            }
        }

        public ObservableCollection<IRenderableSeries> RenderableSeriesCollection {
            get { return renderableSeriesCollection; }
            set {
                renderableSeriesCollection = value;
                OnPropertyChanged(nameof(RenderableSeriesCollection));
            }
        }

        public double Height {
            get { return height; }
            set {
                height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        /// <summary>
        /// Segment and secondary-session tracks may shrink to 80 units, and every other track type
        /// to 135.
        /// </summary>
        public double MinHeight {
            get {
                if (IsSegmentTrack || IsSecondarySessionTrack) {
                    return 80;
                }
                return 135;
            }
        }

        /// <summary>
        /// Same rule for the compare-files view, except that only segment tracks get 80 and
        /// everything else, including secondary-session tracks, gets 180.
        /// </summary>
        public double MinHeightCompareFiles {
            get {
                if (IsSegmentTrack) {
                    return 80;
                }
                return 180;
            }
        }

        /// <summary>
        /// Locking switches YAxisAutoRangeTimeSeries from Always to Never, and when locking it pins
        /// the visible range to the stored minimum and maximum. Unlocking leaves the last range in
        /// place and lets auto range replace it.
        /// </summary>
        public bool IsYAxisLockedTimeSeries {
            get { return isYAxisLockedTimeSeries; }
            set {
                isYAxisLockedTimeSeries = value;
                OnPropertyChanged(nameof(IsYAxisLockedTimeSeries));
                OnPropertyChanged(nameof(YAxisAutoRangeTimeSeries));
                if (IsYAxisLockedTimeSeries) {
                    YAxisVisibleRangeTimeSeries = new DoubleRange(YAxisMinimumTimeSeries, YAxisMaximumTimeSeries);
                }
            }
        }

        public DoubleRange CurrentYRange {
            get { return currentYRange; }
            set { currentYRange = value; }
        }

        /// <summary>
        /// Saves the range the axis currently shows as the stored time-series limits. CurrentYRange
        /// must be assigned before this is called, because its Min and Max are read directly.
        /// </summary>
        public void UpdateYAxisFromCurrentRange() {
            var min = CurrentYRange.Min;
            var max = CurrentYRange.Max;

            YAxisMinimumTimeSeries = min;
            YAxisMaximumTimeSeries = max;
        }

        /// <summary>
        /// Setting a value equal to the current one does nothing. Otherwise the visible range is
        /// rebuilt from both limits on every change, whether or not the axis is locked.
        /// </summary>
        public double YAxisMinimumTimeSeries {
            get { return yAxisMinimumTimeSeries; }
            set {
                if (yAxisMinimumTimeSeries.Equals(value)) {
                    return;
                }
                yAxisMinimumTimeSeries = value;
                YAxisVisibleRangeTimeSeries = new DoubleRange(YAxisMinimumTimeSeries, YAxisMaximumTimeSeries);
                OnPropertyChanged(nameof(YAxisMinimumTimeSeries));
            }
        }

        public double YAxisMaximumTimeSeries {
            get { return yAxisMaximumTimeSeries; }
            set {
                if (yAxisMaximumTimeSeries.Equals(value)) {
                    return;
                }
                yAxisMaximumTimeSeries = value;
                YAxisVisibleRangeTimeSeries = new DoubleRange(YAxisMinimumTimeSeries, YAxisMaximumTimeSeries);
                OnPropertyChanged(nameof(YAxisMaximumTimeSeries));
            }
        }

        /// <summary>
        /// Also raises YAxisAutoRangeTimeSeries so the axis rereads its range mode at the same
        /// moment it receives a new range.
        /// </summary>
        public DoubleRange YAxisVisibleRangeTimeSeries {
            get { return yAxisVisibleRangeTimeSeries; }
            set {
                yAxisVisibleRangeTimeSeries = value;
                OnPropertyChanged(nameof(YAxisAutoRangeTimeSeries));
                OnPropertyChanged(nameof(YAxisVisibleRangeTimeSeries));
            }
        }

        public AutoRange YAxisAutoRangeTimeSeries {
            get {
                if (IsYAxisLockedTimeSeries) {
                    return AutoRange.Never;
                }
                return AutoRange.Always;
            }
        }

        /// <summary>
        /// Mirrors the time-series lock: locking sets auto range to Never and pins the visible
        /// range to the stored spectrogram limits.
        /// </summary>
        public bool IsYAxisLockedSpectrogram {
            get { return isYAxisLockedSpectrogram; }
            set {
                isYAxisLockedSpectrogram = value;
                OnPropertyChanged(nameof(IsYAxisLockedSpectrogram));
                OnPropertyChanged(nameof(YAxisAutoRangeSpectrogram));
                if (IsYAxisLockedSpectrogram) {
                    YAxisVisibleRangeSpectrogram = new DoubleRange(YAxisMinimumSpectrogram, YAxisMaximumSpectrogram);
                }
            }
        }

        public AutoRange YAxisAutoRangeSpectrogram {
            get {
                if (IsYAxisLockedSpectrogram) {
                    return AutoRange.Never;
                }
                return AutoRange.Always;
            }
        }

        /// <summary>
        /// The new value is stored even when ValidateSpectrogramRange rejects it. In that case the
        /// visible range is not rebuilt and no change notification is raised. For example, a
        /// minimum of -5 is kept in the field but the axis keeps its previous range.
        /// </summary>
        public double YAxisMinimumSpectrogram {
            get { return yAxisMinimumSpectrogram; }
            set {
                if (yAxisMinimumSpectrogram.Equals(value)) {
                    return;
                }
                yAxisMinimumSpectrogram = value;
                var validSpectrogramRange = ValidateSpectrogramRange();
                if (!validSpectrogramRange) {
                    return;
                }
                YAxisVisibleRangeSpectrogram = new DoubleRange(YAxisMinimumSpectrogram, YAxisMaximumSpectrogram);
                OnPropertyChanged(nameof(YAxisMinimumSpectrogram));
            }
        }

        /// <summary>
        /// Follows the same rules as the minimum. With a 44100 Hz sample rate, a maximum of 25000
        /// is stored but rejected because it exceeds 22050, and the visible range stays as it was.
        /// </summary>
        public double YAxisMaximumSpectrogram {
            get { return yAxisMaximumSpectrogram; }
            set {
                if (yAxisMaximumSpectrogram.Equals(value)) {
                    return;
                }
                yAxisMaximumSpectrogram = value;
                var validSpectrogramRange = ValidateSpectrogramRange();
                if (!validSpectrogramRange) {
                    return;
                }
                YAxisVisibleRangeSpectrogram = new DoubleRange(YAxisMinimumSpectrogram, YAxisMaximumSpectrogram);
                OnPropertyChanged(nameof(YAxisMaximumSpectrogram));
            }
        }

        /// <summary>
        /// Accepts the spectrogram limits only when the minimum is zero or more, the maximum is not
        /// below the minimum, and the maximum is no higher than half the sample rate. Equal limits
        /// pass, for example 0 and 0.
        /// </summary>
        public bool ValidateSpectrogramRange() {
            if (YAxisMinimumSpectrogram < 0) {
                return false;
            }
            if (YAxisMaximumSpectrogram < YAxisMinimumSpectrogram) {
                return false;
            }
            if (YAxisMaximumSpectrogram > MaxSpectrogramYAxisValue) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Half the sample rate as a double, so an odd rate keeps its fraction: 8001 gives 4000.5.
        /// </summary>
        public double MaxSpectrogramYAxisValue {
            get {
                return SampleRate / 2.0;
            }
        }

        public DoubleRange YAxisVisibleRangeSpectrogram {
            get { return spectrogramVisibleRange; }
            set {
                spectrogramVisibleRange = value;
                OnPropertyChanged(nameof(YAxisVisibleRangeSpectrogram));
            }
        }

        /// <summary>
        /// Created on first read, like HeaderAnnotationCollection. HideSegments moves segment
        /// annotations between this collection and HiddenSegmentsHolder.
        /// </summary>
        public AnnotationCollection LiveAnnotations {
            get { return liveAnnotations ?? (liveAnnotations = new AnnotationCollection()); }
            set {
                liveAnnotations = value;
                OnPropertyChanged(nameof(LiveAnnotations));
            }
        }

        /// <summary>
        /// The equality test skips notifications when the hover position has not changed, which
        /// keeps mouse-move updates cheap.
        /// </summary>
        public long XAxisRolloverValue {
            get { return xAxisRolloverValue; }
            set {
                if (xAxisRolloverValue == value) {
                    return;
                }
                xAxisRolloverValue = value;
                OnPropertyChanged(nameof(XAxisRolloverValue));
            }
        }

        public string YAxisRolloverValue {
            get { return yAxisRolloverValue; }
            set {
                if (yAxisRolloverValue == value) {
                    return;
                }
                yAxisRolloverValue = value;
                OnPropertyChanged(nameof(YAxisRolloverValue));
            }
        }

        /// <summary>
        /// ShowPointMarkers reads a shared setting on GraphSupport.Model and cannot notify by
        /// itself, so the caller runs this after that setting changes to make bindings read it
        /// again.
        /// </summary>
        public void RefreshPointMarkers() {
            OnPropertyChanged(nameof(ShowPointMarkers));
        }

        public bool ShowPointMarkers {
            get { return GraphSupport.Model.ShowPointMarkers; }
        }

        /// <summary>
        /// Adds a sensor as a plain one-unit line in the sensor's colour. The sensor goes into the
        /// data series Tag, which is how UpdateTransformDataSource, UpdateTransformName and
        /// ToTrackSetting later find which sensor a series shows.
        /// </summary>
        public void AddSensorColumn(Sensor sensor) {
            sensor.DataSource.SeriesName = sensor.SensorName.Trim();
            var lineSeries = new FastLineRenderableSeries {
                Stroke = sensor.SensorColor,
                StrokeThickness = 1,
                DataSeries = sensor.DataSource
            };
            lineSeries.DataSeries.Tag = sensor;
            RenderableSeriesCollection.Add(lineSeries);
        }

        /// <summary>
        /// Diameter of the point markers: thin strokes get a fixed size of 6, and thicker strokes
        /// get twice their thickness, so 1 gives 6 and 4 gives 8.
        /// </summary>
        private int GetEllipsesSize(int strokeThickness) {
            if (strokeThickness < 3) {
                return 6;
            }
            return strokeThickness * 2;
        }

        /// <summary>
        /// Restores a saved column in its saved drawing style. A style not listed in the switch
        /// adds nothing.
        /// </summary>
        public void AddSensorColumn(Sensor sensor, TrackColumnDto trackColumnDto) {
            sensor.DataSource.SeriesName = sensor.SensorName.Trim();
            // A saved thickness of 0 becomes 1 so the series still draws, and the marker size is
            // computed from the corrected value.
            var strokeThickness = trackColumnDto.ColumnStrokeThickness == 0 ? 1 : trackColumnDto.ColumnStrokeThickness;
            var ellipsesSize = GetEllipsesSize(strokeThickness);
            switch (trackColumnDto.LineGraphStyle) {
                case LineGraphStyle.Line:
                    var lineSeries = new FastLineRenderableSeries {
                        Stroke = sensor.SensorColor,
                        StrokeThickness = strokeThickness,
                        DataSeries = sensor.DataSource
                    };
                    lineSeries.DataSeries.Tag = sensor;
                    RenderableSeriesCollection.Add(lineSeries);
                    break;

                case LineGraphStyle.ScatterLine:
                    var scatterLineSeries = new FastLineRenderableSeries {
                        Stroke = sensor.SensorColor,
                        StrokeThickness = strokeThickness,
                        DataSeries = sensor.DataSource,
                        PointMarker = new EllipsePointMarker { Width = ellipsesSize, Height = ellipsesSize }
                    };
                    scatterLineSeries.DataSeries.Tag = sensor;
                    RenderableSeriesCollection.Add(scatterLineSeries);
                    break;

                // The scatter style sets no stroke thickness, so the saved thickness only affects
                // its marker size.
                case LineGraphStyle.Scatter:
                    var scatterSeries = new XyScatterRenderableSeries {
                        Stroke = sensor.SensorColor,
                        DataSeries = sensor.DataSource,
                        PointMarker = new EllipsePointMarker { Width = ellipsesSize, Height = ellipsesSize }
                    };
                    scatterSeries.DataSeries.Tag = sensor;
                    RenderableSeriesCollection.Add(scatterSeries);
                    break;

                // Bars and stems start from the mean of the Y values instead of zero. For Y values
                // 2, 4 and 6 the baseline is 4, so the first bar points down and the last points
                // up.
                case LineGraphStyle.Bar:
                    var columnSeries = new FastColumnRenderableSeries {
                        Stroke = sensor.SensorColor,
                        Fill = new SolidColorBrush(sensor.SensorColor),
                        StrokeThickness = strokeThickness,
                        DataSeries = sensor.DataSource,
                        ZeroLineY = sensor.DataSource.YValues.Average()
                    };
                    columnSeries.DataSeries.Tag = sensor;
                    RenderableSeriesCollection.Add(columnSeries);
                    break;

                case LineGraphStyle.ImpulseStem:
                    var impulseSeries = new FastImpulseRenderableSeries {
                        Stroke = sensor.SensorColor,
                        StrokeThickness = strokeThickness,
                        PointMarker = new EllipsePointMarker { Width = ellipsesSize, Height = ellipsesSize },
                        DataSeries = sensor.DataSource,
                        ZeroLineY = sensor.DataSource.YValues.Average()
                    };
                    impulseSeries.DataSeries.Tag = sensor;
                    RenderableSeriesCollection.Add(impulseSeries);
                    break;
            }
        }

        /// <summary>
        /// Swaps in a recomputed data source for every series whose tagged sensor belongs to the
        /// given transform and has the same sensor name as the new sensor. The new sensor is tagged
        /// again so later lookups find it. Returns true if at least one series matched.
        /// </summary>
        public bool UpdateTransformDataSource(BusinessAccess.Transform transform, Sensor sensor) {
            var updated = false;
            foreach (var renderableSeries in RenderableSeriesCollection) {
                var innerSensor = renderableSeries.DataSeries.Tag as Sensor;
                // The null-conditional chain skips series with no Sensor tag or no transform.
                // Matching needs both the transform Uuid and the sensor name, because one
                // transform can feed several series on the same track.
                if (innerSensor?.Transform?.Uuid == transform.Uuid && innerSensor.SensorName == sensor.SensorName) {
                    renderableSeries.DataSeries = sensor.DataSource;
                    renderableSeries.DataSeries.Tag = sensor;
                    updated = true;
                }
            }
            return updated;
        }

        /// <summary>
        /// After a transform is edited, the new transform object replaces the old one on every
        /// matching tagged sensor, and the series name is set again from SensorName so legends show
        /// the current value.
        /// </summary>
        public void UpdateTransformName(BusinessAccess.Transform transform) {
            foreach (var renderableSeries in RenderableSeriesCollection) {
                var innerSensor = renderableSeries.DataSeries.Tag as Sensor;
                if (innerSensor != null) {
                    if (innerSensor.Transform?.Uuid == transform.Uuid) {
                        innerSensor.Transform = transform;
                        renderableSeries.DataSeries.SeriesName = innerSensor.SensorName;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first sensor of the remote device as a placeholder when there is no particular
        /// sensor to use. If there are no sensors, nothing is added.
        /// </summary>
        public void AddSegmentSource() {
            var firstSensor = GraphSupport.Model.RemoteDeviceSensors.FirstOrDefault();
            if (firstSensor == null) {
                return;
            }
            AddSegmentSource(firstSensor);
        }

        /// <summary>
        /// Adds the time-series line that sits over a spectrogram or under segments. Nothing
        /// happens without a running WPF Application, because the line's style is looked up in the
        /// application resources.
        /// </summary>
        public void AddSegmentSource(Sensor sensor) {
            if (Application.Current == null) {
                return;
            }

            var xYDataSeries = new XyDataSeries<long, double> { AcceptsUnsortedData = true };
            // When the time series is hidden, a separate series is built with the sensor's X
            // values and all-zero Y values, because a new double array starts filled with zeros.
            // The track then keeps the sensor's X extent without showing its data. Otherwise the
            // sensor's own data source is used directly.
            if (IsTimeSeriesHidden) {
                xYDataSeries.SeriesName = sensor.SensorName?.Trim();

                var yValues = new double[sensor.DataSource.XValues.Count()];
                xYDataSeries.Append(sensor.DataSource.XValues, yValues);
            } else {
                xYDataSeries = sensor.DataSource;
            }
            xYDataSeries.Tag = sensor;

            // The style is looked up by key and cast with as, so a missing resource gives a null
            // style. DataContext is this model so bindings inside that style resolve against this
            // track.
            var dataContext = Application.Current.FindResource("StyleSpectrogramTimeSeries") as Style;
            var timeSeriesRenderableSeries = new FastLineRenderableSeries {
                DataSeries = xYDataSeries,
                DataContext = this,
                Style = dataContext,
                StrokeThickness = IsTimeSeriesHidden ? 0 : 2,
                Visibility = IsTimeSeriesHidden ? Visibility.Collapsed : Visibility.Visible
            };
            RenderableSeriesCollection.Add(timeSeriesRenderableSeries);

            // Runs after the add because it scans RenderableSeriesCollection, which now includes
            // the new line.
            LoadYAxisStringFormat();
        }

        public bool IsSpectrogramTrack {
            get { return TrackType == TrackType.Spectrogram; }
        }

        public bool IsSegmentTrack {
            get { return TrackType == TrackType.Segments; }
        }

        public bool IsSecondarySessionTrack {
            get { return TrackType == TrackType.Secondary; }
        }

        public bool IsTimeSeriesOrSpectrogramTrack {
            get { return IsTimeSeriesTrack || IsSpectrogramTrack; }
        }

        public bool IsTimeSeriesTrack {
            get { return TrackType == TrackType.TimeSeries; }
        }

        /// <summary>
        /// Every derived property that depends on the track type is announced here, so all bound
        /// views update when the type changes.
        /// </summary>
        public TrackType TrackType {
            get { return trackType; }
            set {
                trackType = value;
                OnPropertyChanged(nameof(IsSpectrogramTrack));
                OnPropertyChanged(nameof(IsSegmentTrack));
                OnPropertyChanged(nameof(IsTimeSeriesTrack));
                OnPropertyChanged(nameof(IsSecondarySessionTrack));
                OnPropertyChanged(nameof(ShowSecondarySessionLegend));
                OnPropertyChanged(nameof(IsTimeSeriesOrSpectrogramTrack));
                OnPropertyChanged(nameof(IsLegendHiddenOrSpectrogram));
                OnPropertyChanged(nameof(TrackType));
                OnPropertyChanged(nameof(MarginSegmentGraph));
                OnPropertyChanged(nameof(MarginSpectrogramGraph));
                OnPropertyChanged(nameof(ShowYAxisHover));
                OnPropertyChanged(nameof(YAxisTextBlock));
            }
        }

        /// <summary>
        /// A spectrogram shows a single column, so its menu text is singular.
        /// </summary>
        public string MenuItemHeaderColumns {
            get {
                if (IsSpectrogramTrack) {
                    return "Update Column";
                }
                return "Update Columns";
            }
        }

        public SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries.IHeatmapDataSeries HeatmapDataSeries {
            get { return heatmapDataSeries; }
            set {
                heatmapDataSeries = value;
                OnPropertyChanged(nameof(HeatmapDataSeries));
            }
        }

        public double DbColorMinimum {
            get { return dbColorMinimum; }
            set {
                if (dbColorMinimum.Equals(value)) {
                    return;
                }
                // overflow of the int will make the textbox turn red...
                if (value > Int32.MaxValue) {
                    return;
                }
                dbColorMinimum = value;
                OnPropertyChanged(nameof(DbColorMinimum));
                OnPropertyChanged(nameof(TextDbColorMinimum));
            }
        }

        /// <summary>
        /// Shows the whole-number value followed by the unit, so -80 becomes "-80 dB".
        /// </summary>
        public string TextDbColorMinimum {
            get { return DbColorMinimum.ToString("N0") + " dB"; }
        }

        public double DbColorMaximum {
            get { return dbColorMaximum; }
            set {
                if (dbColorMaximum.Equals(value)) {
                    return;
                }
                // overflow of the int will make the textbox turn red...
                if (value > Int32.MaxValue) {
                    return;
                }
                dbColorMaximum = value;
                OnPropertyChanged(nameof(DbColorMaximum));
                OnPropertyChanged(nameof(TextDbColorMaximum));
            }
        }

        public string TextDbColorMaximum {
            get { return DbColorMaximum.ToString("N0") + " dB"; }
        }

        public HeatmapColorProfile HeatmapColorProfile {
            get { return heatmapColorProfile; }
            set {
                heatmapColorProfile = value;
                OnPropertyChanged(nameof(HeatmapColorProfile));
                OnPropertyChanged(nameof(HeatmapGradientStopCollection));
            }
        }

        /// <summary>
        /// Builds the gradient again from the profile on each read. HeatmapColorProfile raises a
        /// change for this property so the colour scale is rebuilt when the profile changes.
        /// </summary>
        public ObservableCollection<GradientStop> HeatmapGradientStopCollection {
            get {
                return SpectrogramSettingsSupport.GetHeatmapGradientStopCollection(HeatmapColorProfile);
            }
        }

        public int WindowSize {
            get { return windowSize; }
            set {
                windowSize = value;
                OnPropertyChanged(nameof(WindowSize));
            }
        }

        public double OverlapPercent {
            get { return overlapPercent; }
            set {
                overlapPercent = value;
                OnPropertyChanged(nameof(OverlapPercent));
                OnPropertyChanged(nameof(OverlapPercentDecimal));
            }
        }

        /// <summary>
        /// Converts the percentage to a fraction, so 50 becomes 0.5.
        /// </summary>
        public double OverlapPercentDecimal {
            get { return overlapPercent / 100; }
        }

        /// <summary>
        /// The sensor shown by a spectrogram track. GetTransformSetting reads its name, and
        /// DrawTimeSeries draws its data when the time series is shown.
        /// </summary>
        public Sensor SpectrogramSensor { get; set; }

        /// <summary>
        /// Uses object equality and returns early when the range is unchanged, so passing the same
        /// range again raises no notification.
        /// </summary>
        public DoubleRange XAxisVisibleRangeHeatMap {
            get { return xAxisVisibleRangeHeatMap; }
            set {
                if (Equals(xAxisVisibleRangeHeatMap, value)) {
                    return;
                }
                xAxisVisibleRangeHeatMap = value;
                OnPropertyChanged(nameof(XAxisVisibleRangeHeatMap));
            }
        }

        public DoubleRange XVisibleRangeLimitHeatMap {
            get { return xVisibleRangeLimitHeatMap; }
            set {
                xVisibleRangeLimitHeatMap = value;
                OnPropertyChanged(nameof(XVisibleRangeLimitHeatMap));
            }
        }

        public double HeatMapMaxXValue { get; set; }

        /// <summary>
        /// Returns null for every track type except spectrogram. On a spectrogram track,
        /// SpectrogramSensor must already be assigned, because its SensorName is read.
        /// </summary>
        public TransformTrackSettingDto GetTransformSetting() {
            if (!IsSpectrogramTrack) {
                return null;
            }
            var dto = new TransformTrackSettingDto {
                ColumnName = SpectrogramSensor.SensorName,
                OverlapPercent = OverlapPercent,
                WindowSize = WindowSize,
                DbColorMinimum = DbColorMinimum,
                DbColorMaximum = DbColorMaximum,
                HeatmapColorProfile = HeatmapColorProfile,
                TimeSeriesColor = TimeSeriesColor,
                IsYAxisLockedSpectrogram = IsYAxisLockedSpectrogram,
                YAxisMinimumSpectrogram = YAxisMinimumSpectrogram,
                YAxisMaximumSpectrogram = YAxisMaximumSpectrogram
            };
            return dto;
        }

        public bool IsSegmentsHidden {
            get { return isSegmentsHidden; }
            set {
                isSegmentsHidden = value;
                OnPropertyChanged(nameof(IsSegmentsHidden));
            }
        }

        /// <summary>
        /// Switches segment visibility and saves the track configuration afterwards. Hiding is
        /// refused when it would leave no primary-session track showing segments. The flag is
        /// flipped before the check, so this track already counts as hidden when the check runs. On
        /// refusal the flag is set back and nothing is saved.
        /// </summary>
        public void HideSegments() {
            IsSegmentsHidden = !IsSegmentsHidden;
            if (IsSegmentsHidden) {
                var primarySegmentsPresent = GraphSupport.Model.LiveGraphViewModels.Where(s => !s.IsSecondarySessionTrack && !s.IsSegmentsHidden).Count() > 0;
                if (!primarySegmentsPresent) {
                    LogManager.ErrorToast("Must have at least one primary session track with segments");
                    IsSegmentsHidden = false;
                    return;
                }
                // Iterates over a snapshot because removing items from LiveAnnotations while
                // enumerating it directly would fail. Only BoxAnnotationSegment items move; any
                // other annotation stays visible.
                foreach (var annotation in (LiveAnnotations.ToList())) {
                    if (annotation is BoxAnnotationSegment segment) {
                        HiddenSegmentsHolder.Add(segment);
                        LiveAnnotations.Remove(segment);
                    }
                }
            } else {
                // Showing again moves back every annotation in the holder, again over a snapshot,
                // since items are removed during the loop.
                foreach (var annotation in (HiddenSegmentsHolder.ToList())) {
                    LiveAnnotations.Add(annotation);
                    HiddenSegmentsHolder.Remove(annotation);
                }
            }
            GraphSupport.Model.SaveTrackConfiguration();
        }

        /// <summary>
        /// Returns whichever collection currently holds the segments. When segments are visible
        /// this is LiveAnnotations, which can also contain annotations that are not segments.
        /// </summary>
        public AnnotationCollection GetSegmentAnnotations() {
            if (IsSegmentsHidden) {
                return HiddenSegmentsHolder;
            }
            return LiveAnnotations;
        }

        public bool IsLegendHidden {
            get { return isLegendHidden; }
            set {
                isLegendHidden = value;
                OnPropertyChanged(nameof(IsLegendHidden));
                OnPropertyChanged(nameof(IsLegendHiddenOrSpectrogram));
                OnPropertyChanged(nameof(ShowSecondarySessionLegend));
                OnPropertyChanged(nameof(ShowSegmentLegend));
                OnPropertyChanged(nameof(IsLegendHiddenOrTimeSeriesTrack));
                OnPropertyChanged(nameof(MarginSegmentGraph));
                OnPropertyChanged(nameof(MarginSpectrogramGraph));
            }
        }

        /// <summary>
        /// Spectrogram tracks report true regardless of the legend flag.
        /// </summary>
        public bool IsLegendHiddenOrSpectrogram {
            get { return IsLegendHidden || IsSpectrogramTrack; }
        }

        public bool ShowSegmentLegend {
            get { return (!IsLegendHidden) && IsSegmentTrack; }
        }

        public bool ShowSecondarySessionLegend {
            get { return (!IsLegendHidden) && IsSecondarySessionTrack; }
        }

        public bool IsLegendHiddenOrTimeSeriesTrack {
            get { return IsLegendHidden || !IsTimeSeriesTrack; }
        }

        /// <summary>
        /// Segment, secondary-session and spectrogram tracks with a visible legend get 33 units of
        /// bottom margin, for example for a legend strip. Time-series tracks and hidden legends get
        /// no margin.
        /// </summary>
        public Thickness MarginSegmentGraph {
            get {
                if (!IsTimeSeriesTrack && !IsLegendHidden) {
                    return new Thickness(0, 0, 0, 33);
                }
                return new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// The compare-files version applies the same rule with 34 units.
        /// </summary>
        public Thickness PaddingSegmentGraphCompareFiles {
            get {
                if (!IsTimeSeriesTrack && !IsLegendHidden) {
                    return new Thickness(0, 0, 0, 34);
                }
                return new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// When a spectrogram shows its X-axis labels it reserves 18 units below the graph for
        /// them; in every other case it reserves 2.
        /// </summary>
        public Thickness MarginSpectrogramGraph {
            get {
                if (IsSpectrogramTrack && ShowXAxisLabels) {
                    return new Thickness(0, 0, 0, 18);
                }
                return new Thickness(0, 0, 0, 2);
            }
        }

        /// <summary>
        /// The compare-files version uses 19 and 1 for the same two cases.
        /// </summary>
        public Thickness PaddingSpectrogramGraphCompareFiles {
            get {
                if (IsSpectrogramTrack && ShowXAxisLabels) {
                    return new Thickness(0, 0, 0, 19);
                }
                return new Thickness(0, 0, 0, 1);
            }
        }

        /// <summary>
        /// Creates a new hover label template on each read, with the Y-axis format captured at
        /// creation time. Setters raise a change for this property so bound axes fetch a fresh
        /// template. The label is collapsed on every track that is not a time-series track.
        /// </summary>
        public DataTemplate YAxisTextBlock {
            get {
                var dataValueBinding = new Binding("DataValue") {
                    StringFormat = YCoordinateHoverStringFormat,
                };
                var textBlock = new FrameworkElementFactory(typeof(TextBlock));
                textBlock.SetBinding(TextBlock.TextProperty, dataValueBinding);
                textBlock.SetValue(TextBlock.FontSizeProperty, 12.0);
                textBlock.SetValue(TextBlock.PaddingProperty, new Thickness(2, 1, 2, 1));
                textBlock.SetValue(TextBlock.ForegroundProperty, SolidColorBrushHelper.Load(Colors.White));
                if (!IsTimeSeriesTrack) {
                    textBlock.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
                }

                var dataTemplate = new DataTemplate(typeof(AxisInfo)) {
                    VisualTree = textBlock
                };

                return dataTemplate;
            }
        }

        /// <summary>
        /// Builds a tick-label style whose height is NaN, meaning automatic, when X labels are
        /// shown, and 0 when they are not. The labels are hidden by giving them no height while the
        /// axis itself is kept.
        /// </summary>
        public Style GetXAxisTickStyle() {
            var textBinding = new Binding("Text");
            var textBlock = new FrameworkElementFactory(typeof(TextBlock));
            textBlock.SetBinding(TextBlock.TextProperty, textBinding);
            if (ShowXAxisLabels) {
                textBlock.SetValue(FrameworkElement.HeightProperty, double.NaN);
            } else {
                textBlock.SetValue(FrameworkElement.HeightProperty, 0.0);
            }
            var dataTemplate = new DataTemplate {
                VisualTree = textBlock
            };
            var setter = new Setter(ContentControl.ContentTemplateProperty, dataTemplate);
            var style = new Style(typeof(SciChart.Charting.Visuals.Axes.LabelProviders.DefaultTickLabel));
            style.Setters.Add(setter);
            return style;
        }

        /// <summary>
        /// The Y hover value is shown on time-series tracks, and on other tracks whenever their
        /// time-series line is visible.
        /// </summary>
        public bool ShowYAxisHover {
            get { return IsTimeSeriesTrack || !IsTimeSeriesHidden; }
        }

        /// <summary>
        /// Setting this sets IsTimeSeriesHidden first, because DrawTimeSeries reads that flag to
        /// choose between the placeholder line and the spectrogram sensor's line.
        /// </summary>
        public bool ShowTimeSeries {
            get { return !isTimeSeriesHidden; }
            set {
                IsTimeSeriesHidden = !value;
                DrawTimeSeries();
                OnPropertyChanged(nameof(ShowTimeSeries));
                OnPropertyChanged(nameof(IsTimeSeriesHidden));
            }
        }

        public bool IsTimeSeriesHidden {
            get { return isTimeSeriesHidden; }
            set {
                isTimeSeriesHidden = value;
                OnPropertyChanged(nameof(IsTimeSeriesHidden));
                OnPropertyChanged(nameof(YAxisTextBlock));
                OnPropertyChanged(nameof(ShowYAxisHover));
            }
        }

        /// <summary>
        /// Rebuilds the track's series from scratch. It removes every series, including any added
        /// by AddSensorColumn, then adds one line. When hidden, the line is a zero-valued
        /// placeholder from the first remote-device sensor; when shown, it uses SpectrogramSensor.
        /// </summary>
        public void DrawTimeSeries() {
            RenderableSeriesCollection.Clear();
            if (IsTimeSeriesHidden) {
                AddSegmentSource();
            } else {
                AddSegmentSource(SpectrogramSensor);
            }
        }

        public SciChartSurface Surface { get; set; }

        /// <summary>
        /// Produces the saved form read back by Load. Each series becomes one column, so
        /// AddSensorColumn can rebuild it with the same style, colour and thickness. The transform
        /// settings are present only for spectrogram tracks.
        /// </summary>
        public TrackInfoDto ToTrackSetting() {

            var dto = new TrackInfoDto {
                Version = 2, // used for backwards compatibility with track settings
                Height = Height,
                IsSegmentsHidden = IsSegmentsHidden,
                IsLegendHidden = IsLegendHidden,
                IsTimeSeriesHidden = IsTimeSeriesHidden,
                ShowXAxis = ShowXAxisLabels,
                IsYAxisLockedTimeSeries = IsYAxisLockedTimeSeries,
                YAxisMinimumTimeSeries = YAxisMinimumTimeSeries,
                YAxisMaximumTimeSeries = YAxisMaximumTimeSeries
            };

            foreach (var renderableSeries in RenderableSeriesCollection) {
                // Null when the series carries no Sensor tag or the sensor has no transform; this
                // is how a plain sensor column is told apart from a transform column.
                Guid? transformUuid = (renderableSeries.DataSeries.Tag as Sensor)?.Transform?.Uuid;
                dto.TrackColumns.Add(new TrackColumnDto {
                    ColumnName = renderableSeries.DataSeries.SeriesName,
                    ColumnColor = renderableSeries.Stroke.ToString(), // #FFFFFFFF
                    ColumnStrokeThickness = renderableSeries.StrokeThickness,
                    LineGraphStyle = GraphSupport.GetLineGraphStyle(renderableSeries),
                    TransformUuid = transformUuid
                });
            }

            dto.TrackType = TrackType;

            dto.TransformTrackSettingDto = GetTransformSetting();

            return dto;
        }

        public bool ShowXAxisLabels {
            get { return showXAxisLabels; }
            set {
                showXAxisLabels = value;
                OnPropertyChanged(nameof(ShowXAxisLabels));
                OnPropertyChanged(nameof(MarginSegmentGraph));
                OnPropertyChanged(nameof(MarginSpectrogramGraph));
            }
        }

        public Color TimeSeriesColor {
            get { return timeSeriesColor; }
            set {
                timeSeriesColor = value;
                OnPropertyChanged(nameof(TimeSeriesColor));
                OnPropertyChanged(nameof(TimeSeriesColorText));
                OnPropertyChanged(nameof(TimeSeriesColorBrush));
            }
        }

        /// <summary>
        /// Removes the alpha pair from the brush's #AARRGGBB text, so "#FF12AB34" becomes
        /// "#12AB34".
        /// </summary>
        public string TimeSeriesColorText {
            get {
                var serializeColor = TimeSeriesColorBrush.ToString();
                return "#" + serializeColor.Remove(0, 3);
            }
        }

        public SolidColorBrush TimeSeriesColorBrush {
            get { return SolidColorBrushHelper.Load(TimeSeriesColor); }
        }

        /// <summary>
        /// Measures the Y span of all series to choose label formats. Both bounds start at 0, so
        /// the span always includes zero: series with Y values from 5 to 15 give a span of 15. A
        /// span under 20 sets the axis format to null, leaving the axis to its default formatting;
        /// otherwise whole numbers are used. The hover format comes from
        /// GraphSupport.GetStringFormat with "N0" as the default.
        /// </summary>
        public void LoadYAxisStringFormat() {
            double min = 0;
            double max = 0;
            foreach (var item in RenderableSeriesCollection) {
                var itemMin = (double)item.DataSeries.YMin;
                var itemMax = (double)item.DataSeries.YMax;
                if (itemMin < min) {
                    min = itemMin;
                }
                if (itemMax > max) {
                    max = itemMax;
                }
            }
            var delta = max - min;

            YCoordinateHoverStringFormat = GraphSupport.GetStringFormat(delta, "N0");
            if (delta < 20) {
                YAxisStringFormat = null;
            } else {
                YAxisStringFormat = "N0";
            }
        }

        public string YCoordinateHoverStringFormat {
            get { return yCoordinateHoverStringFormat; }
            set {
                yCoordinateHoverStringFormat = value;
                OnPropertyChanged(nameof(YCoordinateHoverStringFormat));
            }
        }

        public string YAxisStringFormat {
            get { return yAxisStringFormat; }
            set {
                yAxisStringFormat = value;
                OnPropertyChanged(nameof(YAxisStringFormat));
            }
        }
    }
}
