using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.Properties;
using DataStudio.Support;

namespace DataStudio.Models.Import.QlsmParser
{
    /// <summary>
    /// A recording a device wrote to its own storage (.qlsm). All numbers are little-endian, the
    /// byte order of the device commands.
    /// Header: "QLSM", uint16 version (1), the 16-byte recording id sent with the Record command
    /// (Guid.ToByteArray order, all zero when none was sent), uint8 sensor count, then per sensor
    /// the uint32 sensor id (DeviceCommandValues), uint32 rate in Hz, uint8 bits per sample, uint8
    /// flags (bit 0: unsigned samples) and uint8 channel count.
    /// Data: blocks of uint32 sensor id, uint32 payload length in bytes and the payload, whose
    /// samples are 1 byte (up to 8 bits) or 2 bytes each, channels interleaved.
    /// </summary>
    public class QlsmDataFile
    {
        private readonly string filePath;
        private readonly long dataOffset;

        /// <summary>
        /// Reads the header only. A file that is not a device file is logged and left with a null
        /// FileHeader.
        /// </summary>
        public QlsmDataFile(string filePath)
        {
            this.filePath = filePath;
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(filePath)))
                {
                    FileHeader = new QlsmFileHeader(reader);
                    dataOffset = reader.BaseStream.Position;
                }
            }
            catch (Exception e)
            {
                LogManager.Error($"{Resources.LogTagImport} '{Path.GetFileName(filePath)}' is not a valid device file. {e.Message}");
            }
        }

        public QlsmFileHeader FileHeader { get; }

        /// <summary>
        /// True when the header declares an audio sensor; such a file is imported as a wave file.
        /// </summary>
        public bool HasAudioData => FileHeader?.FileHeaderData.Sensors.OfType<QlsmAudio>().Any() ?? false;

        /// <summary>
        /// The raw audio samples, filled by ExtractSensorData.
        /// </summary>
        public List<byte> AudioBytes { get; } = new List<byte>();

        /// <summary>
        /// One list of samples per sensor column, in header order; empty when the file cannot be
        /// read. Unsigned 16-bit samples do not fit signed 16-bit data, so the user is asked once
        /// per import whether to shift them by 32768; otherwise their bits are kept as they are.
        /// </summary>
        public async Task<Dictionary<string, List<short>>> ExtractSensorData()
        {
            var sensorData = new Dictionary<string, List<short>>();
            AudioBytes.Clear();
            if (FileHeader == null)
            {
                return sensorData;
            }

            var convertUnsignedData = ImportSupport.ImportModel.ConvertUnsignedData;
            if (FileHeader.FileHeaderData.Sensors.Any(s => s.IsUnsigned && s.NumBits > 15) && !ImportSupport.ImportModel.HasBeenAskedtoShiftUnsignedData)
            {
                convertUnsignedData = await AskToConvertUnsignedData();
            }

            try
            {
                foreach (var column in FileHeader.FileHeaderData.Sensors.SelectMany(s => s.ColumnNames))
                {
                    sensorData.Add(column, new List<short>());
                }

                using (var reader = new BinaryReader(File.OpenRead(filePath)))
                {
                    reader.BaseStream.Position = dataOffset;
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        var sensorId = reader.ReadUInt32();
                        var payload = reader.ReadBytes(reader.ReadInt32());
                        var sensor = FileHeader.FileHeaderData.GetSensorFormatFromHeader(sensorId);
                        if (sensor == null)
                        {
                            throw new InvalidDataException($"Sensor {sensorId:X8} is not in the file header");
                        }

                        if (sensor is QlsmAudio)
                        {
                            AudioBytes.AddRange(payload);
                        }

                        // A block cut short by the end of the file keeps its whole samples only.
                        var columns = sensor.ColumnNames;
                        var bytesPerSample = sensor.NumBits > 8 ? 2 : 1;
                        var frameLength = bytesPerSample * columns.Count;
                        for (var offset = 0; offset + frameLength <= payload.Length; offset += frameLength)
                        {
                            for (var c = 0; c < columns.Count; c++)
                            {
                                sensorData[columns[c]].Add(sensor.ReadSample(payload, offset + c * bytesPerSample, convertUnsignedData));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Error($"{Resources.LogTagImport} '{Path.GetFileName(filePath)}' could not be read. {e.Message}");
                sensorData.Clear();
            }

            return sensorData;
        }

        /// <summary>
        /// Kept apart and never inlined, so reading a file whose data needs no question loads no
        /// dispatcher type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Task<bool> AskToConvertUnsignedData()
        {
            return ImportSupport.AskToConvertQlsmUnsignedData().Task.Unwrap();
        }
    }

    /// <summary>
    /// The fixed start of a device file.
    /// </summary>
    public class QlsmFileHeader
    {
        private const string FileMarker = "QLSM";
        private const ushort FileVersion = 1;

        public QlsmFileHeader(BinaryReader reader)
        {
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != FileMarker)
            {
                throw new InvalidDataException("File marker not found");
            }

            var version = reader.ReadUInt16();
            if (version != FileVersion)
            {
                throw new InvalidDataException($"File version {version} is not supported");
            }

            FileHeaderData = new QlsmFileHeaderData(reader);
        }

        public QlsmFileHeaderData FileHeaderData { get; }
    }

    /// <summary>
    /// What was recorded: the recording id and the sensors.
    /// </summary>
    public class QlsmFileHeaderData
    {
        public QlsmFileHeaderData(BinaryReader reader)
        {
            var recordingId = new Guid(reader.ReadBytes(16));
            StartGuid = recordingId == Guid.Empty ? "" : recordingId.ToString();

            int sensorCount = reader.ReadByte();
            for (var i = 0; i < sensorCount; i++)
            {
                var sensorId = reader.ReadUInt32();
                var rate = (int)reader.ReadUInt32();
                int numBits = reader.ReadByte();
                var isUnsigned = (reader.ReadByte() & 0x01) != 0;
                int numChannels = reader.ReadByte();
                if (numBits < 1 || numBits > 16 || numChannels < 1)
                {
                    throw new InvalidDataException($"Sensor {sensorId:X8} has an unsupported sample format");
                }

                Sensors.Add(sensorId == DeviceCommandValues.SensorAudio ? new QlsmAudio(sensorId, rate, numBits, isUnsigned, numChannels) : new QlsmSensor(sensorId, rate, numBits, isUnsigned, numChannels));
            }
        }

        /// <summary>
        /// The id of the recording, which metadata paired before the recording refers to; empty
        /// when the device was given none.
        /// </summary>
        public string StartGuid { get; }

        public List<QlsmSensor> Sensors { get; } = new List<QlsmSensor>();

        /// <summary>
        /// The sensor declared with this id, or null.
        /// </summary>
        public QlsmSensor GetSensorFormatFromHeader(uint sensorId)
        {
            return Sensors.FirstOrDefault(s => s.SensorId == sensorId);
        }
    }

    /// <summary>
    /// Sample format and columns of one recorded sensor.
    /// </summary>
    public class QlsmSensor
    {
        public QlsmSensor(uint sensorId, int rate, int numBits, bool isUnsigned, int numChannels)
        {
            SensorId = sensorId;
            Rate = rate;
            NumBits = numBits;
            IsUnsigned = isUnsigned;
            NumChannels = numChannels;
        }

        public uint SensorId { get; }

        public int Rate { get; }

        public int NumBits { get; }

        public bool IsUnsigned { get; }

        public int NumChannels { get; }

        /// <summary>
        /// One name per channel, as the live stream of the same sensor names its columns; an IMU
        /// combination id lists accelerometer, gyroscope and magnetometer in that order.
        /// </summary>
        public virtual List<string> ColumnNames
        {
            get
            {
                var names = new List<string>();
                var isImuCombination = (SensorId & 0xFFFFFF00) == DeviceCommandValues.SensorEngValueImuBase && (SensorId & 0xFF) <= 0x07;
                if (SensorId == DeviceCommandValues.SensorEngValueAccel || isImuCombination && (SensorId & DeviceCommandValues.SensorEngValueImuAgmAccelBit) != 0)
                {
                    names.AddRange(Axes(CapturePluginHelper.SENSOR_ACCELEROMETER_NAME));
                }
                if (SensorId == DeviceCommandValues.SensorEngValueGyro || isImuCombination && (SensorId & DeviceCommandValues.SensorEngValueImuAgmGyroBit) != 0)
                {
                    names.AddRange(Axes(CapturePluginHelper.SENSOR_GYROSCOPE_NAME));
                }
                if (SensorId == DeviceCommandValues.SensorEngValueMagnetometer || isImuCombination && (SensorId & DeviceCommandValues.SensorEngValueImuAgmMagBit) != 0)
                {
                    names.AddRange(Axes(CapturePluginHelper.SENSOR_MAGNETOMETER_NAME));
                }
                if (names.Count == NumChannels)
                {
                    return names;
                }

                if (SensorId == DeviceCommandValues.SensorAdcTorveroLtc1859A || SensorId == DeviceCommandValues.SensorAdcLtc1859B)
                {
                    return Enumerable.Range(1, NumChannels).Select(i => CapturePluginHelper.SENSOR_MAYHEW_ADC + "Ch" + i).ToList();
                }

                var name = SensorId == DeviceCommandValues.SensorAd7476 ? CapturePluginHelper.SOURCE_AD7476_NAME : $"Sensor{SensorId:X8}";
                return NumChannels == 1 ? new List<string> { name } : Enumerable.Range(1, NumChannels).Select(i => name + "_" + i).ToList();
            }
        }

        /// <summary>
        /// One little-endian sample as signed 16-bit data. Only unsigned 16-bit samples can be out
        /// of range: shifted by 32768 when converting, otherwise their bits are kept.
        /// </summary>
        public short ReadSample(byte[] payload, int offset, bool convertUnsignedData)
        {
            if (NumBits <= 8)
            {
                return IsUnsigned ? payload[offset] : (short)(sbyte)payload[offset];
            }

            var raw = payload[offset] | payload[offset + 1] << 8;
            if (IsUnsigned && NumBits == 16 && convertUnsignedData)
            {
                return (short)(raw - 32768);
            }

            return unchecked((short)raw);
        }

        private static IEnumerable<string> Axes(string sensorName)
        {
            return new[] { "X", "Y", "Z" }.Select(axis => sensorName + axis);
        }
    }
}
