/*
 * Declares the descriptor for a Bluetooth LE board with motion and sound sources, and discovers
 * such boards. The constructor creates a watcher over unpaired Bluetooth LE devices. Each added
 * device whose name matches is opened, wrapped as a device model and handed to the shared capture
 * data support, and the end of enumeration stops the shared scan. If the Bluetooth APIs cannot be
 * set up, the error is logged and no discovery handlers are attached. ThingyMotionConfig packs
 * motion settings into a fixed 9-byte little-endian record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using BitConverter;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.Support;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;

namespace DataStudio.Models.Capture.PluginHelpers.NordicThingy
{
    public sealed class NordicThingyPluginHelper : CapturePluginHelper
    {
        public static readonly Guid UUID = new Guid("b242f464-d42d-4455-85f4-bdb84ac55783");
        public static readonly Guid PROTOCOL_UUID = new Guid("323ad8af-294c-491c-89e9-465274b249fd");

        public override DeviceWatcher DeviceWatcher { get; set; }
        /// <summary>
        /// Built anew on every read, so each use, including DevicePlugin.DeviceName in the
        /// constructor, creates a full descriptor.
        /// </summary>
        public override DevicePluginDto DevicePlugin => new DevicePluginDto
        {
            Uuid = UUID,
            ProtocolUuid = PROTOCOL_UUID,
            OldPluginName = "Nordic Thingy",
            DeviceName = "Thingy:52",
            DeviceManufacturer = "Nordic Semiconductor",
            PluginDeveloper = "NorleRio",
            IsDefault = true,
            FirmwareDownloadLinks = new List<PluginLink>
            {
                new PluginLink()
                {
                    Link = "https://norlerio.com/documentation/firmware/nordic-thingy/nordic-thingy.html",
                    Title = "Data Collection Firmware"
                }
            },

            CollectionMethods = new List<PluginCollectionMethodDto>()
            {
                new PluginCollectionMethodDto()
                {
                    Name = COLLECTION_METHOD_LIVE_STREAM,
                    DisplayName = COLLECTION_METHOD_LIVE_STREAM_DISPLAY,
                    StoragePath = null,
                    IsDefault = true
                }
            },

            CaptureSources = new List<PluginCaptureSourceDto>()
            {
                new PluginCaptureSourceDto()
                {
                    // This is the only source marked IsDefault; the sound source below leaves that
                    // property unset.
                    Name = SOURCE_MOTION_NAME,
                    Part = "Default",
                    IsDefault = true,
                    SampleRates = new List<int>()
                    {
                        200, 100, 50, 25, 10, 5
                    },
                    DefaultSampleRate = 100,

                    DevicePluginSensors = new List<DevicePluginSensorDto>()
                    {
                        new DevicePluginSensorDto()
                        {
                            Type = SENSOR_ACCELEROMETER_NAME,
                            ColumnCount = 3, IsDefault = true,
                            Parameters = new List<PluginSensorParameterDto>()
                        },
                        new DevicePluginSensorDto()
                        {
                            Type = SENSOR_GYROSCOPE_NAME,
                            ColumnCount = 3,
                            IsDefault = true,
                            Parameters = new List<PluginSensorParameterDto>()
                        }
                    }
                },

                new PluginCaptureSourceDto()
                {
                    Name = SOURCE_SOUND_NAME,
                    Part = "Default",
                    SampleRates = new List<int>()
                    {
                        16000
                    },

                    DevicePluginSensors = new List<DevicePluginSensorDto>()
                    {
                        new DevicePluginSensorDto()
                        {
                            // The sound sensor reuses the source name as its type and yields one
                            // column at the single rate of 16000.
                            Type = SOURCE_SOUND_NAME,
                            ColumnCount = 1,
                            IsDefault = true,
                            Parameters = new List<PluginSensorParameterDto>()
                        }
                    }
                }
            }
        };

        public NordicThingyPluginHelper()
        {
            try
            {
                // Selects only unpaired devices and requests BleRequestedProperties for each
                // entry; the watcher is created here but not started.
                DeviceWatcher = DeviceInformation.CreateWatcher(BluetoothLEDevice.GetDeviceSelectorFromPairingState(false), BleRequestedProperties, DeviceInformationKind.AssociationEndpoint);

                // Runs for each device found. The device is opened by id and may come back null,
                // in which case it is skipped.
                DeviceWatcher.Added += async (watcher, deviceInfo) =>
                {
                    using (BluetoothLEDevice ble = await BluetoothLEDevice.FromIdAsync(deviceInfo.Id))
                    {
                        // Names are matched without regard to case, by lowercasing, against either
                        // of two fragments; all other devices are ignored.
                        if (ble != null && (ble.Name.ToLower().Contains("thingy") || ble.Name.ToLower().Contains("mckinley")))
                        {
                            var model = new NordicThingyDevice(ble, DevicePlugin.DeviceName);
                            CaptureDataSupport.AddDeviceModel(model);
                        }
                    }
                };
                // When the watcher reports that enumeration is complete, the shared model's scan
                // is stopped.
                DeviceWatcher.EnumerationCompleted += (watcher, obj) => CaptureDataSupport.Model.StopScan();
            }
            catch (MissingMethodException)
            {
                // Raised where the Bluetooth LE APIs are unavailable; only a local log entry is
                // written.
                LogManager.Error($"BLE methods could not be initialized on this computer. The '{DevicePlugin.DeviceName}' device plugin may not work as expected");
            }
            catch (Exception ex)
            {

                // Any other failure is logged the same way and the exception is also sent to the
                // server log.
                LogManager.Error($"BLE methods could not be initialized on this computer. The '{DevicePlugin.DeviceName}' device plugin may not work as expected");
                LogManager.ServerLog("Plugin Initialization", ex);
            }
        }
    }

    public class ThingyMotionConfig
    {
        public short StepCounterInterval { get; set; }
        public short TemperatureCompInterval { get; set; }
        public short MagnetometerCompInterval { get; set; }
        public short MotionFrequency { get; set; }
        public bool WakeOnMotion { get; set; }

        /// <summary>
        /// The three intervals are fixed defaults, only the motion frequency comes from the caller,
        /// and wake-on-motion starts off.
        /// </summary>
        public ThingyMotionConfig(short motionFrequency)
        {
            StepCounterInterval = 500;
            TemperatureCompInterval = 1000;
            MagnetometerCompInterval = 1000;
            MotionFrequency = motionFrequency;
            WakeOnMotion = false;
        }

        /// <summary>
        /// Writes four 16-bit values little-endian and then one flag byte, 9 bytes in all. Example:
        /// frequency 100 gives F4 01 E8 03 E8 03 64 00 00, from 500, 1000, 1000, 100 and false.
        /// </summary>
        public byte[] ToByteArray()
        {
            var bytes = new List<byte>();

            // The order of these lines defines the byte layout, so reordering them changes what
            // each byte offset holds.
            bytes.AddRange(EndianBitConverter.LittleEndian.GetBytes(StepCounterInterval));
            bytes.AddRange(EndianBitConverter.LittleEndian.GetBytes(TemperatureCompInterval));
            bytes.AddRange(EndianBitConverter.LittleEndian.GetBytes(MagnetometerCompInterval));
            bytes.AddRange(EndianBitConverter.LittleEndian.GetBytes(MotionFrequency));
            bytes.Add((byte)(WakeOnMotion ? 1 : 0));

            return bytes.ToArray();
        }
    }
}
