/*
 * Describes a Bluetooth LE device plugin and discovers matching devices. The DevicePlugin property
 * returns the plugin's fixed description, and the constructor sets up a platform device watcher
 * for unpaired BLE peripherals. When the watcher reports a device, the handler opens it by id and
 * keeps it only if its lowercased name contains the expected text. A kept device is wrapped in a
 * SensorTileDevice and passed to CaptureDataSupport.AddDeviceModel. When the first enumeration
 * pass ends, the shared model's scan is stopped. Errors while setting up the watcher are logged
 * rather than thrown, so construction still succeeds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Support;
using Windows.Foundation;
using Windows.Storage.Streams;
using static DataStudio.Support.CaptureDataSupport;

namespace DataStudio.Models.Capture.PluginHelpers.SensorTile
{
    public class SensorTilePluginHelper : CapturePluginHelper
    {
        public static readonly Guid UUID = new Guid("fb5f18c1-1ee6-4e2a-97ba-0c1cecb50f67");
        public static readonly Guid PROTOCOL_UUID = new Guid("4523cec5-030a-4d2b-9401-03a15078d830");
        
        /// <summary>
        /// Sealed so subclasses cannot replace it. It stays null if creating the watcher in the
        /// constructor throws, so code that reads it after a failed setup gets null.
        /// </summary>
        public sealed override DeviceWatcher DeviceWatcher { get; set; }


        /// <summary>
        /// Each read builds a new object. SD card is the only collection method, and no device
        /// connections are set.
        /// </summary>
        public override DevicePluginDto DevicePlugin => new DevicePluginDto()
        {
            Uuid = UUID,
            ProtocolUuid = PROTOCOL_UUID,
            OldPluginName = "SensorTile",
            DeviceName = "SensorTile",
            DeviceManufacturer = "ST Microelectronics",
            PluginDeveloper = "NorleRio",
            FirmwareDownloadLinks = new List<PluginLink>()
            {
                new PluginLink()
                {
                    Link = "https://norlerio.com/documentation/firmware/st-sensortile/st-sensortile.html",
                    Title = "Data Collection Firmware"
                }
            },
            IsDefault = true,
            CollectionMethods = new List<PluginCollectionMethodDto>()
            {
                new PluginCollectionMethodDto()
                {
                    Name = COLLECTION_METHOD_SD_CARD,
                    DisplayName = COLLECTION_METHOD_SD_CARD_DISPLAY,
                    StoragePath = null,
                    IsDefault = false,
                },
            },
            CaptureSources = new List<PluginCaptureSourceDto>()
            {
                new PluginCaptureSourceDto()
                {
                    // Five rates from 416 down to 26, each about half of the one before; the
                    // default, 104, is among them.
                    Name = SOURCE_MOTION_NAME,
                    Part = "Default",
                    IsDefault = true,
                    SampleRates = new List<int>
                    {
                        416,
                        208,
                        104,
                        52,
                        26,
                    },
                    DefaultSampleRate = 104,
                    DevicePluginSensors = new List<DevicePluginSensorDto>()
                    {
                        new DevicePluginSensorDto()
                        {
                            // Each motion sensor offers a single range value, so its range cannot
                            // be changed: 2G with Value 2 here, and 2000 DPS with Value 0 below.
                            // Only the accelerometer is flagged as default.
                            Type = SENSOR_ACCELEROMETER_NAME,
                            ColumnCount = 3,
                            IsDefault = true,
                            Parameters = new List<PluginSensorParameterDto>()
                            {
                                new PluginSensorParameterDto()
                                {
                                    Name = PARAMETER_RANGE_NAME,
                                    Values = new List<PluginSensorParameterValueDto>()
                                    {
                                        new PluginSensorParameterValueDto()
                                        {
                                            DisplayValue = "+/- 2G",
                                            Value = 2,
                                            NumBytes = 1,
                                            IsDefault = true,
                                        },
                                    }
                                }
                            }
                        },
                        new DevicePluginSensorDto()
                        {
                            Type = SENSOR_GYROSCOPE_NAME,
                            ColumnCount = 3,
                            IsDefault = false,
                            Parameters = new List<PluginSensorParameterDto>()
                            {
                                new PluginSensorParameterDto()
                                {
                                    Name = PARAMETER_RANGE_NAME,
                                    Values = new List<PluginSensorParameterValueDto>()
                                    {
                                        new PluginSensorParameterValueDto()
                                        {
                                            DisplayValue = "+/- 2000 DPS",
                                            Value = 0,
                                            NumBytes = 1,
                                            IsDefault = true,
                                        },
                                    }
                                }
                            }
                        }
                    }
                },

                new PluginCaptureSourceDto()
                {
                    Name = SOURCE_SOUND_NAME,
                    Part = "Default",
                    IsDefault = true,
                    SampleRates = new List<int>
                    {
                        16000
                    },
                    DevicePluginSensors = new List<DevicePluginSensorDto>()
                    {
                        new DevicePluginSensorDto()
                        {
                            // The parameter list is empty, so audio has no settings to pick.
                            Type = SENSOR_AUDIO_NAME,
                            ColumnCount = 1,
                            IsDefault = true,
                            Parameters = new List<PluginSensorParameterDto>()
                        },
                    }
                },
            },
        };

        /// <summary>
        /// Only prepares discovery: it creates the watcher and attaches its handlers but does not
        /// start it. Added and EnumerationCompleted events arrive only after Start is called on
        /// DeviceWatcher.
        /// </summary>
        public SensorTilePluginHelper()
        {
            try
            {
                // Get a new watcher for unpaired BLE peripherals
                DeviceWatcher = DeviceInformation.CreateWatcher(BluetoothLEDevice
                    .GetDeviceSelectorFromPairingState(false), BleRequestedProperties, DeviceInformationKind.AssociationEndpoint);


                // This is an async lambda, so the watcher does not wait for it. Several Added
                // events can be processed at the same time, and an exception thrown after the
                // await is not caught by the constructor's try block.
                DeviceWatcher.Added += async (watcher, deviceInfo) =>
                {
                    // FromIdAsync yields null when no device can be opened for the id, and the
                    // null check below covers that case.
                    var device = await BluetoothLEDevice.FromIdAsync(deviceInfo.Id);

                    // A using statement does not throw on a null resource; it just skips disposal.
                    // A non-null device is disposed when the block ends.
                    using (device)
                    {
                        // Lowercasing the name before the comparison means any casing of the text
                        // matches. Every other BLE device the watcher reports is ignored.
                        if (device != null && device.Name.ToLower().Contains("sensortile"))
                        {
                            // Reading DevicePlugin here builds a whole new description just to
                            // take its DeviceName.
                            var sensorTileDevice = new SensorTileDevice(device, DevicePlugin.DeviceName);
                            CaptureDataSupport.AddDeviceModel(sensorTileDevice);
                        }
                    }
                };

                // EnumerationCompleted is raised once the watcher finishes its initial pass over
                // devices already present, and at that point the scan on CaptureDataSupport.Model
                // is stopped.
                DeviceWatcher.EnumerationCompleted += (DeviceWatcher watcher, object obj) => { CaptureDataSupport.Model.StopScan(); };
            }
            catch (MissingMethodException)
            {
                // MissingMethodException is handled on its own and only logs the message. Any
                // other exception is also written to the server log under "Plugin Initialization".
                LogManager.Error($"BLE methods could not be initialized on this computer. The '{DevicePlugin.DeviceName}' device plugin may not work as expected");
            }
            catch (Exception e)
            {
                LogManager.Error($"BLE methods could not be initialized on this computer. The '{DevicePlugin.DeviceName}' device plugin may not work as expected");
                LogManager.ServerLog("Plugin Initialization", e);
            }
        }
    }
}
