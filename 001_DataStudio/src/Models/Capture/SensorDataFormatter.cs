/*
 * Sits between a CaptureDevice and the charts. It registers one LiveSensorDefinition per sensor
 * under the key "DeviceName_sensor" and makes sure the shared model has a CaptureGraphModel named
 * after the device. AddSensorDataToBuckets routes each incoming batch to the matching definitions,
 * advances SequenceNum, and extends or ends an active live label. GetRecordedData returns only
 * samples at or past LastRecordedSequenceNum and then moves that mark, so successive calls yield
 * successive new portions. ClearBuffers resets buffers and counters for a new recording.
 * ClearBuffers, AddSensorDataToBuckets and GetRecordedData serialize on LiveDataLock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Support;
using SciChart.Charting.Visuals.RenderableSeries;

namespace DataStudio.Models.Capture
{
    public class SensorDataFormatter
    {
        /// <summary>
        /// DeviceName is read on every call to build keys and the graph name, so a rename after
        /// AddSensors makes lookups miss the earlier keys.
        /// </summary>
        public readonly CaptureDevice BaseCaptureDevice;
        public int SequenceNum { get; set; }
        public int LastRecordedSequenceNum { get; set; }
        public int FirstRecordedSequenceNum { get; set; }
        /// <summary>
        /// LastRecordedSequenceNum is one past the last key returned, so returning keys 10 through
        /// 59 gives 60 - 10 = 50.
        /// </summary>
        public int TotalRecordedSequences => LastRecordedSequenceNum - FirstRecordedSequenceNum;
        /// <summary>
        /// Keeps FirstRecordedSequenceNum from being overwritten after the first recorded sample,
        /// until ClearBuffers resets it.
        /// </summary>
        private bool firstSequenceNumberRecorded = false;

        public Dictionary<string, LiveSensorDefinition> LiveSensorDefinitions { get; private set; }
        public object LiveDataLock = new object();
        
        /// <summary>
        /// An object to format device business-logic incoming data into SciChart digestible format and types. 
        /// A layer of abstraction in between the capture device and the graphing mechanism.
        /// </summary>
        /// <param name="device">The capture device whose data is formatted.</param>
        public SensorDataFormatter(CaptureDevice device)
        {
            LiveSensorDefinitions = new Dictionary<string, LiveSensorDefinition>();
            BaseCaptureDevice = device;
        }

        public void AddSensors(List<string> sensorNames)
        {
            CheckGraphs();
            foreach (var s in sensorNames)
            {
                // Dictionary.Add throws ArgumentException if a sensor with the same name was
                // already added for this device name.
                LiveSensorDefinitions.Add($"{BaseCaptureDevice.DeviceName}_{s}", new LiveSensorDefinition(s, BaseCaptureDevice.DeviceName));
            }
        }
        
        public void AddSensors(List<string> sensorNames, int fifoCap)
        {
            CheckGraphs();
            foreach (var s in sensorNames)
            {
                // Same as the overload above, but each display series is capped at fifoCap points.
                LiveSensorDefinitions.Add($"{BaseCaptureDevice.DeviceName}_{s}", new LiveSensorDefinition(s, BaseCaptureDevice.DeviceName, fifoCap));
            }
        }

        private void CheckGraphs()
        {
            // A null DeviceName is treated as the empty string, both when searching and when
            // naming a new graph, so the two always match.
            if (!CaptureDataSupport.Model.CaptureGraphModels.Any(model => model.LiveGraphName.Equals(BaseCaptureDevice.DeviceName ?? "")))
            {
                CaptureDataSupport.Model.CaptureGraphModels.Add(new CaptureGraphModel
                {
                    LiveGraphName = BaseCaptureDevice.DeviceName ?? "",
                    RenderableSeriesCollection = new System.Collections.ObjectModel.ObservableCollection<IRenderableSeries>()
                });
            }
        }

        /// <summary>
        /// The first registered definition's buffer is the reference for the label. Nothing happens
        /// with no sensors or with nothing recorded yet. Otherwise an already started live event is
        /// stopped, and if none is started a new one begins.
        /// </summary>
        public void AddMarkerSegment(TimeMarkerLabelValue timeMarkerLabelValue)
        {
            if (LiveSensorDefinitions.Count <= 0) return;
            var thisLiveDef = LiveSensorDefinitions.First().Value;
            if (thisLiveDef.LiveDataBuffer.Keys.Count <= 0) return;
            if (CaptureDataSupport.Model.StartedLiveEvent != null)
            {
                CaptureDataSupport.StopLiveLabelEvent(timeMarkerLabelValue, thisLiveDef);
            }
            else
            {
                CaptureDataSupport.StartLiveLabel(timeMarkerLabelValue, thisLiveDef);
            }
        }

        public void ClearBuffers()
        {
            lock (LiveDataLock)
            {
                foreach (var liveSensorDefinitionPair in LiveSensorDefinitions) liveSensorDefinitionPair.Value.ClearRecordedData();
                
                // Resetting RecordingStartSample to 0 makes later buffer keys equal the raw
                // sequence numbers until a new start sample is set.
                CaptureDataSupport.Model.FirstRecordedSampleTimeStamp = null;
                CaptureDataSupport.Model.LastRecordedSampleTimeStamp = null;
                CaptureDataSupport.Model.RecordingStartSample = 0;
                SequenceNum = 0;
                LastRecordedSequenceNum = 0;
                FirstRecordedSequenceNum = 0;
                
                // Lets the next GetRecordedData set FirstRecordedSequenceNum again.
                firstSequenceNumberRecorded = false;
            }
        }
        
        public async Task AddSensorDataToBuckets(Dictionary<string, object> incomingData)
        {
            // Work runs on the thread pool; the lock inside keeps concurrent batches and reads
            // from interleaving.
            await Task.Run(() =>
            {
                lock (LiveDataLock)
                {
                    // Scalar samples in a batch all share the current SequenceNum and advance it
                    // by 1. With lists, the first list's length sets the step. For example, two
                    // channels of 20 samples each at SequenceNum 100 both fill 100 to 119, and
                    // SequenceNum becomes 120.
                    int dataCountIncrement = 1;
                    bool foundFirstListInstance = false;
                    foreach (var d in incomingData.Keys)
                    {
                        // Entries with no matching definition raise KeyNotFoundException and are
                        // skipped; sample types other than short, int or List<short> are ignored.
                        try
                        {
                            object sample = incomingData[d];
                            if (sample is short s)
                            {
                                LiveSensorDefinitions[$"{BaseCaptureDevice.DeviceName}_{d}"].AppendLiveData(s, SequenceNum);
                            }
                            else if (sample is int i)
                            {
                                // The int widens implicitly to the double the method takes.
                                LiveSensorDefinitions[$"{BaseCaptureDevice.DeviceName}_{d}"].AppendLiveData(i, SequenceNum);
                            }
                            else if (sample is List<short> list)
                            {
                                LiveSensorDefinitions[$"{BaseCaptureDevice.DeviceName}_{d}"].AppendLiveData(list, SequenceNum);
                                if (foundFirstListInstance) continue;
                                dataCountIncrement = list.Count;
                                foundFirstListInstance = true;
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                        }
                    }

                    SequenceNum += dataCountIncrement;

                    var labelEvent = CaptureDataSupport.Model.StartedLiveEvent;
                    if (labelEvent != null)
                    {
                        // The label end grows by the samples in this batch on every batch.
                        labelEvent.GraphSampleEnd += dataCountIncrement; 
                        if (CaptureDataSupport.Model.IsMaxLiveLabelLengthEnabled)
                        {
                            var maxLength = CaptureDataSupport.Model.MaxLiveLabelLength;
                            // With GraphSampleStart 500 and a maximum of 100, the label stops once
                            // SequenceNum reaches 599. The check runs only after each batch, so
                            // 20-sample batches stop it at 600.
                            if (SequenceNum >= labelEvent.GraphSampleStart + maxLength - 1)
                            {
                                CaptureDataSupport.StopMaxLiveLabelEvent(CaptureDataSupport.Model.StartedTimeMarkerLabelValue);
                            }
                        }
                    }
                }
            });
        }

        public Dictionary<string, SortedList<long, double>> GetRecordedData()
        {
            lock (LiveDataLock)
            {
                // Each buffer is copied before filtering, so the loop below works on a snapshot.
                var recordedData = LiveSensorDefinitions.ToDictionary(liveSensorDefinition => liveSensorDefinition.Key, liveSensorDefinition => new SortedList<long, double>(liveSensorDefinition.Value.LiveDataBuffer));
                
                // Every non-NaN key taken overwrites lastSeqNum, so it ends at the highest new key
                // of the last sensor that had any, and the mark becomes that key plus one.
                var lastSeqNum = LastRecordedSequenceNum - 1;
                var returnData = new Dictionary<string, SortedList<long, double>>();
                foreach (var sortedList in recordedData)
                {
                    // Keys are cast to int for the comparison with the int mark.
                    var seqsBiggerThanLast = sortedList.Value.Where(sv => (int) sv.Key >= LastRecordedSequenceNum);
                    var thisSortedList = new SortedList<long, double>();
                    foreach (var kp in seqsBiggerThanLast)
                    {
                        // NaN samples are left out and move neither the first nor the last mark.
                        if(double.IsNaN(kp.Value)) continue;
                        thisSortedList.Add(kp.Key, kp.Value);
                        lastSeqNum = (int) kp.Key;
                        if (firstSequenceNumberRecorded) continue;
                        // The first new non-NaN key of the first sensor enumerated becomes the
                        // recording's first sequence number.
                        FirstRecordedSequenceNum = (int) kp.Key;
                        firstSequenceNumberRecorded = true;
                    }
                    returnData.Add(sortedList.Key, thisSortedList);
                }

                // If nothing new was found, the mark stays where it was.
                LastRecordedSequenceNum = lastSeqNum+1;
                return returnData;
            }
        }
    }
}
