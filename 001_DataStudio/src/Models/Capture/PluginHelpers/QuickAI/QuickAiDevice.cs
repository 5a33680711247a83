/*
 * Drives a QuickAI-family board in a fixed order. SetConfig derives the column names and SD-card
 * mode. Connect opens the board, wires up the command channel and checks the firmware.
 * StartReceivingSensorData sends the sensor configuration, then either streams or marks the UI as
 * flash-only. RecordData names the file and starts or stops SD recording. Commands go out through
 * a DeviceCommander that writes to the command characteristic. Replies arrive as notifications of
 * that same characteristic and fill shared objects whose Updated flags WaitForReply polls.
 * Streamed packets become whole rows of int16 values passed to the callback by column, and audio
 * is also buffered while recording.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BitConverter;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.Models.Capture.PluginHelpers.SensorTile;
using DataStudio.Support;

namespace DataStudio.Models.Capture.PluginHelpers.QuickAI
{
    /// <summary>
    /// QuickAI board over Bluetooth LE. The board is configured with the device command protocol
    /// on its command characteristic, streams little-endian int16 samples, interleaved column by
    /// column, on its raw-data characteristic, and can record to its SD card instead.
    /// </summary>
    public class QuickAiDevice : CaptureDevice
    {
        /// <summary>
        /// Longer file names are cut to this many characters before being written to the prefix
        /// characteristic.
        /// </summary>
        private const int QUICKAI_FILE_NAME_PREFIX_MAX_LENGTH = 20;

        /// <summary>
        /// The QuickAI firmware family (SensorTile included) shares one vendor UUID base.
        /// </summary>
        readonly Guid collectionServiceGuid = SensorTileDevice.SensorTileGuid16("0100");
        /// <summary>
        /// Command carries protocol commands and their replies, raw data carries streamed samples,
        /// and file prefix takes the recording file name; only the file-prefix characteristic is
        /// optional.
        /// </summary>
        readonly Guid commandGuid = SensorTileDevice.SensorTileGuid16("0101");
        readonly Guid rawDataGuid = SensorTileDevice.SensorTileGuid16("0102");
        readonly Guid filePrefixGuid = SensorTileDevice.SensorTileGuid16("0103");

        /// <summary>
        /// Shared between the command notification handler, which parses replies into them, and the
        /// code that clears their Updated flags and waits for a reply.
        /// </summary>
        readonly DeviceCommandStatusMessage sensorStatusMessage = new DeviceCommandStatusMessage();
        readonly DeviceCommandVersionMessage deviceSWVersion = new DeviceCommandVersionMessage();
        /// <summary>
        /// Built by SetConfig in the order the samples are interleaved; while it is empty, raw-data
        /// packets are dropped.
        /// </summary>
        private readonly List<string> columnNames = new List<string>();

        private IncomingDataCallback incomingDataCallback;
        public BluetoothLEDevice BleDevice;
        private DeviceCommander deviceCommander;
        private GattDeviceService collectionService;
        private GattCharacteristic commandChar;
        private GattCharacteristic rawDataChar;
        private GattCharacteristic filePrefixChar;
        /// <summary>
        /// Set by SetConfig from the selected collection method; it keeps its earlier value when no
        /// method is selected.
        /// </summary>
        private bool storeToSd;
        /// <summary>
        /// True when the first capture source is the sound source; it also enables writing to the
        /// audio buffer while recording.
        /// </summary>
        private bool isAudio;

        public override string DeviceName { get; set; }
        public override string DeviceId { get; set; }

        /// <summary>
        /// The scan disposes the device it hands over, so only its name, address and id are kept;
        /// Connect opens the device again from the id.
        /// </summary>
        public QuickAiDevice(BluetoothLEDevice device, string deviceName)
        {
            if (device == null)
            {
                return;
            }
            DeviceName = deviceName;
            ConnectionProperty = GetMacAddressString(device.BluetoothAddress);
            DeviceId = device.DeviceId;
        }

        /// <summary>
        /// The write function DeviceCommander uses for every command; a failed GATT status and a
        /// disposed characteristic both give false.
        /// </summary>
        private async Task<bool> DeviceCommandWriteBytes(IBuffer buff)
        {
            try
            {
                GattWriteResult result = await commandChar.WriteValueWithResultAsync(buff);
                return result.Status == GattCommunicationStatus.Success;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public override async Task<bool> Connect()
        {
            if (BleDevice == null)
            {
                // An existing BleDevice is reused; otherwise the device is reopened from the id
                // kept by the constructor.
                BleDevice = await BluetoothLEDevice.FromIdAsync(DeviceId);
                if (BleDevice == null)
                {
                    return false;
                }
            }

            // Uncached, so services come from the device and not from Windows' cache.
            var gattServicesResult = await BleDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
            if (gattServicesResult.Status != GattCommunicationStatus.Success)
            {
                LogManager.Error.Invoke($"Device status: {gattServicesResult.Status}");
                return false;
            }

            collectionService = gattServicesResult.Services.FirstOrDefault(service => service.Uuid == collectionServiceGuid);
            if (collectionService == null)
            {
                LogManager.Error.Invoke("Data capture service was not found in firmware. Flash your device with a binary that has capture mode enabled");
                return false;
            }

            // Each lookup takes the first match. A missing file-prefix characteristic is allowed
            // and only makes RecordData skip the file name.
            commandChar = (await collectionService.GetCharacteristicsForUuidAsync(commandGuid)).Characteristics.FirstOrDefault();
            rawDataChar = (await collectionService.GetCharacteristicsForUuidAsync(rawDataGuid)).Characteristics.FirstOrDefault();
            filePrefixChar = (await collectionService.GetCharacteristicsForUuidAsync(filePrefixGuid)).Characteristics.FirstOrDefault();
            if (commandChar == null || rawDataChar == null)
            {
                LogManager.Error.Invoke("Data capture characteristics were not found in firmware");
                return false;
            }

            // Created on each Connect, after the command characteristic is known, because its
            // writes go through DeviceCommandWriteBytes.
            deviceCommander = new DeviceCommander(DeviceCommandWriteBytes, ByteOrder.LittleEndian);

            // Status and version replies arrive as notifications of the command characteristic.
            var notifyStatus = await commandChar.WriteClientCharacteristicConfigurationDescriptorAsync(
                GattClientCharacteristicConfigurationDescriptorValue.Notify);
            if (notifyStatus != GattCommunicationStatus.Success)
            {
                LogManager.Error.Invoke($"Device command notifications could not be enabled: {notifyStatus}");
                return false;
            }
            // The reply handler is attached before the version query is sent, so the query's
            // answer can be parsed.
            commandChar.ValueChanged += CommandCharacteristicValueChanged;
            BleDevice.ConnectionStatusChanged += CaptureDeviceBluetoothLeConnectionStatusChanged;

            // Cleared first, so only a reply to this query ends the wait and not one left from an
            // earlier connection.
            deviceSWVersion.Updated = false;
            await deviceCommander.SetGetVersion();
            if (!await WaitForReply(() => deviceSWVersion.Updated, "Sensor version"))
            {
                return false;
            }
            // A version reply that arrived in time still fails Connect when the firmware lacks
            // collection support.
            if (!deviceSWVersion.SupportsCollection)
            {
                LogManager.Error.Invoke($"Firmware '{deviceSWVersion.VersionString}' does not support data collection. Flash your device with a binary that has capture mode enabled");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Polls the flag a reply handler sets, for at most 10 seconds.
        /// </summary>
        private static async Task<bool> WaitForReply(Func<bool> updated, string replyName)
        {
            // Checks the flag every 50 ms, so a reply is noticed up to about 50 ms late, and the
            // wait gives up after roughly 200 checks.
            DateTime start = DateTime.Now;
            while (!updated())
            {
                if ((DateTime.Now - start).TotalSeconds >= 10)
                {
                    LogManager.Error.Invoke($"{replyName} could not be retrieved");
                    return false;
                }
                await Task.Delay(50);
            }
            return true;
        }

        private void CommandCharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            var bytes = new byte[args.CharacteristicValue.Length];
            DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(bytes);
            // Empty notifications carry no id and are ignored.
            if (bytes.Length == 0)
            {
                return;
            }

            // The first byte repeats the id of the query being answered.
            switch (bytes[0])
            {
                // Only status and version replies are parsed, each into the shared object that
                // GetSensorStatus or Connect is waiting on; other ids are ignored.
                case (byte)DeviceCommandProtocolDef.TMgmtCmdId.StatusQuery:
                    sensorStatusMessage.ParseNewStatusMessage(bytes);
                    break;
                case (byte)DeviceCommandProtocolDef.TMgmtCmdId.Version:
                    deviceSWVersion.Parse(bytes);
                    break;
            }
        }

        private async Task<bool> GetSensorStatus()
        {
            // The flag is cleared before the query so that an older status does not satisfy the
            // wait.
            sensorStatusMessage.Updated = false;
            await deviceCommander.SetGetStatus();
            return await WaitForReply(() => sensorStatusMessage.Updated, "Sensor status");
        }

        /// <summary>
        /// Sends the configured source as one sensor: clock, cleared sensor list, the sensor with
        /// its parameter bytes, end of list; then reads the status back.
        /// </summary>
        private async Task<bool> LoadConfiguration()
        {
            // Without a configuration or a capture source, nothing is sent and the load fails.
            var captureSource = SensorConfiguration?.CaptureSources.FirstOrDefault();
            if (captureSource == null)
            {
                return false;
            }

            // The rate is sent as an unsigned value in Hz; the sensor id depends on the source
            // name.
            var sensorCommon = new DeviceCommandSensorCommon { RateHz = (uint)captureSource.SampleRate };
            switch (captureSource.Name)
            {
                case CapturePluginHelper.SOURCE_SOUND_NAME:
                    // The audio sensor id is built from the sample rate cast to short, with a
                    // second argument of 1.
                    sensorCommon.SensorId = DeviceCommandValues.MakeAudioSensorId((short)captureSource.SampleRate, 1);
                    break;
                case CapturePluginHelper.SOURCE_LTC1859_MAYHEW_NAME:
                    sensorCommon.SensorId = DeviceCommandValues.SensorAdcMayhewLtc1859A;
                    break;
                case CapturePluginHelper.SOURCE_AD7476_NAME:
                    sensorCommon.SensorId = DeviceCommandValues.SensorAd7476;
                    break;
                // Any other source name is treated as motion; with neither accelerometer nor
                // gyroscope selected, the id is the bare base.
                default:
                    // Motion: the base id plus one bit per selected motion sensor.
                    sensorCommon.SensorId = DeviceCommandValues.SensorEngValueImuBase
                        + (captureSource.SensorInfos.Any(s => s.Type == CapturePluginHelper.SENSOR_ACCELEROMETER_NAME) ? DeviceCommandValues.SensorEngValueImuAgmAccelBit : 0u)
                        + (captureSource.SensorInfos.Any(s => s.Type == CapturePluginHelper.SENSOR_GYROSCOPE_NAME) ? DeviceCommandValues.SensorEngValueImuAgmGyroBit : 0u);
                    break;
            }

            // Parameter values in sensor order, each little-endian in its NumBytes (0 counts as 1).
            var configBytes = new List<byte>();
            // Sensors without parameters contribute nothing. Example: Value 258 with NumBytes 2
            // adds 0x02 0x01, while NumBytes 0 adds only 0x02; a NumBytes beyond the value's size
            // adds every byte the value has.
            foreach (var sensorParameter in captureSource.SensorInfos.Where(s => s.Parameters != null).SelectMany(s => s.Parameters))
            {
                configBytes.AddRange(EndianBitConverter.LittleEndian.GetBytes(sensorParameter.Value).Take(Math.Max(sensorParameter.NumBytes, 1)));
            }

            // The && chain stops at the first command that fails, so no later command is sent
            // after a failure.
            bool sent = await deviceCommander.ClearStatusErrors()
                        && await deviceCommander.SetUnixTimeStamp()
                        && await deviceCommander.ClearSensors()
                        && await deviceCommander.AddSensor(sensorCommon, configBytes.ToArray())
                        && await deviceCommander.SensorConfigDone();
            if (!sent)
            {
                LogManager.Error.Invoke("Sensor configuration could not be sent to the device");
                return false;
            }

            // A fixed 200 ms pause separates the last command from the status query.
            DeviceCommander.ThreadSleepMs(200);
            // Success needs a status reply within 10 seconds that flags no error.
            return await GetSensorStatus() && !sensorStatusMessage.AnyError;
        }

        public override async Task<bool> StartReceivingSensorData()
        {
            // The configuration is sent on every start, so changes made through SetConfig reach
            // the device here.
            if (!await LoadConfiguration())
            {
                return false;
            }

            // On the SD card nothing is streamed; the UI is told the device is in flash-only mode.
            if (storeToSd)
            {
                // The model properties are set through ObjectHelper.ThreadInvoke rather than
                // directly from this thread.
                ObjectHelper.ThreadInvoke(() =>
                {
                    CaptureDataSupport.Model.DeviceFlashDataOnly = true;
                    CaptureDataSupport.Model.DeviceFlashText = Properties.Resources.DeviceFlashOnlyNotRecording;
                });
                return true;
            }

            try
            {
                // Raw-data notifications are enabled only for streaming, and only after the
                // configuration was accepted.
                var status = await rawDataChar.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.Notify);
                if (status != GattCommunicationStatus.Success)
                {
                    LogManager.Error.Invoke($"Sensor notifications could not be enabled: {status}");
                    return false;
                }
                // Removing the handler before adding it keeps a single subscription when streaming
                // is started again.
                rawDataChar.ValueChanged -= RawDataCharacteristicValueChanged;
                rawDataChar.ValueChanged += RawDataCharacteristicValueChanged;
                return true;
            }
            catch (ObjectDisposedException)
            {
                // A disposed characteristic is reported as false.
                return false;
            }
        }

        private async void RawDataCharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            var bytes = new byte[args.CharacteristicValue.Length];
            DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(bytes);
            // Packets are copied but dropped while no columns are known or no callback is set.
            if (columnNames.Count == 0 || incomingDataCallback == null)
            {
                return;
            }

            // Only whole samples (one value per column) are passed on.
            int sampleCount = bytes.Length / 2 / columnNames.Count * columnNames.Count;
            // Example: 3 columns and a 20-byte packet give 20/2 = 10 values, cut down to 9 (three
            // rows); the tenth value and any odd trailing byte are ignored.
            var samples = new List<short>(sampleCount);
            for (int i = 0; i < sampleCount; i++)
            {
                samples.Add(EndianBitConverter.LittleEndian.ToInt16(bytes, i * 2));
            }
            // Packets shorter than one row give no samples and are dropped.
            if (samples.Count == 0)
            {
                return;
            }

            // The flat, interleaved list and the column names go to
            // BuildDataDictionaryFromMultiSamplePacket, whose result is handed to the callback.
            await incomingDataCallback(DeviceName, CaptureDataSupport.BuildDataDictionaryFromMultiSamplePacket(columnNames, samples));
            // Audio samples go to the audio buffer only after the callback has finished and only
            // while recording.
            if (isAudio && CaptureDataSupport.Model.IsRecording)
            {
                CaptureDataSupport.WriteAudioInt16Buffer(samples);
            }
        }

        public override Task<bool> StopReceivingSensorData()
        {
            // Hands the raw-data characteristic and its handler to the base class's
            // StopNotifications.
            return StopNotifications(rawDataChar, RawDataCharacteristicValueChanged);
        }

        public override Task<bool> Disconnect()
        {
            // Handlers are removed before the characteristics are released.
            if (rawDataChar != null)
            {
                rawDataChar.ValueChanged -= RawDataCharacteristicValueChanged;
            }
            if (commandChar != null)
            {
                commandChar.ValueChanged -= CommandCharacteristicValueChanged;
            }
            if (BleDevice != null)
            {
                BleDevice.ConnectionStatusChanged -= CaptureDeviceBluetoothLeConnectionStatusChanged;
            }
            commandChar = null;
            rawDataChar = null;
            filePrefixChar = null;
            // Clearing these fields makes the next Connect rediscover the service and
            // characteristics and build a new DeviceCommander.
            collectionService?.Dispose();
            collectionService = null;
            BleDevice?.Dispose();
            BleDevice = null;
            // Clears any flash-only text set by StartReceivingSensorData or RecordData.
            CaptureDataSupport.Model.DeviceFlashText = string.Empty;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Keeps the configuration and works out the stream's columns: the sensor type plus each
        /// column suffix (X, Y, Z for three-column sensors without suffixes).
        /// </summary>
        public override void SetConfig(CaptureDeviceInfo captureDeviceConfig, bool showMessages = false)
        {
            SensorConfiguration = captureDeviceConfig;
            // First throws when there are no capture sources; any later sources are ignored.
            var captureSource = captureDeviceConfig.CaptureSources.First();
            SampleRate = captureSource.SampleRate;
            isAudio = captureSource.Name == CapturePluginHelper.SOURCE_SOUND_NAME;

            // The list is rebuilt from scratch on each call, so columns from an earlier
            // configuration do not linger.
            columnNames.Clear();
            foreach (var sensor in captureSource.SensorInfos)
            {
                // Examples for a sensor of type T: suffixes a and b give Ta and Tb; three columns
                // without suffixes give TX, TY and TZ; one column gives T; two give T1 and T2;
                // zero columns give nothing.
                var suffixes = sensor.ColumnSuffixNames?.Count > 0 ? sensor.ColumnSuffixNames
                    : sensor.ColumnCount == 3 ? new List<string> { "X", "Y", "Z" }
                    : Enumerable.Range(1, sensor.ColumnCount).Select(i => sensor.ColumnCount == 1 ? "" : i.ToString()).ToList();
                columnNames.AddRange(suffixes.Select(suffix => sensor.Type + suffix));
            }

            // The column names are already rebuilt at this point; without a collection method,
            // storeToSd and the audio streaming flag keep their earlier values.
            if (CaptureDataSupport.Model.SelectedCollectionMethod == null)
            {
                if (showMessages)
                {
                    LogManager.ErrorToast("Collection method not selected");
                }
                return;
            }
            storeToSd = CapturePluginHelper.COLLECTION_METHOD_SD_CARD.Equals(CaptureDataSupport.Model.SelectedCollectionMethod.Name);
            // Audio counts as streaming only when it is not going to the SD card.
            CaptureDataSupport.Model.StreamingAudioData = isAudio && !storeToSd;
        }

        public override void SetCallback(IncomingDataCallback cb)
        {
            // Replaces any earlier callback.
            incomingDataCallback = cb;
        }

        /// <summary>
        /// Writes the file-name prefix (at most 20 characters) and, when collecting to the SD
        /// card, starts or stops the recording there and checks the device status.
        /// </summary>
        public override async Task<bool> RecordData(bool record)
        {
            // The file name is written only when starting, and only if the board exposes the
            // prefix characteristic. Example: a 25-character name keeps its first 20 characters,
            // and a null name is sent as an empty string.
            if (record && filePrefixChar != null)
            {
                string fileNamePrefix = CaptureDataSupport.Model.FileNameNoExtension ?? "";
                if (fileNamePrefix.Length > QUICKAI_FILE_NAME_PREFIX_MAX_LENGTH)
                {
                    fileNamePrefix = fileNamePrefix.Substring(0, QUICKAI_FILE_NAME_PREFIX_MAX_LENGTH);
                }
                var writer = new DataWriter();
                // DataWriter writes the string in its default UTF-8 encoding.
                writer.WriteString(fileNamePrefix);
                if (await filePrefixChar.WriteValueAsync(writer.DetachBuffer()) != GattCommunicationStatus.Success)
                {
                    LogManager.Error.Invoke("File name could not be set on the device");
                    return false;
                }
                // A 200 ms pause follows the file-name write, before any recording command.
                DeviceCommander.ThreadSleepMs(200);
            }

            // When streaming, recording happens in the app, so nothing more is sent to the board.
            if (!storeToSd)
            {
                return true;
            }

            if (record)
            {
                // Each start gets a new recording id; a stop reuses the current one.
                CurrentRecordingGuid = Guid.NewGuid();
            }
            bool success = record ? await deviceCommander.SensorRecordStart(CurrentRecordingGuid)
                                  : await deviceCommander.SensorRecordStop();
            if (!success)
            {
                return false;
            }

            // The board is given 750 ms before its status is read.
            DeviceCommander.ThreadSleepMs(750);
            // A start succeeds when the device reports it is recording, a stop when it is not.
            success = await GetSensorStatus() && sensorStatusMessage.IsRecording == record;
            // The UI shows recording only after a confirmed start; a failed start or any stop
            // shows not recording.
            CaptureDataSupport.Model.DeviceFlashText = record && success ? Properties.Resources.DeviceFlashOnlyRecording : Properties.Resources.DeviceFlashOnlyNotRecording;
            if (record && !success)
            {
                // A failed start clears the recording id; a failed stop keeps it.
                CurrentRecordingGuid = Guid.Empty;
            }
            return success;
        }
    }
}
