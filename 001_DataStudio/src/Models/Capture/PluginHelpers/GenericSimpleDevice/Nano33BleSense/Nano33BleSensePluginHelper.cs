/*
 * Describes one fixed board to the capture code. The description gives its identity, a live-stream
 * collection method, serial, Wi-Fi and Bluetooth LE connections, and motion and sound capture
 * sources. The inherited parameterless constructor reads this description. Because it includes a
 * Bluetooth configuration, each instance gets a device watcher filtered by that service UUID.
 */
using System;
using System.Collections.Generic;

using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.Nano33BleSense
{
    /// <summary>
    /// Adds no constructor and overrides only DevicePlugin. Scan setup comes from
    /// GenericSimpleDevicePluginHelper through its parameterless constructor.
    /// </summary>
    public class Nano33BleSensePluginHelper : GenericSimpleDevicePluginHelper
    {
        /// <summary>
        /// Plugin id written to Uuid, separate from the shared PROTOCOL_UUID set next to it.
        /// </summary>
        public static readonly Guid UUID = new Guid("3a11f17d-1ecc-4086-9526-da9ef2fc6417");

        /// <summary>
        /// Builds a new DTO on every read, so changes made to a returned object are not seen by the
        /// next caller, including the base scan setup.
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
                    OldPluginName = "Nano33 BLE Sense",
                    DeviceName = "Nano33 BLE Sense",
                    DeviceManufacturer = "Arduino",
                    PluginDeveloper = "NorleRio",
                    FirmwareDownloadLinks = new List<PluginLink>()
                    {
                        new PluginLink()
                        {
                            Link = "https://docs.example/documentation/firmware/arduino-nano33/arduino-nano33.html",
                            Title = "Data Collection Firmware",

                        },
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
                            // All three connections are marked default. Value stores the
                            // CommunicationMode number: serial is 1, Wi-Fi 2 and Bluetooth LE 0,
                            // the same numbering DeviceConnection uses. Serial runs at 921600
                            // baud, twice the 460800 used by QuickFeatherSimplePluginHelper. The
                            // Bluetooth entry names one service and two characteristics; the base
                            // watcher filters on the service.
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
                            IsDefault = true,
                            PluginWiFiConfiguration = new PluginWiFiConfigurationDto()
                        },
                        new PluginDeviceConnectionDto()
                        {
                            DisplayName = CONNECTION_DISPLAY_NAME_BLE,
                            Value = (long)CommunicationMode.COMM_BLE,
                            IsDefault = true,
                            PluginBluetoothConfiguration = new PluginBluetoothConfigurationDto()
                            {
                                UuidService = new Guid("16480000-0525-4ad5-b4fb-6dd83f49546b"),
                                UuidDeviceConfiguration = new Guid("16480001-0525-4ad5-b4fb-6dd83f49546b"), //Characteristic
                                UuidSensorDataOut = new Guid("16480002-0525-4ad5-b4fb-6dd83f49546b"), //Characteristic
                            }
                        }
                    },
                    CaptureSources = new List<PluginCaptureSourceDto>()
                    {
                        new PluginCaptureSourceDto()
                        {
                            // Motion source with six columns in all, since the accelerometer and
                            // the gyroscope each give X, Y and Z. The default rate of 119 is one
                            // of the five listed rates, which run from 476 down to 10.
                            Name = SOURCE_MOTION_NAME,
                            Part = "LSM9DS1",
                            IsDefault = true,
                            SampleRates = new List<int>() {476,238,119,50,10 },
                            DefaultSampleRate = 119,
                            DevicePluginSensors = new List<DevicePluginSensorDto>()
                            {
                                new DevicePluginSensorDto()
                                {
                                    // Unlike the sensors of the other two helpers, these set
                                    // neither SensorId nor CanLiveStream, so both keep the DTO's
                                    // defaults. ColumnSuffixNames has three entries to match
                                    // ColumnCount 3.
                                    Type = SENSOR_ACCELEROMETER_NAME,
                                    ColumnSuffixNames = new List<string>() {"X","Y","Z" },
                                    ColumnCount = 3,
                                    IsDefault = true,
                                    Parameters = new List<PluginSensorParameterDto>() { }
                                },
                                new DevicePluginSensorDto()
                                {
                                    Type = SENSOR_GYROSCOPE_NAME,
                                    ColumnSuffixNames = new List<string>() {"X","Y","Z" },
                                    ColumnCount = 3,
                                    IsDefault = true,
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
                                    // The sound source is not default, has one rate of 16000 and
                                    // one column, and leaves ColumnSuffixNames unset.
                                    Type = SENSOR_AUDIO_NAME,
                                    ColumnCount = 1,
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
