/*
 * Wraps one sensor's live stream. Each constructor builds a display Sensor with its own
 * XyDataSeries, marks it selected and registers it in the shared RemoteDeviceSensors list.
 * Incoming samples always go to the display series. While the shared model is recording, they are
 * also stored in LiveDataBuffer. Buffer keys are sample positions relative to
 * RecordingStartSample. Dispose clears the series, unregisters the sensor and empties the buffer,
 * while ClearRecordedData empties only the buffer.
 */
using System.Collections.Generic;
using System.Linq;
using DataStudio.Common.Utilities;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using SciChart.Charting.Model.DataSeries;

namespace DataStudio.Models.Capture
{
    public class LiveSensorDefinition : System.IDisposable
    {
        /// <summary>
        /// Serializes single-sample appends against Dispose.
        /// </summary>
        private readonly object lockObj = new object();
        public string SensorName { get; private set; }
        /// <summary>
        /// Keys are offsets from RecordingStartSample, kept in ascending order by SortedList; a key
        /// appears at most once, and the first value stored for it wins.
        /// </summary>
        public SortedList<long, double> LiveDataBuffer { get; }
        public Sensor DisplaySensor { get; }
        
        /// <summary>
        /// fifoCapacity caps only the display series, which then keeps just the newest points;
        /// LiveDataBuffer is not bounded by it.
        /// </summary>
        public LiveSensorDefinition(string name, string deviceName, int fifoCapacity)
        {
            SensorName = name;
            LiveDataBuffer = new SortedList<long, double>();
            
            // AcceptsUnsortedData lets the series take X values that are not in ascending order.
            DisplaySensor = new Sensor()
            {
                SensorName = name,
                SensorLocation = deviceName,
                LiveDataSeries = new XyDataSeries<long, double>() {AcceptsUnsortedData = true, FifoCapacity = fifoCapacity}
            };
            
            DisplaySensor.IsSensorSelected = true;
            
            ObjectHelper.ThreadInvoke(() => { CaptureDataSupport.Model.RemoteDeviceSensors.Add(DisplaySensor); });
        }

        /// <summary>
        /// With no FIFO capacity, the display series keeps every point appended until it is
        /// cleared.
        /// </summary>
        public LiveSensorDefinition(string name, string deviceName) 
        {
            SensorName = name;
            LiveDataBuffer = new SortedList<long, double>();
            
            DisplaySensor = new Sensor()
            {
                SensorName = name,
                SensorLocation = deviceName,
                LiveDataSeries = new XyDataSeries<long, double>() { AcceptsUnsortedData = true }
            };
            
            DisplaySensor.IsSensorSelected = true;
            
            ObjectHelper.ThreadInvoke(() => { CaptureDataSupport.Model.RemoteDeviceSensors.Add(DisplaySensor); });
        }

        internal void AppendLiveData(double samplePoint, long timeOrSequence)
        {
            lock (lockObj)
            {
                // The display series gets every sample, recording or not.
                DisplaySensor.LiveDataSeries.Append(timeOrSequence, samplePoint);
                
                if (!CaptureDataSupport.Model.IsRecording) return;
                
                // Example: RecordingStartSample 1000 and timeOrSequence 1005 give key 5; a second
                // sample with key 5 is logged and dropped.
                if (LiveDataBuffer.ContainsKey(timeOrSequence - CaptureDataSupport.Model.RecordingStartSample))
                {
                    LogManager.Warn($"Same key already present: {timeOrSequence - CaptureDataSupport.Model.RecordingStartSample} ts: {timeOrSequence}");
                    return;
                }
                
                LiveDataBuffer.Add(timeOrSequence - CaptureDataSupport.Model.RecordingStartSample, samplePoint);
            }
        }

        /// <summary>
        /// Sample i of the batch gets sequence startSequence + i, so a start of 40 with three
        /// samples gives 40, 41, 42; the shorts are widened to double.
        /// </summary>
        internal void AppendLiveData(List<short> samplePoints, long startSequence)
        {
            var sequences = Enumerable.Range(0, samplePoints.Count);
            var seq = new List<long>();

            foreach (var s in sequences)
            {
                seq.Add(startSequence + s);
            }
            
            var dPoint = new List<double>();
            samplePoints.ForEach(s => dPoint.Add(s));
            DisplaySensor.LiveDataSeries.Append(seq, dPoint);
            
            if (!CaptureDataSupport.Model.IsRecording) return;
            
            // SortedList.Add throws ArgumentException on an existing key; the exception is
            // swallowed, so duplicates are skipped and the earlier value is kept.
            foreach (var keyPair in seq)
            {
                var i = seq.IndexOf(keyPair);
                try
                {
                    LiveDataBuffer.Add(keyPair - CaptureDataSupport.Model.RecordingStartSample, dPoint[i]);
                }
                catch (System.ArgumentException)
                {
                }
            }
        }
        
        public void Dispose()
        {
            lock (lockObj)
            {
                DisplaySensor.LiveDataSeries.Clear(false);
                CaptureDataSupport.Model.RemoteDeviceSensors.Remove(DisplaySensor);
                LiveDataBuffer.Clear();
            }
        }

        /// <summary>
        /// The display series and the sensor's registration are left in place.
        /// </summary>
        public void ClearRecordedData()
        {
            LiveDataBuffer.Clear();
        }
    }
}
