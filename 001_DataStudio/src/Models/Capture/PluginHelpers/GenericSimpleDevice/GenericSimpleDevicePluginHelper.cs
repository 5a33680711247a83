/*
 * Holds a device plugin description for the shared simple-stream protocol and, when that
 * description has a Bluetooth LE connection, sets up a watcher to find matching devices. Both
 * constructors end in CheckAndInitializeBluetoothForScan, which reads DevicePlugin, so subclasses
 * that override that property feed their own description into the scan setup. Each found device
 * that exposes the configured GATT service becomes a GenericSimpleDevice model, and the scan is
 * stopped when enumeration completes. Nothing here starts the watcher.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice
{
    public class GenericSimpleDevicePluginHelper : CapturePluginHelper
    {
        /// <summary>
        /// Written as ProtocolUuid by the constructor that takes a description, and by each
        /// subclass's description.
        /// </summary>
        public static readonly Guid PROTOCOL_UUID = new Guid("5b2ffd03-7793-4f46-a91b-b515f1e4c837");

        /// <summary>
        /// Plugin id of the generic simple-stream plugin itself, as earlier versions saved it.
        /// </summary>
        public static readonly Guid PLUGIN_UUID = new Guid("0c8f6e2a-3d4b-4f7e-9a51-6b2d8e0f1c37");

        /// <summary>
        /// Connection values of a plugin's device_connections, in the numbering
        /// DevicePluginSupport.ParseDeviceConnections checks (0 Bluetooth LE, 1 serial, 2 Wi-Fi).
        /// </summary>
        public enum DeviceConnection { BluetoothLE = 0, SerialCom = 1, WiFi = 2 }

        /// <summary>
        /// The same connection values under the names the firmware side uses.
        /// </summary>
        public enum CommunicationMode { COMM_BLE = 0, COMM_SERIAL = 1, COMM_WIFI = 2 }

        public override DeviceWatcher DeviceWatcher { get; set; }

        public override DevicePluginDto DevicePlugin { get; }

        /// <summary>
        /// Returns and leaves DeviceWatcher unset when DevicePlugin is null or has no connection
        /// with a Bluetooth configuration.
        /// </summary>
        private void CheckAndInitializeBluetoothForScan()
        {
            if (this.DevicePlugin == null)
            {
                return;
            }

            // Only the first connection with a Bluetooth configuration counts, and IsDefault is
            // not checked.
            var btConfig = this.DevicePlugin.DeviceConnections.FirstOrDefault(d => d.PluginBluetoothConfiguration != null);
            if (btConfig != null)
            {
                try
                {
                    // Watches Bluetooth LE devices that are not paired, reported as association
                    // endpoints.
                    DeviceWatcher = DeviceInformation.CreateWatcher(
                        BluetoothLEDevice.GetDeviceSelectorFromPairingState(false),
                        BleRequestedProperties,
                        DeviceInformationKind.AssociationEndpoint);
                    DeviceWatcher.Added += async (watcher, deviceInfo) =>
                    {
                        var bleDevice = await BluetoothLEDevice.FromIdAsync(deviceInfo.Id);
                        if (bleDevice == null)
                        {
                            return;
                        }

                        using (bleDevice)
                        {
                            var gatt = await bleDevice.GetGattServicesForUuidAsync(btConfig.PluginBluetoothConfiguration.UuidService);
                            // Devices without the configured service are skipped and never added
                            // to the model.
                            if (gatt.Services.Count == 0)
                            {
                                bleDevice.Dispose();
                                return;
                            }

                            var device = new GenericSimpleDevice(btConfig.PluginBluetoothConfiguration, bleDevice, this.DevicePlugin.DeviceName);
                            Support.CaptureDataSupport.AddDeviceModel(device);
                        }
                    };
                    DeviceWatcher.EnumerationCompleted += (watcher, obj) =>
                    {
                        // Ends the capture model's scan once the initial enumeration finishes.
                        Support.CaptureDataSupport.Model.StopScan();
                    };
                }
                catch (MissingMethodException ex)
                {
                    Support.LogManager.Error($"BLE methods could not be initialized on this computer. The '{this.DevicePlugin.DeviceName}' device plugin may not work as expected");
                }
                catch (Exception ex)
                {
                    // Logs the same message as the MissingMethodException case, but also sends the
                    // exception to the server log. Construction still completes.
                    Support.LogManager.Error($"BLE methods could not be initialized on this computer. The '{this.DevicePlugin.DeviceName}' device plugin may not work as expected");
                    Support.LogManager.ServerLog("Plugin Initialization", ex);
                }
            }
        }
        public GenericSimpleDevicePluginHelper(DevicePluginDto pluginSensorConfig)
        {
            
            // The caller's DTO is changed in place before it is kept.
            pluginSensorConfig.IsCustom = true;
            pluginSensorConfig.ProtocolUuid = PROTOCOL_UUID;

            this.DevicePlugin = pluginSensorConfig;
            // Must follow the assignment, because the scan setup reads DevicePlugin.
            CheckAndInitializeBluetoothForScan();
        }

        public GenericSimpleDevicePluginHelper()
        {
            // For this class DevicePlugin is null here, so no watcher is made. A subclass override
            // supplies its own description instead.
            CheckAndInitializeBluetoothForScan();
        }
    }
}
