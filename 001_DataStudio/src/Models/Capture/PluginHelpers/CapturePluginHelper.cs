/*
 * Abstract base for device-plugin helpers. It defines shared string constants for sources,
 * sensors, parameters, collection methods, connection types and units. It also provides device
 * discovery through an optional DeviceWatcher. Subclasses supply the watcher and the plugin
 * description. StartScan and StopScan delegate to the watcher and do nothing when no watcher is
 * set. Subclasses may override them for other discovery methods.
 */
using System.Text.RegularExpressions;
using System.Windows;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.Models.Capture;
using DataStudio.Support;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using Windows.Devices.Bluetooth;
using Windows.Devices.Radios;


namespace DataStudio.Models.Capture.PluginHelpers
{
    #region CapturePluginHelper

    public abstract class CapturePluginHelper
    {
        // Constants
        public const string SOURCE_MOTION_NAME = "Motion";
        public const string SOURCE_SOUND_NAME = "Audio";
        public const string SOURCE_LTC1859_MAYHEW_NAME = "Mayhew LTC1859";
        public const string SOURCE_AD7476_NAME = "AD7476";
        
        public const string SENSOR_ACCELEROMETER_NAME = "Accelerometer";
        public const string SENSOR_GYROSCOPE_NAME = "Gyroscope";
        public const string SENSOR_MAGNETOMETER_NAME = "Magenetometer";
        public const string SENSOR_AUDIO_NAME = "Microphone";
        public const string SENSOR_MAYHEW_ADC = "Mayhew_ADC";
        public const string SENSOR_CHANNEL_1 = "Channel_1";
        public const string SENSOR_CHANNEL_2 = "Channel_2";
        public const string SENSOR_CHANNEL_3 = "Channel_3";
        public const string SENSOR_CHANNEL_4 = "Channel_4";
        
        public const string PARAMETER_RANGE_NAME = "Sensor Range";
        public const string PARAMETER_CONFIGURATION_NAME = "Configuration";
        public const string PARAMETER_BITS_PER_SAMPLE = "Bits/sample";
        public const string PARAMETER_CHANNELS = "Channels";
        public const string PARAMETER_CHANNEL_1 = "Channel 1";
        public const string PARAMETER_CHANNEL_2 = "Channel 2";
        public const string PARAMETER_CHANNEL_3 = "Channel 3";
        public const string PARAMETER_CHANNEL_4 = "Channel 4";
        /// <summary>
        /// Each collection method has a key constant and a separate _DISPLAY constant, so the shown
        /// text can change without changing the key value.
        /// </summary>
        public const string COLLECTION_METHOD_LIVE_STREAM = "live";
        public const string COLLECTION_METHOD_LIVE_STREAM_DISPLAY = "Live Stream Capture";
        public const string COLLECTION_METHOD_SD_CARD = "sd_card";
        public const string COLLECTION_METHOD_SD_CARD_DISPLAY = "SD Card";
        public const string COLLECTION_METHOD_ONBOARD_FLASH = "onboard_flash";
        public const string COLLECTION_METHOD_ONBOARD_FLASH_DISPLAY = "Onboard Flash";
        
        public const string CONNECTION_DISPLAY_NAME_WIFI = "Wi-Fi";
        public const string CONNECTION_DISPLAY_NAME_SERIAL_PORT = "Serial Port";
        public const string CONNECTION_DISPLAY_NAME_BLE = "Bluetooth-LE";
        
        /// <summary>
        /// The parentheses are part of the constant values.
        /// </summary>
        public const string UNIT_FORCE = "(G)";
        public const string UNIT_DPS = "(DPS)";
        
        /// <summary>
        /// The BLE device watcher to use if any.
        /// </summary>
        public abstract Windows.Devices.Enumeration.DeviceWatcher DeviceWatcher { get; set; }

        /// <summary>
        /// Start scanning for the device.  Actual iplementation will vary based on device type.
        /// </summary>
        public virtual void StartScan()
        {
            // With no watcher assigned, scanning is a no-op rather than an error.
            DeviceWatcher?.Start();
        }

        /// <summary>
        /// Stop scanning for the device.  Actual impelmentation will vary based on device type.
        /// </summary>
        public virtual void StopScan()
        {
            // A null watcher makes this a no-op as well.
            DeviceWatcher?.Stop();
        }

        /// <summary>
        /// The device properties requested when watching for BLE devices.
        /// </summary>
        public readonly string[] BleRequestedProperties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected" };

        /// <summary>
        /// The device plugin this helper works with.
        /// </summary>
        public abstract DevicePluginDto DevicePlugin { get; }
    }

    #endregion
}
