/*
 * Merges sensor CSV captures into one time-sequenced table and turns such a table into graphable
 * sensors. ReadFile loads a file, adding a zero-based row counter as the time column when it is
 * missing. ExtractFromFiles checks each capture's headers against the first usable one, reorders
 * columns in place when only their order differs, and rewrites times so each capture continues the
 * previous one's sequence. ExtractFromLines reads the time column through GetTimeData and makes
 * one Sensor per other column.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.Graphing;
using DataStudio.Properties;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DataStudio.Common.Extractors
{
    public static class CSVSensorExtractor
    {
        /// <summary>
        /// Any of these splits a field, mixed freely within a line; quotes are not recognised, so a
        /// separator inside a value always starts a new field.
        /// </summary>
        public static readonly char[] CsvSeparators = { ',', '\t', ';' };
        public static readonly string ServerTimeColumn = Resources.ServerTimeColumn;

        /// <summary>
        /// Concatenates all captures' data rows under one header line, comma-joined, and records
        /// each capture's SequenceStart and SequenceEnd in the merged sequence.
        /// </summary>
        public static List<string> ExtractFromFiles(List<Capture> captureFiles, CustomDialogController controller, CancellationTokenSource tokenSource)
        {
            List<string> headers = new List<string>();
            long currentTimeBase = 0;
            List<string> lines = new List<string>();

            int controllerIndex = 1;
            int maxControllerValue = captureFiles.Count();
            foreach (Capture capture in captureFiles)
            {
                controller.SetMessage(string.Format("Loading file data... Status {0} of {1}", controllerIndex, maxControllerValue));
                controllerIndex += 1;

                // Checked before each capture is loaded; cancelling discards every row already
                // merged.
                if (tokenSource.IsCancellationRequested)
                {
                    return new List<string>();
                }
                List<string> currentFileLines = new List<string>();

                // Load the file and read it into lines to parse
                if (ProjectExplorerSupport.AudioSuffixRegex.IsMatch(capture.LocalFilePath))
                {
                    // Audio is converted to a GUID-named temporary CSV, read, then deleted.
                    string csvPath = Path.GetTempPath() + Guid.NewGuid().ToString() + Resources.ExtensionCsv;
                    AudioResult result = ProjectExplorerSupport.CreateCSVFileFromAudioFile(capture.LocalFilePath, csvPath);
                    if (result == null)
                    {
                        // A failed conversion ends the merge, keeping the captures already merged.
                        return lines;
                    }
                    currentFileLines = ReadFile(csvPath);
                    File.Delete(csvPath);
                }
                else
                {
                    currentFileLines = ReadFile(capture.LocalFilePath);
                }

                // Unreadable files and files without data rows come back empty and are skipped
                // before they can set the header.
                if (currentFileLines.Count == 0)
                {
                    continue;
                }
                List<string> currentFileHeaders = GetHeaders(currentFileLines);
                // A zero base means no capture has produced time data yet, so this one sets the
                // header and adds the single header line.
                if (currentTimeBase == 0)
                {
                    headers = currentFileHeaders;
                    lines.Add(currentFileLines[0]);
                }
                // This call also reorders currentFileLines in place into the order of headers, so
                // the indices below suit this file.
                if (!AreHeadersEqual(headers, currentFileHeaders, currentFileLines))
                {
                    LogManager.InfoToast(Path.GetFileNameWithoutExtension(capture.LocalFilePath) + " column headers are invalid. Skipping file");
                    continue;
                }

                // build new time
                int timeColumn = headers.IndexOf(Resources.ServerTimeColumn);
                long[] timeData = CSVSensorExtractor.GetTimeData(currentFileLines, timeColumn);
                if (timeData == null)
                {
                    // The header line of a first capture with bad rows is removed so the next
                    // capture starts the output afresh.
                    if (currentTimeBase == 0)
                    {
                        lines.Clear();
                    }
                    continue;
                }
                if (currentTimeBase == 0)
                {
                    currentTimeBase = timeData[0];
                }
                // Seeding one below the first timestamp gives the first row a step of 1.
                long lastTimeValue = timeData[0] - 1;
                capture.SequenceStart = currentTimeBase;
                for (int i = 1; i < currentFileLines.Count; i++)
                {
                    // Data rows are split on the same separators as headers and time data.
                    string[] values = currentFileLines[i].Split(CSVSensorExtractor.CsvSeparators);
                    values[timeColumn] = currentTimeBase.ToString();
                    lines.Add(string.Join(",",  values));

                    long currentTimeValue = timeData[i - 1];
                    long timeDiff = currentTimeValue - lastTimeValue;
                    currentTimeBase += timeDiff;
                    lastTimeValue = currentTimeValue;
                }
                // The base has already stepped past the last row by the last row's step, so the
                // last sequence value used is that much less.
                capture.SequenceEnd = currentTimeBase - (timeData.Length > 1 ? timeData[timeData.Length - 1] - timeData[timeData.Length - 2] : 1);
            }

            return lines;
        }

        /// <summary>
        /// Moves the value at position j to the position its header has in headers. Example:
        /// headers [T,A,B] and current [A,T,B] give mapping [1,0,2], so row 7,5,9 becomes 5,7,9;
        /// the header line is reordered too and output is comma-joined.
        /// </summary>
        static void ReOrderHeaders(
            List<string> headers,
            List<string> currentFileHeaders,
            List<string> lines)
        {
            List<int> indexMapping = new List<int>();
            foreach (string header in currentFileHeaders)
            {
                indexMapping.Add(headers.IndexOf(header));
            }

            for (int i = 0; i < lines.Count(); i++)
            {
                string line = lines[i];
                string[] splitLine = line.Split(CsvSeparators);
                string[] newLine = new string[currentFileHeaders.Count];
                for (int j = 0; j < splitLine.Count(); j++)
                {
                    newLine[indexMapping[j]] = splitLine[j];
                }
                lines[i] = string.Join(",", newLine);
            }
        }

        /// <summary>
        /// Except compares the header sets both ways, ignoring order and duplicates; when the sets
        /// match but positions differ, the lines are reordered in place and true is still returned.
        /// </summary>
        static bool AreHeadersEqual(List<string> headers, List<string> currentFileHeaders, List<string> lines)
        {
            var headersWithNoMatchInCurrentFile = headers.Except(currentFileHeaders);
            if (headersWithNoMatchInCurrentFile.Count() > 0)
            {
                return false;
            }
            var currentHeadersWithNoMatchInFile = currentFileHeaders.Except(headers);
            if (currentHeadersWithNoMatchInFile.Count() > 0)
            {
                return false;
            }

            bool areHeadersOrderedTheSame = true;
            for (int i = 0; i < headers.Count; i++)
            {
                if (!headers[i].Equals(currentFileHeaders[i]))
                {
                    areHeadersOrderedTheSame = false;
                }
            }

            // If headers are valid but the order is messed up we need to reorder the data
            // before concatenating it
            if (!areHeadersOrderedTheSame)
            {
                ReOrderHeaders(headers, currentFileHeaders, lines);
            }

            return true;
        }

        /// <summary>
        /// Fewer than two lines gives an empty list with a toast. On an exception the error is
        /// toasted and the lines assigned so far are returned, empty if the read itself failed.
        /// </summary>
        public static List<string> ReadFile(string filePath, bool addSequenceColumn = true)
        {
            List<string> lines = new List<string>();
            try
            {
                lines = File.ReadAllLines(filePath).ToList();
                if (lines.Count() <= 1)
                {
                    LogManager.ErrorToast("Capture file is empty");
                    return new List<string>();
                }
                List<string> headers = GetHeaders(lines);
                if (headers.Count == 0)
                {
                    LogManager.ErrorToast("Could not load header information.");
                    return new List<string>();
                }

                if (addSequenceColumn && !headers.Contains(Resources.ServerTimeColumn))
                {
                    headers.Insert(0, Resources.ServerTimeColumn);
                    lines = CSVSensorExtractor.AddSequenceColumn(lines);
                }
            }
            catch (IOException)
            {
                LogManager.ErrorToast("Unable to access the CSV file. Please verify that the file is not open in another program. " + filePath);
            }
            catch
            {
                LogManager.ErrorToast("Unable to access the CSV file. Please verify that the file is not open in another program. " + filePath);
            }
            return lines;
        }

        /// <summary>
        /// Initialized is set only when parsing completes; empty input, bad rows, a negative first
        /// timestamp or a FormatException leave it false.
        /// </summary>
        public static SensorData ExtractFromLines(List<string> lines, bool useTimeData = false)
        {
            SensorData sensorData = new SensorData();
            if (lines.Count == 0)
            {
                return sensorData;
            }
            // Load the headers
            try
            {
                List<string> sensorNames = GetHeaders(lines);
                long[] timeData = GetTimeData(lines, sensorNames.IndexOf(Resources.ServerTimeColumn));
                if (timeData == null)
                {
                    return sensorData;
                }

                if (timeData.First() < 0)
                {
                    LogManager.ErrorToast("Sequence column must be greater than 0");
                    return sensorData;
                }

                if (useTimeData)
                {
                    MainWindowSupport.Extractor.TimeData = timeData;
                }

                ProjectExplorerSupport.LogElapsedTime("parse_sequence_data", "Parse Sequence Data");

                // colorIndex counts non-time columns only, so the skipped time column leaves no
                // gap in colors; it still advances when a sensor fails to initialize.
                int colorIndex = 0;
                for (int columnIndex = 0; columnIndex < sensorNames.Count(); columnIndex++)
                {
                    string sensorName = sensorNames[columnIndex];
                    if (sensorName == Resources.ServerTimeColumn)
                    {
                        continue;
                    }
                    Sensor sensor = new Sensor()
                    {
                        // use the current sensor count as an index
                        SensorColor = GraphSupport.GetAColor(colorIndex),
                    };
                    colorIndex += 1;

                    // A sensor whose Initialize fails is left out, yet the data set is still
                    // marked initialized.
                    bool success = sensor.Initialize(sensorName, lines.ToArray(), timeData, columnIndex);
                    if (success)
                    {
                        sensorData.Sensors.Add(sensor);
                    }
                }

                ProjectExplorerSupport.LogElapsedTime("initialize_sensor_data", "Initialize Sensor Data");

                sensorData.Initialized = true;
            }
            catch (FormatException)
            {
                LogManager.ErrorToast("File has invalid data");
            }

            return sensorData;
        }

        /// <summary>
        /// Edits and returns the same list. Example: A,B / 3,4 / 5,6 becomes the time header
        /// followed by A,B, then 0,3,4 and 1,5,6; the added separator is a comma even in tab- or
        /// semicolon-separated files, which still split correctly.
        /// </summary>
        public static List<string> AddSequenceColumn(List<string> lines)
        {
            lines[0] = string.Format("{0},{1}", Resources.ServerTimeColumn, lines[0]);
            for (int i = 1; i < lines.Count; ++i)
            {
                var row = i - 1;
                lines[i] = string.Format("{0},{1}", row, lines[i]);
            }
            return lines;
        }

        /// <summary>
        /// Returns one value per data row. A field count differing from the header's, or a
        /// non-numeric value, logs the row (1 = first data row) and yields null. Values parse as
        /// double and round to the nearest long, so 12.7 becomes 13.
        /// </summary>
        public static long[] GetTimeData(List<string> lines, int index)
        {
            string[] linesString = lines.ToArray();
            List<long> data = new List<long>();
            int numberSplitValues = lines[0].Split(CSVSensorExtractor.CsvSeparators).Count();
            for (int i = 1; i < linesString.Length; ++i)
            {
                string[] line = lines[i].Split(CSVSensorExtractor.CsvSeparators);
                int currentLineNumberSplitValues = line.Count();
                if (numberSplitValues != currentLineNumberSplitValues)
                {
                    LogManager.ErrorToast(string.Format("File has row(s) with missing or extra sensor columns. Invalid row: {0}", i));
                    return null;
                }
                try
                {
                    data.Add(Convert.ToInt64(Convert.ToDouble(line[index])));
                }
                catch (FormatException)
                {
                    LogManager.Error(string.Format("Row {0} data: '{1}'", i, lines[i]));
                    LogManager.ErrorToast(string.Format("File has invalid data in row '{0}'", i));
                    return null;
                }
            }
            return data.ToArray();
        }

        /// <summary>
        /// Duplicate or blank names are only logged, not rejected; an exception, as from an empty
        /// list, is logged and an empty list returned.
        /// </summary>
        public static List<string> GetHeaders(List<string> lines)
        {
            List<string> headers = new List<string>();
            try
            {
                headers = lines[0].Split(CsvSeparators).ToList();
                if (headers.Count() != headers.Distinct().Count())
                {
                    LogManager.Error("Duplicate headers in csv file");
                }
                if (headers.Any(x => string.IsNullOrEmpty(x?.Trim())))
                {
                    LogManager.Error("One or more column headers are blank");
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex.Message);
            }
            return headers;
        }

    }
}
