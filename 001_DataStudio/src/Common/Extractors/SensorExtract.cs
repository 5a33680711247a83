using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.Graphing;
using DataStudio.Properties;
using DataStudio.Support;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WavValidator;

namespace DataStudio.Common.Extractors
{
    /// <summary>
    /// Handles Extracting Sensors out of DataStudio files.
    /// </summary>
    public sealed class SensorExtract : ISensorExtractor, IDisposable
    {
        /// <summary>
        /// List of all Sensors to be graphed.
        /// </summary>
        private SensorData sensorData;

        /// <summary>
        /// This is the sample rate from the csv or wav data.
        /// </summary>
        private int sampleRate;

        /// <summary>
        /// This is the sample rate calculated from the timestamps.
        /// </summary>
        public double calculatedSampleRate;

        /// <summary>
        /// The current trim start value that is being rendered on the screen
        /// </summary>
        private int firstExtractedTimeValue;

        /// <summary>
        /// THe current trim end value that is being rendered on the screen
        /// </summary>
        private int lastExtractedTimeValue;

        /// <summary>
        /// Absolute time data, device clock time
        /// </summary>
        private long[] timeData = new long[0];

        #region Constructors
        /// <summary>
        /// Starts with an empty, uninitialized SensorData so the Initialized and Sensors members
        /// are usable before any extraction.
        /// </summary>
        public SensorExtract()
        {
            sensorData = new SensorData();
        }
        #endregion

        public bool Initialized => sensorData != null && sensorData.Initialized;


        public int SampleRate
        {
            get => sampleRate;
            // Setting either sample rate refreshes the graph and media models. Setting zero in
            // Dispose does the same.
            set
            {
                sampleRate = value;
                GraphSupport.Model.RefreshSampleRates();
                MainWindowSupport.Model.MediaDataModel.Refresh();
            }
        }

        public double CalculatedSampleRate
        {
            get => calculatedSampleRate;
            set
            {
                calculatedSampleRate = value;
                GraphSupport.Model.RefreshSampleRates();
                MainWindowSupport.Model.MediaDataModel.Refresh();
            }
        }

        /// <summary>
        /// Absolute time data from the device clock.
        /// </summary>
        public long[] TimeData 
        { 
            get => timeData; 
            set 
            { 
                timeData = value;
                // The trim range is reset to 0..0 when there is no time data. Otherwise it is
                // narrowed from long to int, which truncates values outside the int range.
                if (TimeData == null || TimeData.Count() == 0)
                {
                    firstExtractedTimeValue = 0;
                    lastExtractedTimeValue = 0;
                    return;
                }
                firstExtractedTimeValue = (int)TimeData.First();
                lastExtractedTimeValue = (int)TimeData.Last();
            } 
        }

        /// <summary>
        /// The timestamp that will be used when you extract from the file.
        /// </summary>
        public int FirstExtractedTimeValue => firstExtractedTimeValue;

        /// <summary>
        /// The timestamp that will be used when you extract from the file.
        /// </summary>
        public int LastExtractedTimeValue => lastExtractedTimeValue;

        public int GetTotalExtractedTimeDuration()
        {
            // Inclusive span. For example, a first value of 0 and a last value of 99 give 100.
            return LastExtractedTimeValue - FirstExtractedTimeValue + 1;
        }

        /// <summary>
        /// The saved start trim value when the user saved the project with a trim. This is the trim that will be used when our table import operations are applied
        /// </summary>
        public double SavedTrimSensorStart { get; set; }

        /// <summary>
        /// The saved end trim value when the user saved the project with a trim. This is the trim that will be used when our table import operations are applied
        /// </summary>
        public double SavedTrimSensorEnd { get; set; }

        /// <summary>
        /// Read Sensor Names
        /// </summary>
        public List<string> SensorNames =>
            sensorData.Sensors.Select(sensor => sensor.SensorName).ToList();

        /// <summary>
        /// Returns list of Sensors to be graphed.
        /// </summary>
        public List<Sensor> Sensors => sensorData?.Sensors;

