using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BitConverter;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Properties;
using DataStudio.Support;
using Newtonsoft.Json;
using RJCP.IO.Ports;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
using Buffer = Windows.Storage.Streams.Buffer;
using DataStudio.Common.Utilities;
using System.Runtime.InteropServices.WindowsRuntime;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice
{
    /// <summary>
    /// This class represents a Simple Stream device. This device can feasibly connect to any device. If it is
    /// part of the list, the conformity of the data is guaranteed. The limitations of our hardware means we only
    /// support bluetooth low energy, serial and Wi-Fi connectivity at this time, with more in the future.
    /// </summary>
    internal class GenericSimpleDevice : CaptureDevice
    {
        public BluetoothLEDevice BleDevice;
        public SerialPortStream SimpleSerialPort;
        private CancellationTokenSource SerialPortTaskCancellation;

        private HttpClient SimpleHttpClient;
        private Task HttpClientTask;
        private Task SerialClientTask;
        private Stream deviceStream;
        private CancellationTokenSource httpCancellationTokenSource;

        private GenericSimpleDeviceJsonDescription DeviceJsonConfig;

        private SimpleStreamV2Parser streamV2Parser;
        private List<string> OrderedColumnsList = new List<string>();
        private int ExpectedDataPacketSize;
        private bool firstSerialReadThrownOut;
        private int version2TotalPacketSize;

        private GattDeviceService simpleStreamCollectionService;
        private GattCharacteristic simpleStreamConfigReadCharacteristic;
        private GattCharacteristic simpleStreamDataCharacteristic;
        private IncomingDataCallback incomingDataCallback;

        public GenericSimpleDevice(PluginSerialConfigurationDto pluginSerialConfig, string deviceName)
        {
            ConnectionProperty = pluginSerialConfig.ComPort;
            DeviceName = deviceName;
            SelectedPluginSerialConfiguration = pluginSerialConfig;
            SelectedBleConfiguration = null;
            SelectedPluginWiFiConfiguration = null;
        }

        public GenericSimpleDevice(PluginWiFiConfigurationDto pluginWiFiConfig, string deviceName)
        {
            ConnectionProperty = $"{pluginWiFiConfig.DeviceIpAddress}:{pluginWiFiConfig.DevicePort}";
            DeviceName = deviceName;
            SelectedPluginWiFiConfiguration = pluginWiFiConfig;
            SelectedBleConfiguration = null;
            SelectedPluginSerialConfiguration = null;
        }

        public GenericSimpleDevice(PluginBluetoothConfigurationDto pluginBleConfig, BluetoothLEDevice device,
            string deviceName)
        {
            if (device == null)
            {
                return;
            }
            DeviceName = deviceName;
            var strAddress = GetMacAddressString(device.BluetoothAddress);
            ConnectionProperty = strAddress;
            DeviceId = device.DeviceInformation.Id;
            BleDevice = device;
            SelectedBleConfiguration = pluginBleConfig;
            SelectedPluginSerialConfiguration = null;
            SelectedPluginWiFiConfiguration = null;
        }

        #region Capture Methods

        /// <summary>
        /// Begins data collection. Establishes subscription to Ble characteristic notifications, starts tasks for Wifi and serial connections.
        /// </summary>
        public override async Task<bool> StartReceivingSensorData()
        {
            try
            {
                if (SelectedPluginSerialConfiguration != null)
                {
                    if (DeviceJsonConfig.Version == 2)
                    {
                        //this is a derived length of the datapacket because version 2 packets have extra sync byte and header
                        version2TotalPacketSize = ExpectedDataPacketSize + SimpleStreamV2Parser.TOTAL_OVERHEAD_BYTES;
                        // Version 2 packets add a 10-byte header and sync overhead to the payload.
                        // With 3 columns and 5 samples per packet the payload is 3 * 2 * 5 = 30
                        // bytes, so each framed packet is 40 bytes.
                        streamV2Parser = new SimpleStreamV2Parser();
                    }
                    // SerialClientTask is created but not started by Connect, so starting it here
                    // is what begins serial reading. A Task can be started only once, so a second
                    // call without a new Connect throws and falls into the catch below, returning
                    // false.
                    SerialClientTask.Start();
                }
                if (SelectedPluginWiFiConfiguration != null)
                {
                    if (DeviceJsonConfig.Version == 2)
                    {
                        // Wi-Fi has no version 2 framing path, so this refuses to start instead of
                        // reading v2 frames as v1 data.
                        LogManager.Error
                        ("Version 2 data collection is currently only implemented for serial and Bluetooth-LE connections at this time");
                        return false;
                    }
                    HttpClientTask.Start();
                }

                if (SelectedBleConfiguration != null)
                {
                    try
                    {
                        // Notifications are enabled on the device before the handler is attached.
                        // A packet that arrives between the two calls is not delivered.
                        await simpleStreamDataCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                            GattClientCharacteristicConfigurationDescriptorValue.Notify);

                        //There are some devices (e.g. lenovo c630) with I/O callback exceptions raised -- catch this just in case
                        simpleStreamDataCharacteristic.ValueChanged += SimpleStreamDataCharacteristicOnValueChanged;
                    }
                    catch (ObjectDisposedException ode)
                    {
                        // Only ObjectDisposedException is caught here, so capture still reports
                        // success when the BLE objects were disposed during setup.
                        LogManager.Error.Invoke(ode.Message);
                        LogManager.ServerLog("StartReceivingSensorData - Simple Stream Ble", ode);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogManager.Error($"StartReceivingSensorData: {e.Message}");
                return false;
            }
        }


        /// <summary>
        /// Event handler that is subscribed to the simple stream data characteristic. Whenver a new data packet is available,
        /// the characteristic will notify the event handler. After building the data dictionary for the current packet,
        /// the packet is passed to the data callback and, while recording audio, written to the audio buffer.
        /// All processing is done in C#.
        /// </summary>
        /// <param name="sender">The characteristic that sent the notification</param>
        /// <param name="args">The data for the value change</param>
        private async void SimpleStreamDataCharacteristicOnValueChanged(
            GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Only notifications from the configured data characteristic are processed.
            if (sender.Uuid != simpleStreamDataCharacteristic.Uuid)
            {
                return;
            }
            // This buffer is used only on the v1 path. Its length equals the notification payload,
            // so each notification is treated as a whole number of packets.
            var dataBuffer = new Byte[args.CharacteristicValue.Length];
            if (DeviceJsonConfig.Version == 2)
            {
                // Passing true allows a one-time resync on the first notification. After that,
                // each notification is expected to start on a packet boundary.
                await ProcessV2Stream(args.CharacteristicValue.AsStream(), true);
            }
            else
            {
                DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(dataBuffer);
                await ProcessDataByteBuffer(dataBuffer);
            }
        }

        /// <summary>
        /// Reads one framed version 2 packet from the stream and hands the validated payload on.
        /// The first call with throwOutFirst set discards bytes up to a 255 sync byte, then the
        /// rest of that packet, so reading starts on a boundary. Afterwards the stream is expected
        /// to stay aligned unless parsing fails.
        /// </summary>
        private async Task ProcessV2Stream(Stream dataStream, bool throwOutFirst)
        {
            //read and throw out stream until the first sync byte is found - this happesn once when the stream begins
            if (!firstSerialReadThrownOut & throwOutFirst)
            {
                var serialBufferByte = dataStream.ReadByte();
                // ReadByte returns -1 at the end of a notification or on a serial read timeout.
                // The call then ends, and the next one searches again. Only non-negative values
                // are logged.
                while (serialBufferByte != SimpleStreamV2Parser.SYNC_BYTE_VAL)
                {
                    byte[] buffRead = { (byte)serialBufferByte };
                    if (serialBufferByte != -1)
                    {
                        LogSerialTrafficBytes(SerialAction.Read, buffRead, 1);
                    }
                    else
                    {
                        return;
                    }
                    serialBufferByte = dataStream.ReadByte();
                }
                var bytesRead = new byte[version2TotalPacketSize];
                // The sync byte has already been consumed, so one byte less than a full packet is
                // read to finish the discarded packet. A short read here is not retried.
                var readResult = dataStream.Read(bytesRead, 0, version2TotalPacketSize - 1);
                LogSerialTrafficBytes(SerialAction.Read, bytesRead, readResult);
                firstSerialReadThrownOut = true;
            }
            //read data until whole packet is here - this loop ensures we read a full packet at a time
            var dataByteBuffer = new byte[version2TotalPacketSize];
            var totalRead = await dataStream.ReadAsync(dataByteBuffer, 0, version2TotalPacketSize);
            // ReadAsync can return fewer bytes than requested, so reads repeat until a full packet
            // fills the buffer. A read of 0 bytes means the notification or stream has ended, and
            // the partial packet is dropped.
            while (totalRead < version2TotalPacketSize)
            {
                var previousTotalRead = totalRead;
                var currentRead = await dataStream.ReadAsync(dataByteBuffer, totalRead, version2TotalPacketSize - totalRead);
                if (currentRead == 0)
                {
                    return;
                }
                totalRead = previousTotalRead + currentRead;
            }

            LogSerialTrafficBytes(SerialAction.Read, dataByteBuffer, totalRead);

            //parse the data - since parsing models are shared, the code here closely resembles that in DeviceConnectionBase
            //this loop will continue until data for the current packet is parsed and matches all of the validation tests
            var results = -1;
            // A result of 0 means the parser accepted the packet. Any other value triggers a
            // resync: bytes are dropped up to the next 255, which becomes byte 0, and the
            // remaining bytes of a full packet are read before the data is parsed again.
            while (results != SimpleStreamV2Parser.STATUS_PARSE_OK)
            {
                results = await streamV2Parser.ParseData(dataByteBuffer, ExpectedDataPacketSize);
                if (results == SimpleStreamV2Parser.STATUS_PARSE_OK)
                {
                    await ProcessDataByteBuffer(streamV2Parser.ProcessedBuffer);
                }
                else
                {
                    // This sync search also ends the call on -1.
                    var seekSyncResult = dataStream.ReadByte();
                    while (seekSyncResult != SimpleStreamV2Parser.SYNC_BYTE_VAL)
                    {
                        if (seekSyncResult == -1)
                        {
                            return;
                        }
                        seekSyncResult = dataStream.ReadByte();
                    }
                    dataByteBuffer[0] = (byte)seekSyncResult;
                    // This refill is a single ReadAsync and is not looped like the initial read,
                    // so a short read leaves stale bytes in the tail of the buffer.
                    totalRead = await dataStream.ReadAsync(dataByteBuffer, 1, version2TotalPacketSize - 1);
                }
            }
        }

        /// <summary>
        /// Converts a payload into little-endian Int16 samples, builds the column dictionary,
        /// notifies the consumer, optionally records the raw bytes as audio, then runs the
        /// knowledge pack. Payload lengths are multiples of 2 because packet size is columns * 2 *
        /// samples. An odd length would make ToInt16 read past the end of the buffer and throw.
        /// </summary>
        private async Task ProcessDataByteBuffer(byte[] dataByteBuffer)
        {
            //read the bytes as Int16
            var dataAsInt16 = new List<Int16>();
            // Samples are laid out two bytes apart. A 30-byte buffer yields 15 Int16 values,
            // distributed across OrderedColumnsList by the multi-sample helper.
            for (int i = 0; i < dataByteBuffer.Length; i = i + 2)
            {
                dataAsInt16.Add(EndianBitConverter.LittleEndian.ToInt16(dataByteBuffer, i));
            }

            //get a corresponding data dictionary of int16s
            var dataDict = CaptureDataSupport.BuildDataDictionaryFromMultiSamplePacket(OrderedColumnsList, dataAsInt16);

            // The consumer callback runs before recording and model inference, so the display
            // receives the packet even if inference later fails.
            await incomingDataCallback(DeviceName, dataDict);

            // fill the UI with data as normal
            // write the rest of the data as a byte stream
            if (CaptureDataSupport.Model.IsRecording && CaptureDataSupport.Model.StreamingAudioData)
            {
                // The raw bytes are written, not the parsed Int16 values.
                CaptureDataSupport.WriteAudioByteBuffer(dataByteBuffer);
            }

            await RunKnowledgePack(dataDict);
        }

        /// <summary>
        /// Stops data collection, flushes serial port, disposes http streams
        /// </summary>
        public override async Task<bool> StopReceivingSensorData()
        {
            // Nothing is actually stopped here. Stopping the streams is left to Disconnect and the
            // task cancellation sources.
            try
            {
                return true;
            }
            catch (Exception e)
            {
                LogManager.Error($"StopReceivingSensorData: {e.Message}");
                LogManager.ServerLog("StopReceivingSensorData - General", e);
                return false;
            }
        }

        /// <summary>
        /// Connects to the device, begins data collection requests, then reads / validates the device configuration
        /// </summary>
        public override async Task<bool> Connect()
        {
            try
            {
                if (SelectedPluginSerialConfiguration != null)
                {
                    try
                    {
                        // The ten-second ReadTimeout bounds the ReadLine in
                        // GetSerialConfiguration. If no configuration line arrives within that
                        // time, it throws TimeoutException.
                        SimpleSerialPort = new SerialPortStream
                        {
                            PortName = SelectedPluginSerialConfiguration.ComPort,
                            BaudRate = (int)SelectedPluginSerialConfiguration.Baud,
                            StopBits = StopBits.One,
                            Handshake = Handshake.None,
                            Parity = Parity.None,
                            NewLine = "\n",
                            ReadTimeout = 10000                            
                        };
                        SerialPortTaskCancellation = new CancellationTokenSource();
                        SimpleSerialPort.Open();
                        // The serial task is created without being started.
                        // StartReceivingSensorData starts it after the configuration has been
                        // read, so ExpectedDataPacketSize and DeviceJsonConfig are already set
                        // when reading begins.
                        SerialClientTask = new Task(RunSerialTask, SerialPortTaskCancellation.Token);
                    }
                    catch (Exception e)
                    {
                        // If the SerialPortStream constructor itself threw, SimpleSerialPort may
                        // be null here, and this line would throw into the outer catch.
                        LogManager.Error($"Could not open {SimpleSerialPort.PortName}. {e.Message}");
                        return false;
                    }

                    // Gives the device time to settle after the port opens, before the open state
                    // is checked and the configuration is read.
                    await Task.Delay(2000);

                    if (!SimpleSerialPort.IsOpen)
                    {
                        return false;
                    }

                    CaptureDataSupport.Model.DeviceStatusText = "Retrieving Configuration...";
                    // Bytes left from before the connection are dropped so that ReadLine sees a
                    // fresh configuration line.
                    SimpleSerialPort?.DiscardInBuffer();

                    await Task.Delay(500);

                    await ReadDeviceConfig();

                    if (DeviceJsonConfig == null)
                    {
                        return false;
                    }
                }

                else if (SelectedPluginWiFiConfiguration != null)
                {
                    // The five-second timeout applies to the /config GET. The /stream response is
                    // read as a long-lived stream later.
                    SimpleHttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                    httpCancellationTokenSource = new CancellationTokenSource();
                    // As with serial, the HTTP task is started only in StartReceivingSensorData,
                    // after the configuration is known.
                    HttpClientTask = new Task(RunHttpTask, httpCancellationTokenSource.Token);

                    CaptureDataSupport.Model.DeviceStatusText = "Retrieving Configuration...";

                    SimpleHttpClient.CancelPendingRequests();                    
                    await Task.Delay(500);

                    await ReadDeviceConfig();

                    if (DeviceJsonConfig == null)
                    {
                        return false;
                    }
                }
                else if (SelectedBleConfiguration != null)
                {
                    // The device is looked up again by id, which replaces any instance passed to
                    // the constructor.
                    BleDevice = await BluetoothLEDevice.FromIdAsync(DeviceId);

                    var access = await BleDevice.RequestAccessAsync();
                    // The token only controls whether Task.Run starts. It does not cancel
                    // GetGattServicesAsync once that is running.
                    var source = new CancellationTokenSource(5000);
                    var task =
                        Task.Run(
                            () =>
                                BleDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached), source.Token);

                    //intense debugging reveals this step intermittently takes longer than 5 seconds
                    //there is no reason to believe the conenction wont work, as the device connects with no issue
                    //but there does need to be a sentinel here to make sure things are on the same page
                    var result = await task.Result;

                    if (result.Status == GattCommunicationStatus.Success)
                    {
                        simpleStreamCollectionService =
                            result.Services.FirstOrDefault(service => service.Uuid == SelectedBleConfiguration.UuidService);

                        if (simpleStreamCollectionService == null)
                        {
                            //gracefully terminates
                            return false;
                        }

                        var characteristicResult = await simpleStreamCollectionService
                            .GetCharacteristicsForUuidAsync(SelectedBleConfiguration.UuidDeviceConfiguration);
                        // The configuration and data characteristics must both exist, or the
                        // connection is refused.
                        if (characteristicResult.Characteristics.Count == 0)
                        {
                            return false;
                        }

                        simpleStreamConfigReadCharacteristic = characteristicResult.Characteristics.First();

                        characteristicResult = await simpleStreamCollectionService
                            .GetCharacteristicsForUuidAsync(SelectedBleConfiguration.UuidSensorDataOut);
                        if (characteristicResult.Characteristics.Count == 0)
                        {
                            return false;
                        }
                        simpleStreamDataCharacteristic = characteristicResult.Characteristics.FirstOrDefault();

                        // The configuration can be read only after the configuration
                        // characteristic has been resolved above.
                        await ReadDeviceConfig();

                        // A null DeviceJsonConfig means the configuration was missing or failed
                        // validation. ReadDeviceConfig has already logged the cause.
                        if (simpleStreamCollectionService == null || DeviceJsonConfig == null)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        LogManager.Error.Invoke($"Device status: {result.Status}");
                        return false;
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                LogManager.Error($"Connect: {e.Message}");
                LogManager.ServerLog("Connect - General", e);
                return false;
            }
        }


        /// <summary>
        /// Task that holds a reference to the http client request for the stream endpoint. Whenever a response is
        /// recieved, the data is read and converted to a data dictionary for the current packet, which is passed
        /// to the data callback and, while recording audio, written to the audio buffer. All processing is done in C#.
        /// </summary>
        private async void RunHttpTask()
        {
            // Each pass of this loop opens the /stream endpoint. Every exception branch stops the
            // device and returns, so the loop repeats only when a v1 stream ends normally or the
            // v2 branch breaks.
            while (!httpCancellationTokenSource.Token.IsCancellationRequested)
            {            
                try
                {                    
                    var url = $"http://{SelectedPluginWiFiConfiguration.DeviceIpAddress}:{SelectedPluginWiFiConfiguration.DevicePort}/stream";
                    deviceStream = await SimpleHttpClient.GetStreamAsync(url);
                    
                    switch (DeviceJsonConfig.Version)
                    {
                        case 1:
                            // One iteration handles one packet of ExpectedDataPacketSize bytes.
                            // With 3 columns and 5 samples, that is 30 bytes per packet.
                            while (deviceStream.CanRead && DeviceJsonConfig != null)
                            {
                                //read the stream
                                var dataAsInt16 = new List<Int16>();
                                var dataByteBuffer = new byte[ExpectedDataPacketSize];
                                var bytesRead = 0;

                                try
                                {
                                    bytesRead = await deviceStream.ReadAsync(dataByteBuffer, 0, ExpectedDataPacketSize);
                                    // Reads repeat until the packet is full. A read of 0 bytes
                                    // means the stream has ended.
                                    while (bytesRead < ExpectedDataPacketSize)
                                    {
                                        var previousRead = bytesRead;
                                        var currentRead = await deviceStream.ReadAsync
                                        (dataByteBuffer, bytesRead, ExpectedDataPacketSize - bytesRead);
                                        if (currentRead == 0)
                                        {
                                            break;
                                        }
                                        bytesRead = previousRead + currentRead;
                                    }
                                }
                                catch (IOException)
                                {
                                    LogManager.ErrorToast("Wi-Fi connection lost");
                                    StopDevice();
                                    return;
                                }

                                // An ended stream drops its partial packet and is opened again.
                                if (bytesRead < ExpectedDataPacketSize)
                                {
                                    break;
                                }

                                //read the bytes as Int16
                                for (var i = 0; i < bytesRead; i = i + 2)
                                {
                                    dataAsInt16.Add(EndianBitConverter.LittleEndian.ToInt16(dataByteBuffer, i));
                                }

                                //get a corresponding data dictionary of int16s
                                var dataDict = CaptureDataSupport.BuildDataDictionaryFromMultiSamplePacket
                                                    (OrderedColumnsList, dataAsInt16);

                                await incomingDataCallback(DeviceName, dataDict);

                                // fill the UI with data as normal
                                // write the rest of the data as a byte stream
                                if (CaptureDataSupport.Model.IsRecording && CaptureDataSupport.Model.StreamingAudioData)
                                {
                                    // The whole packet buffer is written.
                                    CaptureDataSupport.WriteAudioByteBuffer(dataByteBuffer);
                                }
                               

                                await RunKnowledgePack(dataDict);
                            }
                            break;
                        case 2:
                        {
                            LogManager.Error.Invoke("Version 2 data collection is " +
                                                    "currently only implemented for serial and " +
                                                    "Bluetooth-LE connections at this time");
                            // The v2 case stops the device, but the outer loop re-requests /stream
                            // until cancellation.
                            StopDevice();
                            break;
                        }
                    }                    
                }
                // we cancelled the task
                catch (OperationCanceledException)
                {
                    StopDevice();
                    return;
                }
                // the token source is no longer valid
                catch (ObjectDisposedException)
                {
                    StopDevice();
                    return;
                }
                // the http request failed
                catch (HttpRequestException)
                {
                    LogManager.ErrorToast("Could not find stream endpoint or the network connection failed");
                    StopDevice();
                    return;
                }
                // the distructibles are being destructed.
                catch (NullReferenceException)
                {
                    StopDevice();
                    return;
                }
                // the gremlins are having a great time with us.
                catch (TimeoutException)
                {
                    LogManager.ErrorToast("Connection timed out");
                    StopDevice();
                    return;
                }
            }            
        }

        /// <summary>
        /// Task that opens a thread and holds a reference to the serialport. Whenever data arrives on the serial port, the data
        /// is transformed from bytes to a list of Int16, which for the most part are sensor values. The resulting data dictionary
        /// for the current packet is passed to the data callback and, while recording audio, written to the audio buffer.
        /// All processing is done in C#.
        /// </summary>
        private async void RunSerialTask()
        {
            // A full packet must be buffered before anything is done, so the loop polls without
            // waiting.
            while (!SerialPortTaskCancellation.Token.IsCancellationRequested)
            {
                try
                {
                    var byteCount = SimpleSerialPort.BytesToRead;
                    // The loop continues with no delay, so it busy-waits while data is still
                    // arriving.
                    if (byteCount < ExpectedDataPacketSize)
                    {
                        continue;
                    }
                    switch (DeviceJsonConfig.Version)
                    {
                        case 1:
                        {
                            //the first time we read v1 data, we have a chance that we missed the start of a packet.
                            //there is no guarantee the first packet we receive will be correct, so we need to drop it
                            //this is not a problem for v2 thanks to the sync byte.
                            if (!firstSerialReadThrownOut)
                            {
                                // This drops a possibly partial first packet. The next iteration
                                // waits for at least one full packet again.
                                SimpleSerialPort.DiscardInBuffer();
                                firstSerialReadThrownOut = true;
                            }
                            else
                            {
                                // Only whole packets are read, and any remainder is left for the
                                // next pass. For example, 70 bytes buffered with a 30-byte packet
                                // gives 60 bytes read and 10 left.
                                var bufferBytesRead = (byteCount / ExpectedDataPacketSize) * ExpectedDataPacketSize;
                                var buffer = new byte[bufferBytesRead];
                                var bytesRead = SimpleSerialPort.Read(buffer, 0, bufferBytesRead);
                                LogSerialTrafficBytes(SerialAction.Read, buffer, bytesRead);

                                //drop a bad packet
                                if (bytesRead <= 0)
                                {
                                    LogManager.Error("Did not read any bytes from " + SimpleSerialPort.PortName);
                                }
                                else
                                {
                                    await ProcessDataByteBuffer(buffer);
                                }
                            }
                            break;
                        }
                        case 2:
                        {
                                // The serial port is itself a Stream, so v2 framing reads directly
                                // from it.
                                await ProcessV2Stream(SimpleSerialPort, true);
                            break;
                        }
                    }
                }
                catch (IOException)
                {
                    // The loop ends once Disconnect, queued by StopDevice, cancels the token.
                    LogManager.ErrorToast("Could not establish connection with the COM port");
                    StopDevice();
                }

                catch (TimeoutException)
                {
                    LogManager.ErrorToast("Connection timed out");
                    StopDevice();
                }
                catch (OperationCanceledException)
                {
                    StopDevice();
                }
                catch (ObjectDisposedException)
                {
                    StopDevice();
                }
                catch (NullReferenceException)
                {
                    StopDevice();
                }
            }
        }

        /// <summary>
        /// Closes all external references of the device: bluetooth le service, serial port, wifi connection.
        /// </summary>
        public override async Task<bool> Disconnect()
        {
            if (SelectedPluginSerialConfiguration != null)
            {
                try
                {
                    SerialPortTaskCancellation?.Cancel();
                    SimpleSerialPort?.Close();
                    SimpleSerialPort?.Dispose();
                    // This is reset so that a new connection discards a partial first packet
                    // again.
                    firstSerialReadThrownOut = false;
                    return true;
                }
                catch (InvalidOperationException e)
                {
                    LogManager.Error.Invoke("Disconnect - " + e.Message);
                    LogManager.ServerLog("Simple Serial Disconnect", e);
                    return false;
                }
            }
            else if (SelectedPluginWiFiConfiguration != null)
            {
                // Disposing the stream makes a pending read in RunHttpTask fail. The task's
                // exception handlers then stop the device.
                deviceStream?.Dispose();
                SimpleHttpClient?.CancelPendingRequests();
                SimpleHttpClient?.Dispose();
                return true;
            }
            else if (SelectedBleConfiguration != null)
            {
                // The ValueChanged handler added in StartReceivingSensorData is removed before
                // the references are cleared.
                if (simpleStreamDataCharacteristic != null)
                {
                    simpleStreamDataCharacteristic.ValueChanged -= SimpleStreamDataCharacteristicOnValueChanged;
                }
                simpleStreamConfigReadCharacteristic = null;
                simpleStreamDataCharacteristic = null;
                simpleStreamCollectionService = null;
                BleDevice?.Dispose();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Set the capture device configuration and source names. This generic device can work seamlessly with device firmware
        /// that utilizes the Simple Streaming libraries. Because of limited processing power, the configuration of this device will
        /// be formed when the data is recieved from the device-end requests (serial, http, ble) and JSON parse it into a GenericSimpleDeviceJsonDescription
        /// object.
        /// </summary>
        /// <param name="captureDeviceConfig">The overall configuration</param>
        /// <param name="showMessages">Should we show error messages</param>
        public override void SetConfig(CaptureDeviceInfo captureDeviceConfig, bool showMessages = false)
        {
            SensorConfiguration = captureDeviceConfig;

            // The first capture source decides whether packets are also written as audio bytes. An
            // empty CaptureSources throws here.
            if (SensorConfiguration.CaptureSources.First().Name == "Audio")
            {
                CaptureDataSupport.Model.StreamingAudioData = true;
            }
        }

        /// <summary>
        /// Set the processing function that will deliver data to the primary Capture View. This function
        /// will be invoked when a new sensor packet is available.
        /// </summary>
        /// <param name="cb">Onmitted data callback</param>
        public override void SetCallback(IncomingDataCallback cb)
        {
            incomingDataCallback = cb;
        }

        /// <summary>
        /// Record data.
        /// </summary>
        /// <param name="record">Whether or not to record data.</param>
        public override Task<bool> RecordData(bool record)
        {
            return Task.FromResult(true);
        }

        #endregion Capture Methods


        #region Private Helpers

        /// <summary>
        /// Validates the JSON string recieved from the device in serial / http requests or the BLE characteristic read
        /// </summary>
        /// <param name="configJson">The JSON response</param>
        /// <returns>A validated GenericSimpleDeviceJsonDescription object if we recieved valid JSON. If the json is invalid or invalid parameters
        /// were recieved, null is returned instead.</returns>
        private GenericSimpleDeviceJsonDescription ValidateAndParseDeviceJson(string configJson)
        {
            try
            {
                // Deserializing a JSON "null" gives a null object, which is caught below by the
                // general Exception handler.
                var deviceDescriptionObj = JsonConvert.DeserializeObject<GenericSimpleDeviceJsonDescription>(configJson);

                //make sure the device is running an accepted version
                if (deviceDescriptionObj.Version != 1 && deviceDescriptionObj.Version != 2)
                {
                    var appVersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    var message = $"Firmware configuration v{deviceDescriptionObj.Version} is not supported" +
                                  $" in {Resources.AppTitle} v{appVersionString}. Only versions 1 and 2 are supported.";
                    LogManager.ErrorDialog("Version Not Supported", message);
                    
                    return null;
                }

                //make sure the corresponding pieces of the configuration are present
                if (deviceDescriptionObj.ColumnNamesAndIndexes == null || deviceDescriptionObj.SampleRate == -1)
                {
                    var message = "The device firmware configuration did not contain sample_rate or " +
                                  "column_location data. This likely means your device data collection firmware is not set up properly.";
                    message += "\n\nFirmware configuration received: " + configJson;
                    LogManager.ErrorDialog("Missing Configuration Data", message);
                    return null;
                }

                //validate the packet as being correct
                var sensorDeviceSampleRate = SensorConfiguration.CaptureSources.First().SampleRate;
                if (sensorDeviceSampleRate != deviceDescriptionObj.SampleRate)
                {
                    var message = "The sample rate configured in your device firmware does not match your " +
                                  "sensor configuration. Setup a new sensor configuration with the matching sample " +
                                  "rate or reconfigure your data collection firmware.";

                    message += $"\n\nFirmware sample rate: {deviceDescriptionObj.SampleRate}\nSensor " +
                               $"configuration sample rate: {sensorDeviceSampleRate}";
                    LogManager.ErrorDialog("Mismatched Sample Rate", message);

                    return null;
                }

                var columnListDevice = deviceDescriptionObj.ColumnNamesAndIndexes.Select(c => c.Key).ToList();
                var columnListConfiguration = CaptureDataSupport.Model.CaptureSource.ColumnNames;
                // Columns are compared as sets in both directions. Order and duplicates are
                // ignored here, and the order used for parsing comes from the indexes instead.
                if (columnListDevice.Except(columnListConfiguration).Count() > 0 ||
                    columnListConfiguration.Except(columnListDevice).Count() > 0)
                {
                    var message = "The columns configured in your device firmware do not match the sensors in your sensor" +
                                  " configuration. Setup a new sensor configuration with " +
                                  "matching sensor properties or reconfigure your data collection firmware.";

                    message += $"\n\nFirmware columns:\n{string.Join("\n", columnListDevice)}" +
                               $"\n\nSensor configuration columns:\n{string.Join("\n", columnListConfiguration)}";
                    LogManager.ErrorDialog("Mismatched Columns", message);

                    return null;
                }
                return deviceDescriptionObj;
            }

            catch (JsonReaderException)
            {
                LogManager.Error.Invoke("Could not get configuration data from device. The device may need to be reset or flashed with data collection firmware");
            }
            catch (JsonException e)
            {
                LogManager.Error.Invoke("The device did not send configuration data. This likely means your device data collection firmware is not set up properly");
                LogManager.Error.Invoke(e.Message);
            }
            catch (Exception e)
            {
                LogManager.Error.Invoke("The device firmware JSON configuration was invalid. You may need to flash your device with a data collection binary");
                LogManager.Error.Invoke(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Request JSON configuration over serial. This method will keep trying to get the configuration until it has been
        /// retrieved.
        /// </summary>
        /// <returns>An object containing all of the properties we need to validate the device</returns>
        private string GetSerialConfiguration()
        {
            try
            {
                // This reads one newline-terminated JSON line, using the NewLine set in Connect.
                // It fails with TimeoutException after the port's ten-second ReadTimeout.
                var configString = SimpleSerialPort.ReadLine();                
                return configString;
            }
            catch (TimeoutException)
            {
                LogManager.Error.Invoke("Connection timed out while reading the firmware configuration. You may need to restart your device and try again");
            }
            return null;
        }

        /// <summary>
        /// Request JSON configuration over http.
        /// </summary>
        /// <returns>An object containing all of the properties we need to validate the device</returns>
        private async Task<string> GetWifiConfiguration()
        {
            try
            {
                var url = $"http://{SelectedPluginWiFiConfiguration.DeviceIpAddress}:{SelectedPluginWiFiConfiguration.DevicePort}/config";
                var getConfigResponse = await SimpleHttpClient.GetAsync(url);
                getConfigResponse.EnsureSuccessStatusCode();
                var configString = await getConfigResponse.Content.ReadAsStringAsync();
                return configString;
            }
            catch (InvalidOperationException)
            {
                LogManager.Error.Invoke("Could not establish a connection with the device. Your IP address may be invalid or the device may need to be restarted");
                // Cancelling makes a later RunHttpTask exit immediately if it is ever started.
                httpCancellationTokenSource.Cancel();
            }
            catch (HttpRequestException)
            {
                LogManager.Error.Invoke("Could not establish a connection with the device. Your IP address may be invalid or the device may need to be restarted");
                httpCancellationTokenSource.Cancel();
            }
            catch (TaskCanceledException)
            {
                LogManager.Error.Invoke("Connection timed out. Your IP address may be invalid or the device may need to be restarted");
            }
            return null;
        }

        /// <summary>
        /// Request JSON configuration over Bluetooth Low Energy.
        /// </summary>
        /// <returns>An object containing all of the properties we need to validate the device</returns>
        private async Task<string> GetBleConfiguration()
        {
            var readResult = await simpleStreamConfigReadCharacteristic.ReadValueAsync();
            if (readResult.Status == GattCommunicationStatus.Success)
            {
                // The whole characteristic value is decoded as UTF-8 JSON.
                using (var dataReader = Windows.Storage.Streams.DataReader.FromBuffer(readResult.Value))
                {
                    dataReader.UnicodeEncoding = UnicodeEncoding.Utf8;
                    var configString = dataReader.ReadString(readResult.Value.Length);
                    return configString;
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves the JSON configuration from the device based on the type of connection available.
        /// Validation takes place afterwards.
        /// </summary>
        /// <returns></returns>
        private async Task ReadDeviceConfig()
        {
            var rawDeviceDescription = string.Empty;
            //get the configuration for Serial, use the wifi pipeline for wifi, use the ble 
            //dictionary for ble
            if (SelectedPluginSerialConfiguration != null)
            {
                rawDeviceDescription = GetSerialConfiguration();
            }
            else if (SelectedPluginWiFiConfiguration != null)
            {
                rawDeviceDescription = await GetWifiConfiguration();
            }
            else if (SelectedBleConfiguration != null)
            {
                rawDeviceDescription = await GetBleConfiguration();
            }

            // On an empty or failed read, DeviceJsonConfig keeps its previous value, which may be
            // null.
            if (string.IsNullOrEmpty(rawDeviceDescription))
            {
                return;
            }

            LogManager.Info.Invoke("Firmware configuration data received: '" + rawDeviceDescription + "'");
            DeviceJsonConfig = ValidateAndParseDeviceJson(rawDeviceDescription);
            if (DeviceJsonConfig != null)
            {
                // Columns are sorted by their index value to give the order of samples in each
                // packet.
                OrderedColumnsList = DeviceJsonConfig.ColumnNamesAndIndexes.OrderBy(i => i.Value)
                                                                           .Select(c => c.Key).ToList();
                // Each sample of each column is an Int16. For example, 3 columns * 2 bytes * 5
                // samples per packet gives 30 bytes.
                ExpectedDataPacketSize = DeviceJsonConfig.ColumnNamesAndIndexes.Count * 2 *
                                         DeviceJsonConfig.SamplesPerPacket;

                //we need to write something back to the device to let it know to start streaming
                //any other client will need to write "connect" as well.
                if (SelectedPluginSerialConfiguration != null)
                {
                    var writeValue = "connect";
                    LogSerialTrafficString(SerialAction.Write, writeValue);
                    // Writing "connect" tells the firmware to begin streaming. The input buffer is
                    // discarded afterwards so that reading starts after this point.
                    SimpleSerialPort.Write(writeValue);
                    SimpleSerialPort.Flush();
                    SimpleSerialPort.DiscardInBuffer();

                    if (DeviceJsonConfig.DeviceNameOverride != null)
                    {
                        DeviceName = DeviceJsonConfig.DeviceNameOverride;

                        // Model refreshes must run on the UI thread.
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            CaptureDataSupport.Model.RefreshDeviceModel();
                        });
                    }
                }
                else if (SelectedPluginWiFiConfiguration != null)
                {
                    //HTTP is connectionless and we just need to send a get to start receiving data
                    //streaming will start once this task yields
                    if (DeviceJsonConfig.DeviceNameOverride != null)
                    {
                        DeviceName = DeviceJsonConfig.DeviceNameOverride;

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            CaptureDataSupport.Model.RefreshDeviceModel();
                        });
                    }
                }
                else if (SelectedBleConfiguration != null)
                {
                    //Notifications are already set up and by confirming the successfull read, we have confirmed a connection
                    if (DeviceJsonConfig.DeviceNameOverride != null)
                    {
                        DeviceName = DeviceJsonConfig.DeviceNameOverride;

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            CaptureDataSupport.Model.RefreshDeviceModel();
                        });
                    }
                }

                await Application.Current.Dispatcher.InvokeAsync(() => CaptureDataSupport.Model.DeviceStatusText = "Connected");
            }
            else
            {
                // A configuration that fails validation closes the connection that was just
                // opened.
                await Application.Current.Dispatcher.InvokeAsync(() => Disconnect());
            }
        }

        /// <summary>
        /// If the knowledge pack is running, attempt to run the knowledge pack. This function will catch any exception
        /// raised in the practitioner library and stop capture services.
        /// </summary>
        /// <param name="dataDict"></param>
        /// <returns></returns>
        private async Task RunKnowledgePack(Dictionary<string, object> dataDict)
        {
            // Inference runs only while a model is connected. It runs on the packet thread for
            // every packet.
            if (CaptureDataSupport.Model.IsKnowledgePackConnected)
            {
                try
                {
                    //this processes the data and returns an event if one occured
                    var recogEvent = KnowledgePackSupport.RunLocalModelOnLiveData(dataDict);

                    // A null result is treated as the model having closed, so the model is
                    // disconnected and recording stops.
                    if (recogEvent != null)
                    {
                        CaptureDataSupport.AddKnowledgePackResults(recogEvent);
                    }
                    //we only want to really make this COM call if the model was not closed. We might
                    //be able to proc a close event when another window like the analysis view is open
                    //but the window is closed.
                    else
                    {
                        ObjectHelper.ThreadInvoke(() => CaptureDataSupport.DisconnectFromKnowledgePack());

                        if (CaptureDataSupport.Model.IsRecording)
                        {
                            await Application.Current.Dispatcher.InvokeAsync(() => CaptureDataSupport.StopRecording());
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.Error.Invoke(e.Message);
                    LogManager.ErrorToast.Invoke("An exception occured running the Knowledge Pack. See event log for details");
                    LogManager.ServerLog("RunLocalModelOnLiveData", e);

                    //we should probably not be running capture in the first place...
                    //disconnect from knowledge pack
                    ObjectHelper.ThreadInvoke(() => CaptureDataSupport.DisconnectFromKnowledgePack());

                    //schedule a stop if we are recording.
                    if (CaptureDataSupport.Model.IsRecording)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(() => CaptureDataSupport.StopRecording());
                    }
                }
            }
        }

        /// <summary>
        /// Stops recording first, if it is active, and then asks the UI model to disconnect. Both
        /// are marshalled through ThreadInvoke.
        /// </summary>
        private void StopDevice()
        {
            //if we got the stream error while recording, stop the recording session
            if (CaptureDataSupport.Model.IsRecording)
            {
                ObjectHelper.ThreadInvoke(async () => await CaptureDataSupport.StopRecording());
            }
            //call the UI device cleanup
            ObjectHelper.ThreadInvoke(async () => await CaptureDataSupport.Model.DisconnectFromDevice());
        }

        private void LogSerialTrafficString(SerialAction action, string dataString)
        {
            if (CaptureDataSupport.Model.IsSerialLoggingEnabled)
            {
                LogManager.Info.Invoke($"{action}:\n{dataString}");
            }
        }

        private void LogSerialTrafficBytes(SerialAction action, byte[] dataBytes, int bytesRead)
        {
            if (CaptureDataSupport.Model.IsSerialLoggingEnabled)
            {
                var dataString = "";
                var utf = CaptureDataSupport.Model.IsSerialUtfEncodingEnabled;
                if (utf)
                {
                    // Only the bytes actually read are decoded in UTF mode. The hex form below
                    // covers the whole array, regardless of bytesRead.
                    dataString = System.Text.Encoding.UTF8.GetString(dataBytes,0, bytesRead);
                }
                else
                {
                    dataString = System.BitConverter.ToString(dataBytes);
                }
                LogManager.Info.Invoke($"{action}:\n{dataString}");
            }
        }

        #endregion
    }
}
