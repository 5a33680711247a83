/*
 * Records how a capture device was last reached: the plugin and collection method it belongs to,
 * plus the settings for one connection method. The constructor starts with no method. Each
 * initializer sets the method and its own fields without clearing the fields of the others, so
 * values from an earlier call can remain.
 */
using DataStudio.Common.Utilities.Enumerations;
using System;

namespace DataStudio.Models.Capture
{
    public class LastUsedDevice
    {
        public DeviceConnectionMethod DeviceConnectionMethod { get; set; }
        public string BluetoothDeviceId { get; set; }
        public string SerialPort { get; set; }
        public string WifiIpAddress { get; set; }
        public int WifiPort { get; set; }

        public Guid PluginUuid { get; set; }

        public string CollectionMethodName { get; set; }

        public LastUsedDevice(Guid pluginUuid, string collectionMethodName)
        {
            PluginUuid = pluginUuid;
            CollectionMethodName = collectionMethodName;
            // Stays None until one of the initializers below is called.
            DeviceConnectionMethod = DeviceConnectionMethod.None;
        }

        public void BluetoothLeInitializer(string bluetoothDeviceId)
        {
            DeviceConnectionMethod = DeviceConnectionMethod.BluetoothLowEnergy;
            BluetoothDeviceId = bluetoothDeviceId;
        }

        public void SerialInitializer(string serialPort)
        {
            DeviceConnectionMethod = DeviceConnectionMethod.SerialPort;
            SerialPort = serialPort;
        }

        /// <summary>
        /// Address and port are stored together; WifiPort stays 0 until this runs.
        /// </summary>
        public void WiFiInitializer(string wifiIpAddress , int wifiPort)
        {
            DeviceConnectionMethod = DeviceConnectionMethod.WiFi;
            WifiIpAddress = wifiIpAddress;
            WifiPort = wifiPort;
        }
    }
}
