/*
 * Describes one MQTT-based device plugin as data: its identity, two collection methods, one serial
 * connection and two capture sources, each with sensors and selectable parameter values. All of it
 * sits in one object initializer returned by the DevicePlugin property, so there is no state and
 * no call order beyond reading that property. The unqualified constants, such as the protocol id
 * and the source, sensor and parameter names, are not declared here and so come from the inherited
 * helper. The sensor ids come from DeviceCommandValues, and the sensor entries and the combined
 * motion entry both refer to those same ids.
 */
using System;
using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.Models.Capture.PluginHelpers.MqttDevice;

namespace DataStudio.Models.Capture.PluginHelpers.SensorTile.Box
{
    /// <summary>
    /// Overrides only the plugin description, so any connection or command behavior this class has
    /// is inherited from GenericMqttPluginHelper.
    /// </summary>
    public class SensorTileBoxPluginHelper : GenericMqttPluginHelper
    {
        /// <summary>
        /// Static and read-only, so it can be read without an instance; DevicePlugin copies it into
        /// Uuid, which keeps the description and this field equal.
        /// </summary>
        public static readonly Guid UUID = new Guid("36dbf5f1-d9d4-4462-8fa8-04a8c9211595");

        /// <summary>
        /// Expression-bodied, so each read builds a brand-new description with new lists. Two reads
        /// never return the same instance, and a caller that edits the returned object changes only
        /// its own copy. Any change to the plugin's settings has to be made in this initializer.
        /// </summary>
        public override DevicePluginDto DevicePlugin => new DevicePluginDto()
        {
            Uuid = SensorTileBoxPluginHelper.UUID,
            ProtocolUuid = PROTOCOL_UUID,
            OldPluginName = "SensorTile.Box",
            DeviceName = "SensorTile.box",
            DeviceManufacturer = "ST Microelectronics",
            PluginDeveloper = "NorleRio",
            FirmwareDownloadLinks = new List<PluginLink>()
            {
                new PluginLink()
                {
                    Link = "https://norlerio.com/documentation/firmware/st-sensortile-box/st-sensortile-box.html",
                    Title = "Data Collection Firmware"
                }
            },
            IsDefault = true,
            IsLittleEndian = true,
            CollectionMethods = new List<PluginCollectionMethodDto>()
            {
                new PluginCollectionMethodDto()
                {
                    // Two collection methods are offered, live stream and SD card, and live stream
                    // is the one flagged as default. StoragePath is left null for both.
                    Name = COLLECTION_METHOD_LIVE_STREAM,
                    DisplayName = COLLECTION_METHOD_LIVE_STREAM_DISPLAY,
                    StoragePath = null,
                    IsDefault = true,
                },
                new PluginCollectionMethodDto()
                {
                    Name = COLLECTION_METHOD_SD_CARD,
                    DisplayName = COLLECTION_METHOD_SD_CARD_DISPLAY,
                    StoragePath = null,
                    IsDefault = false,
                },
            },
            DeviceConnections = new List<PluginDeviceConnectionDto>()
            {
                new PluginDeviceConnectionDto()
                {
                    // The only connection is a serial port with Value 1, flagged as default:
                    // 921600 baud, parity 0, handshake 0 and one stop bit. MaxLiveSampleRate is
                    // 209, just above the motion source's 208 entry, so 208 and every lower listed
                    // rate fall below it while 416 and higher exceed it.
                    DisplayName = CONNECTION_DISPLAY_NAME_SERIAL_PORT,
                    Value = 1,
                    IsDefault = true,
                    PluginSerialConfiguration = new PluginSerialConfigurationDto()
                    {
                        Baud = 921600,
                        Parity = 0,
                        Handshake = 0,
                        StopBits = 1,
                        MaxLiveSampleRate = 209,
                    }
                }
            },
            CaptureSources = new List<PluginCaptureSourceDto>()
            {
                new PluginCaptureSourceDto()
                {
                    // Rates are listed from highest to lowest, each about half of the one before:
                    // 6667, 3333, 1666 and so on down to 26. DefaultSampleRate 104 is one of the
                    // listed values.
                    Name = SOURCE_MOTION_NAME,
                    Part = "Default",
                    IsDefault = true,
                    SampleRates = new List<int>
                    {
                        6667,
                        3333,
                        1666,
                        833,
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
                            // ColumnCount 3 matches the three suffixes X, Y and Z, one per axis
                            // column. SensorId ties this entry to the same accelerometer value
                            // that the combination below lists.
                            Type = SENSOR_ACCELEROMETER_NAME,
                            ColumnCount = 3,
                            ColumnSuffixNames = new List<string>() {"X", "Y", "Z"},
                            IsDefault = true,
                            CanLiveStream = true,
                            SensorId = DeviceCommandValues.SensorEngValueAccel,
                            Parameters = new List<PluginSensorParameterDto>()
                            {
                                new PluginSensorParameterDto()
                                {
                                    // Value is ten times the G figure shown in DisplayValue: 2G is
                                    // 20, 4G is 40, 8G is 80 and 16G is 160. Each is sent in one
                                    // byte (NumBytes 1), and the largest, 160, fits below 256.
                                    // Only the 4G entry is flagged as default.
                                    Name = PARAMETER_RANGE_NAME,
                                    Values = new List<PluginSensorParameterValueDto>()
                                    {
                                        new PluginSensorParameterValueDto()
                                        {
                                            DisplayValue = "+/- 2G",
                                            Value = 20,
                                            NumBytes = 1, 
                                            IsDefault = false,
                                        },
                                        new PluginSensorParameterValueDto()
                                        {
                                            DisplayValue = "+/- 4G",
                                            Value = 40,
                                            NumBytes = 1,
                                            IsDefault = true,
                                        },
                                        new PluginSensorParameterValueDto()
                                        {
                                            DisplayValue = "+/- 8G",
                                            Value = 80,
                                            NumBytes = 1,
                                            IsDefault = false,
                                        },
                                        new PluginSensorParameterValueDto()
                                        {
                                            DisplayValue = "+/- 16G",
                                            Value = 160,
                                            NumBytes = 1,
                                            IsDefault = false,
                                        },
                                    }
                                }
                            }
                        },
                        new DevicePluginSensorDto()
                        {
                            Type = SENSOR_GYROSCOPE_NAME,
                            ColumnCount = 3,
                            ColumnSuffixNames = new List<string>() {"X", "Y", "Z"},
                            IsDefault = true,
                            CanLiveStream = true,
                            SensorId = DeviceCommandValues.SensorEngValueGyro,
                            Parameters = new List<PluginSensorParameterDto>()
                            {
                                new PluginSensorParameterDto()
                                {
                                    // Here Value is an index rather than the range itself. 0
                                    // stands for 2000 DPS, and each step up halves the range, down
                                    // to 4 for 125 DPS. Index 0, 2000 DPS, is the default.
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
                                        new PluginSensorParameterValueDto()
                                        {
                                            DisplayValue = "+/- 1000 DPS",
                                            Value = 1,
                                            NumBytes = 1,
                                            IsDefault = false,
                                        },
                                        new PluginSensorParameterValueDto()
                                        {
                                            DisplayValue = "+/- 500 DPS",
                                            Value = 2,
                                            NumBytes = 1,
                                            IsDefault = false,
                                        },
                                        new PluginSensorParameterValueDto()
                                        {
                                            DisplayValue = "+/- 250 DPS",
                                            Value = 3,
                                            NumBytes = 1,
                                            IsDefault = false,
                                        },
                                        new PluginSensorParameterValueDto()
                                        {
                                            DisplayValue = "+/- 125 DPS",
                                            Value = 4,
                                            NumBytes = 1,
                                            IsDefault = false,
                                        },
                                    }
                                }
                            }
                        },
                    },
                    SensorCombinations = new List<PluginSensorCombinationDto>()
                    {
                        new PluginSensorCombinationDto()
                        {
                            // CombinedId is the sum of three constants: the base value plus the
                            // accelerometer and gyroscope values. SensorsInCombination lists the
                            // two sensor ids declared above, so this entry pairs both motion
                            // sensors under one id.
                            CombinedId = DeviceCommandValues.SensorEngValueImuBase +
                                         DeviceCommandValues.SensorEngValueImuAgmAccelBit +
                                         DeviceCommandValues.SensorEngValueImuAgmGyroBit,
                            SensorsInCombination = new List<uint>()
                            {
                                DeviceCommandValues.SensorEngValueAccel,
                                DeviceCommandValues.SensorEngValueGyro,
                            }
                        }
                    }
                },

