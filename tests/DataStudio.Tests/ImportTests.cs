/*
 * Runs the raw-file import without a UI by writing small device files into a temp folder, reading
 * them back through the file list and the device parser, and comparing the CSV written from the
 * parsed data line by line. Other tests check sensor column naming, how samples are decoded to
 * signed 16-bit values, the sequence column the CSV reader adds, and duplicate segment detection.
 * Tests that touch disk work inside the folder made for their class instance, and Dispose removes
 * it with its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataStudio.Common.Extractors;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.Models.Import.QlsmParser;
using DataStudio.Support;
using Xunit;

namespace DataStudio.Tests
{
    /// <summary>
    /// The import of CSV and device (.qlsm) files, as far as it runs without WPF: the file list,
    /// the device file parser and the CSV the import writes from it, and the CSV reader.
    /// ParseCaptureFile starts by logging and Capture.Add reads the explorer model, both WPF, so
    /// the import does not reach the project database here.
    /// </summary>
    public class ImportTests : IDisposable
    {
        private const uint ImuAccelGyro = 0x494D5503, Ad7476 = 0x41441D34, Audio = 0x4155444F;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own Guid-named folder
        /// and parallel tests do not share files.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "timp-" + Guid.NewGuid())).FullName;

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Writes a device file: header with the recording id and sensors (id, rate, bits, flags,
        /// channels), then the data blocks (sensor id, payload).
        /// </summary>
        private string WriteQlsm(string name, Guid recordingId, (uint Id, byte Bits, byte Flags, byte Channels)[] sensors, params (uint Id, byte[] Payload)[] blocks)
        {
            var path = Path.Combine(folder, name);
            using var writer = new BinaryWriter(File.Create(path));
            // BinaryWriter writes little-endian: four ASCII chars, a ushort 1, the 16 Guid bytes,
            // then a single-byte sensor count.
            writer.Write("QLSM".ToCharArray());
            writer.Write((ushort)1);
            writer.Write(recordingId.ToByteArray());
            writer.Write((byte)sensors.Length);
            foreach (var s in sensors)
            {
                // Each sensor record is 11 bytes: the uint id, the fixed rate 104, then bits,
                // flags and channels as single bytes.
                writer.Write(s.Id); writer.Write(104u); writer.Write(s.Bits); writer.Write(s.Flags); writer.Write(s.Channels);
            }
            foreach (var b in blocks)
            {
                // A block gives its payload length in bytes rather than in frames, so a payload
                // need not hold whole frames.
                writer.Write(b.Id); writer.Write(b.Payload.Length); writer.Write(b.Payload);
            }
            return path;
        }

        /// <summary>
        /// Each value becomes two bytes in BitConverter order, so Int16s(1, -6) gives 01 00 FA FF
        /// on a little-endian machine.
        /// </summary>
        private static byte[] Int16s(params short[] values) => values.SelectMany(System.BitConverter.GetBytes).ToArray();

        [Fact]
        public async Task DeviceFileBecomesTheCsvCaptureTheImportWrites()
        {
            var recordingId = Guid.NewGuid();
            // The IMU frame is six 16-bit channels, 12 bytes. The second IMU block is 7 values (14
            // bytes): one frame plus 2 leftover bytes. Each IMU block therefore yields one row,
            // paired with the AD7476 sample of the same index.
            var path = WriteQlsm("walk.QLSM", recordingId, new[] { (ImuAccelGyro, (byte)16, (byte)0, (byte)6), (Ad7476, (byte)12, (byte)0, (byte)1) },
                (ImuAccelGyro, Int16s(1, 2, 3, 4, 5, -6)), (Ad7476, Int16s(100)),
                // The second IMU block ends in a cut-off frame, which is dropped.
                (ImuAccelGyro, Int16s(7, 8, 9, 10, 11, 12, 13)), (Ad7476, Int16s(200)));

            // The upper-case extension must still be picked up, as exactly one import file.
            var importFile = Assert.Single(ImportSupport.LoadRawSensorFiles(new List<string> { path }));
            var qlsmFile = new QlsmDataFile(importFile.FilePath);
            Assert.Equal(recordingId.ToString(), qlsmFile.FileHeader.FileHeaderData.StartGuid);
            Assert.False(qlsmFile.HasAudioData);

            var csvPath = Path.ChangeExtension(path, ".csv");
            // The expected rows number frames from 0 and put the six IMU channels before the
            // AD7476 value, in header order.
            Assert.True(ProjectExplorerSupport.CreateCSVFileFromDictionary(csvPath, await qlsmFile.ExtractSensorData()));
            Assert.Equal(new[]
            {
                "sequence,AccelerometerX,AccelerometerY,AccelerometerZ,GyroscopeX,GyroscopeY,GyroscopeZ,AD7476",
                "0,1,2,3,4,5,-6,100",
                "1,7,8,9,10,11,12,200"
            }, File.ReadAllLines(csvPath));
        }

        [Fact]
        public async Task DeviceFileWithMicrophoneKeepsItsRawAudio()
        {
            var path = WriteQlsm("talk.qlsm", Guid.Empty, new[] { (Audio, (byte)16, (byte)0, (byte)1) }, (Audio, Int16s(-1, 2)));

            var qlsmFile = new QlsmDataFile(path);
            var data = await qlsmFile.ExtractSensorData();

            Assert.True(qlsmFile.HasAudioData);
            Assert.Equal("", qlsmFile.FileHeader.FileHeaderData.StartGuid);
            // The raw payload bytes are kept as written, and the decoded samples are stored under
            // the Microphone key.
            Assert.Equal(Int16s(-1, 2), qlsmFile.AudioBytes);
            Assert.Equal(new short[] { -1, 2 }, data["Microphone"]);
        }

        /// <summary>
        /// A known id with the expected channel count gets axis names. The same id with one channel
        /// falls back to Sensor plus the hex id, and an unknown id gets a 1-based channel suffix.
        /// </summary>
        [Theory]
        [InlineData(0x494D5541u, 3, "AccelerometerX,AccelerometerY,AccelerometerZ")]
        [InlineData(0x494D5504u, 3, "MagenetometerX,MagenetometerY,MagenetometerZ")]
        [InlineData(0x494D5541u, 1, "Sensor494D5541")]
        [InlineData(0x4C54489Eu, 2, "Mayhew_ADCCh1,Mayhew_ADCCh2")]
        [InlineData(0x12345678u, 2, "Sensor12345678_1,Sensor12345678_2")]
        public void SensorColumnsAreNamedAsTheLiveStreamNamesThem(uint sensorId, int channels, string columns)
        {
            Assert.Equal(columns, string.Join(",", new QlsmSensor(sensorId, 100, 16, false, channels).ColumnNames));
        }

        /// <summary>
        /// 0xFF is -1 as signed 8-bit but 255 as unsigned. Unsigned 0x8000 is 32768:
        /// convertUnsigned shifts it to 0, and without it the bits read as -32768. For a signed
        /// sensor the flag has no effect, so 0xFFFE stays -2.
        /// </summary>
        [Theory]
        [InlineData(8, false, false, new byte[] { 0xFF }, -1)]
        [InlineData(8, true, false, new byte[] { 0xFF }, 255)]
        [InlineData(12, true, true, new byte[] { 0xFF, 0x0F }, 4095)]
        [InlineData(16, true, true, new byte[] { 0x00, 0x80 }, 0)]
        [InlineData(16, true, false, new byte[] { 0x00, 0x80 }, -32768)]
        [InlineData(16, false, true, new byte[] { 0xFE, 0xFF }, -2)]
        public void SamplesBecomeSigned16BitData(int bits, bool isUnsigned, bool convertUnsigned, byte[] sample, short expected)
        {
            Assert.Equal(expected, new QlsmSensor(1, 100, bits, isUnsigned, 1).ReadSample(sample, 0, convertUnsigned));
        }

        [Fact]
        public void CsvWithoutSequenceColumnGetsOneAndItsTimeData()
        {
            var path = Path.Combine(folder, "run.CSV");
            File.WriteAllLines(path, new[] { "AccX,AccY", "1,2", "3,4" });

            var importFile = Assert.Single(ImportSupport.LoadRawSensorFiles(new List<string> { path }));
            // When the sequence column is missing, ReadFile inserts its header and a 0-based row
            // index.
            var lines = CSVSensorExtractor.ReadFile(importFile.FilePath);

            Assert.Equal(new[] { "sequence,AccX,AccY", "0,1,2", "1,3,4" }, lines);
            Assert.Equal(new long[] { 0, 1 }, CSVSensorExtractor.GetTimeData(lines, 0));
            // A file that has the sequence column keeps it as it is.
            var withSequence = Path.Combine(folder, "run2.csv");
            File.WriteAllLines(withSequence, lines);
            // Reading back a file that already has the column must not add a second one.
            Assert.Equal(lines, CSVSensorExtractor.ReadFile(withSequence));
        }

        [Fact]
        public void SegmentWithoutANameIsCheckedForDuplicatesLikeAnyOther()
        {
            // The two segments differ only in name, one of them null, and the check must still
            // report a duplicate.
            var segments = new List<ImportSegment>
            {
                new ImportSegment { Name = null, Value = "A", Start = 0, End = 5 },
                new ImportSegment { Name = "Walk", Value = "A", Start = 0, End = 5 }
            };
            Assert.True(ImportSupport.CheckDuplicateSegments(segments));
        }
    }
}