        /// <summary>
        /// Read DataStudio Capture File and extract all sensors.
        /// </summary>
        /// <returns>
        /// No Data = False 
        /// Data = True
        /// </returns>
        public bool ExtractFromFile(string filePath)
        {
            // Replaced up front, so a file whose name matches neither pattern leaves this
            // extractor uninitialized and returns false.
            sensorData = new SensorData();

            if (ProjectExplorerSupport.CsvSuffixRegex.IsMatch(filePath))
            {
                List<string> lines = CSVSensorExtractor.ReadFile(filePath);
                ProjectExplorerSupport.LogElapsedTime("read_csv_data", "Read CSV Data");

                sensorData = CSVSensorExtractor.ExtractFromLines(lines, useTimeData: true);
            }
            else if (ProjectExplorerSupport.AudioSuffixRegex.IsMatch(filePath))
            {
                try
                {
                    var results = ValidateAudioData(filePath, extractData: true, useTimeData: true);
                    if (results == null)
                    {
                        LogManager.ErrorToast("Could not load audio data from file. See event log for details");
                    }
                    else
                    {
                        SampleRate = results.SampleRate;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.ErrorToast("Could not load audio data from file. See event log for details");
                    LogManager.Error(ex.Message);
                }
                ProjectExplorerSupport.LogElapsedTime("load_audio_sensor_data", "Load Audio Sensor Data");
            }

            // Mandatory garbage collect to clean up described DataStudio's and segments.
            GC.Collect(2, GCCollectionMode.Forced);

            return sensorData != null && sensorData.Initialized;
        }

        public void Dispose()
        {
            // Best practice to dispose of our sensors and replace the list with a new empty list.
            SampleRate = 0;
            CalculatedSampleRate = 0;
            SavedTrimSensorStart = 0;
            SavedTrimSensorEnd = 0;
            TimeData = new long[0];
            if (Sensors != null)
            {
                Sensors.Clear();
            }
            // After this, Initialized is false and Sensors is null.
            sensorData = null;
        }

        /// <summary>
        /// Decodes every channel of the audio file as 16-bit data. Channels beyond the first are
        /// read only when there is no project schema or it has more than one entry, and they are
        /// capped at the schema size when the schema is smaller. With extractData the result
        /// replaces this extractor's sensors. Returns null on any failure.
        /// </summary>
        public AudioResult ValidateAudioData(string audioFilePath, bool extractData, bool useTimeData)
        {
            var currentFile = Path.GetFileName(audioFilePath);
            // Create a temporary file we can retrieve data from
            var tempFile = new DisposableTempFile();
            try
            {
                // Use NAudio to extract the wav with valid headers.
                var reader = new MediaFoundationReader(audioFilePath);
                WaveFileWriter.CreateWaveFile(tempFile.FilePath, reader);
                reader.Dispose();
            }
            catch (Exception e)
            {
                LogManager.Error("Error extracting audio from file '" + currentFile + "'");
                LogManager.Error(e.Message);
                return null;
            }

            var result = new AudioResult { AudioData = new List<AudioData>() };
            var sensorList = new List<Sensor>();
            try
            {
                // The decoder reads the temporary WAV written above, which has normalised
                // headers, not the original file path.
                using (var stream = new StreamReader(tempFile.FilePath))
                {
                    var reader = new WavReader();
                    var data = reader.Decode(stream.BaseStream);
                    // This reads channel 0 before the error message is checked, so a decode error
                    // that leaves no channel data can end up in the general catch instead.
                    result.NumberSamples = data.ChannelData(0).Length;

                    if (!string.IsNullOrEmpty(data.ErrorMessage))
                    {
                        LogManager.Error("Could not open '" + currentFile + "'");
                        LogManager.Error(data.ErrorMessage ?? "");
                        return null;
                    }

                    result.SampleRate = (int)data.SamplesPerSecond;

                    var schema = ProjectExplorerSupport.Model.CurrentProject?.CaptureSampleSchema;
                    var schemaSize = schema?.Count ?? 0;

                    if (data.Channels > 0)
                    {
                        if (data.BitsPerSample != 16)
                        {
                            LogManager.Error("The data in the WAV file '" + currentFile + "' is not 16 bit. Only 16 bit audio data is supported.");
                            return null;
                        }

                        var sdata = GetAudioData(data, 0);

                        if (extractData)
                        {
                            var sensor = new Sensor();
                            sensor.Initialize("Audio", sdata.Header, sdata.SensorData, sdata.Time, 0);
                            if (useTimeData)
                            {
                                // Each channel overwrites TimeData. Every channel has the same
                                // length, so the last one leaves the same index sequence.
                                TimeData = sdata.Time;
                            }
                            sensorList.Add(sensor);
                            result.AudioData.Add(sdata);
                        }

                        if (data.Channels > 1 && (schema == null || schemaSize > 1))
                        {
                            var channels = data.Channels;
                            if (schemaSize > 0 && schemaSize < data.Channels)
                            {
                                channels = (ushort)schemaSize;
                            }

                            for (int n = 1; n < channels; n++)
                            {
                                var sdataN = GetAudioData(data, n);
                                if (extractData)
                                {
                                    var sensor = new Sensor();
                                    sensor.Initialize("Audio", sdataN.Header, sdataN.SensorData, sdataN.Time, n);
                                    if (useTimeData)
                                    {
                                        TimeData = sdataN.Time;
                                    }
                                    sensorList.Add(sensor);
                                    result.AudioData.Add(sdataN);
                                }
                            }
                        }
                    }
                    else
                    {
                        LogManager.Error("No audio channels found in file '" + currentFile + "'");
                        return null;
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                LogManager.Error("Out of memory exception opening '" + currentFile + "'");
                return null;
            }
            catch (Exception e)
            {
                LogManager.Error("Could not open '" + currentFile + "'");
                LogManager.Error(e.Message);
                return null;
            }

            // Mandatory garbage collect to clean up described DataStudio's and segments.
            GC.Collect(2, GCCollectionMode.Forced);

            // Dispose of temp file
            tempFile.Dispose();

            if (extractData)
            {
                sensorData = new SensorData { Initialized = true, Sensors = sensorList };
                LogManager.Success("File '" + currentFile + "' audio data loaded");
            }
            return result;
        }

        /// <summary>
        /// Time is just the sample index, 0 to length minus 1, so time is measured in samples, not
        /// seconds.
        /// </summary>
        private AudioData GetAudioData(WaveAudio data, int channelNum)
        {
            var sensor = string.Format("{0}_{1}",
                DataStudio.Properties.Resources.ColumnChannel, channelNum);
            var channelData = new long[2];
            var vals = data.ChannelData(channelNum);
            channelData[0] = vals.Length;
            channelData[1] = channelNum;

            var ret = new AudioData
            {
                Header = sensor,
                SensorData = new double[channelData[0]],
                Time = new long[channelData[0]]
            };

            for (int i = 0; i < channelData[0]; i++)
            {
                ret.Time[i] = i;
                ret.SensorData[i] = vals[i];
            }

            return ret;
        }
    }
}
