/*
 * Holds one sensor's time series as a SciChart XyDataSeries<long, double> and can add or remove a
 * live line for it on a capture graph. The Initialize overloads and InitializeFromArray each set
 * the location and name, then build DataSource from CSV rows, raw time/value rows or ready lists.
 * The name doubles as the series name, with the transform name in front when Transform is set.
 * Selecting the sensor puts LiveDataSeries on the graph model whose LiveGraphName equals
 * SensorLocation; deselecting takes it off. SensorDoubleData hands out the Y values of whichever
 * series exists.
 */
using System.Linq;
using System.Windows.Media;
using DataStudio.BusinessAccess;
using DataStudio.Common.Extractors;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Numerics;
using System.Collections.Generic;
using DataStudio.Models.Capture;

namespace DataStudio.Models.Graphing
{
    using Transform = DataStudio.BusinessAccess.Transform;
    public class Sensor : ObservableContent
    {
        /// <summary>
        /// Every assignment runs ShowOnGraph, including one that does not change the value.
        /// </summary>
        public bool IsSensorSelected
        {
            get => isSensorSelected;
            set
            {
                isSensorSelected = value;
                OnPropertyChanged(nameof(IsSensorSelected));
                ShowOnGraph();
            }
        }
        private bool isSensorSelected;

        /// <summary>
        /// Does nothing when no graph model's LiveGraphName matches SensorLocation. Adding expects
        /// LiveDataSeries to be set, since its name is overwritten before it is wrapped.
        /// </summary>
        private void ShowOnGraph()
        {
            // This is the view we will add or remove the sensor from
            var deviceRenderCollection =
                CaptureDataSupport.Model.CaptureGraphModels.FirstOrDefault(model => model.LiveGraphName == SensorLocation);

            if (deviceRenderCollection == null)
                return;

            if (IsSensorSelected)
            {
                // The add is marshalled through ObjectHelper.ThreadInvoke because the selection
                // may change off the UI thread, and the removal below is marshalled the same way.
                ObjectHelper.ThreadInvoke(() =>
                {
                    LiveDataSeries.SeriesName = SensorName;
                    // The color is picked by how many series the graph already has. For example,
                    // the third line gets GetAColor(2).
                    var newLiveSeries = new FastLineRenderableSeries
                    {
                        Stroke = GraphSupport.GetAColor(deviceRenderCollection.RenderableSeriesCollection.Count),
                        StrokeThickness = 1,
                        ResamplingMode = ResamplingMode.MinMax,
                        DataSeries = LiveDataSeries
                    };
                    deviceRenderCollection.RenderableSeriesCollection.Add(newLiveSeries);
                });
            }
            else
            {
                ObjectHelper.ThreadInvoke(() =>
                {
                    // Found by comparing DataSeries to LiveDataSeries, so the line is removed only
                    // while LiveDataSeries still refers to the series that was added.
                    var existingSeries =
                        deviceRenderCollection.RenderableSeriesCollection.FirstOrDefault(series =>
                            series.DataSeries.Equals(LiveDataSeries));

                    if (existingSeries == null)
                        return;
                    deviceRenderCollection.RenderableSeriesCollection.Remove(existingSeries);
                });
            }
        }

        /// <summary>
        /// Reads column dataIndex from each CSV row, skipping rawData[0] as a header, and pairs the
        /// values in order with time. Time should therefore hold one entry per data row. On any
        /// parse error it shows a toast and returns false before DataSource is replaced.
        /// </summary>
        public bool Initialize(string sensorName, string[] rawData, IEnumerable<long> time, int dataIndex)
        {
            SensorLocation = sensorName;
            SensorName = sensorName;

            var data = new List<double>();

            for (var i = 1; i < rawData.Length; i++)
            {
                // Splits on CSVSensorExtractor.CsvSeparators. A row with too few columns raises
                // IndexOutOfRangeException below.
                var columns = rawData[i].Split(CSVSensorExtractor.CsvSeparators);
                double value;
                try
                {
                    // double.Parse uses the current culture's number format.
                    value = double.Parse(columns[dataIndex]);
                    data.Add(value);
                }
                catch (System.OverflowException)
                {
                    // Row numbers count from 1 over rawData, header included, so rawData[2] is
                    // reported as row 3.
                    LogManager.ErrorToast($"Sensor {SensorName}, row {i + 1} was larger than max double");
                    value = double.MaxValue;
                    data.Add(value);
                    return false; // these are fatal errors, halt the process
                }
                catch (System.IndexOutOfRangeException)
                {
                    LogManager.ErrorToast($"Sensor {SensorName}, row {i + 1} was not found");
                    return false; // these are fatal errors, halt the process
                }
                catch (System.FormatException)
                {
                    LogManager.ErrorToast($"Sensor {SensorName}, row {i + 1} failed to parse");
                    return false; // these are fatal errors, halt the process
                }
            }

            var dataSeries = new XyDataSeries<long, double> { AcceptsUnsortedData = true };
            DataSource = dataSeries;
            DataSource.Append(time.ToList(), data);
            // Read through the SensorName getter, so the name of a set Transform is included.
            DataSource.SeriesName = SensorName?.Trim();
            return true;
        }

