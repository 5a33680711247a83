/*
 * Computes per-sensor statistics for the samples of the selected segment and shows them in the
 * segment statistics window. LoadSensorData copies each sensor's Y values into
 * Model.SensorStatisticSummaryList under sensorDataLock. UpdateSegmentStatistics then runs
 * RunCalculation on a background thread, or queues the segment while a calculation is still
 * running. Two dispatcher timers drive the UI: one shows the loading message only when a
 * calculation lasts longer than 700 ms, and the other re-sorts the summary list 200 ms after new
 * values are written.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.Common;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Views.LabelExplorer;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ToastNotifications.Position;

namespace DataStudio.Support
{
    public static class SegmentStatisticsSupport
    {
        public static readonly SegmentStatisticsModel Model = new SegmentStatisticsModel();
        /// <summary>
        /// Holds at most one pending segment, and a newer request overwrites an older one that has
        /// not started, so only the latest request is calculated next.
        /// </summary>
        private static SegmentModel queuedModel = null;
        /// <summary>
        /// The thread counts as busy until its ThreadState is Stopped; queued segments are
        /// processed on this same thread, so it stays alive until the queue is empty.
        /// </summary>
        private static Thread threadRunCalculations;
        /// <summary>
        /// Guards SensorStatisticSummaryList between LoadSensorData and the snapshot taken in
        /// RunCalculation.
        /// </summary>
        private static readonly object sensorDataLock = new object();
        /// <summary>
        /// The delay constants are compile-time constants, so they can be used here although they
        /// are declared below. Both timers bind to the dispatcher of the thread that first touches
        /// this class.
        /// </summary>
        private static DispatcherTimer ShowLoadingMessageTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(LOADING_MESSAGE_DELAY_TIME_MILLISECONDS), DispatcherPriority.Background, new EventHandler(ShowLoadingMessageEvent), Dispatcher.CurrentDispatcher);
        private static DispatcherTimer SortColumnsTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(SORT_DELAY_TIME_MILLISECONDS), DispatcherPriority.Background, new EventHandler(SortColumnsEvent), Dispatcher.CurrentDispatcher);

        private const int LOADING_MESSAGE_DELAY_TIME_MILLISECONDS = 700;
        private const int SORT_DELAY_TIME_MILLISECONDS = 200;

        private static void SortColumnsEvent(object source, EventArgs e)
        {
            ListView listView = Model.SummaryWindow?.ListViewSegmentSummary;

            if (listView == null)
            {
                return;
            }

            // The current sort descriptions are copied first, because the collection is cleared
            // next.
            List<SortDescription> sortDescriptions = listView.Items.SortDescriptions.ToList();

            //easiest way to resort, you can't move one sort description at a time.
            listView.Items.SortDescriptions.Clear();

            foreach (SortDescription sortDescription in sortDescriptions)
            {
                listView.Items.SortDescriptions.Add(sortDescription);
            }

            // Stopping here makes the timer fire once for each Start.
            SortColumnsTimer.Stop();
        }

        private static void ShowLoadingMessageEvent(object source, EventArgs e)
        {
            // Each tick while the calculation thread is alive raises the loading flag; once the
            // thread has stopped, the timer stops itself.
            if (threadRunCalculations != null && threadRunCalculations.ThreadState != ThreadState.Stopped)
            {
                Model.IsRunningCalculation = true;
            }
            else
            {
                ShowLoadingMessageTimer.Stop();
            }
        }

        public static void RunCalculation(SegmentModel segmentModel)
        {
            ShowLoadingMessageTimer.Start();

            List<SensorStatisticSummary> sensorStatisticSummaries;

            lock (sensorDataLock)
            {
                // A snapshot of the list is looped over, so LoadSensorData can replace the list
                // contents meanwhile; the summary objects themselves are shared and updated in
                // place.
                sensorStatisticSummaries = Model.SensorStatisticSummaryList.ToList();
            }

            foreach (SensorStatisticSummary sensorStatisticSummary in sensorStatisticSummaries)
            {
                // Takes Length samples from StartSample and sorts them ascending, which the median
                // and percentile lookups rely on.
                double[] yValuesSubset = sensorStatisticSummary.YValues.GetRange(segmentModel.StartSample, segmentModel.Length).OrderBy(t => t).ToArray();

                double min = yValuesSubset.Min();
                double max = yValuesSubset.Max();
                double average = yValuesSubset.Average();

                double median;

                int totalCount = yValuesSubset.Count();
                int halfCount = totalCount / 2;
                bool isEvenAmount = totalCount % 2 == 0;

                // For example, sorted values 1, 2, 3, 4 give halfCount 2, so the median averages
                // indexes 1 and 2, (2 + 3) / 2 = 2.5; for 1, 2, 3 it is index 1, the value 2.
                if (isEvenAmount)
                {
                    //Take the two middle values, add them together, then divide by 2. Then get that median value
                    
                    double below = yValuesSubset[halfCount - 1];
                    double upper = yValuesSubset[halfCount];

                    List<double> medianValues = new List<double>() { below, upper };

                    median = medianValues.Average();
                }
                else
                {
                    //odd, just get the middle
                    median = yValuesSubset[halfCount];
                }

                double? percentile25 = null;
                double? percentile75 = null;

                // Fewer than four samples leave both percentiles null. Math.Round rounds halves to
                // even, so 4 samples give indexes 1 and 3, and 10 samples give 2.5 → 2 and 7.5 →
                // 8.
                if (totalCount >= 4)
                {
                    int index25 = (int)Math.Round(totalCount * 0.25);
                    int index75 = (int)Math.Round(totalCount * 0.75);

                    percentile25 = yValuesSubset[index25];
                    percentile75 = yValuesSubset[index75];
                }

                double sumOfVariances = 0;

                foreach (double yValue in yValuesSubset)
                {
                    var variance = yValue - average;
                    sumOfVariances += variance * variance;
                }

                // This is the population standard deviation, dividing by the count: for 1, 2, 3, 4
                // the squared deviations from 2.5 sum to 5, giving √(5/4) ≈ 1.118.
                double standardDeviation = Math.Sqrt(sumOfVariances / totalCount);

                sensorStatisticSummary.Min = min;
                sensorStatisticSummary.Max = max;
                sensorStatisticSummary.Mean = average;
                sensorStatisticSummary.Median = median;
                sensorStatisticSummary.StandardDeviation = standardDeviation;
                sensorStatisticSummary.Percentile25 = percentile25;
                sensorStatisticSummary.Percentile75 = percentile75;
            }

            // The re-sort runs after a short delay, once the new values are in place.
            SortColumnsTimer.Start();

            if (queuedModel != null)
            {
                //there was another the that the user requested to get calculated, work on that one now.
                SegmentModel temp = queuedModel;

                queuedModel = null;

                // This runs on the same thread, so the thread stays busy and later requests keep
                // queuing until the chain ends.
                RunCalculation(temp);
            }

            Model.IsRunningCalculation = false;
        }

        public static void UpdateSegmentStatistics()
        {
            // While the compare-files window is open its current segment box is used, otherwise
            // the selected session's current segment; both calls force a recalculation.
            if (CompareFilesSupport.Model.IsWindowOpen)
            {
                UpdateSegmentStatistics(CompareFilesSupport.Model.CurrentSegmentBoxModel?.SegmentModel, true);
            }
            else
            {
                UpdateSegmentStatistics(LabelExplorerSupport.Model.SelectedSessionModel.CurrentSegmentModel, true);
            }
        }

        public static void UpdateSegmentStatistics(SegmentModel segmentModel, bool forceUpdate = false)
        {
            if (!Model.IsSummaryWindowOpen)
            {
                return;
            }

            // This is stored before the null check, so a null segment still replaces the model's
            // segment.
            Model.SegmentModel = segmentModel;

            if (segmentModel == null)
            {
                return; //exit early
            }

            // Unless the update is forced, a segment with the same start and end as the last
            // request is skipped.
            if (!forceUpdate && Model.StartSample == segmentModel.StartSample && Model.EndSample == segmentModel.EndSample)
            {
                //we're here, nothing changed
                return;
            }

            Model.StartSample = segmentModel.StartSample;
            Model.EndSample = segmentModel.EndSample;

            // A queued segment is picked up at the end of the running RunCalculation. A new thread
            // is a background thread, so it does not keep the application alive.
            if(threadRunCalculations != null && threadRunCalculations.ThreadState != ThreadState.Stopped)
            {
                //another one is being calculated, wait in turns.
                queuedModel = segmentModel;
            }
            else
            {
                //no threads to run, go ahead and run now
                threadRunCalculations = new Thread(() => RunCalculation(segmentModel)) { IsBackground = true };
                threadRunCalculations.Start();
            }
        }

        public static void LoadSensorData(List<Sensor> sensors)
        {
            lock (sensorDataLock)
            {
                // All summaries are replaced. Each sensor's data source must be a DataSeries<long,
                // double>, and its Y values are copied into a list so that RunCalculation can use
                // GetRange.
                Model.SensorStatisticSummaryList.Clear();

                foreach (Sensor sensor in sensors)
                {
                    SensorStatisticSummary sensorStatisticSummary = new SensorStatisticSummary()
                    { 
                        SensorColor = SolidColorBrushHelper.Load(sensor.SensorColor),
                        ColumnName = sensor.SensorName, 
                        YValues = ((DataSeries<long, double>)sensor.DataSource).YValues.ToList(),
                    };

                    Model.SensorStatisticSummaryList.Add(sensorStatisticSummary);
                }
            }
        }

        public static void LoadWindow()
        {
            SegmentStatisticsWindow segmentStatistics = new SegmentStatisticsWindow();
            segmentStatistics.Owner = MainWindowSupport.LabelModeWindow;
            segmentStatistics.Show();

            //If opening the window causes it to appear off screen, fix that.
            if (segmentStatistics.GetActualPosition().Y < 60)
            {
                // Manual sizing lets the Height set below take effect. The window is placed 60
                // units down and made 120 shorter than its owner, so an owner 900 high gives a
                // height of 780.
                segmentStatistics.SizeToContent = SizeToContent.Manual;
                segmentStatistics.Top = 60;
                segmentStatistics.Height = MainWindowSupport.LabelModeWindow.ActualHeight - 120;
            }
        }
    }
}