                new PluginCaptureSourceDto()
                {
                    Name = SOURCE_SOUND_NAME,
                    Part = "Default",
                    IsDefault = false,
                    SampleRates = new List<int>
                    {
                        16000
                    },
                    DefaultSampleRate = 16000,
                    DevicePluginSensors = new List<DevicePluginSensorDto>()
                    {
                        new DevicePluginSensorDto()
                        {
                            // Audio has one column, and its single suffix is empty. CanLiveStream
                            // is false, unlike the motion sensors. The sound source is not flagged
                            // default and offers only 16000 as its rate, which is also its
                            // default.
                            Type = SENSOR_AUDIO_NAME,
                            ColumnCount = 1,
                            CanLiveStream = false,
                            ColumnSuffixNames = new List<string>() {""},
                            SensorId = DeviceCommandValues.SensorAudio,
                            IsDefault = true,
                            Parameters = new List<PluginSensorParameterDto>()
                            {
                                new PluginSensorParameterDto()
                                {
                                    // Each of the two audio parameters has a single value that is
                                    // also the default, so there is nothing to choose: 16 bits per
                                    // sample and one channel.
                                    Name = PARAMETER_BITS_PER_SAMPLE,
                                    Values = new List<PluginSensorParameterValueDto>()
                                    {
                                        new PluginSensorParameterValueDto()
                                        {
                                            Value = 16,
                                            NumBytes = 1,
                                            DisplayValue = "16",
                                            IsDefault = true, 
                                        }
                                    }
                                },
                                new PluginSensorParameterDto()
                                {
                                    Name = PARAMETER_CHANNELS,
                                    Values = new List<PluginSensorParameterValueDto>()
                                    {
                                        new PluginSensorParameterValueDto()
                                        {
                                            Value = 1,
                                            NumBytes = 8,
                                            DisplayValue = "One",
                                            IsDefault = true,
                                        },
                                    }
                                },
                            }
                        }
                    }
                },
            },
        };
    }
}
