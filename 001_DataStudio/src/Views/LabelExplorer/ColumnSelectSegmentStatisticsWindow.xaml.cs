/*
 * Builds the sensor column list for choosing which sensors feed the segment statistics summary.
 * Sensors already in the summary are pre-checked or, when the summary is empty, those plotted as
 * series in the live graphs. On Done the checked names are resolved to Sensor objects from the
 * compare-files model when its window is open, otherwise from the remote device sensors. The
 * statistics are then loaded, and the summary window is opened or refreshed. Closing this window
 * makes the compare window visible again whenever it is open.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DataStudio.Views.LabelExplorer
{
    public partial class ColumnSelectSegmentStatisticsWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        public ColumnSelectSegmentStatisticsWindow(List<Sensor> sensors)
        {
            var statisticsSummarySensors = new List<string>();

            // An existing summary takes priority: its column names decide the pre-checked sensors,
            // and the live graphs are consulted only when the summary has no entries.
            if (SegmentStatisticsSupport.Model.SensorStatisticSummaryList.Count > 0)
            {
                foreach (var sensorStatisticSummary in SegmentStatisticsSupport.Model.SensorStatisticSummaryList)
                {
                    statisticsSummarySensors.Add(sensorStatisticSummary.ColumnName);
                }
            } 
            else
            {
                var viewModels = GraphSupport.Model.LiveGraphViewModels;

                foreach (var viewModel in viewModels)
                {
                    foreach (SciChart.Charting.Visuals.RenderableSeries.IRenderableSeries renderableSeries in viewModel.RenderableSeriesCollection)
                    {
                        // Names come from every renderable series of every live graph view model,
                        // so any sensor currently drawn is pre-checked.
                        statisticsSummarySensors.Add(renderableSeries.DataSeries.SeriesName);
                    }
                }
            }

            var columns = new List<SensorColumn>();
            foreach (var sensor in sensors)
            {
                var isSelected = false;

                // Matching is by exact string: a sensor is checked only if its SensorName equals a
                // collected summary column or series name.
                if (statisticsSummarySensors.Contains(sensor.SensorName))
                {
                    isSelected = true;
                }
                   
                SensorColumn column = new SensorColumn()
                {
                    Text = sensor.SensorName,
                    IsSelected = isSelected,
                    SensorColor = SolidColorBrushHelper.Load(sensor.SensorColor),
                    TrackType = TrackType.Null
                };
                columns.Add(column);
            }

            // The columns are stored on the shared ColumnSelectSupport model before
            // InitializeComponent, and Done reads the selection back from that same list.
            ColumnSelectSupport.Model.AvailableColumns = columns;
            
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            var selectedColumns = ColumnSelectSupport.Model.AvailableColumns.Where(c => c.IsSelected).Select(s => s.Text).ToList();

            if (selectedColumns.Count() == 0)
            {
                LogManager.ErrorToast("No columns selected");
                return;
            }

            var sensors = new List<Sensor>();

            // The sensor source follows which window is open; each name is looked up by SensorName
            // equality and the first match is taken.
            if (CompareFilesSupport.Model.IsWindowOpen)
            {
                foreach (var column in selectedColumns)
                {
                    Sensor sensor = CompareFilesSupport.Model.Sensors.FirstOrDefault(r => r.SensorName.Equals(column));
                    sensors.Add(sensor);
                }
            }
            else
            {
                foreach (var column in selectedColumns)
                {
                    Sensor sensor = GraphSupport.Model.RemoteDeviceSensors.FirstOrDefault(r => r.SensorName.Equals(column));
                    sensors.Add(sensor);
                }
            }

            SegmentStatisticsSupport.LoadSensorData(sensors);

            // If the summary window is not open yet it is opened; otherwise the open summary is
            // recomputed with the newly loaded sensor data.
            if (!SegmentStatisticsSupport.Model.IsSummaryWindowOpen)
            {
                SegmentStatisticsSupport.LoadWindow();
            } 
            else
            {
                SegmentStatisticsSupport.UpdateSegmentStatistics();
            }
            
            this.Close();

        }

        private void ChildWindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // reopen compare window
            if (CompareFilesSupport.Model.IsWindowOpen)
            {
                CompareFilesSupport.Model.Window.Visibility = Visibility.Visible;
            }
        }
    }
}