        // This one assumes both the time and data are in the raw data
        public bool InitializeRawTime(string sensorName, string[] rawData)
        {
            // Unlike Initialize, every row is data with no header skipped, and rows split on
            // commas only. For example, "1500,2.5" gives time 1500 and value 2.5.
            SensorLocation = sensorName;
            SensorName = sensorName;

            var data = new List<double>();
            var time = new List<long>();

            for (var i = 0; i < rawData.Length; i++)
            {
                var columns = rawData[i].Split(',');
                double value;
                try
                {
                    // Both values are parsed before either is added, so time and data stay the
                    // same length. A bad time value lands in the same catch blocks as a bad data
                    // value.
                    var timeValue = long.Parse(columns[0]);
                    value = double.Parse(columns[1]);
                    time.Add(timeValue);
                    data.Add(value);
                }
                catch (System.OverflowException)
                {
                    LogManager.ErrorToast($"Error running transform: '{SensorName}' data in row {i + 1} was larger than max double");
                    value = double.MaxValue;
                    data.Add(value);
                    return false; // these are fatal errors, halt the process
                }
                catch (System.IndexOutOfRangeException)
                {
                    LogManager.ErrorToast($"Error running transform: '{SensorName}' data in row {i + 1} was invalid");
                    return false; // these are fatal errors, halt the process
                }
                catch (System.FormatException)
                {
                    LogManager.ErrorToast($"Error running transform: ' {SensorName} ' data in data in row {i + 1} failed to parse");
                    return false; // these are fatal errors, halt the process
                }
            }

            var dataSeries = new XyDataSeries<long, double> { AcceptsUnsortedData = true };
            DataSource = dataSeries;
            DataSource.Append(time, data);
            DataSource.SeriesName = SensorName?.Trim();
            return true;
        }

        /// <summary>
        /// Does no parsing and returns no result; time and data are appended as given.
        /// </summary>
        public void InitializeFromArray(string sensorName, List<long> time, List<double> data)
        {
            SensorLocation = sensorName;
            SensorName = sensorName;

            var dataSeries = new XyDataSeries<long, double> { AcceptsUnsortedData = true };
            DataSource = dataSeries;
            DataSource.Append(time, data);
            DataSource.SeriesName = SensorName?.Trim();
        }

        public XyDataSeries<long, double> DataSource { get; set; }

        public XyDataSeries<long, double> LiveDataSeries { get; set; }

        public string SensorLocation { get; set; } = "";

        public Transform Transform
        {
            get => transform;
            set
            {
                transform = value;
                OnPropertyChanged(nameof(SensorName));
            }
        }

        private Transform transform;

        public string SensorName
        {
            // With Transform named Smooth and sensorName Accel, this reads "Smooth (Accel)". That
            // is why the Transform setter raises SensorName.
            get => Transform != null ? Transform.Name + " (" + sensorName + ")" : sensorName;
            set
            {
                sensorName = value;
                OnPropertyChanged(nameof(SensorName));
            }
        }

        private string sensorName;

        public Color SensorColor { get; set; }

        /// <summary>
        /// Prefers DataSource, falls back to LiveDataSeries, and returns an empty array when
        /// neither exists. Each read copies the Y values into a new array.
        /// </summary>
        public double[] SensorDoubleData
        {
            get
            {
                if (DataSource == null && LiveDataSeries == null)
                    return new double[0];

                if (DataSource == null)
                    return LiveDataSeries.YValues.ToArray();

                return DataSource.YValues.ToArray();
            }
        }

        /// <summary>
        /// Unlike the other overloads, this takes the location and the name separately and sets
        /// SensorColor from colorIndex through GraphSupport.GetAColor.
        /// </summary>
        public void Initialize(string locationString, string sensorName, IEnumerable<double> rawData, IEnumerable<long> time, int colorIndex)
        {
            SensorLocation = locationString;
            SensorName = sensorName;
            SensorColor = GraphSupport.GetAColor(colorIndex);
            
            var dataSeries = new XyDataSeries<long, double> {AcceptsUnsortedData = true};
            DataSource = dataSeries;
            DataSource.Append(time.ToList(), rawData.ToList());
            DataSource.SeriesName = SensorName?.Trim();
        }
    }
}
