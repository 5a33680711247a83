/*
 * Describes one board for the simple-stream protocol. The description gives its identity, two
 * documentation links, live streaming, serial, Wi-Fi and Bluetooth LE connections, and motion and
 * sound sources. A Bluetooth configuration is present, so the inherited parameterless constructor
 * builds a device watcher filtered by its service UUID. This happens even though that connection
 * is not marked default, because the base scan setup takes the first Bluetooth entry without
 * checking IsDefault. The description is rebuilt on each read of DevicePlugin.
 */
using System;
using System.Collections.Generic;

using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.ThunderboardSense2
{
    /// <summary>
    /// Internal, since no access modifier is given. It adds no constructor and overrides only
    /// DevicePlugin.
    /// </summary>
    class ThunderboardSense2PluginHelper : GenericSimpleDevicePluginHelper
    {
        /// <summary>
        /// Plugin id of this description, separate from the shared PROTOCOL_UUID.
        /// </summary>
        public static readonly Guid UUID = new Guid("73a6f6b5-80ca-4f5e-81c8-0dff34e65a5e");
        /// <summary>
        /// Builds a new DTO on every read, so edits to a returned object do not carry over to later
        /// reads.
        /// </summary>
        public override DevicePluginDto DevicePlugin
        {
            get
            {
                // Every value below is a literal or a constant, so two reads give equal but
                // separate descriptions.
                return new DevicePluginDto()
                {
                    Uuid = UUID,
                    ProtocolUuid = GenericSimpleDevicePluginHelper.PROTOCOL_UUID,
                    OldPluginName = "Thunderboard Sense 2",
                    DeviceName = "Thunderboard Sense 2",
                    DeviceManufacturer = "Silicon Labs",
                    PluginDeveloper = "Silicon Labs",
                    FirmwareDownloadLinks = new List<PluginLink>()
                    {
                        new PluginLink()
                        {
                            // Two links are listed, each with a title and a description. The other
                            // helpers each give one link without a description.
                            Link ="https://docs.example/documentation/firmware/silicon-labs-thunderboard-sense-2/silicon-labs-thunderboard-sense-2.html",
                            Title = "NorleRio Documentation",
                            Description = "Guide for using the Thunderboard Sense 2 with the NorleRio Toolkit"
                        },
                        new PluginLink()
                        {
                            Link = "https://github.com/SiliconLabs/platform_applications/tree/master/platform_NorleRio/platform_NorleRio_DataCaptureLab",
                            Title = "Silicon Labs GitHub Repository",
                            Description = "Examples for building IMU and Audio data collection firmware"
                        }
                    },
                    IsDefault = true,
                    IsLittleEndian = true,
                    CollectionMethods = new List<PluginCollectionMethodDto>()
                    {
                        new PluginCollectionMethodDto()
                        {
                            // Live streaming is the only collection method and the default one,
                            // with no storage path.
                            Name = COLLECTION_METHOD_LIVE_STREAM,
                            DisplayName = COLLECTION_METHOD_LIVE_STREAM_DISPLAY,
                            StoragePath = default,
                            IsDefault = true,
                        }
                    },
                    DeviceConnections = new List<PluginDeviceConnectionDto>()
                    {
                        new PluginDeviceConnectionDto()
                        {
                            // Only serial is default, at 921600 baud; Wi-Fi and Bluetooth LE are
                            // listed but not default. Value stores CommunicationMode numbers:
                            // serial 1, Wi-Fi 2 and Bluetooth LE 0. The Bluetooth service and
                            // characteristic UUIDs match those in Nano33BleSensePluginHelper. So a
                            // device exposing that service passes the GATT check in the watcher of
                            // either helper.
                            DisplayName = CONNECTION_DISPLAY_NAME_SERIAL_PORT,
                            Value = (long)CommunicationMode.COMM_SERIAL,
                            IsDefault = true,
                            PluginSerialConfiguration = new PluginSerialConfigurationDto()
                            {
                                Baud = 921600,
                                Parity = 0,
                                Handshake = 0,
                                StopBits = 1
                            }
                        },
                        new PluginDeviceConnectionDto()
                        {
                            DisplayName = CONNECTION_DISPLAY_NAME_WIFI,
                            Value = (long)CommunicationMode.COMM_WIFI,
                            IsDefault = false,
                            PluginWiFiConfiguration = new PluginWiFiConfigurationDto()
                        },
                        new PluginDeviceConnectionDto()
                        {
                            DisplayName = CONNECTION_DISPLAY_NAME_BLE,
                            Value = (long)CommunicationMode.COMM_BLE,
                            IsDefault = false,
                            PluginBluetoothConfiguration = new PluginBluetoothConfigurationDto()
                            {
                                UuidService = new Guid("16480000-0525-4ad5-b4fb-6dd83f49546b"),
                                UuidSensorDataOut = new Guid("16480002-0525-4ad5-b4fb-6dd83f49546b"), //Characteristic
                                UuidDeviceConfiguration = new Guid("16480001-0525-4ad5-b4fb-6dd83f49546b"), //Characteristic
                            }
                        }
                    },
                    CaptureSources = new List<PluginCaptureSourceDto>()
                    {
                        new PluginCaptureSourceDto()
                        {
                            // Motion source with ten rates from 562 down to 4 and a default of
                            // 102. The accelerometer and the gyroscope each add X, Y and Z
                            // columns, six in all.
                            Name = SOURCE_MOTION_NAME,
                            Part = "Default",
                            IsDefault = true,
                            SampleRates = new List<int>() {562, 281, 187, 140, 102, 70, 48, 35, 17, 4 },
                            DefaultSampleRate = 102,
                            DevicePluginSensors = new List<DevicePluginSensorDto>()
                            {
                                new DevicePluginSensorDto()
                                {
                                    // Each motion sensor has its own DeviceCommandValues id, one
                                    // for the accelerometer and one for the gyroscope. Each is
                                    // marked for live streaming, and its three suffix names match
                                    // its ColumnCount of 3.
                                    Type = SENSOR_ACCELEROMETER_NAME,
                                    ColumnCount = 3,
                                    ColumnSuffixNames = new List<string>() {"X","Y","Z" },
                                    IsDefault = true,
                                    CanLiveStream = true,
                                    SensorId = DeviceCommandValues.SensorEngValueAccel,
                                    Parameters = new List<PluginSensorParameterDto>() { }
                                },
                                new DevicePluginSensorDto()
                                {
                                    Type = SENSOR_GYROSCOPE_NAME,
                                    ColumnCount = 3,
                                    ColumnSuffixNames = new List<string>() {"X","Y","Z" },
                                    IsDefault = true,
                                    CanLiveStream = true,
                                    SensorId = DeviceCommandValues.SensorEngValueGyro,
                                    Parameters = new List<PluginSensorParameterDto>() { }
                                },
                            },
                        },
                        new PluginCaptureSourceDto()
                        {
                            Name = SOURCE_SOUND_NAME,
                            Part = "Default",
                            IsDefault = false,
                            SampleRates = new List<int>() { 16000 },
                            DefaultSampleRate = 16000,
                            DevicePluginSensors = new List<DevicePluginSensorDto>()
                            {
                                new DevicePluginSensorDto()
                                {
                                    // One column with one suffix entry. The sound source itself is
                                    // not default and has the single rate 16000.
                                    Type = SENSOR_AUDIO_NAME,
                                    ColumnCount = 1,
                                    CanLiveStream = true,
                                    ColumnSuffixNames = new List<string>() {""},
                                    SensorId = DeviceCommandValues.SensorAudio,
                                    IsDefault = true,
                                    Parameters = new List<PluginSensorParameterDto>() { }
                                },
                            },
                        },
                    }
                };
            }
        }
    }
}
