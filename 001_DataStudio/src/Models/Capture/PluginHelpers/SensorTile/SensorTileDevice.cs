/*
 * Connects to a Bluetooth LE motion sensor, finds one custom GATT service and three of its
 * characteristics, and turns the capture configuration into device settings. Connect must run
 * first: it resolves the device, looks up the service and characteristics, and creates the
 * DeviceCommander, whose command writes go through DeviceCommandWriteBytes. SetConfig rebuilds
 * currentDeviceConfig and picks the collection method, and StartReceivingSensorData then loads
 * that configuration onto the device. Raw-data notifications are decoded into named channels for
 * the callback given to SetCallback. Command-characteristic notifications fill the shared status
 * and version messages that GetSensorStatus and GetDeviceSWVersion wait on, and RecordData relies
 * on the status message to confirm a record start or stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Runtime.InteropServices;
using BitConverter;
using Windows.Devices.Enumeration;
using System.Threading;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.Models.Capture.PluginHelpers.QuickAI;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Models.Capture.PluginHelpers.SensorTile
{
    partial class SensorTileDevice : CaptureDevice
    {
        /// <summary>
        /// Cap in characters on the prefix SetFileName writes, so a 25-character file name is cut
        /// to its first 20.
        /// </summary>
        private const int QUICKAI_FILE_NAME_PREFIX_MAX_LENGTH = 20;

        /// <summary>
        /// Shared with CommandCharacteristic_ValueChanged, which parses replies whose first byte is
        /// 252 into it; GetSensorStatus clears Updated and waits for that parse.
        /// </summary>
        readonly DeviceCommandStatusMessage sensorStatusMessage = new DeviceCommandStatusMessage();
        /// <summary>
        /// Filled by replies whose first byte is 249 and waited on by GetDeviceSWVersion in the
        /// same way.
        /// </summary>
        readonly DeviceCommandVersionMessage deviceSWVersion = new DeviceCommandVersionMessage();
        /// <summary>
        /// These UUIDs share one base and differ only in the fragment passed to SensorTileGuid16;
        /// Connect matches services and characteristics against them.
        /// </summary>
        readonly Guid sensorTileCollectionServiceGuid = SensorTileGuid16("0100");
        readonly Guid tileCommandGuid = SensorTileGuid16("0101");
        readonly Guid tileRawDataGuid = SensorTileGuid16("0102");
        readonly Guid tileFilePrefixGuid = SensorTileGuid16("0103");

        /// <summary>
        /// Set by SetCallback. SensorTileRawDataChanged calls it without a null check, so it must
        /// be set before raw notifications arrive.
        /// </summary>
        private IncomingDataCallback incomingDataCallback;
        public BluetoothLEDevice BleDevice;
        DeviceCommander deviceCommander;
        /// <summary>
        /// Stays null until SetConfig runs and is replaced on each SetConfig; the raw-data handler
        /// reads its flags to choose which channels to decode.
        /// </summary>
        private QuickAIMotionConfig currentDeviceConfig;
        private GattDeviceService sensorTileCollectionService;
        private GattDeviceService sensorTileDeviceInfoService;
        /// <summary>
        /// When true, StartReceivingSensorData skips TileEnableNotifications and RecordData sends
        /// record start and stop commands; when false, RecordData stops after the file name.
        /// </summary>
        private bool deviceStoringToFlash = false;

        /// handles for all our characteristics
        private GattCharacteristic sensorTileCollectionCommandChar;
        private GattCharacteristic sensorTileRawChar;
        private GattCharacteristic sensorTileFilePrefixChar;

        /// <summary>
        /// The fragment follows "4242" to form the first group, so "0101" gives
        /// "42420101-5a22-46dd-90f7-7af26f723159"; anything but four hex digits makes the Guid
        /// constructor throw.
        /// </summary>
        public static Guid SensorTileGuid16(string x) { return new Guid("4242" + x + "-5a22-46dd-90f7-7af26f723159"); }

        public sealed override string DeviceName { get; set; }
        public sealed override string DeviceId { get; set; }

        /// <summary>
        /// BleDevice is not taken from the argument; Connect looks the device up again by DeviceId.
        /// A null device leaves every property unset.
        /// </summary>
        public SensorTileDevice(BluetoothLEDevice device, string deviceName)
        {
            if (device == null)
            {
                return;
            }
            DeviceName = deviceName;
            var deviceMac = GetMacAddressString(device.BluetoothAddress);
            // Holds the text form of the device's Bluetooth address.
            ConnectionProperty = deviceMac;
            DeviceId = device.DeviceId;
        }

        /// <summary>
        /// Writes a buffer to the device command characteristic
        /// Using this generic to make it easier to abstract between devices.
        /// </summary>
        private async Task<bool> DeviceCommandWriteBytes(IBuffer buff)
        {
            try
            {
                GattWriteResult x = await sensorTileCollectionCommandChar.WriteValueWithResultAsync(buff);
                return x.Status == GattCommunicationStatus.Success;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public async override Task<bool> Connect()
        {
            // The device is looked up by DeviceId only while BleDevice is null; later calls reuse
            // the stored instance.
            if (BleDevice == null)
            {
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(3000);
                var deviceLookup = Task.Run(async () => { return await BluetoothLEDevice.FromIdAsync(this.DeviceId); }, cancellationTokenSource.Token);
                // Result blocks the caller until FromIdAsync finishes; a null result means no
                // device matched the id, and the connect fails.
                BleDevice = deviceLookup.Result;
                if (BleDevice == null)
                {
                    return false;
                }
            }
            DeviceAccessStatus accessStatus = await BleDevice.RequestAccessAsync();
            CancellationTokenSource gattCancellationTokenSource = new CancellationTokenSource(5000);
            // Uncached asks the device itself for its services rather than a stored copy, so the
            // list matches the firmware now running.
            var gattServicesLookup = Task.Run(() => { return this.BleDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached); }, gattCancellationTokenSource.Token);
            var gattServicesResult = await gattServicesLookup.Result;
            if (gattServicesResult.Status != GattCommunicationStatus.Success)
            {
                LogManager.Error.Invoke(
                    $"Device status: {gattServicesResult.Status}");
                return false;
            }
            // Created before the characteristics are found; its writes target
            // sensorTileCollectionCommandChar, which is assigned below, and commands are
            // little-endian.
            deviceCommander = new DeviceCommander(DeviceCommandWriteBytes, ByteOrder.LittleEndian);
            // find our service
            this.sensorTileCollectionService = gattServicesResult.Services.FirstOrDefault(service => service.Uuid == sensorTileCollectionServiceGuid);

            if (this.sensorTileCollectionService == null)
            {
                LogManager.Error.Invoke($"Data capture service was not found in firmware. Flash your device with a binary that has capture mode enabled");
                return false;
            }

            try
            {
                var result = await this.sensorTileCollectionService.GetCharacteristicsAsync();
                var charResult = await this.sensorTileCollectionService.GetCharacteristicsForUuidAsync(tileCommandGuid);
                // Each lookup keeps the first matching characteristic, or null when none matches.
                this.sensorTileCollectionCommandChar = charResult.Characteristics.FirstOrDefault();

                charResult = await this.sensorTileCollectionService.GetCharacteristicsForUuidAsync(tileRawDataGuid);
                this.sensorTileRawChar = charResult.Characteristics.FirstOrDefault();

                charResult = await this.sensorTileCollectionService.GetCharacteristicsForUuidAsync(tileFilePrefixGuid);
                this.sensorTileFilePrefixChar = charResult.Characteristics.FirstOrDefault();
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            this.BleDevice.ConnectionStatusChanged += CaptureDeviceBluetoothLeConnectionStatusChanged;
            Thread.Sleep(500);
            return true;
        }

        private async Task<bool> SetFileName()
        {
            String fileNamePrefix = CaptureDataSupport.Model.FileNameNoExtension;
            // The limit counts characters, while WriteString encodes as UTF-8 by default, so
            // non-ASCII names take more bytes than characters.
            if (fileNamePrefix.Length > QUICKAI_FILE_NAME_PREFIX_MAX_LENGTH)
            {
                fileNamePrefix = fileNamePrefix.Substring(0, QUICKAI_FILE_NAME_PREFIX_MAX_LENGTH);
            }
            var writer = new DataWriter();
            writer.WriteString(fileNamePrefix);
            try
            {
                var x = await sensorTileFilePrefixChar.WriteValueAsync(writer.DetachBuffer());
                return x == GattCommunicationStatus.Success;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Each packet holds six little-endian int16 values: accelerometer X, Y, Z at bytes 0, 2, 4
        /// and gyroscope X, Y, Z at 6, 8, 10. The offsets are fixed, so with only the gyroscope
        /// enabled it is still read from byte 6. For example, bytes 0x10 0x00 at offset 0 give
        /// AccelerometerX = 16.
        /// </summary>
        private async void SensorTileRawDataChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            var bytes = new byte[args.CharacteristicValue.Length];
            var reader = Windows.Storage.Streams.DataReader.FromBuffer(args.CharacteristicValue);
            reader.ReadBytes(bytes);
            Dictionary<String, Object> streams = new Dictionary<String, Object>();
            // Only notifications from the raw-data characteristic are decoded; any other sender
            // produces no callback.
            if (sensorTileRawChar != null && sender == sensorTileRawChar)
            {
                if (currentDeviceConfig.GetAccelerometer)
                {
                    streams.Add("AccelerometerX", EndianBitConverter.LittleEndian.ToInt16(bytes, 0));
                    streams.Add("AccelerometerY", EndianBitConverter.LittleEndian.ToInt16(bytes, 2));
                    streams.Add("AccelerometerZ", EndianBitConverter.LittleEndian.ToInt16(bytes, 4));
                }
                if (currentDeviceConfig.GetGyroscope)
                {
                    streams.Add("GyroscopeX", EndianBitConverter.LittleEndian.ToInt16(bytes, 6));
                    streams.Add("GyroscopeY", EndianBitConverter.LittleEndian.ToInt16(bytes, 8));
                    streams.Add("GyroscopeZ", EndianBitConverter.LittleEndian.ToInt16(bytes, 10));
                }

                // The callback gets a new dictionary built from the decoded channels.
                await incomingDataCallback(DeviceName, new Dictionary<string, object>(streams));
            }
        }

        public async override Task<bool> StartReceivingSensorData()
        {
            // Nothing starts unless loading the current sensor configuration succeeds; after that,
            // live streaming and flash storage take different paths.
            if (await DeviceCommandLoadConfiguration(CaptureDataSupport.Model.CurrentSensorConfiguration))
            {
                if (!deviceStoringToFlash)
                {
                    return await this.TileEnableNotifications();
                }

                // In flash-only mode no notifications are enabled; the model is told the device
                // stores to flash and shows not-recording text until RecordData starts a
                // recording.
                ObjectHelper.ThreadInvoke(() =>
                {
                    CaptureDataSupport.Model.DeviceFlashDataOnly = deviceStoringToFlash;
                    CaptureDataSupport.Model.DeviceFlashText = Properties.Resources.DeviceFlashOnlyNotRecording;
                });

                return true;
            }
            return false;
        }

        private void CommandCharacteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            var bytes = new byte[args.CharacteristicValue.Length];
            var reader = Windows.Storage.Streams.DataReader.FromBuffer(args.CharacteristicValue);
            reader.ByteOrder = ByteOrder.LittleEndian;
            reader.ReadBytes(bytes);

            // The first byte is the reply type; replies with any type other than 252 or 249 are
            // ignored, and the parsers get the whole buffer, type byte included.
            byte command = bytes[0];
            Console.WriteLine(bytes);
            switch (command)
            {
                case 252:
                    sensorStatusMessage.ParseNewStatusMessage(bytes);
                    break;
                case 249:
                    deviceSWVersion.Parse(bytes);
                    break;
            }
        }

        private async Task<bool> GetSensorStatus()
        {
            // Updated is cleared before the request, so an earlier reply cannot satisfy this wait.
            sensorStatusMessage.Updated = false;
            DateTime currentTime = DateTime.Now;
            await deviceCommander.SetGetStatus();
            // The loop has no await, so it spins on the calling thread until the notification
            // handler sets Updated or 10 seconds pass. A reply after 0.3 s returns true; no reply
            // logs an error and returns false.
            while (!sensorStatusMessage.Updated)
            {
                TimeSpan elapsed = new TimeSpan(DateTime.Now.Ticks - currentTime.Ticks);
                if (elapsed.TotalSeconds >= 10)
                {
                    LogManager.Error.Invoke("Sensor Status could not be retrieved");
                    return false;
                }
            }

            return true;
        }

        private async Task<bool> GetDeviceSWVersion()
        {
            // Same clear, request and 10-second wait as GetSensorStatus, but for the version
            // reply.
            deviceSWVersion.Updated = false;
            DateTime currentTime = DateTime.Now;
            await deviceCommander.SetGetVersion();
            while (!deviceSWVersion.Updated)
            {
                TimeSpan elapsed = new TimeSpan(DateTime.Now.Ticks - currentTime.Ticks);
                if (elapsed.TotalSeconds >= 10)
                {
                    LogManager.Error.Invoke("Sensor version could not be retrieved");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Order: write the file prefix when starting, pause 200 ms, and in flash mode send start
        /// or stop, pause 750 ms, then confirm through a status request.
        /// </summary>
        public async override Task<bool> RecordData(bool record)
        {
            if (record)
            {
                if (!await SetFileName())
                {
                    LogManager.Error.Invoke("File name could not be set on SensorTile");
                    return false;
                }

                DeviceCommander.ThreadSleepMs(200);
            }

            // When not storing to flash, starting needs only the file prefix and stopping returns
            // true at once, with no command sent.
            if (!deviceStoringToFlash)
            {
                return true;
            }

            // A new GUID is made for both start and stop, but only SensorRecordStart receives it.
            CurrentRecordingGuid = Guid.NewGuid();

            bool success = record ? await deviceCommander.SensorRecordStart(CurrentRecordingGuid) : 
                                                 await deviceCommander.SensorRecordStop();

            if (!success)
            {
                return false;
            }

            DeviceCommander.ThreadSleepMs(750);

            success = await GetSensorStatus();
            // The result counts as success only when the device's reported IsRecording matches
            // the requested state.
            success = success && sensorStatusMessage.IsRecording == record;
            // Recording text appears only after a successful start; a failed start or any stop
            // shows not-recording text.
            CaptureDataSupport.Model.DeviceFlashText = record & success ? Properties.Resources.DeviceFlashOnlyRecording : Properties.Resources.DeviceFlashOnlyNotRecording;
            if (!success)
            {
                // Any failure, whether start or stop, clears the recording GUID.
                CurrentRecordingGuid = Guid.Empty;
            }

            return success;
        }

        private void ResetConfig()
        {
            currentDeviceConfig = new QuickAIMotionConfig();
        }

        /// <summary>
        /// ResetConfig runs first so flags from an earlier configuration do not carry over. Motion
        /// wins when both sources exist; with neither, SampleRate keeps its old value and the flags
        /// keep their defaults.
        /// </summary>
        public override void SetConfig(DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo.CaptureDeviceInfo sensorConfiguration, bool showMessages)
        {
            ResetConfig();
            DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo.CaptureSource motionSource = sensorConfiguration.CaptureSources.FirstOrDefault(s => s.Name.Equals("Motion"));
            DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo.CaptureSource audioSource = sensorConfiguration.CaptureSources.FirstOrDefault(s => s.Name.Equals("Audio"));
            if (motionSource != null)
            {
                this.SampleRate = motionSource.SampleRate;
                currentDeviceConfig.GetAudio = false;
                currentDeviceConfig.GetAccelerometer = motionSource.SensorInfos.FirstOrDefault(s => s.Type.Equals("Accelerometer")) != null;
                currentDeviceConfig.GetGyroscope = motionSource.SensorInfos.FirstOrDefault(s => s.Type.Equals("Gyroscope")) != null;
                // The sample rate's text must be an integer within short range, or short.Parse
                // throws; a rate of 104 gives 104.
                currentDeviceConfig.MotionFrequency = short.Parse(motionSource.SampleRate.ToString());
            }
            else if(audioSource != null)
            {
                this.SampleRate = audioSource.SampleRate;
                currentDeviceConfig.GetAudio = true;
                currentDeviceConfig.GetAccelerometer = false;
                currentDeviceConfig.GetGyroscope = false;
            }

            // Deliberately limit SensorTile to 208Hz with live streaming, instead force with a sdcard plugin, and 13 suite or later
            bool currentCollectionMethodSdCard = "sd_card".Equals(CaptureDataSupport.Model.SelectedCollectionMethod?.Name);
            // A rate of 208 or more forces sd_card, so 416 with live switches to sd_card, while
            // 104 keeps live. With no sd_card method, FirstOrDefault leaves the selection null,
            // which the next check catches.
            if (this.SampleRate >= 208 && !currentCollectionMethodSdCard)
            {
                CaptureDataSupport.Model.SelectedCollectionMethod =
                    CaptureDataSupport.Model.CollectionMethods.FirstOrDefault(
                        c => c.Name.Equals("sd_card"));
                if (showMessages)
                {
                    LogManager.InfoToast("Collection method SD Card required for sample rate 208Hz and above");
                }
            }

            if (CaptureDataSupport.Model.SelectedCollectionMethod == null)
            {
                if (showMessages)
                {
                    LogManager.ErrorToast("Collection method not selected");
                }

                // Returning here leaves StoreToSD at the value ResetConfig gave it.
                return;
            }

            // Any other method name also leaves StoreToSD at the reset value.
            switch (CaptureDataSupport.Model.SelectedCollectionMethod.Name)
            {
                case "sd_card":
                    currentDeviceConfig.StoreToSD = true;                    
                    break;
                case "live":
                    currentDeviceConfig.StoreToSD = false;
                    break;
            }
        }

        public override void SetCallback(IncomingDataCallback cb)
        {
            // Replaces any earlier callback; only one receiver gets decoded samples.
            this.incomingDataCallback = cb;
        }
    }
}
