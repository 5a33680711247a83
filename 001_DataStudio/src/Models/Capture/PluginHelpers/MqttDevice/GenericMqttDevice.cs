/*
 * Controls a sensor device through a bridge built from serial-port settings, a locally started
 * broker process and an MQTT client that sends requests and receives replies. SetConfig must run
 * before Connect, because Connect reads the configured byte order. Connect starts the broker,
 * opens the bridge, connects the client and reads the device's version, identifiers and compile
 * time. StartReceivingSensorData registers each configured sensor and combination and starts live
 * streaming for those the device reports as live-capable; decoded packets go to the callback given
 * to SetCallback. A single topic handler stores replies in shared response fields, and the request
 * methods poll those fields until a timeout. RecordData starts and stops collection to onboard
 * flash or SD card with a timer that watches the device's recording state, and
 * RetrieveFileFromDevice lists device storage and copies a file out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using BitConverter;

using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Properties;
using DataStudio.Support;
using static DataStudio.Support.CaptureDataSupport;

using MqttSnUdpBridge;
using TelsaNo;

using TelsaNo.Topics;
using TelsaNo.Topics.Collect;
using TelsaNo.Topics.LiveSensors;
using TelsaNo.Topics.Sensor;
using TelsaNo.Topics.Storage;
using TelsaNo.Topics.System;

using Point = System.Windows.Point;

namespace DataStudio.Models.Capture.PluginHelpers.MqttDevice
{
    /// <summary>
    /// Subclass of CaptureDevice. Fields marked internal can be read by other classes in the
    /// assembly, and RetrieveFileFromDevice passes this instance to MqttGetFileTask.
    /// </summary>
    public class GenericMqttDevice : CaptureDevice
    {
        /// <summary>
        /// Column budget for one live packet. Both GetMinimumSamplesPerPacket overloads divide it
        /// by a column count.
        /// </summary>
        private const int MaxColumnsPerPacket = 6;
        /// <summary>
        /// Set by SetCallback and awaited for every decoded live packet in ProcessLiveData, so it
        /// must be set before streaming starts.
        /// </summary>
        private IncomingDataCallback incomingDataCallback;
        private GatewayUdpBridge mqttSnUdpBridge;
        private readonly NorleRioInterfaceConfig interfaceConfig;
        internal MqttClientConnection mqttClient;
        internal SystemVersionResponse deviceVersion;
        internal SystemDeviceUuidResponse deviceIdentifiers;
        internal SystemCompileTimeResponse deviceCompileTime;
        internal SystemStatusResponse deviceStatus;
        /// <summary>
        /// Broker process started by RunRsmbBroker. It is killed when the bridge socket fails to
        /// open, and again in Disconnect.
        /// </summary>
        private Process rsmbProcess;
        /// <summary>
        /// Replaced before each list request. DeviceParsedMqttMessageHandler then overwrites it
        /// with the device's reply.
        /// </summary>
        private LiveSensorListResponse availableLiveSensorList;
        /// <summary>
        /// Built by ConfigureDeviceAsync. StartReceivingSensorData removes any sensor the device
        /// does not list as live before sending it.
        /// </summary>
        private LiveSensorSetRateRequest liveStreamConfig;
        private LiveSensorStart liveStreamStart;
        /// <summary>
        /// Matched against the SensorId of each live packet to find its column names. Holds one
        /// entry per combination and one per uncombined sensor.
        /// </summary>
        private List<SensorMap> sensorMaps;
        /// <summary>
        /// Set by DeviceErrorHandler and cleared only in Connect. RecordData checks it shortly
        /// after asking the device to start collecting.
        /// </summary>
        private bool isDeviceStatusError;
        /// <summary>
        /// File transfer in progress. The handler forwards storage data replies to it only while it
        /// is non-null.
        /// </summary>
        private MqttGetFileTask mqttGetFileTask;
        private bool isFetchingDirectory;
        /// <summary>
        /// Receives directory replies. The handler appends to it only after
        /// GetDeviceDirectoryListing has created it.
        /// </summary>
        private List<StorageDirResponse> directoryList;
        /// <summary>
        /// Taken from the serial configuration. GetLiveStreamCountDown replaces a value of zero or
        /// less with 100 for good.
        /// </summary>
        private int maxLiveSampleRate;
        /// <summary>
        /// Records the prefix as soon as SetFilePrefix sends it, before the device confirms it.
        /// </summary>
        internal string currentFilePrefix;
        private System.Windows.Threading.DispatcherTimer deviceRecordingChecker;
        public CaptureDeviceInfo sensorConfiguration;

        /// <summary>
        /// Creates the interface config and placeholder version and status replies.
        /// GetDeviceStatusAsync writes to deviceStatus before any reply has arrived, so that field
        /// must not be null.
        /// </summary>
        private GenericMqttDevice()
        {
            interfaceConfig = new NorleRioInterfaceConfig();
            deviceVersion = new SystemVersionResponse();
            deviceStatus = new SystemStatusResponse();
        }

        /// <summary>
        /// Copies port, baud and live-rate limit from the serial configuration into the bridge's
        /// interface config, and clears the BLE and WiFi selections so the serial configuration is
        /// the only one set.
        /// </summary>
        public GenericMqttDevice(PluginSerialConfigurationDto pluginSerialConfig, string deviceName)
            : this()
        {
            ConnectionProperty = pluginSerialConfig.ComPort;
            DeviceName = deviceName;
            SelectedPluginSerialConfiguration = pluginSerialConfig;
            SelectedBleConfiguration = null;
            SelectedPluginWiFiConfiguration = null;
            interfaceConfig.BaudRate = (int)SelectedPluginSerialConfiguration.Baud;
            interfaceConfig.SerialPortString = pluginSerialConfig.ComPort;
            maxLiveSampleRate = pluginSerialConfig.MaxLiveSampleRate;
        }

        public override async Task<bool> StartReceivingSensorData()
        {
            // Both steps run before either result is checked, so the live list is requested even
            // when configuration failed.
            var deviceConfigured = await ConfigureDeviceAsync();
            var deviceLiveModeSet = await GetLiveSensorListAsync();

            if (!deviceConfigured || !deviceLiveModeSet)
            {
                return false;
            }
            await Task.Delay(200);

            // Iterates over a copy so entries can be removed from SensorRateList without changing
            // the collection being enumerated.
            var activeSensorListCopy = liveStreamConfig.SensorRateList.ToArray();
            // Keeps only sensors whose id appears in the device's live sensor list. For example,
            // with configured ids 1, 2 and 5 and live ids 1 and 2, id 5 is removed.
            foreach (var sensorItem in activeSensorListCopy.Where(sensorItem => availableLiveSensorList.SensorList.All(c => c.SensorId != sensorItem.SensorId)))
            {
                liveStreamConfig.SensorRateList.Remove(sensorItem);
            }

            // Sends the rate request and then the start request. Only the start request's result
            // is returned.
            if (liveStreamConfig.SensorRateList.Count > 0)
            {
                await mqttClient.PublishMessageWithWait(liveStreamConfig, 300);
                var deviceStarted = await mqttClient.PublishMessageWithWait(liveStreamStart, 300);
                return deviceStarted;
            }

            // No sensor can stream live, so the model switches to flash-only mode with its status
            // text. The method still returns true, although nothing is streamed.
            Model.DeviceHasDownSampledData = false;
            Model.DeviceFlashDataOnly = true;
            Model.DeviceFlashText = DataStudio.Properties.Resources.DeviceFlashOnlyNotRecording;

            return true;
        }

        public override async Task<bool> StopReceivingSensorData()
        {
            // Publishes without waiting for a confirmation and returns the publish result.
            bool busStopped = await mqttClient.PublishMessage(new LiveSensorStop());
            return busStopped;
        }

        public override async Task<bool> Connect()
        {
            // A new bridge is created on each connect, and its disconnect event is hooked before
            // anything is opened.
            mqttSnUdpBridge = new GatewayUdpBridge(interfaceConfig);
            mqttSnUdpBridge.DeviceDisconnected += MqttBridgeDeviceDisconnected;

            Model.DeviceStatusText = DataStudio.Properties.Resources.StartingRsmbText;
            isDeviceStatusError = false;

            // The broker must be running before the bridge socket opens. If it cannot start,
            // Connect returns false immediately.
            var rsmbRunning = RunRsmbBroker();

            if (!rsmbRunning)
            {
                return false;
            }
            await Task.Delay(500);
            var bridgeOpen = mqttSnUdpBridge.ConnectSocket();
            if (!bridgeOpen)
            {
                // Stops the broker that was just started, so it does not stay running after a
                // failed connect.
                if (!rsmbProcess.HasExited)
                {
                    rsmbProcess.Kill();
                }
                return false;
            }
            // bridgeOpen now holds the StartBridge result, which is checked only at the end
            // together with the other results.
            bridgeOpen = mqttSnUdpBridge.StartBridge();

            Model.DeviceStatusText = DataStudio.Properties.Resources.MqttSNHandShakeText;

            try
            {
                // Waits 5.5 seconds during the handshake stage shown in the status text, and only
                // then creates the client.
                await Task.Delay(5500);
                // Every reply from the device goes to DeviceParsedMqttMessageHandler.
                mqttClient = new MqttClientConnection(DeviceParsedMqttMessageHandler);
                // Reads sensorConfiguration, so SetConfig must have been called first.
                mqttClient.SetSensorsEndian(sensorConfiguration.IsLittleEndian);
                bool clientConnected = await mqttClient.ConnectClientToBroker(AppDomain.CurrentDomain.FriendlyName);

                await Task.Delay(500);
                bool deviceInfoRead = await GetAllSystemInfoAsync();

                // The results are already-evaluated booleans, so the non-short-circuit & behaves
                // like &&. Any false result leads to a disconnect request.
                if (clientConnected & deviceInfoRead & bridgeOpen)
                {
                    return true;
                }

                ObjectHelper.ThreadInvoke(async () => { await Model.DisconnectFromDevice(); });
                return false;
            }
            catch (Exception e)
            {
                LogManager.Error("Device state could not be reached. Please try again");
                LogManager.ServerLog("MQTT Handshake Exception", e);
                ObjectHelper.ThreadInvoke(async () => { await Model.DisconnectFromDevice(); });
                return false;
            }
        }

        private void MqttBridgeDeviceDisconnected(object sender, DeviceDisconnectedArgs e)
        {
            LogManager.ErrorToast(DeviceName + " was disconnected. " + Resources.DeviceNeedsRestartToReconnect);

            // Acts only when a WPF dispatcher exists. An active recording is stopped before the
            // device is disconnected.
            if (Application.Current.Dispatcher != null)
            {
                if (Model.IsRecording)
                {
                    ObjectHelper.ThreadInvoke(async () => { await CaptureDataSupport.StopRecording(); });
                }

                ObjectHelper.ThreadInvoke(async () => { await Model.DisconnectFromDevice(); });
            }
        }

        /// <summary>
        /// Clears the device's status and sensor setup, sets its clock, then registers each sensor.
        /// It also rebuilds sensorMaps and the live rate and start requests that
        /// StartReceivingSensorData sends later.
        /// </summary>
        internal async Task<bool> ConfigureDeviceAsync()
        {
            await mqttClient.PublishMessageWithWait(new SystemStatusClear(), 200);

            Model.DeviceStatusText = DataStudio.Properties.Resources.ConfiguringDeviceText;

            await mqttClient.PublishMessageWithWait(new SensorClear(), 200);
            await mqttClient.PublishMessageWithWait(new SystemSetDateTime(), 100);

            // New objects on each call, so configuring again does not add duplicate entries.
            liveStreamConfig = new LiveSensorSetRateRequest();
            liveStreamStart = new LiveSensorStart();
            sensorMaps = new List<SensorMap>();

            foreach (var captureSource in sensorConfiguration.CaptureSources)
            {
                if (captureSource.SensorCombinations != null ||
                    captureSource.SensorCombinations?.Count > 0)
                {
                    // Each combination is registered as one device sensor under its CombinedId,
                    // and the parameter bytes of all its member sensors are joined into one
                    // configuration array.
                    foreach (var combo in captureSource.SensorCombinations)
                    {
                        sensorMaps.Add(new SensorMap(sensorConfiguration, combo));
                        var configArray = new List<byte>();
                        // The bytes follow the order of the capture source's SensorInfos, not the
                        // order of SensorsInCombination.
                        foreach (var sensorInfo in captureSource.SensorInfos.Where(sensorInfo =>
                            combo.SensorsInCombination.Any(idInCombo => idInCombo == sensorInfo.SensorId)))
                        {
                            foreach (var sensorParam in sensorInfo.Parameters)
                            {
                                AddConfigurationParameter(sensorParam, ref configArray);
                            }
                        }

                        var sensorAdd = new SensorAdd
                        {
                            SensorCommon = new SensorCommonItems
                            {
                                SensorId = combo.CombinedId,
                                RateHz = (uint)captureSource.SampleRate,
                                SensorConfigurationBytes = configArray.ToArray()
                            }
                        };

                        await mqttClient.PublishMessageWithWait(sensorAdd, 100);

                        // With flash or SD collection, the device is also told to collect this
                        // sensor.
                        if (CollectViaFlashOrSd())
                        {
                            var collectSensorEnable = new CollectSensorEnable {
                                SensorId = combo.CombinedId
                            };

                            await mqttClient.PublishMessageWithWait(collectSensorEnable, 100);
                        }

                        // The count-down is set after the add has been published. It reaches the
                        // device through the rate request, whose list holds this same SensorCommon
                        // object.
                        sensorAdd.SensorCommon.SensorCountDown = GetLiveStreamCountDown();
                        liveStreamConfig.SensorRateList.Add(sensorAdd.SensorCommon);
                        liveStreamStart.SensorRequestData.Add(new LiveSensorRequestData
                        {
                            SensorId = sensorAdd.SensorCommon.SensorId,
                            MinimumSamplesPerPacket = GetMinimumSamplesPerPacket(combo)
                        });
                    }
                }

                // Second pass over the capture source: registers each sensor that is not part of a
                // combination under its own SensorId.
                foreach (var sensorInfo in captureSource.SensorInfos)
                {
                    // Skips sensors already sent as part of a combination, so no sensor is
                    // registered twice.
                    if ((captureSource.SensorCombinations != null) && captureSource.SensorCombinations.Any(combo =>
                        combo.SensorsInCombination.Contains(sensorInfo.SensorId)))
                        continue;

                    var configArray = new List<byte>();

                    foreach (var sensorParam in sensorInfo.Parameters)
                    {
                        AddConfigurationParameter(sensorParam, ref configArray);
                    }

                    var sensorAdd = new SensorAdd
                    {
                        SensorCommon = new SensorCommonItems
                        {
                            SensorId = sensorInfo.SensorId,
                            RateHz = (uint)captureSource.SampleRate,
                            SensorConfigurationBytes = configArray.ToArray()
                        }
                    };

                    // A map entry and device registration happen even for sensors that cannot
                    // live-stream, so they are still collected to flash or SD.
                    sensorMaps.Add(new SensorMap(sensorInfo));

                    await mqttClient.PublishMessageWithWait(sensorAdd, 100);

                    if (CollectViaFlashOrSd())
                    {
                        var collectSensorEnable = new CollectSensorEnable {
                            SensorId = sensorInfo.SensorId
                        };

                        await mqttClient.PublishMessageWithWait(collectSensorEnable, 100);
                    }

                    sensorAdd.SensorCommon.SensorCountDown = GetLiveStreamCountDown();

                    // Sensors that cannot live-stream are left out of both live requests.
                    if (sensorInfo.CanLiveStream == false)
                        continue;

                    liveStreamConfig.SensorRateList.Add(sensorAdd.SensorCommon);
                    liveStreamStart.SensorRequestData.Add(new LiveSensorRequestData
                    {
                        SensorId = sensorAdd.SensorCommon.SensorId,
                        MinimumSamplesPerPacket = GetMinimumSamplesPerPacket(sensorInfo),
                    });
                }
            }

            // Marks the end of sensor setup. The method returns true whatever the individual
            // publishes returned.
            await mqttClient.PublishMessageWithWait(new SensorDone(), 100);

            return true;
        }

        /// <summary>
        /// Appends one parameter to the configuration bytes using the sensor's byte order. Sizes of
        /// 3 and 5 to 7 bytes keep the low-order bytes of a wider encoding. For example, a 3-byte
        /// value 0x010203 becomes 03 02 01 little-endian and 01 02 03 big-endian.
        /// </summary>
        private void AddConfigurationParameter(SensorParameter sensorParam, ref List<byte> configArray)
        {
            // Chooses the converter from the configured byte order. The same flag later decides
            // which end of the encoded bytes is kept.
            var endianConverter = sensorConfiguration.IsLittleEndian
                ? BitConverter.EndianBitConverter.LittleEndian
                : BitConverter.EndianBitConverter.BigEndian;

            switch (sensorParam.NumBytes)
            {
                // A size of 0 is treated like 1 and still writes one byte.
                case 0:
                case 1:
                    configArray.Add((byte) sensorParam.Value);
                    break;
                case 2:
                    // Convert.ToUInt16 throws OverflowException for values outside 0 to 65535,
                    // such as 70000 or -1. For example, 0x1234 becomes 34 12 little-endian and 12
                    // 34 big-endian.
                    var sixteenBit = endianConverter.GetBytes(Convert.ToUInt16(sensorParam.Value));
                    configArray.AddRange(sixteenBit);
                    break;
                case 3:
                case 4:
                    var thirtyTwo = endianConverter.GetBytes(Convert.ToUInt32(sensorParam.Value));
                    configArray.AddRange(sensorConfiguration.IsLittleEndian ? thirtyTwo.Take(sensorParam.NumBytes) : thirtyTwo.TakeLast(sensorParam.NumBytes));
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                    // Encodes 8 bytes and keeps the low-order ones. For example, a 5-byte
                    // parameter keeps the first 5 bytes little-endian and the last 5 big-endian.
                    var sixtyFour = endianConverter.GetBytes(sensorParam.Value);
                    configArray.AddRange(sensorConfiguration.IsLittleEndian ? sixtyFour.Take(sensorParam.NumBytes) : sixtyFour.TakeLast(sensorParam.NumBytes));
                    break;
                default:
                    // Sizes above 8, and any negative size, reach this exception.
                    throw new NotSupportedException("More than 8 bytes per parameter not supported");
            }
        }

        /// <summary>
        /// Sums the column counts of the combination's member sensors and divides the packet budget
        /// by that sum with integer division. For example, two 3-column sensors give 6 / 6 = 1, and
        /// one 2-column sensor gives 6 / 2 = 3.
        /// </summary>
        private byte GetMinimumSamplesPerPacket(SensorCombination combo)
        {
            var sensorColumns = 0;
            // Looks only at the first capture source's sensors, whichever source the combination
            // came from.
            foreach (var sensorInfo in sensorConfiguration.CaptureSources[0].SensorInfos.Where(s => combo.SensorsInCombination.Contains(s.SensorId)))
                sensorColumns += sensorInfo.ColumnCount;

            return (byte) (MaxColumnsPerPacket / sensorColumns);
        }

        /// <summary>
        /// Returns 1 below six columns. From six columns upward it returns six divided by the
        /// column count with integer division, so 6 columns give 1.
        /// </summary>
        private byte GetMinimumSamplesPerPacket(SensorInfo sensorInfo)
        {
            var columnCount = sensorInfo.ColumnCount;
            return columnCount >= MaxColumnsPerPacket ? (byte)(MaxColumnsPerPacket / columnCount) : (byte)1;
        }

        /// <summary>
        /// Returns how many samples the device skips between live samples, so the live rate stays
        /// at or below maxLiveSampleRate. It also sets the model's down-sampled flag.
        /// </summary>
        private uint GetLiveStreamCountDown()
        {
            if (maxLiveSampleRate <= 0)
                maxLiveSampleRate = 100;

            // Uses the first capture source's rate for every sensor. A rate at or below the limit
            // means no skipping and clears the flag.
            if (sensorConfiguration.CaptureSources[0].SampleRate <= maxLiveSampleRate)
            {
                Model.DeviceHasDownSampledData = false;
                return 0;
            }

            // Example: rate 400 with limit 100 gives a factor of 4 and a count-down of 3. Rate 250
            // gives 2.5, rounded up to 3, so the count-down is 2.
            decimal sampleFactor = (decimal) (sensorConfiguration.CaptureSources[0].SampleRate) / (decimal) maxLiveSampleRate;

            var countDown = (uint)(Math.Ceiling(sampleFactor) - 1);
            // The flag is only ever set true here. Clearing it happens only in the branch above or
            // when StartReceivingSensorData finds no live sensors.
            if (countDown > 0)
            {
                Model.DeviceHasDownSampledData = true;
            }

            return countDown;
        }

        /// <summary>
        /// Sleeps 100 ms and then reports whether more than secondsToWait seconds have passed since
        /// start. Each polling loop therefore checks about ten times a second.
        /// </summary>
        private async Task<bool> CheckUpdateTimeout(DateTime start, int secondsToWait)
        {
            await Task.Delay(100);
            return DateTime.Now - start > new TimeSpan(0, 0, secondsToWait);
        }

        /// <summary>
        /// Reads version, identifiers and compile time in that order, and stops at the first one
        /// that times out. Details are logged only when all three succeed.
        /// </summary>
        private async Task<bool> GetAllSystemInfoAsync()
        {
            bool versionUpdated = await GetSystemVersionAsync();
            if (!versionUpdated)
            {
                return false;
            }

            bool identifersRead = await GetSystemIdentifiersAsync();
            if (!identifersRead)
            {
                return false;
            }

            bool compileTimeRead = await GetCompileTimeAsync();
            if (!compileTimeRead)
            {
                return false;
            }

            LogManager.Info($"Device Version: {deviceVersion.SystemVersionString}");
            LogManager.Info($"Compiled On: {deviceCompileTime.SystemCompileTimeString}");
            LogManager.Info($"Device Class Guid: {deviceIdentifiers.DeviceClassUuid}");
            LogManager.Info($"Device Specific Guid: {deviceIdentifiers.DeviceSpecificUuid}");

            return true;
        }

        /// <summary>
        /// Publishes the request and polls until the deviceVersion field holds an object reporting
        /// Updated, or until 10 seconds pass. The handler replaces the field when the reply
        /// arrives.
        /// </summary>
        private async Task<bool> GetSystemVersionAsync()
        {
            // A fresh object is stored first, so an older reply's Updated flag cannot end the wait
            // early.
            deviceVersion = new SystemVersionResponse();
            var req = new SystemVersionRequest();
            await mqttClient.PublishMessage(req);

            var startTime = DateTime.Now;
            while (!deviceVersion.Updated)
            {
                var timedOut = await CheckUpdateTimeout(startTime, 10);
                if (timedOut)
                {
                    LogManager.Error($"{DataStudio.Properties.Resources.CouldNotGetVersionText + ": " + DataStudio.Properties.Resources.TimeoutReason}");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same pattern as GetSystemVersionAsync for the compile-time reply, with a 10-second
        /// limit.
        /// </summary>
        private async Task<bool> GetCompileTimeAsync()
        {
            deviceCompileTime = new SystemCompileTimeResponse();
            var req = new SystemCompileTimeRequest();
            await mqttClient.PublishMessage(req);

            var startTime = DateTime.Now;
            while (!deviceCompileTime.Updated)
            {
                var timedOut = await CheckUpdateTimeout(startTime, 10);
                if (timedOut)
                {
                    LogManager.Error($"{DataStudio.Properties.Resources.CouldNotGetCompileTimeText + ": " + DataStudio.Properties.Resources.TimeoutReason}");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same pattern for the device identifiers, with a 10-second limit.
        /// </summary>
        private async Task<bool> GetSystemIdentifiersAsync()
        {
            deviceIdentifiers = new SystemDeviceUuidResponse();
            var req = new SystemDeviceUuidRequest();
            await mqttClient.PublishMessage(req);

            var startTime = DateTime.Now;
            while (!deviceIdentifiers.Updated)
            {
                var timedOut = await CheckUpdateTimeout(startTime, 10);
                if (timedOut)
                {
                    LogManager.Error($"{DataStudio.Properties.Resources.CouldNotGetDeviceIdText + ": " + DataStudio.Properties.Resources.TimeoutReason}");
                    return false;
                }
            }
            return true;
        }

        private async Task<bool> GetDeviceStatusAsync()
        {
            // Resets the flag on the existing object instead of replacing it. A later reply
            // replaces the whole object. The timeout here is 3 seconds.
            deviceStatus.Updated = false;

            var statusCheck = new SystemStatusRequest();
            await mqttClient.PublishMessage(statusCheck);

            var startTime = DateTime.Now;
            while (!deviceStatus.Updated)
            {
                var timedOut = await CheckUpdateTimeout(startTime, 3);
                if (timedOut)
                {
                    LogManager.Error($"{DataStudio.Properties.Resources.CouldNotReadDeviceStatusText + ": " + DataStudio.Properties.Resources.TimeoutReason}");
                    return false;
                }
            }
            return true;
        }

        private async Task<bool> GetLiveSensorListAsync()
        {

            availableLiveSensorList = new LiveSensorListResponse();
            var req = new LiveSensorListRequest();
            // Waits up to 100 ms for the publish, then polls the reply field for up to 3 seconds.
            await mqttClient.PublishMessageWithWait(req, 100);

            var startTime = DateTime.Now;
            while (!availableLiveSensorList.Updated)
            {
                var timedOut = await CheckUpdateTimeout(startTime, 3);
                if (timedOut)
                {
                    LogManager.Error("Could not get the live sensor list: " + DataStudio.Properties.Resources.TimeoutReason);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs for each parsed message and routes it by topic. Most cases overwrite a shared reply
        /// field that a polling method is watching.
        /// </summary>
        private async Task DeviceParsedMqttMessageHandler(string topic, object msg)
        {
            switch (topic)
            {
                // The as casts yield null when a message has an unexpected type, and that null is
                // then stored in the field.
                case SystemVersionResponse.Topic:
                    deviceVersion = msg as SystemVersionResponse;
                    break;
                case SystemDeviceUuidResponse.Topic:
                    deviceIdentifiers = msg as SystemDeviceUuidResponse;
                    break;
                case SystemCompileTimeResponse.Topic:
                    deviceCompileTime = msg as SystemCompileTimeResponse;
                    break;
                case SystemErrorMessage.Topic:
                    var deviceError = msg as SystemErrorMessage;
                    DeviceErrorHandler(deviceError);
                    break;
                case SystemStatusResponse.Topic:
                    deviceStatus = msg as SystemStatusResponse;
                    break;
                case LiveSensorListResponse.Topic:
                    availableLiveSensorList = msg as LiveSensorListResponse;
                    break;
                case LiveSensorDataIn.Topic:
                    await ProcessLiveData(msg as LiveSensorDataIn);
                    break;
                case StorageDirResponse.Topic:
                    // Directory entries and file blocks are kept only while a listing or transfer
                    // object exists. Otherwise they are dropped.
                    directoryList?.Add(msg as StorageDirResponse);
                    break;
                case StorageGetDataResponse.Topic:
                    mqttGetFileTask?.AddData(msg as StorageGetDataResponse);
                    break;
            }
        }

        /// <summary>
        /// Logs the error codes and flags the device state, which RecordData checks after starting
        /// collection.
        /// </summary>
        private void DeviceErrorHandler(SystemErrorMessage msg)
        {
            LogManager.Error($"Error: {msg.DynamicTopicId} { msg.StickyErrorCode} {msg.ExtendedErrorCode}");
            isDeviceStatusError = true;
        }

        private async Task ProcessLiveData(LiveSensorDataIn liveSensorDataIn)
        {
            if (liveSensorDataIn == null)
            {
                LogManager.Error("Null Message for Live Data");
                return;
            }

            // Packets whose SensorId matches no map entry are dropped without a log.
            var currentSensor = sensorMaps.FirstOrDefault(c => c.CombinedSensorId == liveSensorDataIn.SensorId);
            if (currentSensor != null)
            {
                var samplesInPacket = (liveSensorDataIn.SamplesAsInt16.Count / currentSensor.TotalSensorCount);

                // The value count must divide evenly by the column count. For example, 20 values
                // with 3 columns leave 2 over, which stops any recording, disconnects and drops
                // the packet.
                var remainderSampleCount = (liveSensorDataIn.SamplesAsInt16.Count % currentSensor.ColumnNames.Count);
                if (remainderSampleCount != 0)
                {
                    LogManager.Error($"Extra samples received in live data packet. {remainderSampleCount} extra");
                    if (Application.Current.Dispatcher != null)
                    {
                        if (Model.IsRecording)
                        {
                            ObjectHelper.ThreadInvoke(async () => { await CaptureDataSupport.StopRecording(); });
                        }

                        ObjectHelper.ThreadInvoke(async () => { await Model.DisconnectFromDevice(); });
                    }
                    return;
                }
                // Splits the flat value list across the sensor's column names and awaits the
                // callback with the device name.
                var dict = CaptureDataSupport.BuildDataDictionaryFromMultiSamplePacket(currentSensor.ColumnNames, liveSensorDataIn.SamplesAsInt16);
                await incomingDataCallback(DeviceName, dict);

                // Audio values are also written to the audio buffer, but only while audio is
                // streaming and recording is active.
                if (Model.StreamingAudioData && Model.IsRecording)
                {
                    CaptureDataSupport.WriteAudioInt16Buffer(liveSensorDataIn.SamplesAsInt16);
                }
            }
        }

        /// <summary>
        /// Starts the broker executable that sits next to the running assembly, passing the
        /// configured argument, and wires its output into the log. Returns false if the process
        /// cannot start.
        /// </summary>
        private bool RunRsmbBroker()
        {
            string rsmbDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string rsmbBrokerAppPath = Path.Combine(rsmbDirectory, Resources.RsmbExecutableName + ".exe");

            // Standard output is redirected only when broker debug logging is on. Standard error
            // is always redirected and logged.
            rsmbProcess = new Process
            {
                StartInfo =
                {
                    FileName = rsmbBrokerAppPath,
                    Arguments = Resources.RsmbConfigName,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = Model.LogMqttSnBrokerDebugMessages,
                    RedirectStandardError = true
                }
            };

            rsmbProcess.ErrorDataReceived += (sender, args) =>
            {
                if (!string.IsNullOrEmpty(args.Data))
                {
                    LogManager.Error("RSMB - " + args.Data);
                }
            };

            // A non-zero exit code raises an error toast through the application dispatcher.
            rsmbProcess.Exited += (sender, args) =>
            {
                var exitedProcess = (Process)sender;
                if (exitedProcess == null || exitedProcess.ExitCode != 0)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        LogManager.ErrorToast("RSMB process existed.  Device re-connection will not work until application is restarted");
                    });
                }
            };

            if (Model.LogMqttSnBrokerDebugMessages)
            {
                rsmbProcess.OutputDataReceived += (sender, args) =>
                {
                    if (!string.IsNullOrEmpty(args.Data))
                    {
                        LogManager.Info("RSMB - " + args.Data);
                    }
                };
            }

            var rsmbStarted = false;
            try
            {
                // A missing or unstartable executable throws one of the two caught exceptions, and
                // the method then returns false.
                rsmbStarted = rsmbProcess.Start();
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (Win32Exception)
            {
                return false;
            }
            // Asynchronous reads start only for streams that were redirected, because
            // BeginOutputReadLine throws InvalidOperationException on a stream that was not.
            if (rsmbStarted && Model.LogMqttSnBrokerDebugMessages)
            {
                rsmbProcess.BeginOutputReadLine();
            }

            if (rsmbStarted)
                rsmbProcess.BeginErrorReadLine();

            return rsmbStarted;
        }

        /// <summary>
        /// Tears down in order: tells the device to stop everything, disconnects the client, kills
        /// the broker, then stops and disconnects the bridge. The null checks let it run after a
        /// connect that failed partway.
        /// </summary>
        public override async Task<bool> Disconnect()
        {
            await Task.Delay(200);
            if (mqttClient != null)
                await mqttClient.PublishMessage(new SystemAllStop());
            await Task.Delay(500);
            mqttClient?.Disconnect();

            if (rsmbProcess != null)
            {
                if (!rsmbProcess.HasExited)
                {
                    rsmbProcess.Kill();
                }
            }

            if (mqttSnUdpBridge != null)
                await mqttSnUdpBridge.Stop();
            await Task.Delay(200);
            mqttSnUdpBridge?.DisconnectDevice();
            Model.DeviceFlashText = string.Empty;
            return true;
        }

        public override void SetConfig(CaptureDeviceInfo captureDeviceConfig, bool showMessages = false)
        {
            sensorConfiguration = captureDeviceConfig;
            SampleRate = captureDeviceConfig.CaptureSources.First().SampleRate;
            // Compares against the selected method's name and treats no selection as not SD.
            var collectingViaSd = "sd_card".Equals(Model.SelectedCollectionMethod?.Name);

            // Example: with a limit of 100 and a rate of 400, the SD card method is selected if
            // the model offers one. Otherwise the selection stays as it was.
            if (SampleRate > maxLiveSampleRate && !collectingViaSd)
            {
                var sdCollection = Model.CollectionMethods.FirstOrDefault(c => c.Name.Equals("sd_card"));
                if (sdCollection != null)
                {
                    Model.SelectedCollectionMethod = sdCollection;
                    collectingViaSd = true;
                    if (showMessages)
                    {
                        LogManager.InfoToast($"Connecting via SD Card. Max sample rate for streaming is {maxLiveSampleRate}");
                    }
                }
            }

            // Audio is streamed live only when the first capture source is named Audio and
            // collection is not going to SD.
            if (sensorConfiguration.CaptureSources.First().Name == "Audio" && !collectingViaSd)
            {
                Model.StreamingAudioData = true;
                return;
            }
            Model.StreamingAudioData = false;
        }

        public override void SetCallback(IncomingDataCallback cb)
        {
            incomingDataCallback = cb;
        }

        /// <summary>
        /// Sends the model's file name without extension as the device's file prefix, and returns
        /// whether the device confirmed it within 200 ms.
        /// </summary>
        protected virtual async Task<bool> SetFilePrefix()
        {
            var filePrefix = CaptureDataSupport.Model.FileNameNoExtension;
            var prefixChange = new CollectPrefixSet
            {
                FileNamePrefix = filePrefix
            };
            currentFilePrefix = filePrefix;
            var confirmed = await mqttClient.PublishMessageWithWait(prefixChange, 200);
            return confirmed;
        }

        /// <summary>
        /// Requires Model.SelectedCollectionMethod to be set. Returns true only for the sd_card and
        /// onboard_flash method names.
        /// </summary>
        internal bool CollectViaFlashOrSd()
        {
            return "sd_card".Equals(Model.SelectedCollectionMethod.Name) ||
                   "onboard_flash".Equals(Model.SelectedCollectionMethod.Name);
        }

        /// <summary>
        /// Rejects a start that streams at a rate above the live limit. Device-side collection
        /// starts or stops on the device and is checked against its status. For every other case
        /// the method returns true without sending anything.
        /// </summary>
        public override async Task<bool> RecordData(bool record)
        {
            bool collectingToDevice = CollectViaFlashOrSd();
            // Example: with a limit of 100, a first-source rate of 400 is invalid unless
            // collection goes to flash or SD.
            bool invalidCollectionValue = sensorConfiguration.CaptureSources[0].SampleRate > maxLiveSampleRate;

            if (record && !collectingToDevice && invalidCollectionValue)
            {
                LogManager.ErrorToast("Collection method SD Card or Onboard Flash required for your selected sample rate");
                return false;
            }

            if (collectingToDevice)
            {
                Model.DeviceSavingToFlash = true;

                if (record)
                {
                    // Creates a new 10-second status poll for each start. This constructor starts
                    // the timer, so it is stopped here and only begins after the device confirms it
                    // is recording. The stop branch stops whichever timer the latest start created.
                    deviceRecordingChecker = new System.Windows.Threading.DispatcherTimer(
                        TimeSpan.FromSeconds(10),
                        System.Windows.Threading.DispatcherPriority.Background,
                        MqttCheckRecordingStatus,
                        System.Windows.Threading.Dispatcher.CurrentDispatcher);
                    deviceRecordingChecker.Stop();

                    await SetFilePrefix();

                    // Each start gets a new recording GUID, which is sent to the device with the
                    // start request.
                    CurrentRecordingGuid = Guid.NewGuid();
                    var startCollecting = await mqttClient.PublishMessageWithWait(new CollectStart(CurrentRecordingGuid), 1500);

                    if (!startCollecting)
                    {
                        return false;
                    }

                    await Task.Delay(100);
                    // Lets an error message that arrives during the start fail the recording.
                    if (isDeviceStatusError)
                    {
                        LogManager.Error("Device state is invalid");
                        return false;
                    }
                    // Success requires both a status reply within 3 seconds and the device
                    // reporting that it is recording. Only then does the status poll start.
                    var getDeviceStatus = await GetDeviceStatusAsync();
                    var deviceCollectSuccess = getDeviceStatus && deviceStatus.IsRecording;
                    if (deviceCollectSuccess && Model.DeviceFlashDataOnly)
                    {
                        Model.DeviceFlashText = DataStudio.Properties.Resources.DeviceFlashOnlyRecording;
                    }
                    if (deviceCollectSuccess)
                    {
                        deviceRecordingChecker.Start();
                    }
                    else
                    {
                        LogManager.Error("Could not start recording on device. Check that SD card is inserted. Device may need to be restarted.");
                    }
                    return deviceCollectSuccess;
                }
                else
                {
                    // Stops the status poll created by the latest start before asking the device
                    // for its state.
                    await mqttClient.PublishMessageWithWait(new CollectStop(), 200);
                    deviceRecordingChecker.Stop();

                    var deviceReadStatus = await GetDeviceStatusAsync();
                    // If the device still reports recording, no message is shown and the method
                    // returns true.
                    if (deviceReadStatus && !deviceStatus.IsRecording)
                    {
                        LogManager.SuccessToast(DataStudio.Properties.Resources.FileSavedToDeviceText + " " +
                                                Model.SelectedCollectionMethod.DisplayName);
                        if (Model.DeviceFlashDataOnly)
                        {
                            Model.DeviceFlashText = DataStudio.Properties.Resources.DeviceFlashOnlyNotRecording;
                        }
                    }
                    else if (!deviceReadStatus)
                    {
                        LogManager.Error(DataStudio.Properties.Resources.CouldNotGetFileSaveStatus);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Requests the device's storage listing and waits for the entries the handler adds to
        /// directoryList.
        /// </summary>
        public async Task<bool> GetDeviceDirectoryListing()
        {
            directoryList = new List<StorageDirResponse>();
            StorageDirRequest req = new StorageDirRequest();

            var waitForReply = await mqttClient.PublishMessageWithWait(req, 100);
            // If the publish is not confirmed, the loop is skipped and the method returns true
            // with an empty list.
            isFetchingDirectory = waitForReply;

            var startTime = DateTime.Now;
            while (isFetchingDirectory)
            {
                if (directoryList.Count > 0)
                {
                    // The loop ends when the newest entry's Index equals UInt16.MaxValue, which
                    // this code treats as the end of the listing.
                    var last = directoryList.Last()?.Index;

                    if (last == UInt16.MaxValue)
                    {
                        isFetchingDirectory = false;
                    }
                }
                // The first reply may come after the publish wait, so an empty list is polled
                // until the timeout.
                else if (await CheckUpdateTimeout(startTime, 10))
                {
                    isFetchingDirectory = false;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stops the device, lists its storage, and transfers the file whose name matches exactly
        /// into the temporary file. Returns false if no listed file matches.
        /// </summary>
        public async Task<bool> RetrieveFileFromDevice(string fileName, DisposableTempFile tempQlsm, string deviceDrivePath = "/default/", uint blockSize = MqttGetFileTask.DEFAULT_BLOCK_SIZE)
        {
            // Clears status and stops all device activity before the listing and transfer.
            await mqttClient.PublishMessageWithWait(new SystemStatusClear(), 250);
            await mqttClient.PublishMessageWithWait(new SystemAllStop(), 100);

            var getDirListing = await GetDeviceDirectoryListing();

            bool fileTransferred = false;

            var foundFile = directoryList.FirstOrDefault(response => response.FileName.Equals(fileName));

            if (foundFile != null)
            {
                // A new transfer object is used for each call. The handler feeds it storage data
                // replies while it is active.
                mqttGetFileTask = new MqttGetFileTask(mqttClient, this, blockSize);
                fileTransferred = await mqttGetFileTask.TransferData(foundFile, tempQlsm);
            }
            return fileTransferred;
        }

        /// <summary>
        /// Tick handler for the status poll. It is async void, so exceptions are not returned to
        /// the timer.
        /// </summary>
        private async void MqttCheckRecordingStatus(object sender, EventArgs e)
        {
            // Ticks are ignored while the application is not recording.
            if (!Model.IsRecording)
            {
                return;
            }

            // If the status cannot be read, recording is stopped and the selected device
            // disconnected through the application dispatcher.
            var getDeviceStatus = await GetDeviceStatusAsync();
            if (!getDeviceStatus)
            {
                LogManager.ErrorToast(DataStudio.Properties.Resources.CouldNotGetFileSaveStatus);

                if (System.Windows.Application.Current.Dispatcher != null)
                {
                    if (Model.IsRecording)
                    {
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(CaptureDataSupport.StopRecording);
                    }
                    await System.Windows.Application.Current.Dispatcher.InvokeAsync(Model.SelectedDeviceModel.Disconnect);
                }
                return;
            }

            // The device is still recording, so nothing more is needed on this tick.
            if (deviceStatus.IsRecording)
            {
                return;
            }
            // The device stopped on its own, so the application stops recording and stops this
            // poll.
            await CaptureDataSupport.StopRecording();
            deviceRecordingChecker.Stop();
        }
    }
}
