/*
 * Connects to a Thingy:52, configures either its motion service or its sound service from the
 * first capture source, and passes each data notification to the callback as a dictionary of
 * column values. Connect relies on SetConfig having already set isAudio, which decides the service
 * Connect requires and the characteristics StartReceivingSensorData uses. Notifications that
 * arrive before SetCallback are dropped. Audio frames are decoded from ADPCM into one list of
 * samples, which is also written to the audio buffer while recording; motion packets give one
 * int16 per selected axis. Disconnect unhooks the handlers and disposes everything, so the next
 * Connect reopens the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BitConverter;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.Support;

namespace DataStudio.Models.Capture.PluginHelpers.NordicThingy
{
    /// <summary>
    /// Thingy:52 over Bluetooth LE. Motion comes from the motion service's raw-data notifications
    /// (accelerometer, gyroscope and compass as int16 each), audio from the sound service's
    /// microphone notifications as IMA ADPCM frames, decoded here to 16-bit samples.
    /// </summary>
    public class NordicThingyDevice : CaptureDevice
    {
        /// <summary>
        /// Thingy UUIDs put a 4-digit code into a fixed base, e.g. "0400" gives
        /// ef680400-9b35-4933-9b10-52ffa9740042.
        /// </summary>
        public static Guid ThingyGuid16(string x) { return new Guid("ef68" + x + "-9b35-4933-9b10-52ffa9740042"); }

        /// <summary>
        /// Each service has a configuration characteristic, written once at start, and a data
        /// characteristic whose notifications carry the samples.
        /// </summary>
        readonly Guid motionServiceGuid = ThingyGuid16("0400");
        readonly Guid motionConfigGuid = ThingyGuid16("0401");
        readonly Guid motionRawDataGuid = ThingyGuid16("0406");
        readonly Guid soundServiceGuid = ThingyGuid16("0500");
        readonly Guid soundConfigGuid = ThingyGuid16("0501");
        readonly Guid microphoneGuid = ThingyGuid16("0504");

        /// <summary>
        /// Speaker mode 1 (tones) and microphone mode 1 (ADPCM) for the sound configuration.
        /// </summary>
        private static readonly byte[] SoundConfigAdpcm = { 0x01, 0x01 };

        /// <summary>
        /// IMA ADPCM step-index adjustments, indexed by the 4-bit code. Codes whose low three bits
        /// are 0 to 3 lower the index by one; 4 to 7 raise it by 2, 4, 6 or 8. The sign bit (8)
        /// does not change the adjustment.
        /// </summary>
        private static readonly int[] AdpcmIndexTable = { -1, -1, -1, -1, 2, 4, 6, 8, -1, -1, -1, -1, 2, 4, 6, 8 };
        /// <summary>
        /// The 89 IMA ADPCM step sizes; the decoder keeps its index within 0 to 88.
        /// </summary>
        private static readonly int[] AdpcmStepTable =
        {
            7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66, 73, 80, 88, 97,
            107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449, 494, 544, 598, 658, 724, 796,
            876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066, 2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871,
            5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899, 15289, 16818, 18500, 20350, 22385, 24623,
            27086, 29794, 32767
        };

        /// <summary>
        /// Set by SetCallback; while it is null, notifications are read and then discarded.
        /// </summary>
        private IncomingDataCallback incomingDataCallback;
        /// <summary>
        /// Public. Connect reuses it when it is already set, and Disconnect disposes it and sets it
        /// to null.
        /// </summary>
        public BluetoothLEDevice BleDevice;
        private GattDeviceService motionService;
        private GattDeviceService soundService;
        private GattCharacteristic dataCharacteristic;
        /// <summary>
        /// Set by SetConfig and false by default, so without SetConfig the device runs in motion
        /// mode.
        /// </summary>
        private bool isAudio;
        private bool getAccelerometer;
        private bool getGyroscope;
        /// <summary>
        /// Key of the single audio entry in each dictionary sent to the callback.
        /// </summary>
        private string audioColumnName;

        public override string DeviceName { get; set; }
        public override string DeviceId { get; set; }

        /// <summary>
        /// The scan disposes the device it hands over, so only its name, address and id are kept;
        /// Connect opens the device again from the id.
        /// </summary>
        public NordicThingyDevice(BluetoothLEDevice device, string deviceName)
        {
            // A null device leaves DeviceName, ConnectionProperty and DeviceId unset.
            if (device == null)
            {
                return;
            }
            DeviceName = deviceName;
            ConnectionProperty = GetMacAddressString(device.BluetoothAddress);
            DeviceId = device.DeviceId;
        }

        public override async Task<bool> Connect()
        {
            if (BleDevice == null)
            {
                // Reopens the device from the id kept by the constructor.
                BleDevice = await BluetoothLEDevice.FromIdAsync(DeviceId);
                if (BleDevice == null)
                {
                    return false;
                }
            }

            // Uncached, so the services are read from the device rather than from the Windows
            // cache.
            var gattServicesResult = await BleDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
            if (gattServicesResult.Status != GattCommunicationStatus.Success)
            {
                LogManager.Error.Invoke($"Device status: {gattServicesResult.Status}");
                return false;
            }
            motionService = gattServicesResult.Services.FirstOrDefault(service => service.Uuid == motionServiceGuid);
            soundService = gattServicesResult.Services.FirstOrDefault(service => service.Uuid == soundServiceGuid);
            // Only the service needed by the current mode must exist; the other one may be null.
            if (isAudio ? soundService == null : motionService == null)
            {
                LogManager.Error.Invoke($"The {(isAudio ? "sound" : "motion")} service was not found on the device");
                return false;
            }

            // Subscribed only after the services are found, so a failed Connect leaves no handler
            // attached.
            BleDevice.ConnectionStatusChanged += CaptureDeviceBluetoothLeConnectionStatusChanged;
            return true;
        }

        /// <summary>
        /// Returns null when the GATT status is not Success or when no characteristic has the UUID.
        /// </summary>
        private static async Task<GattCharacteristic> GetCharacteristic(GattDeviceService service, Guid uuid)
        {
            var result = await service.GetCharacteristicsForUuidAsync(uuid);
            return result.Status == GattCommunicationStatus.Success ? result.Characteristics.FirstOrDefault() : null;
        }

        /// <summary>
        /// Writes the motion rate (or the ADPCM microphone mode) to the configuration
        /// characteristic, then turns on notifications of the matching data characteristic.
        /// </summary>
        public override async Task<bool> StartReceivingSensorData()
        {
            try
            {
                // Both characteristics come from the same service, chosen by isAudio.
                var service = isAudio ? soundService : motionService;
                var configCharacteristic = await GetCharacteristic(service, isAudio ? soundConfigGuid : motionConfigGuid);
                dataCharacteristic = await GetCharacteristic(service, isAudio ? microphoneGuid : motionRawDataGuid);
                if (configCharacteristic == null || dataCharacteristic == null)
                {
                    LogManager.Error.Invoke("Thingy characteristics were not found on the device");
                    return false;
                }

                var writer = new DataWriter();
                // Audio writes the fixed two-byte sound configuration; motion writes the bytes
                // ThingyMotionConfig builds from SampleRate cast to short.
                writer.WriteBytes(isAudio ? SoundConfigAdpcm : new ThingyMotionConfig((short)SampleRate).ToByteArray());
                var writeResult = await configCharacteristic.WriteValueWithResultAsync(writer.DetachBuffer());
                if (writeResult.Status != GattCommunicationStatus.Success)
                {
                    LogManager.Error.Invoke($"Thingy configuration could not be written: {writeResult.Status}");
                    return false;
                }

                // Notifications are enabled only after the configuration write succeeds, and the
                // handler is attached only after they are enabled.
                var notifyStatus = await dataCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.Notify);
                if (notifyStatus != GattCommunicationStatus.Success)
                {
                    LogManager.Error.Invoke($"Sensor notifications could not be enabled: {notifyStatus}");
                    return false;
                }
                dataCharacteristic.ValueChanged += DataCharacteristicValueChanged;
                return true;
            }
            catch (ObjectDisposedException)
            {
                // A disposed GATT object during setup is reported as false rather than thrown.
                return false;
            }
        }

        private async void DataCharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            var bytes = new byte[args.CharacteristicValue.Length];
            DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(bytes);
            // The value is copied before this check, but nothing is parsed or sent while no
            // receiver is set.
            if (incomingDataCallback == null)
            {
                return;
            }

            var streams = new Dictionary<string, object>();
            if (isAudio)
            {
                // Each frame yields two samples per byte after its three-byte header.
                var samples = DecodeAdpcmFrame(bytes);
                if (samples.Count == 0)
                {
                    // Frames too short to hold the header yield no samples and are dropped.
                    return;
                }
                // A single entry: the whole list of samples under the audio column name.
                streams.Add(audioColumnName, samples);
                await incomingDataCallback(DeviceName, streams);
                // Samples reach the callback first, and only afterwards, while recording, the
                // audio buffer.
                if (CaptureDataSupport.Model.IsRecording)
                {
                    CaptureDataSupport.WriteAudioInt16Buffer(samples);
                }
                return;
            }

            // Raw motion: accelerometer X/Y/Z at bytes 0, 2 and 4, gyroscope X/Y/Z at 6, 8 and
            // 10, compass at 12 to 17 (not collected); little-endian fixed-point values.
            if (bytes.Length < 12)
            {
                // Packets too short for the six int16 values read below are dropped.
                return;
            }
            // Each selected sensor adds its three axes; when neither is selected, the dictionary
            // stays empty.
            if (getAccelerometer)
            {
                streams.Add("AccelerometerX", EndianBitConverter.LittleEndian.ToInt16(bytes, 0));
                streams.Add("AccelerometerY", EndianBitConverter.LittleEndian.ToInt16(bytes, 2));
                streams.Add("AccelerometerZ", EndianBitConverter.LittleEndian.ToInt16(bytes, 4));
            }
            if (getGyroscope)
            {
                streams.Add("GyroscopeX", EndianBitConverter.LittleEndian.ToInt16(bytes, 6));
                streams.Add("GyroscopeY", EndianBitConverter.LittleEndian.ToInt16(bytes, 8));
                streams.Add("GyroscopeZ", EndianBitConverter.LittleEndian.ToInt16(bytes, 10));
            }
            await incomingDataCallback(DeviceName, streams);
        }

        /// <summary>
        /// Decodes one microphone frame: the predicted value (int16, big-endian) and the step index
        /// (one byte) the encoder started from, then two 4-bit IMA ADPCM codes per byte, high
        /// nibble first.
        /// </summary>
        public static List<short> DecodeAdpcmFrame(byte[] frame)
        {
            var samples = new List<short>();
            // The header needs three bytes; shorter frames, including empty ones, return an empty
            // list.
            if (frame.Length < 3)
            {
                return samples;
            }

            // Decoding starts from the header's predicted value and step index; an index byte
            // above 88 is clamped to 88.
            int predicted = EndianBitConverter.BigEndian.ToInt16(frame, 0);
            int index = Math.Clamp((int)frame[2], 0, AdpcmStepTable.Length - 1);
            for (int i = 3; i < frame.Length; i++)
            {
                // The high nibble comes first, then the low nibble, so each byte gives two samples
                // in order.
                foreach (int code in new[] { frame[i] >> 4, frame[i] & 0x0F })
                {
                    int step = AdpcmStepTable[index];
                    // The difference is step/8, plus step, step/2 and step/4 for code bits 4, 2
                    // and 1. Example: frame 00 64 00 7F starts at 100 with step 7. Code 7 adds
                    // 0+7+3+1 = 11, giving 111, and moves the index to 8 (step 16). Code 15
                    // subtracts 2+16+8+4 = 30, giving 81. The result is [111, 81].
                    int difference = step >> 3;
                    if ((code & 4) != 0) difference += step;
                    if ((code & 2) != 0) difference += step >> 1;
                    if ((code & 1) != 0) difference += step >> 2;
                    // Bit 8 is the sign; the new value is clamped to the int16 range before it is
                    // stored.
                    predicted = Math.Clamp((code & 8) != 0 ? predicted - difference : predicted + difference, short.MinValue, short.MaxValue);
                    // The next step index moves by the code's table entry and stays inside the
                    // step table.
                    index = Math.Clamp(index + AdpcmIndexTable[code], 0, AdpcmStepTable.Length - 1);
                    samples.Add((short)predicted);
                }
            }
            return samples;
        }

        public override Task<bool> StopReceivingSensorData()
        {
            // Hands the data characteristic and this handler to the base class's
            // StopNotifications.
            return StopNotifications(dataCharacteristic, DataCharacteristicValueChanged);
        }

        public override Task<bool> Disconnect()
        {
            // Handlers are removed before the services and the device are disposed and the fields
            // are cleared.
            if (dataCharacteristic != null)
            {
                dataCharacteristic.ValueChanged -= DataCharacteristicValueChanged;
            }
            if (BleDevice != null)
            {
                BleDevice.ConnectionStatusChanged -= CaptureDeviceBluetoothLeConnectionStatusChanged;
            }
            dataCharacteristic = null;
            motionService?.Dispose();
            motionService = null;
            soundService?.Dispose();
            soundService = null;
            BleDevice?.Dispose();
            // With BleDevice null, the next Connect opens the device again from DeviceId.
            BleDevice = null;
            return Task.FromResult(true);
        }

        /// <summary>
        /// The first capture source decides between motion (its rate and which of accelerometer
        /// and gyroscope) and audio.
        /// </summary>
        public override void SetConfig(CaptureDeviceInfo captureDeviceConfig, bool showMessages = false)
        {
            // First throws when there are no capture sources; only the first source is used.
            SensorConfiguration = captureDeviceConfig;
            var captureSource = captureDeviceConfig.CaptureSources.First();
            SampleRate = captureSource.SampleRate;
            isAudio = captureSource.Name == CapturePluginHelper.SOURCE_SOUND_NAME;
            // The first sensor's type names the audio column; when there are no sensors, the sound
            // source name is used instead.
            audioColumnName = captureSource.SensorInfos.FirstOrDefault()?.Type ?? CapturePluginHelper.SOURCE_SOUND_NAME;
            getAccelerometer = captureSource.SensorInfos.Any(s => s.Type == CapturePluginHelper.SENSOR_ACCELEROMETER_NAME);
            getGyroscope = captureSource.SensorInfos.Any(s => s.Type == CapturePluginHelper.SENSOR_GYROSCOPE_NAME);
            // Tells the shared capture model whether this stream is audio.
            CaptureDataSupport.Model.StreamingAudioData = isAudio;
        }

        public override void SetCallback(IncomingDataCallback cb)
        {
            // Replaces any earlier callback, so later notifications go to the new one.
            incomingDataCallback = cb;
        }

        /// <summary>
        /// The Thingy only streams; recording happens in the app.
        /// </summary>
        public override Task<bool> RecordData(bool record)
        {
            // Always reports success without contacting the device.
            return Task.FromResult(true);
        }
    }
}
