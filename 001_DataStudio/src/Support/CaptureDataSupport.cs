/*
 * Runs the live capture workflow against a shared static CaptureDataModel: restoring and
 * connecting a device, starting and stopping recordings, writing samples to CSV or WAV, and saving
 * the capture record with its metadata and live label segments. A press of Record goes to
 * StartRecording, optionally after a countdown. A once-a-second dispatcher timer then updates the
 * on-screen clocks and can stop the recording on its own. StopRecording collects the finished
 * segments, writes the file, clears buffers and opens the save window, whose flow ends in SaveFile
 * or DiscardFile. Knowledge pack results and hand-started live labels both become LiveEvent
 * objects with box annotations on every capture graph. LogElapsedTime records timing steps from
 * StopRecording through SaveFile, which LogRecordCaptureEvent reports in one server log entry.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using MahApps.Metro;
using MahApps.Metro.SimpleChildWindow;
using NAudio.Wave;
using Newtonsoft.Json;
using DataStudio.BusinessAccess;
using DataStudio.Common;
using DataStudio.Common.Extractors;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Controls.Capture;
using DataStudio.Controls.Graphing;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.DataAccess.DataTransferObjects.Metadata;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.DataAccess.Local;
using DataStudio.Models.Capture;
using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice;
using DataStudio.Models.Capture.PluginHelpers.MqttDevice;
using DataStudio.Models.Capture.PluginHelpers.SensorTile.Box;
using DataStudio.Models.Graphing;
using DataStudio.Models.KnowledgePack;
using DataStudio.Models.ProjectExplorer;
using DataStudio.Properties;
using DataStudio.Views;
using DataStudio.Views.Capture;
using DataStudio.Views.LabelExplorer;
using SciChart.Charting.Visuals.Annotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Windows.Devices.Bluetooth;
using Xceed.Wpf.Toolkit.Primitives;
using Application = System.Windows.Application;
using Path = System.IO.Path;

namespace DataStudio.Support
{
    /// <summary>
    /// Static facade holding all capture state, so every member reads and writes the same Model,
    /// timers, buffers and knowledge pack handles; nothing here is per-window.
    /// </summary>
    public static class CaptureDataSupport
    {
        /// <summary>
        /// Start of the current timing step; LogElapsedTime measures from it and moves it forward,
        /// and ResetCaptureRecordingLog and SaveFile reset it.
        /// </summary>
        private static DateTime LastUpdateTime { get; set; }
        /// <summary>
        /// Running sum of every step time logged since the last ResetCaptureRecordingLog, reported
        /// as the total elapsed time of the record-and-save flow.
        /// </summary>
        private static double TotalSecondsElapsed { get; set; }
        /// <summary>
        /// Ordered list of timing steps added by LogElapsedTime and serialized into the
        /// record_capture server log; cleared only by ResetCaptureRecordingLog at the start of
        /// StopRecording.
        /// </summary>
        public static List<LogDetailDto> RecordCaptureUpdates { get; set; } = new List<LogDetailDto>();

        /// <summary>
        /// The single model every view and method here shares; readonly, so the instance never
        /// changes, only its properties.
        /// </summary>
        public static readonly CaptureDataModel Model = new CaptureDataModel();

        /// <summary>
        /// Read-only handle on the connected knowledge pack file, opened with FileShare.Read in
        /// ConnectToKnowledgePack and kept open until DisposeKnowledgePackConnection.
        /// </summary>
        public static FileStream KnowledgePackDllFileStream { get; set; }
        /// <summary>
        /// Runner loaded for the connected knowledge pack; it is passed to the save-live-events
        /// window in SaveFile and is disposed and set to null on disconnect.
        /// </summary>
        public static ModelRunnerInterface KnowledgePackRunner { get; set; }

        /// <summary>
        /// Fires RecordTimerTick once per second on the dispatcher of the thread that first touches
        /// this class. It is created disabled and is started only at the end of a successful
        /// StartRecording, then stopped in StopRecording.
        /// </summary>
        private static readonly DispatcherTimer RecordingDispatcherTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, RecordTimerTick, Dispatcher.CurrentDispatcher) { IsEnabled = false };
        /// <summary>
        /// Measures the length of the current recording; RecordTimerTick does nothing after the
        /// label update while it is not running.
        /// </summary>
        private static readonly Stopwatch RecordingTimeStopwatch = new Stopwatch();
        /// <summary>
        /// Measures how long the current hand-started live label has been open, shown on that
        /// marker by RecordTimerTick.
        /// </summary>
        private static readonly Stopwatch LiveLabelTimerStopwatch = new Stopwatch();

        /// <summary>
        /// Maps plugin Uuids to device types for plugins built with the older constructor taking a
        /// Bluetooth device and a name; LoadDeviceModel checks this table before any other.
        /// </summary>
        public static readonly Dictionary<Guid, string> LegacyDevicedDictionary = new Dictionary<Guid, string>
        {
            {GenericMqttPluginHelper.PLUGIN_UUID, typeof(GenericMqttDevice).AssemblyQualifiedName},
            {GenericSimpleDevicePluginHelper.PLUGIN_UUID, typeof(GenericSimpleDevice).AssemblyQualifiedName},
        };

        /// <summary>
        /// Maps a plugin Uuid or a protocol Uuid to an MQTT device type, held as an
        /// assembly-qualified name and resolved with Type.GetType. A plugin whose own Uuid is
        /// absent but whose ProtocolUuid matches gets the protocol's type.
        /// </summary>
        public static readonly Dictionary<Guid, string> MqttDeviceDictionary = new Dictionary<Guid, string>
        {
            {GenericMqttPluginHelper.PROTOCOL_UUID, typeof(GenericMqttDevice).AssemblyQualifiedName},
            {SensorTileBoxPluginHelper.UUID, typeof(SensorTileBoxDevice).AssemblyQualifiedName},
        };

        /// <summary>
        /// Same lookup as the MQTT table, for the simple stream protocol; only one protocol Uuid is
        /// listed.
        /// </summary>
        private static readonly Dictionary<Guid, string> simpleStreamDeviceDictionary = new Dictionary<Guid, string>
        {
            {GenericSimpleDevicePluginHelper.PROTOCOL_UUID, typeof(GenericSimpleDevice).AssemblyQualifiedName},
        };

        /// <summary>
        /// Runs every second while the recording timer is enabled. It refreshes the live label
        /// clock, then the recording clock, and may stop the recording for either of two limits.
        /// The method is async void, so an exception thrown by StopRecording here is not returned
        /// to any caller.
        /// </summary>
        private static async void RecordTimerTick(object sender, EventArgs e)
        {
            // The live label clock is updated before the recording check, but it only shows when a
            // marker has been started and StartedTimeMarkerLabelValue is still set.
            if (LiveLabelTimerStopwatch.IsRunning && Model.StartedTimeMarkerLabelValue != null)
            {
                TimeSpan elapsedLiveLabelTimerStopwatch = LiveLabelTimerStopwatch.Elapsed;
                Model.StartedTimeMarkerLabelValue.LiveLabelTimerText = ObjectHelper.FormatTimer(elapsedLiveLabelTimerStopwatch);
            }

            // Nothing past this point runs unless a recording is timing, so neither limit can
            // trigger outside a recording.
            if (!RecordingTimeStopwatch.IsRunning) return;

            TimeSpan elapsedRecordingTimeStopwatch = RecordingTimeStopwatch.Elapsed;
            Model.RecordingTimerText = ObjectHelper.FormatTimer(elapsedRecordingTimeStopwatch);

            // Product of elapsed seconds, sample rate and total column count, the number of values
            // recorded so far. For example, 100 Hz with 10 columns gives 1,000 values per second,
            // so the 4e+07 limit is crossed after 40,000 seconds, about 11.1 hours.
            double maxAllowedCaptureBytesLeftForAwsLambda = (elapsedRecordingTimeStopwatch.TotalSeconds * Model.CaptureSource.SampleRate * Model.CaptureSource.TotalColumnCount);
            // Once over the limit the recording is stopped and saved; the later max-time check
            // still runs in this same tick after that await.
            if (maxAllowedCaptureBytesLeftForAwsLambda > 4e+07)
            {
                LogManager.WarnToast("Max file size reached. Saving capture data");
                await StopRecording();
            }

            // The max record time limit only applies when the setting is turned on.
            if (!Model.IsMaxRecordTimeEnabled) return;
            int maxRecordTime = Model.MaxRecordTime;
            // Any configured limit under five seconds is raised to five. A setting of 3 therefore
            // stops the recording on the first tick after more than 5 seconds have elapsed.
            if (maxRecordTime < 5)
            {
                maxRecordTime = 5;
            }
            // Strictly greater than, so with a 60-second limit the tick at exactly 60.0 seconds
            // does not stop, and the next tick does.
            if (elapsedRecordingTimeStopwatch.TotalSeconds > maxRecordTime)
            {
                LogManager.InfoToast($"{maxRecordTime} second limit reached. Saving capture data");
                await StopRecording();
            }
        }

        /// <summary>
        /// Passes a marker press to the selected device's data formatter, which places the segment
        /// in its sample stream. Presses are rejected with a toast when not recording or when the
        /// stream is not saved as a live stream file.
        /// </summary>
        public static void AddMarker(TimeMarkerLabelValue timeMarkerLabelValue)
        {
            if (!Model.IsRecording)
            {
                LogManager.InfoToast("Start recording to add labels");
                return;
            }

            // Markers need live stream saving because their segments are collected from the live
            // events when the recording stops and are saved against that file.
            if (!Model.LiveStreamIsSaved)
            {
                LogManager.InfoToast("Live labels can only be added when connected over live stream connection methods");
                return;
            }

            DeviceModel deviceModel = Model.SelectedDeviceModel;
            // Quietly ignores the press when there is no selected device, or when it has not yet
            // started receiving sensor data.
            if (deviceModel?.IsReceivingSensorData != true) return;
            SensorDataFormatter sensorDataFormatter = deviceModel.DataFormatter;
            sensorDataFormatter.AddMarkerSegment(timeMarkerLabelValue);
        }

        /// <summary>
        /// Removes the graphs and remote sensors that belong to a device being stopped. Both are
        /// matched by substring on the device name.
        /// </summary>
        public static void ClearRelevantData(CaptureDevice liveStreamToStop)
        {
            // Matches by Contains, so a device named "Dev1" also matches graphs whose names
            // contain "Dev10". The matches are copied to a list first so the collection can be
            // changed in the loop below.
            List<CaptureGraphModel> liveGraphModelsForSensor = Model.CaptureGraphModels.Where(model => model.LiveGraphName.Contains(liveStreamToStop.DeviceName)).ToList();
            foreach (CaptureGraphModel model in liveGraphModelsForSensor)
            {
                Model.CaptureGraphModels.Remove(model);
            }

            // Remote sensors are matched the same way, on their SensorLocation text.
            List<Sensor> remoteDeviceSensorForSensor = Model.RemoteDeviceSensors.Where(sensor => sensor.SensorLocation.Contains(liveStreamToStop.DeviceName)).ToList();
            foreach (Sensor sensor in remoteDeviceSensorForSensor)
            {
                Model.RemoteDeviceSensors.Remove(sensor);
            }
            // Forces a blocking full garbage collection so the memory of the removed graph series
            // is reclaimed at once.
            GC.Collect(2, GCCollectionMode.Forced);
        }

        /// <summary>
        /// Restores the device saved in project settings when it belongs to the currently selected
        /// plugin. It reselects its collection and connection methods and builds its DeviceModel.
        /// As async void, it reports every failure by toast and server log and never throws to its
        /// caller.
        /// </summary>
        public static async void LoadLastUsedDevice()
        {
            try
            {
                LastUsedDevice lastUsedDevice = ProjectExplorerSupport.Model.CurrentProject.Settings?.LastUsedDevice;
                // No saved device or no selected plugin means there is nothing to restore.
                if (lastUsedDevice == null || Model.SelectedPluginHelper == null) return;

                PluginDeviceConnectionDto pluginDeviceConnection;
                DevicePluginDto lastUsedDevicePlugin = Model.SelectedPluginHelper.DevicePlugin;
                // A device saved under another plugin is ignored, so switching plugins never
                // restores a device of the wrong type.
                if (lastUsedDevice.PluginUuid != lastUsedDevicePlugin.Uuid) return;

                try
                {
                    BluetoothLEDevice bleDevice = null;
                    if (lastUsedDevice.DeviceConnectionMethod == DeviceConnectionMethod.Bluetooth)
                    {
                        // The device stays open because the same reference is handed to
                        // LoadDeviceModel below.
                        bleDevice = await BluetoothLEDevice.FromIdAsync(lastUsedDevice.BluetoothDeviceId);
                        // A missing device, or one whose reported name contains "Bluetooth", is
                        // disposed and not restored.
                        if (bleDevice == null || bleDevice.Name.Contains("Bluetooth"))
                        {
                            bleDevice?.Dispose();
                            return;
                        }
                    }
                    // The saved collection method is reselected by name, and only when the plugin
                    // offers that method; otherwise the current selection stays.
                    if (Model.CollectionMethods.Any() && !string.IsNullOrEmpty(lastUsedDevice.CollectionMethodName))
                    {
                        PluginCollectionMethodDto saveSelectedCollectionMethod = Model.CollectionMethods.FirstOrDefault(c => c.Name == lastUsedDevice.CollectionMethodName);
                        if (saveSelectedCollectionMethod != null)
                        {
                            Model.SelectedCollectionMethod = saveSelectedCollectionMethod;
                        }
                    }

                    // Reset to null so that plugins with no connection methods reach
                    // LoadDeviceModel with a null connection, which then only succeeds for legacy
                    // device types.
                    pluginDeviceConnection = null;
                    if (Model.ConnectionMethods.Any())
                    {
                        // Connection methods are matched on their integer Value against the saved
                        // DeviceConnectionMethod; when the plugin no longer offers that method the
                        // restore stops.
                        pluginDeviceConnection = Model.ConnectionMethods.FirstOrDefault(c => c.Value.Equals((int)lastUsedDevice.DeviceConnectionMethod));
                        if (pluginDeviceConnection == null) return;
                        Model.SelectedConnectionMethod = pluginDeviceConnection;
                    }
                    // Model.SelectedDeviceModel is replaced only when a model could be built, so a
                    // failed rebuild keeps the current selection.
                    DeviceModel saveDeviceModel = LoadDeviceModel(lastUsedDevicePlugin, pluginDeviceConnection, bleDevice, lastUsedDevice);
                    if (saveDeviceModel != null)
                    {
                        Model.SelectedDeviceModel = saveDeviceModel;
                    }
                }
                catch (Exception bleException)
                {
                    LogManager.InfoToast("Could not load last used capture device");
                    LogManager.ServerLog($"Could not load last device. Connection: {lastUsedDevice.DeviceConnectionMethod}, BluetoothId: {lastUsedDevice.BluetoothDeviceId}, SerialPort: {lastUsedDevice.SerialPort}", bleException);
                }
            }
            catch (Exception e)
            {
                LogManager.InfoToast("Could not load last used capture device");
                LogManager.ServerLog("LoadLastUsedCaptureDevice", e);
            }
        }

        /// <summary>
        /// Builds a DeviceModel for a plugin by picking a device type from the three tables and
        /// creating it through reflection with constructor arguments that depend on the saved
        /// connection method. It returns null when no type or constructor path fits.
        /// Activator.CreateInstance throws when no constructor matches the arguments;
        /// LoadLastUsedDevice catches that.
        /// </summary>
        public static DeviceModel LoadDeviceModel(DevicePluginDto devicePlugin, PluginDeviceConnectionDto connection, BluetoothLEDevice bleDevice, LastUsedDevice lastUsedDevice)
        {
            // Legacy plugins are resolved first, by their own Uuid, and are constructed from the
            // Bluetooth device and the plugin's device name whatever the connection method.
            if (LegacyDevicedDictionary.ContainsKey(devicePlugin.Uuid))
            {
                Type legacyDeviceType = Type.GetType(LegacyDevicedDictionary[devicePlugin.Uuid]);
                if (legacyDeviceType == null) return null;
                // When the created object is not a CaptureDevice, control falls through to the
                // protocol tables below instead of returning.
                if (Activator.CreateInstance(legacyDeviceType, bleDevice, devicePlugin.DeviceName) is CaptureDevice legacyDevice)
                {
                    return new DeviceModel(legacyDevice);
                }
            }

            // Every non-legacy path needs a connection DTO to pass to the device constructor.
            if (connection == null) return null;
            // Copies the saved port or address into the connection DTO itself, so the plugin's own
            // connection settings are changed. Bluetooth has no case here and its DTO is used as
            // is.
            switch (lastUsedDevice.DeviceConnectionMethod)
            {
                case DeviceConnectionMethod.SerialPort:
                    if (connection.PluginSerialConfiguration == null) return null;
                    connection.PluginSerialConfiguration.ComPort = lastUsedDevice.SerialPort;
                    break;
                case DeviceConnectionMethod.WiFi:
                    if (connection.PluginWiFiConfiguration == null) return null;
                    connection.PluginWiFiConfiguration.DevicePort = lastUsedDevice.WifiPort;
                    connection.PluginWiFiConfiguration.DeviceIpAddress = lastUsedDevice.WifiIpAddress;
                    break;
            }

            // True for a plugin whose own Uuid is not in the MQTT table but whose protocol is.
            // This lets any plugin on the generic MQTT protocol use the generic MQTT device type.
            bool hasDifferentMqttPluginUuid = MqttDeviceDictionary.ContainsKey(devicePlugin.ProtocolUuid) && !MqttDeviceDictionary.ContainsKey(devicePlugin.Uuid);
            // A plugin listed by its own Uuid, such as SensorTile.box, keeps its specific type
            // even though its protocol may also be listed.
            if (MqttDeviceDictionary.ContainsKey(devicePlugin.Uuid) || hasDifferentMqttPluginUuid)
            {
                Type deviceType;
                if (hasDifferentMqttPluginUuid)
                {
                    deviceType = Type.GetType(MqttDeviceDictionary[devicePlugin.ProtocolUuid]);
                }
                else
                {
                    deviceType = Type.GetType(MqttDeviceDictionary[devicePlugin.Uuid]);
                }
                if (deviceType == null) return null;
                // MQTT devices are only built for serial and Bluetooth connections. A Wi-Fi one
                // falls through to the simple stream check and, unless listed there too, returns
                // null.
                if (lastUsedDevice.DeviceConnectionMethod == DeviceConnectionMethod.SerialPort)
                {
                    if (Activator.CreateInstance(deviceType, connection.PluginSerialConfiguration, devicePlugin.DeviceName) is GenericMqttDevice mqttDevice)
                    {
                        return new DeviceModel(mqttDevice);
                    }
                }
                else if (lastUsedDevice.DeviceConnectionMethod == DeviceConnectionMethod.Bluetooth)
                {
                    if (Activator.CreateInstance(deviceType, connection.PluginBluetoothConfiguration, devicePlugin.DeviceName) is GenericMqttDevice mqttDevice)
                    {
                        return new DeviceModel(mqttDevice);
                    }
                }
            }

            // Same protocol fallback as for MQTT, against the simple stream table.
            bool hasDifferentSimpleStreamPluginUuid = simpleStreamDeviceDictionary.ContainsKey(devicePlugin.ProtocolUuid) && !simpleStreamDeviceDictionary.ContainsKey(devicePlugin.Uuid);
            if (simpleStreamDeviceDictionary.ContainsKey(devicePlugin.Uuid) || hasDifferentSimpleStreamPluginUuid)
            {
                Type deviceType;
                if (hasDifferentSimpleStreamPluginUuid)
                {
                    deviceType = Type.GetType(simpleStreamDeviceDictionary[devicePlugin.ProtocolUuid]);
                }
                else
                {
                    deviceType = Type.GetType(simpleStreamDeviceDictionary[devicePlugin.Uuid]);
                }
                // An unresolvable type name returns null immediately instead of trying further
                // tables.
                if (deviceType == null) return null;
                if (lastUsedDevice.DeviceConnectionMethod == DeviceConnectionMethod.SerialPort)
                {
                    if (Activator.CreateInstance(deviceType, connection.PluginSerialConfiguration, devicePlugin.DeviceName) is GenericSimpleDevice simpleDevice)
                    {
                        return new DeviceModel(simpleDevice);
                    }
                }
                else if (lastUsedDevice.DeviceConnectionMethod == DeviceConnectionMethod.WiFi)
                {
                    // For Wi-Fi the saved address and port are also written to the model's binding
                    // fields, so the find-devices inputs show the restored values.
                    Model.BindingIpAddressString = lastUsedDevice.WifiIpAddress;
                    Model.DevicePort = lastUsedDevice.WifiPort;
                    if (Activator.CreateInstance(deviceType, connection.PluginWiFiConfiguration, devicePlugin.DeviceName) is GenericSimpleDevice simpleDevice)
                    {
                        return new DeviceModel(simpleDevice);
                    }
                }
                else if (lastUsedDevice.DeviceConnectionMethod == DeviceConnectionMethod.Bluetooth)
                {
                    // The Bluetooth simple stream constructor takes both the Bluetooth
                    // configuration and the opened device, unlike the MQTT one, which takes only
                    // the configuration.
                    if (Activator.CreateInstance(deviceType, connection.PluginBluetoothConfiguration, bleDevice, devicePlugin.DeviceName) is GenericSimpleDevice simpleDevice)
                    {
                        return new DeviceModel(simpleDevice);
                    }
                }
            }

            // Reached when no table matched, or when a constructor returned an object of another
            // type.
            return null;
        }

        /// <summary>
        /// Shows a cancelable countdown dialog for CountdownTimerLength seconds and then starts
        /// recording unless the user canceled. Readiness is checked before the countdown so that a
        /// missing file name or device is reported without waiting.
        /// </summary>
        public static async Task StartCountdownTimer()
        {
            bool isStartRecordingReady = await CheckIsStartRecordingReady();
            if (!isStartRecordingReady) return;

            // Set by the dialog's cancel event and read after the dialog has closed, so a cancel
            // at any moment of the countdown prevents StartRecording.
            bool isCanceled = false;
            CustomDialogController progressController;
            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                progressController = await ObjectHelper.LoadProgressDialogController("Countdown", "");
                
                progressController.SetCancelable(true);
                // Cancel sets both the flag and the token; the loop polls the token, and the flag
                // survives the disposal of the token source.
                progressController.AddCanceledEvent((sender, args) =>
                {
                    isCanceled = true;
                    tokenSource.Cancel();
                });

                try
                {
                    // The countdown runs on a thread pool thread so the blocking one-second sleeps
                    // do not freeze the UI.
                    await Task.Run(() =>
                    {
                        for (int i = Model.CountdownTimerLength; i > 0; i--)
                        {
                            // The token is checked once per second, so a cancel stops the loop
                            // within about one second. For a length of 3 the messages read 3, 2,
                            // 1, about three seconds in all.
                            if (tokenSource.IsCancellationRequested) break;
                            progressController.SetMessage($"Starting recording in {i}...");
                            Thread.Sleep(1000);
                        }
                    });
                }
                finally
                {
                    // The dialog closes in finally, so it does not stay open if the countdown
                    // throws.
                    await progressController.CloseAsync();
                }
            }
            // StartRecording repeats the readiness check, so a device lost during the countdown is
            // still caught.
            if (!isCanceled)
            {
                await StartRecording();
            }
        }

        /// <summary>
        /// Checks in order that everything needed to record is in place, connecting the device and
        /// knowledge pack when possible. It returns false with a toast or log entry at the first
        /// step that fails. Callers must not start the device recording when this returns false.
        /// </summary>
        public static async Task<bool> CheckIsStartRecordingReady()
        {
            // A null, empty or whitespace-only base file name blocks recording and sets
            // NeedsFileName so the file settings can ask for one.
            if (string.IsNullOrEmpty(Model.FileNameNoExtension?.Trim()))
            {
                LogManager.InfoToast("Update file settings to start recording");
                Model.NeedsFileName = true;
                return false;
            }

            // A connection already in progress is awaited instead of started again; if it ends
            // disconnected, recording is refused.
            if (Model.IsDeviceConnectionLoading)
            {
                await Model.WaitForDeviceConnectionStatus();
                if (!Model.IsDeviceConnected) return false;
            }

            // When no connection is active, this connects now; a failed connect returns false
            // without a toast here.
            if (!Model.IsDeviceConnected)
            {
                await Model.ConnectToDevice();
                MainWindowSupport.SetCursor(Cursors.Wait);
                if (!Model.IsDeviceConnected) return false;
                // This adds a wait time for the device to drain waiting data
                await Task.Delay(2500);

                // After a fresh connection, the knowledge pack status is awaited as well so any
                // pending connection settles; the test model check below handles a missing one.
                await Model.GetIsKnowledgePackConnectedStatus();
            }

            // In test model mode a knowledge pack must be connected. CheckKnowledgePackSetup
            // returns false after showing the selection window, so the user has to press Record
            // again after choosing one.
            if (Model.IsTestModelMode && !Model.IsKnowledgePackConnected)
            {
                bool isKnowledgePackReady = await CheckKnowledgePackSetup();
                if (!isKnowledgePackReady) return false;
                // ConnectToKnowledgePack returns at once and connects on a background thread; the
                // status call below supplies the outcome.
                ConnectToKnowledgePack();

                bool isKnowledgePackConnected = await Model.GetIsKnowledgePackConnectedStatus();
                await Task.Delay(200);
                if (!isKnowledgePackConnected) return false;
            }

            // The full output path is the capture directory plus the previewed file name; a null
            // preview gives the bare directory.
            string filePath = Path.Combine(ProjectExplorerSupport.Model.CaptureFileDirectory, Model.FileNamePreview ?? "");
            if (Model.LiveStreamIsSaved && File.Exists(filePath))
            {
                LogManager.Error($"File path: '{filePath}'");
                LogManager.Error($"Delete the file or update your file name settings to continue");
                LogManager.ErrorToast("A file already exists in the directory with same name. See event log for details");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a recording on the selected device and then, only when the device confirms, sets
        /// up the camera and the capture record or paired metadata, and starts the timers. Any
        /// failure after the device has started calls StopRecording to undo it.
        /// </summary>
        public static async Task StartRecording()
        {
            // The camera question comes first, and declining ends the start before any device or
            // file check runs.
            bool useCamera = await WebcamSupport.CheckUseCamera();
            if (!useCamera) return;

            var isStartRecordingReady = await CheckIsStartRecordingReady();
            if (!isStartRecordingReady) return;

            // Clears the previous recording's live events so that segment numbering and
            // GetCompletedSegments start empty.
            Model.ClearEvents();
            // The device's reply becomes IsRecording directly, so the model never says recording
            // when the device refused.
            Model.IsRecording = await Model.SelectedDeviceModel.Device.RecordData(true);
            if (Model.IsRecording)
            {
                Model.SwitchToLabelingTab();

                // The video file uses the base file name without extension inside the project
                // video directory, which is created first when missing.
                if (WebcamSupport.Model.IsCameraConnected)
                {
                    if (!Directory.Exists(ProjectExplorerSupport.Model.VideoDirectory))
                    {
                        Directory.CreateDirectory(ProjectExplorerSupport.Model.VideoDirectory);
                    }

                    // The video is named after the base file name without its extension.
                    string filePath = Path.Combine(ProjectExplorerSupport.Model.VideoDirectory, Model.FileNameNoExtension ?? "");
                    await WebcamSupport.RecordStart(filePath);

                    if (!WebcamSupport.Model.IsCameraRecording)
                    {
                        await StopRecording();
                        return;
                    }
                }

                // For saved live streams the capture record is created now, at the start. This
                // sets Model.CurrentCapture, whose LocalFilePath StopRecording writes the samples
                // to.
                if (Model.LiveStreamIsSaved)
                {
                    string filePath = Path.Combine(ProjectExplorerSupport.Model.CaptureFileDirectory, Model.FileNamePreview ?? "");
                    // This runs after the camera has started, so AddLocalCaptureToProject sees
                    // IsCameraRecording and links the video entry.
                    DataAccessResults response = AddLocalCaptureToProject(filePath);
                    if (!response.Success)
                    {
                        response.PrintErrorToast("Could not save capture");
                        await StopRecording();
                        return;
                    }
                }
                else
                {
                    // When the stream is not saved as a file, the selected metadata is stored
                    // against the device's recording Guid instead of a capture record.
                    IEnumerable<CaptureLabel> selectedMetadata = Model.CaptureMetadata.Where(m => m.SelectedSettingValue != null);
                    List<MetadataInfo> pluginMetadataInfoList = selectedMetadata.Select(m => new MetadataInfo { Name = m.Label.Name, Value = m.SelectedSettingValue.Value }).ToList();
                    PairedMetadata pairedMetadata = new PairedMetadata
                    {
                        Uuid = Model.SelectedDeviceModel.Device.CurrentRecordingGuid,
                        MetadataInfo = pluginMetadataInfoList
                    };
                    ProjectSelectSupport.SavePairedMetadata(pairedMetadata);
                }

                // The timers start last, so RecordTimerTick never sees a half-prepared recording.
                Model.RecordingTimerText = "00:00:00";
                RecordingTimeStopwatch.Start();
                RecordingDispatcherTimer.Start();
            }
            else
            {
                LogManager.ErrorToast("Could not start recording. See event log for details");
                await StopRecording();
            }
        }

        /// <summary>
        /// Ends a recording and prepares the save step. It stops both clocks, collects the
        /// completed label segments, writes the CSV or WAV, stops the camera and the device, clears
        /// graph data, and opens the save window. The order matters: segments are read before the
        /// events are cleared, and the file is written before ClearData empties the buffers it is
        /// built from.
        /// </summary>
        public static async Task StopRecording()
        {
            // Starts a fresh timing log here, so every LogElapsedTime below, and those in
            // SaveFile, measure the stop-and-save flow of this recording.
            ResetCaptureRecordingLog();
            // Reset stopwatch
            if (RecordingTimeStopwatch.IsRunning)
            {
                RecordingTimeStopwatch.Stop();
                RecordingTimeStopwatch.Reset();
                RecordingDispatcherTimer.Stop();
                Model.RecordingTimerText = "00:00:00";
            }
            // An open live label is dropped here; its event is still closed by
            // GetCompletedSegments below, because StartedLiveEvent is not cleared until after that
            // call.
            if (LiveLabelTimerStopwatch.IsRunning)
            {
                LiveLabelTimerStopwatch.Stop();
                LiveLabelTimerStopwatch.Reset();
                Model.StartedTimeMarkerLabelValue = null;
            }

            // Reset marker status
            foreach (TimeMarkerLabelValue marker in Model.TimeMarkerLabelValues)
            {
                marker.ResetStatus();
            }

            // Must run before StartedLiveEvent is nulled and the events are cleared, because it
            // reads both to build the list SaveFile later hands to the segment window.
            Model.CaptureLabelValuesToSave = GetCompletedSegments();
            Model.StartedLiveEvent = null;
            Model.ClearEvents();
            LogElapsedTime("reset_binding", "Reset Binding");

            // Audio streams are saved as WAV and all others as CSV, both to the LocalFilePath of
            // the capture record made in StartRecording.
            if (Model.LiveStreamIsSaved)
            {
                bool saveWasSuccessful = false;
                if (Model.StreamingAudioData)
                {
                    saveWasSuccessful = SaveWaveCaptures(Model.CurrentCapture.LocalFilePath);
                    LogElapsedTime("write_wav", "Write to WAV");
                }
                else
                {
                    saveWasSuccessful = WriteCaptureToCsv(Model.CurrentCapture.LocalFilePath);
                    LogElapsedTime("write_csv", "Write to CSV");
                }
                // When the write fails the method returns here, so the camera, device stop, buffer
                // clearing and save window steps below are not run.
                if (!saveWasSuccessful) return;
            }

            // The video path is built before RecordStop and is only non-null when the camera was
            // recording; it is passed to the SensorTile.box file transfer below.
            string videoFilePath = null;
            if (WebcamSupport.Model.IsCameraRecording)
            {
                videoFilePath = Path.Combine(Resources.DirectoryVideo, Path.ChangeExtension(Model.FileNameNoExtension, Resources.ExtensionMp4));
                await WebcamSupport.RecordStop();
                LogElapsedTime("save_webcam", "Save Webcam");
            }
            // IsRecording is set false before the rate is computed and the buffers are cleared, so
            // other code sees the recording as ended during those steps.
            Model.IsRecording = false;
            LogElapsedTime("reset_is_recording", "Reset IsRecording");
            SaveCalculatedSampleRate();
            LogElapsedTime("save_calculated_sample_rate", "Save Calculated Sample Rate");

            // Clears buffers, annotations and series only after the file has been written from
            // them.
            ClearData();
            LogElapsedTime("clear_sensor_data", "Clear Sensor Data");

            // Device stop errors are logged but do not prevent the save window from opening.
            try
            {
                await Model.SelectedDeviceModel.Device.RecordData(false);
                LogElapsedTime("reset_device_status", "Reset Device Status");
                // SensorTile.box devices also copy a file from the device after stopping, and are
                // given the video path.
                if (Model.SelectedDeviceModel.Device is SensorTileBoxDevice deviceModel)
                {
                    await deviceModel.TransferFileFromDevice(videoFilePath);
                    LogElapsedTime("sensor_tile_box_file_transfer", "SensorTile.box File Transfer");
                }
            }
            catch (Exception e)
            {
                LogManager.Error(e.Message);
                LogManager.ServerLog("Device_RecordData", e);
            }
            // The save window opens only when a capture record exists, which is the saved live
            // stream case.
            Model.SwitchToFileSettingsTab();
            if (Model.CurrentCapture != null)
            {
                Model.IsSaving = true;
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new CaptureSaveFileWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
                // Outside test model mode, a knowledge pack left connected is disconnected once
                // the save window closes.
                if (!Model.IsTestModelMode && Model.IsKnowledgePackConnected)
                {
                    DisconnectFromKnowledgePack();
                }
            }
        }

        /// <summary>
        /// Empties the formatter buffers, live annotations and graph series, and resets HasHeaders
        /// so the next CSV write starts with a header row. Each change is made synchronously
        /// through the application dispatcher, and each is skipped when there is no dispatcher.
        /// </summary>
        private static void ClearData()
        {
            // Formatter buffers are only cleared for a device that is receiving data.
            if (Model.SelectedDeviceModel != null && Model.SelectedDeviceModel.IsReceivingSensorData)
            {
                if (Application.Current.Dispatcher != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                        Model.SelectedDeviceModel.DataFormatter.ClearBuffers()
                    );
                }
            }

            // One synchronous dispatcher call per graph model.
            foreach (CaptureGraphModel model in Model.CaptureGraphModels)
            {
                if (Application.Current.Dispatcher != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                        model.LiveAnnotations.Clear()
                    );
                }
            }

            foreach (var sensorData in Model.CaptureGraphModels.SelectMany((liveGraphViewModel) => liveGraphViewModel.RenderableSeriesCollection))
            {
                if (Application.Current.Dispatcher != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                        sensorData.DataSeries.Clear(false)
                    );
                }
            }
            // HasHeaders is reset last; WriteCaptureToCsv writes the header line only while it is
            // false.
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                    Model.HasHeaders = false
                );
            }
        }

        /// <summary>
        /// Splits an interleaved packet into one list per column, taking the values round-robin.
        /// For columns [X, Y] and samples [1, 2, 3, 4, 5], the result is X: [1, 3, 5] and Y: [2,
        /// 4]. Each value in the dictionary is a List&lt;short&gt; typed as object.
        /// </summary>
        public static Dictionary<string, object> BuildDataDictionaryFromMultiSamplePacket(List<string> columns, List<short> samplesUnsorted)
        {
            Dictionary<string, object> dataDictionary = new Dictionary<string, object>();
            // Pairs each sample with its position so the column can be worked out from the index.
            foreach ((short value, int i) in samplesUnsorted.Select((value, i) => (value, i)))
            {
                // An empty column list makes this a modulo by zero, which throws
                // DivideByZeroException for any non-empty packet. Duplicate column names go into
                // the same list.
                int columnIndex = i % columns.Count;
                string columnName = columns[columnIndex];
                if (dataDictionary.ContainsKey(columnName))
                {
                    ((List<short>)dataDictionary[columnName]).Add(value);
                }
                else
                {
                    dataDictionary.Add(columnName, new List<short> { value });
                }
            }
            return dataDictionary;
        }

        /// <summary>
        /// Saves the selected device's identity and connection details as LastUsedDevice in project
        /// settings and persists them. A null connection method is saved as Bluetooth. The selected
        /// plugin and device must be set before this is called.
        /// </summary>
        public static void SaveLastUsedDevice()
        {
            // Starts from the plugin Uuid and collection method name; the connection-specific
            // details are added below.
            LastUsedDevice lastUsedDevice = new LastUsedDevice(Model.SelectedPluginHelper.DevicePlugin.Uuid, Model.SelectedCollectionMethod?.Name);
            // We will need to pull extra values based on the connection method
            if (Model.SelectedConnectionMethod == null || Model.SelectedConnectionMethod.Value == (int)DeviceConnectionMethod.Bluetooth)
            {
                // Bluetooth devices are identified by the device's DeviceId, which
                // LoadLastUsedDevice later opens with FromIdAsync.
                lastUsedDevice.BluetoothLeInitializer(Model.SelectedDeviceModel.Device.DeviceId);
            }
            else if (Model.SelectedConnectionMethod.Value == (int)DeviceConnectionMethod.SerialPort)
            {
                lastUsedDevice.SerialInitializer(Model.SelectedDeviceModel.Device.SelectedPluginSerialConfiguration.ComPort);
            }
            else if (Model.SelectedConnectionMethod.Value == (int)DeviceConnectionMethod.WiFi)
            {
                PluginWiFiConfigurationDto selectedWiFiConfig = Model.SelectedDeviceModel.Device.SelectedPluginWiFiConfiguration;
                lastUsedDevice.WiFiInitializer(selectedWiFiConfig.DeviceIpAddress, selectedWiFiConfig.DevicePort);
            }
            // Overwrites any previous entry; only one last-used device is kept per project.
            ProjectExplorerSupport.Model.CurrentProject.Settings.LastUsedDevice = lastUsedDevice;
            SettingsSupport.SaveProjectSettings();
        }

        /// <summary>
        /// Fills a capture source's total column count and its ordered column names from its sensor
        /// infos; a null source or null sensor infos leaves it unchanged.
        /// </summary>
        public static void LoadSensorColumns(CaptureSource captureSource)
        {
            if (captureSource?.SensorInfos != null)
            {
                // The total is the sum of each sensor's ColumnCount and does not depend on the
                // names built below. RecordTimerTick uses it for its size limit.
                captureSource.TotalColumnCount = captureSource.SensorInfos.Select(s => s.ColumnCount).Sum();
                List <string> columnNames = new List<string>();
                foreach (SensorInfo sensorInfo in captureSource.SensorInfos)
                {
                    // Each suffix adds one column named type plus suffix. For example, type
                    // "Accel" with suffixes X, Y, Z gives AccelX, AccelY and AccelZ.
                    if (sensorInfo.ColumnSuffixNames != null && sensorInfo.ColumnSuffixNames.Count > 0)
                    {
                        foreach (string suffix in sensorInfo.ColumnSuffixNames)
                        {
                            columnNames.Add($"{sensorInfo.Type}{suffix}");
                        }
                    }
                    else
                    {
                        // A sensor without suffixes gives one column named by its type, or an
                        // empty name when the type is null.
                        columnNames.Add(sensorInfo.Type ?? "");
                    }
                }
                captureSource.ColumnNames = columnNames;
            }
        }

        /// <summary>
        /// Adds a found device to the list of available devices unless one with the same name and
        /// connection property is already there, so repeated scans do not duplicate entries.
        /// </summary>
        public static void AddDeviceModel(CaptureDevice captureDevice)
        {
            // The duplicate check runs on the calling thread, and only the add is passed to
            // ObjectHelper.ThreadInvoke.
            if (!Model.AvailableDevices.Any(d => d.DeviceName == captureDevice.DeviceName && d.ConnectionProperty == captureDevice.ConnectionProperty))
            {
                ObjectHelper.ThreadInvoke(() =>
                {
                    Model.AvailableDevices.Add(new DeviceModel(captureDevice));
                });
            }
        }

        /// <summary>
        /// Loads the file name template and the label and metadata selectors from project settings.
        /// It restores the last used values and removes template items whose labels no longer
        /// exist. When the project has no template items, default ones are written into the
        /// settings.
        /// </summary>
        public static void LoadFileTemplateItems()
        {
            SettingsDto captureSettings = ProjectExplorerSupport.Model.CurrentProject.Settings;
            List<FileTemplateItemDto> items = captureSettings.FileTemplateItems;
            // A null or empty template list is replaced by the defaults in the settings object
            // itself, so the model below shares that same list.
            if (items == null || items.Count == 0)
            {
                captureSettings.FileTemplateItems = FileNameTemplateSupport.GetDefaultTemplateItems();
            }
            Model.Separator = FileNameTemplateSupport.GetSeparator(captureSettings.FileTemplateSeparator);
            Model.FileTemplateItems = captureSettings.FileTemplateItems;

            List<Label> labels = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels;
            // Only segment labels that appear in the file name template are offered as capture
            // labels.
            Model.CaptureLabels = LoadCaptureLabels(labels, Model.FileTemplateItems, FileTemplateItemType.Label).Where(c => c.HasFileTemplateItem).ToList();
            if (captureSettings.LastUsedLabels != null)
            {
                foreach (CaptureLabel captureLabel in Model.CaptureLabels)
                {
                    BindingList<LabelValue> labelValues = captureLabel.Label.LabelValues;
                    // Restores the first of the label's values whose LocalId was saved as last
                    // used; a label with no saved value falls back to its first value, or null if
                    // it has none.
                    LabelValue selectedSettingValue = labelValues.FirstOrDefault(lv => captureSettings.LastUsedLabels.Contains(lv.LocalId));
                    if (selectedSettingValue == null)
                    {
                        selectedSettingValue = labelValues.FirstOrDefault();
                    }
                    captureLabel.SelectedSettingValue = selectedSettingValue;
                }
            }

            List<Label> metadataLabels = MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels;
            Model.CaptureMetadata = LoadCaptureLabels(metadataLabels, Model.FileTemplateItems, FileTemplateItemType.Metadata);
            // Metadata selections are restored only when saved, and there is no fallback, so a
            // metadata selector can stay empty.
            if (captureSettings.LastUsedMetadata != null)
            {
                foreach (CaptureLabel captureMetadata in Model.CaptureMetadata)
                {
                    BindingList<LabelValue> labelValues = captureMetadata.Label.LabelValues;
                    // Picks the first value of this metadata label whose LocalId is in the saved
                    // list; with no match, the selection becomes null.
                    LabelValue selectedSettingValue = labelValues.FirstOrDefault(lv => captureSettings.LastUsedMetadata.Contains(lv.LocalId));
                    captureMetadata.SelectedSettingValue = selectedSettingValue;
                }
            }

            Model.CustomFileText = captureSettings.LastTextValue;
            // Gives the custom text a starting value when the template uses custom text and the
            // built file name is still empty.
            if (string.IsNullOrEmpty(Model.FileNameNoExtension) && Model.UseCustomText)
            {
                Model.CustomFileText = "MyFile";
            }
        }

        /// <summary>
        /// Copies the capture mode options from project settings into the model.
        /// </summary>
        public static void LoadCaptureModeProperties()
        {
            SettingsDto settings = ProjectExplorerSupport.Model.CurrentProject.Settings;
            Model.WindowSize = settings.WindowSize;
            Model.LiveLabelTransparency = settings.LiveLabelTransparency;
            Model.IsMaxRecordTimeEnabled = settings.IsMaxRecordTimeEnabled;
            Model.MaxRecordTime = settings.MaxRecordTime;
            Model.IsMaxLiveLabelLengthEnabled = settings.IsMaxLiveLabelLengthEnabled;
            Model.MaxLiveLabelLength = settings.MaxLiveLabelLength;
            Model.IsCountdownTimerEnabled = settings.IsCountdownTimerEnabled;
            Model.CountdownTimerLength = settings.CountdownTimerLength;
            Model.IsSerialLoggingEnabled = settings.IsSerialLoggingEnabled;
            Model.IsSerialUtfEncodingEnabled = settings.IsSerialUtfEncodingEnabled;
            Model.LogMqttSnBrokerDebugMessages = settings.LogMqttSnBrokerDebugOutput;
            Model.ImportMqttSnSdFiles = settings.ImportMqttSnSdFiles;
            Model.YAxisVisisbleRange = settings.YAxisRange;
        }

        /// <summary>
        /// Loads all capture settings for the current project: the file template first, then the
        /// mode properties, then the last capture configuration and knowledge pack.
        /// </summary>
        public static void LoadCaptureSettings()
        {
            SettingsDto captureSettings = ProjectExplorerSupport.Model.CurrentProject.Settings;
            LoadFileTemplateItems();
            LoadCaptureModeProperties();

            // The saved configuration is looked up by LocalId; a missing one leaves the current
            // selection as it is.
            int lastCaptureConfigurationId = captureSettings.LastCaptureConfigurationId;
            CaptureConfiguration currentCaptureConfiguration = Model.DataCollectionConfigurations.FirstOrDefault(c => c.LocalId == lastCaptureConfigurationId);
            if (currentCaptureConfiguration != null)
            {
                // Assigned only when the LocalId differs, so reloading with the same selection
                // does not replace the model's current object.
                if (Model.CurrentCaptureConfiguration?.LocalId != currentCaptureConfiguration.LocalId)
                {
                    Model.CurrentCaptureConfiguration = currentCaptureConfiguration;
                }
            }

            // The same rule applies to the knowledge pack, looked up in the model selection
            // window's list.
            int lastKnowledgePackId = captureSettings.LastKnowledgePackId;
            KnowledgePack knowledgePack = KnowledgePackSupport.ModelSelectWindow.KnowledgePackList.FirstOrDefault(s => s.LocalId == lastKnowledgePackId);
            if (knowledgePack != null)
            {
                if (Model.SelectedKnowledgePack?.LocalId != knowledgePack.LocalId)
                {
                    Model.SelectedKnowledgePack = knowledgePack;
                }
            }
        }

        /// <summary>
        /// Wraps each label in a CaptureLabel paired with its template item of the given type,
        /// matched when ItemValue equals the label's LocalId as a string. Items of that type whose
        /// label no longer exists are removed from the caller's list, and the list is reordered
        /// after each removal.
        /// </summary>
        private static List<CaptureLabel> LoadCaptureLabels(List<Label> labels, List<FileTemplateItemDto> fileTemplateItems, FileTemplateItemType itemType)
        {
            List<FileTemplateItemDto> fileTemplateItemList = fileTemplateItems.Where(f => f.ItemType == itemType).ToList();

            List<CaptureLabel> captureLabels = new List<CaptureLabel>();
            foreach (Label label in labels)
            {
                // Labels without a template item get a CaptureLabel with a null item.
                FileTemplateItemDto item = fileTemplateItemList.FirstOrDefault(f => f.ItemValue == label.LocalId.ToString());
                CaptureLabel captureLabel = new CaptureLabel(label, item);
                captureLabels.Add(captureLabel);
            }

            // The loop runs over the filtered copy, so removing from the caller's list inside it
            // is allowed.
            foreach (FileTemplateItemDto fileTemplateItem in fileTemplateItemList)
            {
                if (!labels.Any(l => l.LocalId.ToString() == fileTemplateItem.ItemValue))
                {
                    fileTemplateItems.Remove(fileTemplateItem);
                    FileNameTemplateSupport.ReorderTemplateItems(fileTemplateItems);
                }
            }
            return captureLabels;
        }

        /// <summary>
        /// Stores the custom text and the LocalIds of the selected label and metadata values in the
        /// project settings object. It does not save the settings; callers call
        /// SettingsSupport.SaveProjectSettings afterwards.
        /// </summary>
        public static void SetLastUsedLabels()
        {
            Project project = ProjectExplorerSupport.Model.CurrentProject;
            project.Settings.LastTextValue = Model.CustomFileText;

            // Labels with no selected value are left out, so a restore falls back to defaults for
            // them.
            List<int> lastUsedLabels = new List<int>();
            foreach (CaptureLabel label in Model.CaptureLabels.Where(l => l.SelectedSettingValue != null))
            {
                lastUsedLabels.Add(label.SelectedSettingValue.LocalId);
            }
            project.Settings.LastUsedLabels = lastUsedLabels;

            List<int> lastUsedMetadata = new List<int>();
            foreach (CaptureLabel metadata in Model.CaptureMetadata.Where(l => l.SelectedSettingValue != null))
            {
                lastUsedMetadata.Add(metadata.SelectedSettingValue.LocalId);
            }

            project.Settings.LastUsedMetadata = lastUsedMetadata;
        }

        /// <summary>
        /// Ensures that a label and value reported by a device exist in the project, creating
        /// either when missing (name matches ignore case), and selects that value in the matching
        /// metadata selector. The file name is refreshed afterwards in every case.
        /// </summary>
        public static void CheckForDeviceMetadata(string label, string labelValue)
        {
            // Looked up across all project labels, not only the metadata ones.
            Label deviceLabel = MainWindowSupport.Model.ProjectPropertiesModel.Labels.FirstOrDefault(l => l.Name.Equals(label, StringComparison.OrdinalIgnoreCase));
            if (deviceLabel == null)
            {
                deviceLabel = ProjectPropertiesSupport.CreateLabel(label, true);
            }
            // A null result from CreateLabel skips the value and selection steps but still reaches
            // the file name update.
            if (deviceLabel != null)
            {
                LabelValue deviceLabelValue = deviceLabel.LabelValues.FirstOrDefault(v => v.Value.Equals(labelValue, StringComparison.OrdinalIgnoreCase));
                if (deviceLabelValue == null)
                {
                    deviceLabelValue = ProjectPropertiesSupport.CreateLabelValue(deviceLabel, labelValue);
                }
                // The value is selected only when the label is already shown as a metadata
                // selector; otherwise it is only created.
                if (deviceLabelValue != null)
                {
                    CaptureLabel captureMetadata = Model.CaptureMetadata.FirstOrDefault(m => m.Label.LocalId == deviceLabel.LocalId);
                    if (captureMetadata != null)
                    {
                        captureMetadata.SelectedSettingValue = deviceLabelValue;
                    }
                    MainWindowSupport.Model.ProjectPropertiesModel.RefreshLabelBindings();
                }
            }
            // notify on update of metadata
            Model.UpdateFileName();
        }

        /// <summary>
        /// Adds a new project label to capture mode. A metadata label becomes a selector with no
        /// template item. A segment label is added to the end of the file name template, and that
        /// template is saved to project settings.
        /// </summary>
        public static void AddCaptureLabel(Label label)
        {
            // Both lists are replaced by new lists sorted by label name, so views bound to the old
            // list object only see the change through the property setter.
            if (label.IsMetadata)
            {
                CaptureLabel captureMetadata = new CaptureLabel(label, null);
                Model.CaptureMetadata.Add(captureMetadata);
                Model.CaptureMetadata = Model.CaptureMetadata.OrderBy(s => s.Label.Name).ToList();
            }
            else
            {
                // The new template item takes position Count, putting it after every existing
                // item.
                FileTemplateItemDto fileTemplateItemDto = new FileTemplateItemDto(Model.FileTemplateItems.Count, FileTemplateItemType.Label, label.LocalId.ToString(), label.Name);
                Model.FileTemplateItems.Add(fileTemplateItemDto);

                CaptureLabel captureLabel = new CaptureLabel(label, fileTemplateItemDto);
                Model.CaptureLabels.Add(captureLabel);
                Model.CaptureLabels = Model.CaptureLabels.OrderBy(s => s.Label.Name).ToList();

                ProjectExplorerSupport.Model.CurrentProject.Settings.FileTemplateItems = Model.FileTemplateItems;
                SettingsSupport.SaveProjectSettings();
            }
        }

        /// <summary>
        /// Returns true only when a knowledge pack is selected. Otherwise it opens the selection
        /// window, waits for it to close, and returns false whatever the user chose there; the
        /// optional action is handed to that window.
        /// </summary>
        public static async Task<bool> CheckKnowledgePackSetup(Action cancelAction = null)
        {
            if (!Model.IsKnowledgePackSelected)
            {
                KnowledgePack knowledgePack = Model.SelectedKnowledgePack;
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SelectKnowledgePackWindow(knowledgePack, WindowOrigin.CaptureModeKnowledgePack, cancelAction), ChildWindowManager.OverlayFillBehavior.FullWindow);
                // False even after a selection, so callers stop and the user starts the action
                // again.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Connects the selected knowledge pack for test model mode on a background thread and
        /// returns at once. The thread connects the device if needed, checks that the protocol is
        /// simple stream and the pack is not Python, then loads the runner and holds the pack file
        /// open. The loading flag and wait cursor are reset in finally on every path.
        /// </summary>
        public static void ConnectToKnowledgePack()
        {
            MainWindowSupport.SetCursor(Cursors.Wait);
            Model.IsKnowledgePackConnectionLoading = true;
            // Work runs through ObjectHelper.RunBackgroundThread; callers that need the outcome
            // read it later from the model's connected status.
            ObjectHelper.RunBackgroundThread(async () =>
            {
                try
                {
                    // Same connect-or-wait rule as CheckIsStartRecordingReady, with a one-second
                    // settle delay instead of 2.5 seconds.
                    if (!Model.IsDeviceConnected)
                    {
                        if (Model.IsDeviceConnectionLoading)
                        {
                            await Model.WaitForDeviceConnectionStatus();
                            if (!Model.IsDeviceConnected) return;
                        }

                        await Model.ConnectToDevice();
                        if (Model.SelectedDeviceModel?.IsConnected != true) return;
                        MainWindowSupport.SetCursor(Cursors.Wait);
                        // This adds a wait time for the device to drain waiting data
                        await Task.Delay(1000);
                    }

                    // Only plugins on the simple stream protocol can run a knowledge pack.
                    if (Model.SelectedPluginHelper?.DevicePlugin?.ProtocolUuid != GenericSimpleDevicePluginHelper.PROTOCOL_UUID)
                    {
                        LogManager.ErrorToast("Test Model can only be used with devices that use the Simple Stream protocol");
                        return;
                    }

                    KnowledgePack knowledgePack = Model.SelectedKnowledgePack;
                    // Python module knowledge packs are rejected; only DLL packs are loaded.
                    if (knowledgePack.ModuleType == ModuleType.Python)
                    {
                        LogManager.ErrorToast("Test Model can only be used with DLL models");
                        return;
                    }

                    // Reset before the runner is loaded.
                    Model.ModelClassificationIndex = 1;
                    ModelRunnerInterface modelRunner = KnowledgePackSupport.LoadKnowledgePackRunner(knowledgePack);
                    if (modelRunner != null)
                    {
                        Dictionary<string, object> result = new Dictionary<string, object> 
                        { 
                            { "project_uuid", ProjectExplorerSupport.Model.CurrentProject?.Uuid }, 
                            { "knowledge_pack_uuid", knowledgePack.Uuid }, 
                            { "knowledge_pack_name", knowledgePack.Name },
                            { "classifier", knowledgePack.ClassifierName },
                            { "accuracy", knowledgePack.Accuracy },
                            { "is_imported", knowledgePack.IsImported },
                            { "action", LogKnowledgePackAction.Connect }
                        };
                        LogManager.ServerLog(LogLevel.INFO, "knowledge_pack_usage", LogTag.None, JsonConvert.SerializeObject(result));
                        KnowledgePackSupport.SetKnowledgePackSettings(knowledgePack);
                        KnowledgePackRunner = modelRunner;
                        // Opened only after a runner has loaded; other processes can still read
                        // the file but not write it while it is open.
                        KnowledgePackDllFileStream = new FileStream(knowledgePack.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        Model.IsKnowledgePackConnected = true;
                        Model.TabIndexTestModelMode = TabIndexTestModel.TestModel;
                        LogManager.SuccessToast("Knowledge Pack Connected");
                    }
                }
                catch (Exception e)
                {
                    LogManager.ErrorToast("Could not connect to Knowledge Pack");
                    LogManager.ServerLog("KnowledgePack Connect", e);
                }
                finally
                {
                    Model.IsKnowledgePackConnectionLoading = false;
                    MainWindowSupport.SetCursor(null);
                }
            });
        }

        /// <summary>
        /// Marks the knowledge pack disconnected, releases the runner and file, and clears the live
        /// events and unknown labels, all on a background thread. Nothing happens when no pack is
        /// connected.
        /// </summary>
        public static void DisconnectFromKnowledgePack()
        {
            if (!Model.IsKnowledgePackConnected) return;
            Model.IsKnowledgePackConnectionLoading = true;
            ObjectHelper.RunBackgroundThread(() =>
            {
                // The connected flag is cleared before the runner is disposed.
                Model.IsColumnsValidCheck = false;
                Model.IsKnowledgePackConnected = false;
                DisposeKnowledgePackConnection();
                Model.ClearEvents();
                Model.UnknownLabels.Clear();
                Model.IsKnowledgePackConnectionLoading = false;
            });
        }

        /// <summary>
        /// Disposes the runner and then the file stream, setting each to null so a repeated call
        /// does nothing. Exceptions are logged to the server and not rethrown.
        /// </summary>
        public static void DisposeKnowledgePackConnection()
        {
            try
            {
                if (KnowledgePackRunner != null)
                {
                    KnowledgePackRunner.Dispose();
                    KnowledgePackRunner = null;
                }
                if (KnowledgePackDllFileStream != null)
                {
                    KnowledgePackDllFileStream.Dispose();
                    KnowledgePackDllFileStream = null;
                }
            }
            catch (Exception e)
            {
                LogManager.ServerLog("DisposeKnowledgePackConnections", e);
            }
        }

        /// <summary>
        /// Returns the label segments finished by the end of the recording. An open live label is
        /// closed at one sample before the last buffered sample. Segments ending after the last
        /// sample are dropped. Only the first sensor definition's buffer is used as the end
        /// reference.
        /// </summary>
        public static List<CaptureLabelValue> GetCompletedSegments()
        {
            // First() throws when the formatter has no sensor definitions, and StopRecording calls
            // this unguarded.
            LiveSensorDefinition lastLiveSensorDefinition = Model.SelectedDeviceModel.DataFormatter.LiveSensorDefinitions.First().Value;
            // An empty buffer returns no segments at all, including any open live label.
            if (lastLiveSensorDefinition.LiveDataBuffer.Keys.Count == 0) return new List<CaptureLabelValue>();
            long lastSampleNumber = lastLiveSensorDefinition.LiveDataBuffer.Keys.Last();

            List<LiveEvent> labelList = Model.LiveEvents.ToList();

            // With a last sample of 1000, the open label gets end 999 and is added to the list.
            if (Model.StartedLiveEvent != null)
            {
                Model.StartedLiveEvent.CaptureLabelValue.CaptureSampleSequenceEnd = (int)lastSampleNumber - 1;
                labelList.Add(Model.StartedLiveEvent);
            }

            // Drops, for example, a knowledge pack segment ending at 1005 when the last sample is
            // 1000.
            labelList.RemoveAll(c => c.CaptureLabelValue.CaptureSampleSequenceEnd > lastSampleNumber);

            return labelList.Select(l => l.CaptureLabelValue).ToList();
        }

        /// <summary>
        /// Slows the result thread when knowledge pack segments arrive faster than the display can
        /// draw them. The rate is the batch size divided by the seconds since the previous batch.
        /// </summary>
        private static void CheckSegmentRate(int numberOfSegments)
        {
            DateTime now = DateTime.Now;
            TimeSpan timeSinceLastUpdate = now - Model.LastKnowledgePackResultTime;
            // For example, 50 segments 0.08 seconds after the last batch is 625 per second, which
            // sleeps 500 ms; 250 per second sleeps 100 ms; 200 or fewer do not sleep.
            double segmentsPerSecond = (numberOfSegments / timeSinceLastUpdate.TotalSeconds);

            // In the testing ~100 segment per second is achievable on the GUI and shouldn't 
            // give the GUI too much trouble. Any higher than ~500 segments a second, the GUI 
            // gets flooded and becomes unresponsive. If the incoming results are above the 
            // threshold. Pause the thread for a couple of milliseconds, so the GUI can catch up
            // with displaying the results in the GUI.
            if (segmentsPerSecond > 500.0)
            {
                Thread.Sleep(500);
            }
            else if (segmentsPerSecond > 400.0)
            {
                Thread.Sleep(300);
            }
            else if(segmentsPerSecond > 300.0)
            {
                Thread.Sleep(200);
            }
            else if (segmentsPerSecond > 200.0)
            {
                Thread.Sleep(100);
            }
            // The time saved is the one taken before sleeping, so the sleep counts toward the next
            // interval and lowers the next rate.
            Model.LastKnowledgePackResultTime = now;
        }

        /// <summary>
        /// Turns a batch of knowledge pack results into live events and graph annotations. It first
        /// throttles the calling thread, then works through ObjectHelper.ThreadInvoke. Each result
        /// gets a color from a matching project label value or an unknown label, and a new unknown
        /// label is created when neither exists.
        /// </summary>
        public static void AddKnowledgePackResults(List<RecognizeSignalSegmentDao> knowledgePackResults)
        {
            // Throttling runs on the calling thread before the invoke, so it delays the producer
            // of the results, not the display.
            CheckSegmentRate(knowledgePackResults.Count);
            ObjectHelper.ThreadInvoke(() =>
            {
                List<LabelValue> labelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
                // Two left joins on ClassificationName: one against segment label values by their
                // Value, one against unknown labels. A result matching several label values
                // produces several rows, and a result with no match keeps null on that side.
                var queryItems = knowledgePackResults
                              .GroupJoin(
                                  labelValues,
                                  result => result.ClassificationName,
                                  labelValue => labelValue.Value,
                                  (result, lv) => new { result, lv })
                              .SelectMany(
                                  a => a.lv.DefaultIfEmpty(),
                                  (a, labelValue) => new { a.result, labelValue })
                              .GroupJoin(
                                  Model.UnknownLabels,
                                  a => a.result.ClassificationName,
                                  unknownLabel => unknownLabel.ClassificationName,
                                  (a, ul) => new { a, ul })
                              .SelectMany(
                                  a => a.ul.DefaultIfEmpty(),
                                  (a, unknownLabel) => new { a.a.result, a.a.labelValue, unknownLabel });
                
                foreach (var queryItem in queryItems)
                {
                    // A matching project label value's color takes precedence over an unknown
                    // label's color.
                    SolidColorBrush displayColor = queryItem.labelValue?.AnnotationColor ?? queryItem.unknownLabel?.AnnotationColor;
                    if (displayColor == null)
                    {
                        // The join's unknown-label lookup is built when enumeration starts. Labels
                        // added for earlier rows of this same batch are only found by this direct
                        // search, which keeps one unknown label per name.
                        UnknownLabel dbUnknownLabel = Model.UnknownLabels.FirstOrDefault(u => u.ClassificationName == queryItem.result.ClassificationName);
                        if (dbUnknownLabel != null)
                        {
                            displayColor = dbUnknownLabel.AnnotationColor;
                        }
                        else
                        {
                            UnknownLabel newUnknownLabel = new UnknownLabel(queryItem.result.ClassificationName);
                            Model.UnknownLabels.Add(newUnknownLabel);
                            displayColor = newUnknownLabel.AnnotationColor;
                        }
                    }

                    // Results arriving after a disconnect are ignored once the colors are
                    // resolved, though unknown labels may still have been added.
                    if (Model.IsKnowledgePackConnected)
                    {
                        // Capture positions are made relative to the recording start, while graph
                        // positions stay absolute. For example, a segment from 1200 to 1324 with a
                        // start offset of 1000 gives capture 200 to 324 and graph 1200 to 1325.
                        int startOffset = Model.RecordingStartSample;
                        CaptureLabelValue labelValue = new CaptureLabelValue(Model.CurrentCapture, null, queryItem.labelValue?.Label, queryItem.labelValue, null)
                        {
                            CaptureSampleSequenceStart = queryItem.result.SegmentStart - startOffset, 
                            CaptureSampleSequenceEnd = queryItem.result.SegmentEnd - startOffset,
                            ClassificationName = queryItem.result.ClassificationName, 
                            AnnotationColor = displayColor
                        };

                        // The last annotation on the first graph gives the previous event for
                        // merging; every graph gets the same annotations, so one graph is enough.
                        LiveEvent prevLiveEvent = Model.CaptureGraphModels.FirstOrDefault()?.LiveAnnotations.LastOrDefault()?.DataContext as LiveEvent;

                        // The graph end is exclusive, one past the segment's last sample.
                        int graphSampleStart = queryItem.result.SegmentStart;
                        int graphSampleEnd = queryItem.result.SegmentEnd + 1;
                        int liveEventNumber = Model.LiveEvents.Count() + 1;
                        LiveEvent liveEvent = new LiveEvent(labelValue, liveEventNumber, "") {GraphSampleStart = graphSampleStart, GraphSampleEnd = graphSampleEnd};

                        // Segments that begin at or before the recording start are not stored as
                        // live events, but they still become LastLiveEvent and can be drawn.
                        if (labelValue.CaptureSampleSequenceStart > 0)
                        {
                            Model.AddLiveEvent(liveEvent);
                        }

                        Model.LastLiveEvent = liveEvent;

                        // A segment of the same class that touches or overlaps the previous box
                        // extends that box instead of adding one. For example, a box ending at
                        // 1325 and a new segment from 1300 to 1400 give a box ending at 1401. The
                        // new event is still stored on its own in LiveEvents.
                        if (prevLiveEvent != null
                            && prevLiveEvent.CaptureLabelValue.ClassificationName == labelValue.ClassificationName
                            && prevLiveEvent.GraphSampleEnd >= graphSampleStart)
                        {
                            prevLiveEvent.GraphSampleEnd = graphSampleEnd;
                        }
                        else
                        {
                            foreach (CaptureGraphModel model in Model.CaptureGraphModels)
                            {
                                BoxAnnotationLiveLabel annotation = new BoxAnnotationLiveLabel
                                {
                                    DataContext = liveEvent
                                };
                                model.LiveAnnotations.Add(annotation);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Opens a hand-started live label. It marks the marker started, starts its clock, and
        /// creates a LiveEvent that begins at the latest buffered sample, with a box on every
        /// graph. The event stays in StartedLiveEvent until one of the stop methods closes it.
        /// </summary>
        public static void StartLiveLabel(TimeMarkerLabelValue timeMarkerLabelValue, LiveSensorDefinition liveSensorDefinition)
        {
            timeMarkerLabelValue.IsMarkerStarted = true;
            LiveLabelTimerStopwatch.Start();
            Model.StartedTimeMarkerLabelValue = timeMarkerLabelValue;
            Model.StartedTimeMarkerLabelValue.LiveLabelTimerText = "00:00:00";

            // Occurs while waiting for first sample to add
            long firstSampleNumber = liveSensorDefinition.LiveDataBuffer.Keys.Last();
            // Capture start is the last buffered sample number, and the color and classification
            // name come from the marker's label value.
            CaptureLabelValue liveLabelValue = new CaptureLabelValue(Model.CurrentCapture, null, timeMarkerLabelValue.LabelValue.Label, timeMarkerLabelValue.LabelValue, null)
            {
                ClassificationName = timeMarkerLabelValue.LabelValue.Value, 
                CaptureSampleSequenceStart = (int)firstSampleNumber,
                AnnotationColor = timeMarkerLabelValue.LabelValue.AnnotationColor
            };

            int liveEventNumber = Model.LiveEvents.Count() + 1;
            // Graph start is the formatter's current sequence number. The end is set provisionally
            // one window size later, until a stop method sets the real end.
            int graphSampleStart = Model.SelectedDeviceModel.DataFormatter.SequenceNum;
            LiveEvent liveEvent = new LiveEvent(liveLabelValue, liveEventNumber, "") { GraphSampleStart = graphSampleStart, GraphSampleEnd = graphSampleStart + Model.WindowSize };
            Model.StartedLiveEvent = liveEvent;

            foreach (CaptureGraphModel model in Model.CaptureGraphModels)
            {
                BoxAnnotationLiveLabel annotation = new BoxAnnotationLiveLabel
                {
                    DataContext = liveEvent
                };
                model.LiveAnnotations.Add(annotation);
            }
        }

        /// <summary>
        /// Stops and resets the live label clock and clears the started marker.
        /// StartedTimeMarkerLabelValue must still be set when this is called.
        /// </summary>
        private static void StopTimeMarkerLabelValue(TimeMarkerLabelValue timeMarkerLabelValue)
        {
            LiveLabelTimerStopwatch.Stop();
            LiveLabelTimerStopwatch.Reset();
            // The text is cleared through the model's reference before that reference is set to
            // null.
            Model.StartedTimeMarkerLabelValue.LiveLabelTimerText = null;
            timeMarkerLabelValue.IsMarkerStarted = false;
            Model.StartedTimeMarkerLabelValue = null;
        }

        /// <summary>
        /// Closes the open live label at exactly MaxLiveLabelLength samples from its start, on both
        /// the graph and the capture positions, and stores it as a live event.
        /// </summary>
        public static void StopMaxLiveLabelEvent(TimeMarkerLabelValue timeMarkerLabelValue)
        {
            StopTimeMarkerLabelValue(timeMarkerLabelValue);

            // The end is inclusive, so a length of 500 starting at sample 100 ends at 599,
            // covering 500 samples.
            int sampleLength = Model.MaxLiveLabelLength - 1;

            LiveEvent liveEvent = Model.StartedLiveEvent;
            liveEvent.GraphSampleEnd = liveEvent.GraphSampleStart + sampleLength;

            CaptureLabelValue liveLabelValue = liveEvent.CaptureLabelValue;
            liveLabelValue.CaptureSampleSequenceEnd = liveLabelValue.CaptureSampleSequenceStart + sampleLength;
            
            Model.AddLiveEvent(Model.StartedLiveEvent);
            Model.StartedLiveEvent = null;
        }

        /// <summary>
        /// Closes the open live label at the latest buffered sample and the current graph sequence
        /// number, then stores it as a live event.
        /// </summary>
        public static void StopLiveLabelEvent(TimeMarkerLabelValue timeMarkerLabelValue, LiveSensorDefinition liveSensorDefinition)
        {
            StopTimeMarkerLabelValue(timeMarkerLabelValue);

            // Keys.Last() throws on an empty buffer, so this needs at least one buffered sample.
            long lastSampleNumber = liveSensorDefinition.LiveDataBuffer.Keys.Last();
            Model.StartedLiveEvent.CaptureLabelValue.CaptureSampleSequenceEnd = (int)lastSampleNumber;

            // Replaces the provisional end set in StartLiveLabel with the real position.
            int graphEnd = Model.SelectedDeviceModel.DataFormatter.SequenceNum;
            Model.StartedLiveEvent.GraphSampleEnd = graphEnd;

            Model.AddLiveEvent(Model.StartedLiveEvent);
            Model.StartedLiveEvent = null;
        }

        /// <summary>
        /// Brings capture mode in line with edited project labels: unknown-label colors, markers,
        /// unknown names and event colors, in that order. Then every capture label whose selected
        /// value is missing or no longer among its values is reset to its first value.
        /// </summary>
        public static void RefreshLabelValueBindings()
        {
            EditLabelValueColorSupport.UpdateUnknownLabelColors();

            RefreshAvailableLiveLabelMarkers();
            FindMissingLabelValues();
            UpdateLiveEventColors();

            // A label with no values ends with a null selection.
            foreach (CaptureLabel label in Model.CaptureLabels)
            {
                if (label.SelectedSettingValue == null)
                {
                    label.SelectedSettingValue = label.Label.LabelValues.FirstOrDefault();
                }
                else if (!label.Label.LabelValues.Contains(label.SelectedSettingValue))
                {
                    label.SelectedSettingValue = label.Label.LabelValues.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Rebuilds the time markers from the project's segment label values. While no knowledge
        /// pack is connected, it also removes the events and boxes of deleted values and renames
        /// events whose value text changed. Markers keep their existing objects where possible and
        /// are sorted by label name and then value.
        /// </summary>
        public static void RefreshAvailableLiveLabelMarkers()
        {
            List<LabelValue> segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
            // Skipped while a knowledge pack is connected, so its results keep their names and
            // boxes.
            if (!Model.IsKnowledgePackConnected)
            {
                foreach (TimeMarkerLabelValue timeMarker in Model.TimeMarkerLabelValues)
                {
                    if (!segmentLabelValues.Contains(timeMarker.LabelValue))
                    {
                        // A started marker whose value was deleted is passed to AddMarker before
                        // its events are removed.
                        if (timeMarker.IsMarkerStarted)
                        {
                            AddMarker(timeMarker);
                        }

                        // Events are matched by LabelValue reference, and each one's box is
                        // removed from every graph.
                        List<LiveEvent> liveEventList = Model.LiveEvents.Where(c => c.CaptureLabelValue.LabelValue == timeMarker.LabelValue).ToList();
                        foreach (LiveEvent liveEvent in liveEventList)
                        {
                            Model.RemoveLiveEvent(liveEvent);
                            foreach (CaptureGraphModel model in Model.CaptureGraphModels)
                            {
                                IAnnotation annotation = model.LiveAnnotations.FirstOrDefault(c => c.DataContext == liveEvent);
                                model.LiveAnnotations.Remove(annotation);
                            }
                        }
                    }
                }
                    
                // Joins by LabelValue reference, so an event whose value was renamed is found and
                // its ClassificationName is set to the new text.
                List<(LabelValue segmentLabelValue, LiveEvent liveEvent)> liveUpdateList = (
                    from segmentLabelValue in segmentLabelValues
                    join liveEvent in Model.LiveEvents on segmentLabelValue equals liveEvent.CaptureLabelValue.LabelValue
                    where liveEvent.CaptureLabelValue.ClassificationName != segmentLabelValue.Value
                    select (segmentLabelValue, liveEvent)
                ).ToList();
                
                foreach ((LabelValue segmentLabelValue, LiveEvent liveEvent) in liveUpdateList)
                {
                    liveEvent.CaptureLabelValue.ClassificationName = segmentLabelValue.Value;
                }
            }

            // Left join driven by the segment label values, so markers for deleted values are
            // dropped and a new marker is made for each value without one.
            var timeMarkerList = (
                from segmentLabelValue in segmentLabelValues
                join timeMarkerLabelValue in Model.TimeMarkerLabelValues on segmentLabelValue equals timeMarkerLabelValue.LabelValue into t
                from timeMarkerLabelValue in t.DefaultIfEmpty()
                select (segmentLabelValue, timeMarkerLabelValue)
            ).ToList();

            // New markers start disabled while another marker is started, so no second label can
            // be opened.
            bool liveMarkerStarted = Model.TimeMarkerLabelValues.Any(t => t.IsMarkerStarted);
            List<TimeMarkerLabelValue> refinedMarkerList = new List<TimeMarkerLabelValue>();
            foreach ((LabelValue segmentLabelValue, TimeMarkerLabelValue timeMarkerLabelValue) in timeMarkerList)
            {
                if (timeMarkerLabelValue == null)
                {
                    TimeMarkerLabelValue newTimeMarker =
                        new TimeMarkerLabelValue(segmentLabelValue)
                        {
                            IsEnabled = !liveMarkerStarted
                        };
                    refinedMarkerList.Add(newTimeMarker);
                }
                else
                {
                    refinedMarkerList.Add(timeMarkerLabelValue);
                }
            }

            // An open live label takes its current name and color from its label value.
            if (Model.StartedLiveEvent != null)
            {
                Model.StartedLiveEvent.CaptureLabelValue.ClassificationName = Model.StartedLiveEvent.CaptureLabelValue.LabelValue.Value;
                Model.StartedLiveEvent.CaptureLabelValue.AnnotationColor = Model.StartedLiveEvent.CaptureLabelValue.LabelValue.AnnotationColor;
            }

            // Replaced with a new list, so views bound to the old list must read the property
            // again.
            Model.TimeMarkerLabelValues = refinedMarkerList
                .OrderBy(t => t.LabelValue.Label.Name)
                .ThenBy(t => t.LabelValue.Value)
                .ToList();
        }

        /// <summary>
        /// Creates an unknown label for each distinct classification name used by a live event that
        /// is neither a segment label value nor an existing unknown label.
        /// </summary>
        private static void FindMissingLabelValues()
        {
            List<string> validLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues
                .Select(s => s.Value)
                .ToList();
            // Existing unknown label names count as valid, so no name is added twice by repeated
            // calls.
            validLabelValues.AddRange(Model.UnknownLabels.Select(u => u.ClassificationName));

            IEnumerable<string> labelValuesInSegments = Model.LiveEvents.Select(c => c.CaptureLabelValue.ClassificationName).Distinct();
            foreach (string classificationName in labelValuesInSegments)
            {
                if (!validLabelValues.Contains(classificationName))
                {
                    UnknownLabel unknownLabel = new UnknownLabel(classificationName);
                    Model.UnknownLabels.Add(unknownLabel);
                }
            }
        }

        /// <summary>
        /// Resyncs each live event's color with its definition. Events matching a segment label
        /// value by name take that value's color, label and value. Events matching an unknown label
        /// take its color and lose their label references. Only events whose color differs are
        /// changed.
        /// </summary>
        private static void UpdateLiveEventColors()
        {
            List<LabelValue> segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
            // Joined by name, not reference, so an event is linked to whatever project value now
            // has its text.
            List<(LabelValue segmentLabelValue, LiveEvent liveEvent)> liveUpdateList = (
                from segmentLabelValue in segmentLabelValues
                join liveEvent in Model.LiveEvents on segmentLabelValue.Value equals liveEvent.CaptureLabelValue.ClassificationName
                where liveEvent.CaptureLabelValue.AnnotationColor != segmentLabelValue.AnnotationColor
                select (segmentLabelValue, liveEvent)
            ).ToList();

            foreach ((LabelValue segmentLabelValue, LiveEvent liveEvent) in liveUpdateList)
            {
                liveEvent.CaptureLabelValue.AnnotationColor = segmentLabelValue.AnnotationColor;
                liveEvent.CaptureLabelValue.Label = segmentLabelValue.Label;
                liveEvent.CaptureLabelValue.LabelValue = segmentLabelValue;
            }

            // Unknown labels are handled second, so an event matching both kinds in one call ends
            // with the unknown label's settings.
            var unknownLabelList = (
                from unknownLabel in Model.UnknownLabels
                join liveEvent in Model.LiveEvents on unknownLabel.ClassificationName equals liveEvent.CaptureLabelValue.ClassificationName
                where liveEvent.CaptureLabelValue.AnnotationColor != unknownLabel.AnnotationColor
                select (unknownLabel, liveEvent)
            ).ToList();

            foreach ((UnknownLabel unknownLabel, LiveEvent liveEvent) in unknownLabelList)
            {
                liveEvent.CaptureLabelValue.AnnotationColor = unknownLabel.AnnotationColor;
                liveEvent.CaptureLabelValue.Label = null;
                liveEvent.CaptureLabelValue.LabelValue = null;
            }
        }

        /// <summary>
        /// Stores the measured sample rate on the current capture record and saves the record. The
        /// rate is recorded sequences divided by the seconds between the first and last sample time
        /// stamps. It is stored as 0 when the time stamps are missing, the span is 2 seconds or
        /// less, or no sequences were recorded.
        /// </summary>
        public static void SaveCalculatedSampleRate()
        {
            if (Model.CurrentCapture == null) return;
            double calculatedRate = 0;
            // Both time stamps are needed; either missing leaves the rate at 0.
            if (Model.LastRecordedSampleTimeStamp != null && Model.FirstRecordedSampleTimeStamp != null)
            {
                TimeSpan? recordingTimeLength = Model.LastRecordedSampleTimeStamp - Model.FirstRecordedSampleTimeStamp;
                if (recordingTimeLength.Value.TotalSeconds > 2) // If recording time is significant -- this was chosen arbitrary
                {
                    LogManager.Info($"File length: {ObjectHelper.FormatTimeSeconds(recordingTimeLength.Value)}");
                    if (Model.SelectedDeviceModel.DataFormatter.TotalRecordedSequences != 0)
                    {
                        // Rounded to four places. For example, 2,600 sequences over 26 seconds
                        // gives 100 Hz.
                        calculatedRate = Math.Round(Model.SelectedDeviceModel.DataFormatter.TotalRecordedSequences / recordingTimeLength.Value.TotalSeconds, 4);
                        LogManager.Info($"Estimated sample rate: {calculatedRate:N2} Hz");
                    }
                }
            }

            // Saved even when the rate is 0, which overwrites any earlier value.
            Model.CurrentCapture.CalculatedSampleRate = calculatedRate;
            DataAccessResults response = Model.CurrentCapture.Update();
            if (!response.Success)
            {
                response.PrintErrorToast("Could not save capture");
            }
        }

        /// <summary>
        /// Saves one metadata value per metadata selector that has a value, in one batch against
        /// the current capture record. The capture's metadata list is reloaded only when that
        /// succeeds; the result is returned for the caller to report.
        /// </summary>
        public static DataAccessResults SaveMetadata()
        {
            Capture capture = Model.CurrentCapture;
            List<CaptureMetadataValue> captureMetadataValues = new List<CaptureMetadataValue>();
            IEnumerable<CaptureLabel> selectedMetadata = Model.CaptureMetadata.Where(m => m.SelectedSettingValue != null);
            foreach (CaptureLabel metadata in selectedMetadata)
            {
                CaptureMetadataValue metadataValue = new CaptureMetadataValue(capture, metadata.Label, metadata.SelectedSettingValue, null);
                captureMetadataValues.Add(metadataValue);
            }

            DataAccessResults response = ProjectExplorerSupport.Model.CurrentProject.AddCaptureMetadataValuesBatch(captureMetadataValues, false);
            if (response.Success)
            {
                ProjectExplorerSupport.LoadCaptureMetadataValues(new ObservableCollection<Capture> { capture });
            }

            return response;
        }

        /// <summary>
        /// Creates and adds the capture record for a recording about to be written at filePath. It
        /// links a video entry when the camera is recording and adds an empty file metadata entry
        /// for each metadata label. Model.CurrentCapture is set only when the add succeeds.
        /// </summary>
        public static DataAccessResults AddLocalCaptureToProject(string filePath)
        {
            List<VideoInfo> videoMetadataInfos = null;
            // The video path is relative: the video directory resource plus the capture file name
            // with an .mp4 extension.
            if (WebcamSupport.Model.IsCameraRecording)
            {
                string videoFilePath = Path.Combine(Resources.DirectoryVideo, Path.ChangeExtension(Path.GetFileName(filePath), Resources.ExtensionMp4));
                videoMetadataInfos = new List<VideoInfo> { new VideoInfo { FilePath = videoFilePath } };
            }

            List<CaptureFileMetadata> captureFileMetadata = new List<CaptureFileMetadata>();

            // Every metadata label gets an entry with only the label set; the values are saved
            // later by SaveMetadata.
            foreach (Label metadataLabel in MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels)
            {
                captureFileMetadata.Add(new CaptureFileMetadata { Label = metadataLabel });
            }

            Capture capture = new Capture(Model.CurrentCaptureConfiguration)
            {
                NameWithExtension = Path.GetFileName(filePath),
                LocalFilePath = filePath,
                CalculatedSampleRate = 0,
                SetSampleRate = Model.CaptureSource.SampleRate,
                VideoConfigurations = videoMetadataInfos,
                FileMetadata =  captureFileMetadata
            };

            // The calculated rate starts at 0 and the set rate is copied from the capture source;
            // SaveCalculatedSampleRate fills in the measured rate at stop.
            DataAccessResults response = capture.Add(false);
            if (response.Success)
            {
                Model.CurrentCapture = capture;
            }
            return response;
        }

        /// <summary>
        /// Renames the current capture to the previewed file name, on disk when the file exists,
        /// and saves the record. An empty preview returns true with no change, and an unchanged
        /// name is also true. False means the rename or the save failed.
        /// </summary>
        public static bool UpdateFileName()
        {
            // Returns true here, so callers that need a name must check for an empty preview
            // themselves, as SaveFile does.
            if (string.IsNullOrEmpty(Model.FileNamePreview))
            {
                return true;
            }

            // Compared with Equals, so a change in letter case alone counts as a new name.
            if (!Model.CurrentCapture.NameWithExtension.Equals(Model.FileNamePreview))
            {
                // The new file stays in the same directory as the old one.
                if (File.Exists(Model.CurrentCapture.LocalFilePath))
                {
                    string captureFileDirectory = Path.GetDirectoryName(Model.CurrentCapture.LocalFilePath);
                    string newFilePath = Path.Combine(captureFileDirectory, Model.FileNamePreview);

                    bool renameResult = FileOperations.RenameFile(Model.CurrentCapture.LocalFilePath, newFilePath);
                    if (!renameResult)
                    {
                        return false;
                    }

                    Model.CurrentCapture.LocalFilePath = newFilePath;
                }
                else
                {
                    // Without a file on disk only the stored path changes.
                    string captureFileDirectory = Path.GetDirectoryName(Model.CurrentCapture.LocalFilePath);
                    string newFilePath = Path.Combine(captureFileDirectory, Model.FileNamePreview);
                    Model.CurrentCapture.LocalFilePath = newFilePath;
                }

                // Kept so the record's name can be put back if the save fails.
                string currentFileName = Model.CurrentCapture.NameWithExtension;

                Model.CurrentCapture.NameWithExtension = Model.FileNamePreview;

                DataAccessResults response = Model.CurrentCapture.Update();
                if (!response.Success)
                {
                    // Only the name is put back; LocalFilePath, and the file on disk, keep the new
                    // name.
                    Model.CurrentCapture.NameWithExtension = currentFileName;
                    response.PrintError("Could not rename file");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Renames each linked video file on disk to the capture's base name with .mp4, and stores
        /// the new relative path in the record. Files that are missing or already named correctly
        /// are left alone. False is returned at the first rename or save failure, and later videos
        /// are not processed.
        /// </summary>
        public static bool UpdateVideoPaths()
        {
            List<VideoInfo> videoMetadataInfos = Model.CurrentCapture.VideoConfigurations;
            if (videoMetadataInfos != null)
            {
                foreach (VideoInfo videoMetadataInfo in videoMetadataInfos)
                {
                    string absoluteVideoFilePath = videoMetadataInfo.AbsoluteFilePath;
                    // Skips a file that is already named after the capture, so running this again
                    // does nothing.
                    if (File.Exists(videoMetadataInfo.AbsoluteFilePath) &&
                        Path.GetFileNameWithoutExtension(absoluteVideoFilePath) != Model.CurrentCapture.NameNoExtension)
                    {
                        string directory = Path.GetDirectoryName(absoluteVideoFilePath);
                        string newFilePath = Path.Combine(directory, Path.ChangeExtension(Path.GetFileName(Model.CurrentCapture.NameWithExtension), Resources.ExtensionMp4));

                        bool renameResult = FileOperations.RenameFile(absoluteVideoFilePath, newFilePath);
                        if (renameResult)
                        {
                            // The stored path stays relative, as in AddLocalCaptureToProject, even
                            // though the rename used the absolute path.
                            videoMetadataInfo.FilePath = Path.Combine(Resources.DirectoryVideo, Path.GetFileName(newFilePath));
                            Model.CurrentCapture.VideoConfigurations = videoMetadataInfos;
                            DataAccessResults response = Model.CurrentCapture.Update();
                            if (!response.Success)
                            {
                                // On a failed save the stored path is pointed back at the old file
                                // name.
                                videoMetadataInfo.FilePath = Path.Combine(Resources.DirectoryVideo, Path.GetFileName(absoluteVideoFilePath));
                                Model.CurrentCapture.VideoConfigurations = videoMetadataInfos;
                                response.PrintError("Could not rename file");
                                return false;
                            }
                            continue;
                        }

                        // Reached only when the rename returned false.
                        if (!renameResult) // Rename failed
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Appends the recorded samples of the selected device to a CSV file as one row per
        /// sequence number: the number first, then each sensor's value in the order of the sensor
        /// definitions. It returns false only when there is no device, the directory cannot be
        /// made, or the file cannot be opened. With no data, it returns true after a toast or
        /// nothing, so StopRecording continues.
        /// </summary>
        public static bool WriteCaptureToCsv(string filePath)
        {
            // Shares SaveLock with SaveWaveCaptures, so the two writers never run at the same
            // time.
            lock (SaveLock)
            {
                DeviceModel deviceModel = Model.SelectedDeviceModel;
                if (deviceModel == null) return false;

                bool success = FileOperations.CreateDirectory(ProjectExplorerSupport.Model.CaptureFileDirectory);
                if (!success) return false;

                StreamWriter streamWriter;
                try
                {
                    // Opened for appending, so an existing file gains rows instead of being
                    // replaced.
                    streamWriter = new StreamWriter(filePath, true);
                }
                catch (Exception e)
                {
                    // Common file errors are only logged locally; any other exception is also sent
                    // to the server log.
                    if (e is IOException || e is ArgumentException || e is UnauthorizedAccessException || e is SecurityException)
                    {
                        LogManager.Error($"There was an error saving the file. The file may already exist or be in use. Error: {e.Message}");
                        LogManager.Error($"File: '{filePath}'");
                        LogManager.ErrorToast("Could not save file. See event log for details");
                        return false;
                    }

                    LogManager.Error(e.Message);
                    LogManager.Error($"File: '{filePath}'");
                    LogManager.ErrorToast("Could not save file. See event log for details");
                    LogManager.ServerLog("WriteLocalFile", e);
                    return false;
                }

                // The header is the time column resource followed by each sensor name, trimmed.
                List<string> columns = new List<string> { Resources.ServerTimeColumn ?? "" };

                Dictionary<string, LiveSensorDefinition> liveSensorDefinitions = deviceModel.DataFormatter.LiveSensorDefinitions;
                // No sensor definitions means no data arrived; the empty file is closed and true
                // is returned.
                if (liveSensorDefinitions.Count == 0)
                {
                    LogManager.ErrorToast("No sensor data received");
                    streamWriter.Close();
                    return true;
                }

                // Recorded data is keyed by the device name, an underscore, and the sensor name,
                // with values keyed by sequence number.
                Dictionary<string, SortedList<long, double>> recordedData = deviceModel.DataFormatter.GetRecordedData();
                if (recordedData is null || recordedData.Count <= 0)
                {
                    streamWriter.Close();
                    return true;
                }
                if (recordedData.First().Value.Count <= 0)
                {
                    streamWriter.Close();
                    return true;
                }

                // The first series' sequence numbers drive the rows; the other series are looked
                // up by the same numbers.
                long[] sequenceNumbers = new long[recordedData.First().Value.Count];
                recordedData.First().Value.Keys.CopyTo(sequenceNumbers, 0);
                columns.AddRange(liveSensorDefinitions.Values.Select(s => s.SensorName.Trim()).ToList());

                // The header is written once per recording; ClearData resets the flag for the next
                // one.
                if (!Model.HasHeaders)
                {
                    streamWriter.WriteLine(string.Join(",", columns.ToArray()));
                    Model.HasHeaders = true;
                }
                
                // For example, sequence 42 with AccelX 0.5 and AccelY -1 becomes the row
                // "42,0.5,-1" after the trailing comma is removed.
                foreach (long sequenceNumber in sequenceNumbers)
                {
                    string firstColumnValue = $"{sequenceNumber},";
                    string valuesToWrite = firstColumnValue ?? "";
                    try
                    {
                        // Any sensor without a value for this sequence number throws
                        // KeyNotFoundException, and the whole row is left out.
                        valuesToWrite = columns.Skip(1).Select(sensor => recordedData[deviceModel.Device.DeviceName + "_" + sensor][sequenceNumber].ToString()).Aggregate(valuesToWrite, (current, s) => current + (s + ","));
                    }
                    catch (KeyNotFoundException)
                    {
                        continue; // Sequence numbers don't line up?
                    }

                    // Remove trailing comma
                    valuesToWrite = valuesToWrite.Remove(valuesToWrite.LastIndexOf(','));

                    streamWriter.WriteLine(valuesToWrite);
                }
                // Counts the first series' entries, including rows left out for missing values,
                // and is used only in the log message.
                int totalWrittenToFileForSensor = recordedData.First().Value.Count;
                Model.CurrentCapture.NumberSamples = deviceModel.DataFormatter.TotalRecordedSequences;

                FileInfo csvFileInfo = new FileInfo(filePath);
                // The file length is cast to int for the record.
                Model.CurrentCapture.FileSize = (int)csvFileInfo.Length;

                LogManager.Info(
                    $"Saved {totalWrittenToFileForSensor} samples ({deviceModel.DataFormatter.TotalRecordedSequences} total) to '{Path.GetFileName(filePath)}'");

                streamWriter.Close();
            }
            return true;
        }

        /// <summary>
        /// Switches the main window to test model mode when a knowledge pack is connected, and
        /// otherwise to live capture mode.
        /// </summary>
        public static async Task ChangeToCurrentRecordingMode()
        {
            bool isKnowledgePackStarted = await Model.GetIsKnowledgePackConnectedStatus();
            if (isKnowledgePackStarted)
            {
                await MainWindowSupport.ChangeMode(ApplicationMode.TestModel);
            }
            else
            {
                await MainWindowSupport.ChangeMode(ApplicationMode.LiveCapture);
            }
        }

        /// <summary>
        /// Returns true when nothing is recording. While recording it asks whether to stop and then
        /// returns false, whatever the answer, so the caller's action does not go ahead in that
        /// call.
        /// </summary>
        public static async Task<bool> StopRecordingPrompt()
        {
            bool isRecording = await Model.GetIsRecordingStatus();
            if (isRecording)
            {
                string captureModeMessage = $"You are currently recording sensor data from a device.\n\nDo you want to stop the current recording now?"; 
                await StopRecordingPrompt(captureModeMessage); 
                // False even after a stop, so the user starts the action again once the recording
                // has ended.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows a yes/no box with the given message and stops the recording only on Yes.
        /// </summary>
        public static async Task StopRecordingPrompt(string message)
        {
            MessageBoxResult changeModeReponse = MessageBox.Show(message, "Stop Recording", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (changeModeReponse == MessageBoxResult.Yes)
            {
                await StopRecording();
            }
        }

        /// <summary>
        /// Writes the buffered audio to a mono WAV file at the capture source's sample rate. It
        /// then empties both buffers and reads back the sample count and file size for the capture
        /// record. False comes only from failing to create the directory; a recording without audio
        /// still returns true after a toast.
        /// </summary>
        public static bool SaveWaveCaptures(string filePath)
        {
            lock (SaveLock)
            {
                bool success = FileOperations.CreateDirectory(ProjectExplorerSupport.Model.CaptureFileDirectory);
                if (!success) return false;

                // IsRecording is set false inside the lock before the file is written.
                Model.IsRecording = false;

                // if analog - int16, analog - float, pcm_s24lsb 
                int sampleRate = Model.CaptureSource.SampleRate;
                // The format is always one channel; NAudio's WaveFormat(rate, channels)
                // constructor describes 16-bit PCM.
                int channelCount = 1;

                // The using block closes the writer, and so finishes the WAV file, before it is
                // validated below.
                using (WaveFileWriter waveFileWriter = new WaveFileWriter(filePath, new WaveFormat(sampleRate, channelCount)))
                {
                    // The 16-bit sample buffer is preferred; the byte buffer is written only when
                    // no 16-bit samples were collected.
                    if (AudioInt16DataBuffer.Count > 0)
                    {
                        // analog: int16, 16 bits
                        short[] dataArray = AudioInt16DataBuffer.ToArray();
                        waveFileWriter.WriteSamples(dataArray, 0, dataArray.Count());
                    }
                    else if (AudioByteBuffer.Count > 0)
                    {
                        // analog: float, 32 bits
                        // analog: pcm_s24lsb, 24 bits
                        byte[] dataArray = AudioByteBuffer.ToArray();
                        waveFileWriter.Write(dataArray, 0, dataArray.Count());
                    }
                    else
                    {
                        LogManager.ErrorToast("No sensor data received");
                    }

                    // Both buffers are emptied whichever one was written, so no audio carries over
                    // into the next recording.
                    AudioByteBuffer.Clear();
                    AudioInt16DataBuffer.Clear();
                }

                // The sample count and size come from reading the finished file back, not from the
                // buffers.
                if (File.Exists(filePath))
                {
                    AudioResult audioStat = MainWindowSupport.Extractor.ValidateAudioData(filePath, false, false);
                    if (audioStat != null)
                    {
                        Model.CurrentCapture.NumberSamples = audioStat.NumberSamples;
                        FileInfo fileInfo = new FileInfo(filePath);
                        Model.CurrentCapture.FileSize = (int)fileInfo.Length;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds 16-bit audio samples to the buffer that SaveWaveCaptures writes first.
        /// </summary>
        public static void WriteAudioInt16Buffer(List<short> rxData)
        {
            AudioInt16DataBuffer.AddRange(rxData);
        }

        /// <summary>
        /// Adds raw audio bytes to the buffer that SaveWaveCaptures writes when there are no 16-bit
        /// samples.
        /// </summary>
        public static void WriteAudioByteBuffer(byte[] buffer)
        {
            AudioByteBuffer.AddRange(buffer);
        }

        /// <summary>
        /// Shared lock used by both file writers; it is public, so other code can hold it as well.
        /// </summary>
        public static readonly object SaveLock = new object();

        /// <summary>
        /// The audio buffers are kept across a recording and emptied only by SaveWaveCaptures.
        /// </summary>
        private static readonly List<byte> AudioByteBuffer = new List<byte>();
        private static readonly List<short> AudioInt16DataBuffer = new List<short>();

        /// <summary>
        /// True only when a knowledge pack is connected and the given list holds one with the same
        /// LocalId as the selected pack.
        /// </summary>
        public static bool CheckKnowledgePackInUse(List<KnowledgePack> knowledgePack)
        {
            if (Model.IsKnowledgePackConnected)
            {
                if(knowledgePack.Any(k => k.LocalId == Model.SelectedKnowledgePack?.LocalId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes the current capture's file, if it exists, and then removes its record. On
        /// success it clears the saving state and the current capture. When the file cannot be
        /// deleted, the record is kept and false is returned.
        /// </summary>
        public static bool DiscardFile()
        {
            if (File.Exists(Model.CurrentCapture.LocalFilePath))
            {
                bool deleteSuccess = FileOperations.DeleteFile(Model.CurrentCapture.LocalFilePath);
                if (!deleteSuccess)
                {
                    LogManager.ErrorDialogEventLog("Discard File", "Could not delete file from disk");
                    return false;
                }
            }

            // The record is removed only after the file is gone or was never written.
            DataAccessResults removeResponse = Model.CurrentCapture.Remove();
            if (removeResponse.Success)
            {
                ProjectExplorerSupport.Model.RefreshSelectedCaptureFiles();
                Model.IsSaving = false;
                Model.CurrentCapture = null;
                Model.UpdateFileName();
                return true;
            }
            removeResponse.PrintErrorToast("Could not remove file");
            return false;
        }

        /// <summary>
        /// Finishes saving the current capture after a recording. It applies the final file and
        /// video names, adds the capture to the project list, saves the metadata and last used
        /// labels, and uploads when auto upload and a cloud project are on. Then it logs the
        /// summary and opens the segment window when segments were collected. It returns false at
        /// the first failed step, and true even when the upload failed.
        /// </summary>
        public static async Task<bool> SaveFile()
        {
            // Resets only the step timer, so time spent in the save window is not counted, while
            // the step list from StopRecording is kept and extended.
            LastUpdateTime = DateTime.Now;

            if (string.IsNullOrEmpty(Model.FileNamePreview))
            {
                LogManager.ErrorToast("File name cannot be empty");
                return false;
            }

            // The file name goes first, and the video renaming then uses the capture's new name.
            bool updateFileName = UpdateFileName();
            if (!updateFileName)
            {
                LogManager.ErrorDialogEventLog("Update File Name", "Could not update file name");
                return false;
            }

            bool updateVideoPath = UpdateVideoPaths();
            if (!updateVideoPath)
            {
                LogManager.ErrorDialogEventLog("Update Video Path", "Could not update video path");
                return false;
            }

            // Added to the project list before the metadata is saved, so a metadata failure leaves
            // the capture listed.
            ProjectExplorerSupport.Model.CaptureFileInfos.Add(Model.CurrentCapture);
            ProjectExplorerSupport.Model.RefreshSelectedCaptureFiles();
            ProjectExplorerSupport.Model.CheckVideoColumnVisibility();
            LogElapsedTime("update_file_name", "Update File Name");

            // Metadata is saved after the rename, so it is attached to the record under its final
            // name.
            DataAccessResults addMetadataResponse = SaveMetadata();
            if (!addMetadataResponse.Success)
            {
                LogManager.Error(addMetadataResponse.ErrorMessage);
                addMetadataResponse.PrintError("Could not add metadata to file");
                LogManager.ErrorDialogEventLog("Save Metadata", "Could not save metadata to file");
                return false;
            }
            LogElapsedTime("save_metadata", "Save Metadata");
            LogManager.SuccessToast($"Saved file '{Model.CurrentCapture.NameWithExtension}'");

            // Last used labels are stored and saved only after a successful save, so the next
            // recording starts with the same choices.
            SetLastUsedLabels();
            SettingsSupport.SaveProjectSettings();
            LogElapsedTime("save_capture_settings", "Save Capture Settings");

            if (Model.AutoUploadCapture && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                bool isErrorUploadingCapture = await ProjectExplorerSupport.UploadCaptureBatchData(new List<Capture> { Model.CurrentCapture});
                if (isErrorUploadingCapture)
                {
                    LogManager.ErrorToast("There was an error uploading the file to the cloud. See the event log for details");
                }
                LogElapsedTime("upload_capture", "Upload Capture File");
            }

            // Runs before the segment list is cleared, because the summary counts
            // CaptureLabelValuesToSave.
            LogRecordCaptureEvent();

            // The segments are copied and the model list cleared, so the window gets its own list
            // and a second save cannot hand them on again.
            List<CaptureLabelValue> capturedSegments = Model.CaptureLabelValuesToSave.ToList();
            Model.CaptureLabelValuesToSave.Clear();
            if (capturedSegments.Count > 0)
            {
                Session parentSession = LabelExplorerSupport.Model.GetSelectedSessionTab();
                // Knowledge pack segments are passed with the pack and its runner; live label
                // segments are passed without them.
                if (Model.IsKnowledgePackConnected)
                {
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new CaptureSaveLiveEventsWindow(parentSession, capturedSegments, Model.SelectedKnowledgePack, KnowledgePackRunner), ChildWindowManager.OverlayFillBehavior.FullWindow);
                }
                else
                {
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new CaptureSaveLiveEventsWindow(parentSession, capturedSegments, null, null), ChildWindowManager.OverlayFillBehavior.FullWindow);
                }
            }
            else
            {
                // Without segments the save ends here; otherwise the segment window is left to end
                // the saving state.
                Model.IsSaving = false;
                Model.CurrentCapture = null;
                Model.UpdateFileName();
            }

            return true;
        }

        /// <summary>
        /// Adds a timing step holding the seconds since the previous step, rounded to three places,
        /// adds it to the running total, and starts the next step from now.
        /// </summary>
        public static void LogElapsedTime(string tag, string message)
        {
            // For example, 1.2346 seconds since the last step is stored as 1.235.
            double totalSeconds = Math.Round((DateTime.Now - LastUpdateTime).TotalSeconds, 3);
            LogDetailDto logDetail = new LogDetailDto
            {
                Time = totalSeconds,
                Tag = tag,
                Message = message
            };

            RecordCaptureUpdates.Add(logDetail);
            TotalSecondsElapsed += totalSeconds;
            LastUpdateTime = DateTime.Now;
        }

        /// <summary>
        /// Starts a new timing log by resetting the step start, total and step list.
        /// </summary>
        public static void ResetCaptureRecordingLog()
        {
            LastUpdateTime = DateTime.Now;
            TotalSecondsElapsed = 0;
            RecordCaptureUpdates.Clear();
        }

        /// <summary>
        /// Sends one record_capture entry to the server log summarizing the saved capture: length,
        /// rate, file type, event and metadata counts, plugin and connection, plus the timing
        /// steps. When segments exist, an update_segments entry is sent first. Any exception is
        /// only logged.
        /// </summary>
        private static void LogRecordCaptureEvent()
        {
            try
            {
                double totalSeconds = TotalSecondsElapsed;
                // Fixed to en-US formatting so the decimal separator in the summary is always a
                // period.
                string totalSecondsElapsed = totalSeconds.ToString("0.0000", new CultureInfo("en-US"));
                int totalEvents = Model.CaptureLabelValuesToSave.Count;
                int totalMetadata = Model.CaptureMetadata.Count(m => m.SelectedSettingValue != null);

                int totalSamples = Model.CurrentCapture.NumberSamples ?? 0;
                // A missing or zero set rate becomes 1, which keeps the division below from
                // dividing by zero.
                int sampleRate = 1;
                if(Model.CurrentCapture.SetSampleRate != null && Model.CurrentCapture.SetSampleRate != 0)
                {
                    sampleRate = Model.CurrentCapture.SetSampleRate.Value;
                }
                // For example, 6,000 samples at 100 Hz gives 60 seconds, formatted as
                // "00:01:00:000".
                double totalDuration = (double)totalSamples / sampleRate;
                string recordingDuration = TimeSpan.FromSeconds(totalDuration).ToString(@"hh\:mm\:ss\:fff");
                string captureFileType = Model.StreamingAudioData ? "WAV" : "CSV";

                DevicePluginDto devicePluginDto = Model.SelectedPluginHelper.DevicePlugin;
                bool isCustom = devicePluginDto.IsCustom;
                string devicePluginName = $"{devicePluginDto.DeviceManufacturer} {devicePluginDto.DeviceName}";

                string liveEventTypeShort = "";
                string liveEventTypeLong = "";
                // The event type is "kp" when a knowledge pack is connected and "live" otherwise,
                // and stays empty when no events were saved.
                if (totalEvents > 0)
                {
                    liveEventTypeShort = Model.IsKnowledgePackConnected ? "kp" : "live";
                    liveEventTypeLong = $" ({liveEventTypeShort})";
                    LogSegmentUpdateSource logSegmentSource = Model.IsKnowledgePackConnected ? LogSegmentUpdateSource.KnowledgePack : LogSegmentUpdateSource.LiveCapture;
                    Dictionary<string, object> segmentDetails = new Dictionary<string, object>
                    {
                        { "project_uuid", ProjectExplorerSupport.Model.CurrentProject?.Uuid },
                        { "total_files", 1 },
                        { "total_segments", totalEvents },
                        { "action", LogSegmentUpdateAction.Add },
                        { "window", LogSegmentUpdateWindow.CaptureMode },
                        { "source", logSegmentSource }
                    };
                    LogManager.ServerLog(LogLevel.INFO, "update_segments", LogTag.None, JsonConvert.SerializeObject(segmentDetails));
                }

                string lastUsedDeviceConnection = ProjectExplorerSupport.Model.CurrentProject.Settings?.LastUsedDevice?.DeviceConnectionMethod.ToString();
                Guid? recordingGuid = Model.CurrentCapture?.Uuid;
                // An empty Guid is reported as null.
                if (recordingGuid != null && recordingGuid == Guid.Empty)
                {
                    recordingGuid = null;
                }
                string combinedSummaryDetails = $"{recordingDuration} " + $"| {sampleRate} hz " +
                                                $"| {captureFileType} " + $"| {totalEvents} events{liveEventTypeLong} " +
                                                $"| {devicePluginName} " + $"| Plugin Imported: {isCustom} " + $"| {totalSecondsElapsed} seconds elapsed";

                Dictionary<string, object> result = new Dictionary<string, object>
                {
                    { "summary", combinedSummaryDetails },
                    { "total_samples", totalSamples },
                    { "sample_rate", sampleRate },
                    { "file_type", captureFileType },
                    { "file_length_time", recordingDuration},
                    { "total_seconds", totalDuration},
                    { "total_events", totalEvents },
                    { "event_type", liveEventTypeShort },
                    { "total_metadata", totalMetadata },
                    { "device_plugin", devicePluginName },
                    { "connection", lastUsedDeviceConnection },
                    { "device_plugin_uuid", devicePluginDto.Uuid },
                    { "device_plugin_protocol", devicePluginDto.CaptureProtocolText },
                    { "device_plugin_protocol_uuid", devicePluginDto.ProtocolUuid},
                    { "is_plugin_imported", isCustom },
                    { "is_camera_connected", WebcamSupport.Model.IsCameraConnected },
                    { "project_uuid", ProjectExplorerSupport.Model.CurrentProject?.Uuid },
                    { "capture_uuid", recordingGuid },
                    { "time_elapsed", totalSeconds },
                    { "log_details", JsonConvert.SerializeObject(RecordCaptureUpdates) }
                };

                LogManager.ServerLog(LogLevel.INFO, "record_capture", LogTag.None, JsonConvert.SerializeObject(result));
            }
            catch (Exception e)
            {
                LogManager.ServerLog("LogRecordCaptureEvent", e);
            }
        }

        /// <summary>
        /// Capture mode needs Windows 10 or later and loaded device plugins; each missing
        /// requirement gets its own toast and false.
        /// </summary>
        public static bool CanUseCaptureMode()
        {
            if (!MainWindowSupport.Model.OperatingSystemWin10)
            {
                LogManager.ErrorToast("Capture mode requires Windows 10 or higher");
                return false;
            }

            if (!DevicePluginSupport.Model.DevicePluginsLoaded)
            {
                LogManager.ErrorToast("Device plugins could not be loaded");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles the record button as a toggle: a logged-in user starts a recording, with a
        /// countdown when one is set, or stops the current one. The loading flag and wait cursor
        /// are reset in finally, and any exception is logged and shown as a toast.
        /// </summary>
        public static async Task Record()
        {
            // Users who are not logged in are stopped before the loading flag or cursor change.
            bool isLoggedIn = LabelExplorerSupport.CheckUserStatus("use capture mode", true);
            if (!isLoggedIn) return;

            Model.IsLoadingRecordStatus = true;
            MainWindowSupport.SetCursor(Cursors.Wait);
            try
            {
                if (!Model.IsRecording)
                {
                    SetLastUsedLabels();
                    SettingsSupport.SaveProjectSettings();

                    // A countdown length of 0 or less starts recording at once even when the
                    // countdown is enabled.
                    if (Model.IsCountdownTimerEnabled && Model.CountdownTimerLength > 0)
                    {
                        await StartCountdownTimer();
                    }
                    else
                    {
                        await StartRecording();
                    }
                }
                else
                {
                    await StopRecording();
                }
            }
            catch (Exception e)
            {
                LogManager.ServerLog("StartStopRecording", e);
                LogManager.ErrorToast(e.Message);
            }
            finally
            {
                Model.IsLoadingRecordStatus = false;
                MainWindowSupport.SetCursor(null);
            }
        }

        /// <summary>
        /// Opens the find-devices window to choose a new connection. It first asks to stop any
        /// recording and disconnects the current capture objects. It needs a capture configuration
        /// and a loaded plugin, and reports whichever is missing.
        /// </summary>
        public static async Task ChangeConnectionSettings()
        {
            // While recording, this returns after the prompt, even when the user stops the
            // recording.
            bool stoppedRecordingSuccess = await StopRecordingPrompt();
            if (!stoppedRecordingSuccess) return;
            
            // The disconnect happens before the checks below, so the device is disconnected even
            // when the window does not open.
            await Model.DisconnectFromCaptureObjects();

            CaptureConfiguration selectedCaptureConfiguration = Model.CurrentCaptureConfiguration;
            DevicePluginDto selectedPluginHelper = Model.SelectedPluginHelper?.DevicePlugin;
            if (selectedCaptureConfiguration == null)
            {
                LogManager.InfoToast("Select a sensor to connect");
                return;
            }
            if (selectedPluginHelper == null)
            {
                LogManager.InfoToast($"The device plugin saved to '{selectedCaptureConfiguration.Name}' could not be loaded");
                return;
            }


            // The window is awaited, so this returns only after it closes.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new FindDevicesWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        /// <summary>
        /// Rebuilds the available device list from the system's serial ports. Each port is opened
        /// for 250 ms to see whether it is free, and a device of the plugin's protocol type is
        /// created for each free port. The loop blocks its thread and can be stopped between ports
        /// through StopScanForSerialPorts.
        /// </summary>
        public static void ScanForSerialPorts()
        {
            Model.IsScanning = true;
            Model.TextScanStatus = "Please wait. Scanning...";
            try
            {
                // The clear goes through ObjectHelper.ThreadInvoke like the adds in
                // AddDeviceModel.
                ObjectHelper.ThreadInvoke(() => { Model.AvailableDevices.Clear(); });
                string[] comPorts = SerialPort.GetPortNames();

                if (comPorts.Count() == 0)
                {
                    LogManager.InfoToast("No devices found");
                }

                int i = 1;
                int numPorts = comPorts.Count();
                foreach (string portName in comPorts)
                {
                    // The stop flag is checked before each port, so a scan stops after the port
                    // being tested; finally resets both flags.
                    if (Model.IsStoppingScan)
                    {
                        return;
                    }

                    Model.TextScanStatus = $"Please wait. Scanning {i} of {numPorts} ports...";
                    i++;
                    try
                    {
                        // A port that opens and closes without error is treated as free; the 250
                        // ms wait is spent with the port open.
                        SerialPort serialPort = new SerialPort(portName);
                        serialPort.Open();
                        Thread.Sleep(250);
                        serialPort.Close();
                        serialPort.Dispose();
                    }
                    catch (Exception e)
                    {
                        // Compares the exact exception type, so only IOException and
                        // UnauthorizedAccessException themselves are reported as ports in use;
                        // their subclasses go to the error branch.
                        Type exceptionType = e.GetType();
                        if (exceptionType == typeof(IOException) || exceptionType == typeof(UnauthorizedAccessException))
                        {
                            LogManager.Warn($"{portName} {Resources.ComPortInUseText}");
                        }
                        else
                        {
                            LogManager.Error($"Could not configure port {portName}. Error: {e.Message}");
                            LogManager.ServerLog($"Serial device scan error (Port {portName})", e);
                        }
                        continue;
                    }

                    // Each device gets a copy of the selected connection method's serial settings
                    // with only the port name changed.
                    PluginSerialConfigurationDto baseSerialConfig = Model.SelectedConnectionMethod.PluginSerialConfiguration;
                    var newSerialConfig = new PluginSerialConfigurationDto(baseSerialConfig) { ComPort = portName };
                    var selectedPluginHelper = Model.SelectedPluginHelper.DevicePlugin;
                    // Ports on plugins with any other protocol are tested but get no device.
                    if (selectedPluginHelper.ProtocolUuid == GenericMqttPluginHelper.PROTOCOL_UUID)
                    {
                        GenericMqttDevice device;
                        // The SensorTile.box plugin Uuid gets its own device type; other MQTT
                        // plugins get the generic MQTT device.
                        if (selectedPluginHelper.Uuid.Equals(SensorTileBoxPluginHelper.UUID))
                        {
                            device = new SensorTileBoxDevice(newSerialConfig, selectedPluginHelper.DeviceName);
                        }
                        else
                        {
                            device = new GenericMqttDevice(newSerialConfig, selectedPluginHelper.DeviceName);
                        }
                        AddDeviceModel(device);
                    }
                    else if (selectedPluginHelper.ProtocolUuid == GenericSimpleDevicePluginHelper.PROTOCOL_UUID)
                    {
                        GenericSimpleDevice device = new GenericSimpleDevice(newSerialConfig, selectedPluginHelper.DeviceName);
                        AddDeviceModel(device);
                    }
                }
            }
            finally
            {
                Model.IsScanning = false;
                Model.IsStoppingScan = false;
            }
        }

        /// <summary>
        /// Asks a running port scan to stop; the scan sees the flag before its next port and then
        /// resets it.
        /// </summary>
        public static void StopScanForSerialPorts()
        {
            Model.IsStoppingScan = true;
            Model.TextScanStatus = "Please wait. Stopping scan...";
        }

        /// <summary>
        /// Validates the find-devices inputs before connecting. Wi-Fi needs a parseable IP address
        /// and a simple stream plugin; any other connection needs a chosen device.
        /// </summary>
        public static bool RunFindDevicesBusinessRules()
        {
            if (Model.IsWiFiConnection)
            {
                // Any address that IPAddress.TryParse accepts is allowed, including IPv6.
                if (!IPAddress.TryParse(Model.BindingIpAddressString, out IPAddress address))
                {
                    LogManager.ErrorToast("Please enter a valid IP address");
                    return false;
                }

                var selectedPluginHelper = Model.SelectedPluginHelper.DevicePlugin;
                if (selectedPluginHelper.ProtocolUuid != GenericSimpleDevicePluginHelper.PROTOCOL_UUID)
                {
                    LogManager.ErrorToast("The selected Device Plugin does not support Wi-Fi connections");
                    return false;
                }
            }
            else
            {
                // For serial and other connections the chosen device comes from the find list.
                DeviceModel modelToSave = Model.FindDeviceModel;
                if (modelToSave == null)
                {
                    LogManager.InfoToast("Select a device");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the device for the chosen connection, saves it as last used, applies the current
        /// sensor configuration, and connects.
        /// </summary>
        public static async Task SetupDeviceConnectionAndConnect()
        {
            if (Model.IsWiFiConnection)
            {
                SetupWifiConnection();
            }
            else
            {
                SetupSerialConnection();
            }

            // Cleared after setup, because SetupSerialConnection reads it.
            Model.FindDeviceModel = null;
            await Model.ConnectToDevice();
        }

        /// <summary>
        /// Creates a simple stream Wi-Fi device from the entered address and port and makes it the
        /// selected device.
        /// </summary>
        private static void SetupWifiConnection()
        {
            // Writes the entered address and port into the connection method's own Wi-Fi settings,
            // so they stay there for later use.
            PluginWiFiConfigurationDto wifiConfig = Model.SelectedConnectionMethod.PluginWiFiConfiguration;
            wifiConfig.DeviceIpAddress = Model.BindingIpAddressString;
            wifiConfig.DevicePort = Model.DevicePort;

            DevicePluginDto pluginHelper = Model.SelectedPluginHelper.DevicePlugin;
            GenericSimpleDevice wifiDevice = new GenericSimpleDevice(wifiConfig, pluginHelper.DeviceName);
            Model.SelectedDeviceModel = new DeviceModel(wifiDevice);

            // Must run after the selected device is assigned, because SaveLastUsedDevice reads its
            // Wi-Fi settings.
            SaveLastUsedDevice();
            Model.SelectedDeviceModel.Device.SetConfig(Model.CurrentSensorConfiguration, false);
        }

        /// <summary>
        /// Uses the device chosen from the scan as the selected device, saves it as last used, and
        /// applies the current sensor configuration.
        /// </summary>
        private static void SetupSerialConnection()
        {
            Model.SelectedDeviceModel = Model.FindDeviceModel;
            // Same order as the Wi-Fi path: select, save, then configure.
            SaveLastUsedDevice();
            Model.SelectedDeviceModel.Device.SetConfig(Model.CurrentSensorConfiguration, false);
        }

        /// <summary>
        /// Blocks actions on a knowledge pack that is connected in test model mode, showing an
        /// error dialog and returning false.
        /// </summary>
        public static bool CheckKnowledgePackReady(KnowledgePack knowledgePack)
        {
            // Compared by reference, so only the same KnowledgePack object as the selected one
            // counts as in use.
            if (Model.IsKnowledgePackConnected && Model.SelectedKnowledgePack == knowledgePack)
            {
                string message = $"The Knowledge Pack '{knowledgePack.Name}'is currently connected in Test Model mode.\n\nDisconnect from the Knowledge Pack to continue.";
                LogManager.ErrorDialog("Knowledge Pack Connected", message);
                return false;
            }
            return true;
        }
    }
}
