/*
 * Describes one device plugin for an MQTT-based sensor board by overriding the DevicePlugin
 * property of GenericMqttPluginHelper. The getter builds a DevicePluginDto holding the plugin's
 * identity, two collection methods, one serial connection and two capture sources. The motion
 * source offers an accelerometer and a gyroscope with selectable ranges and a combined ID for
 * capturing both. The sound source offers a single audio sensor with fixed format parameters. The
 * class keeps no state, so the result depends only on the constants it reads.
 */
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.MqttDevice;
using System;
using System.Collections.Generic;
using CommandValues = DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol.DeviceCommandValues;

namespace DataStudio.Models.Capture.PluginHelpers.SensorTile {
    public class SensorTileMqttPluginHelper : GenericMqttPluginHelper {

         /// <summary>
         /// Fixed identifier for this plugin, copied into the DTO's Uuid, so one plugin keeps the
         /// same ID from one run to the next.
         /// </summary>
         public static readonly Guid UUID = new Guid("afc1ce7d-92ad-4ab8-96b6-0e6b733e754f");

        /// <summary>
        /// The getter builds a new DTO and new lists on each access, so a caller that edits the
        /// result changes only its own copy.
        /// </summary>
        public override DevicePluginDto DevicePlugin {
            get {
                DevicePluginDto pluginDto = new DevicePluginDto() {
                    Uuid = UUID,
                    ProtocolUuid = PROTOCOL_UUID,
                    OldPluginName = "SensorTile MQTT-SN",
                    DeviceName = "SensorTile",
                    DeviceManufacturer = "ST Microelectronics",
                    PluginDeveloper = "Example Plugin Developer",
                    FirmwareDownloadLinks = new List<PluginLink>() {
                        new PluginLink{ Link = "https://firmware.example/documentation/firmware/st-sensortile/st-sensortile.html", Title="Data Collection Firmware"}
                    },
                    IsDefault = true,
                    IsLittleEndian = true,
                    CollectionMethods = new List<PluginCollectionMethodDto>
                    {
                        new PluginCollectionMethodDto() { Name = COLLECTION_METHOD_LIVE_STREAM, DisplayName= COLLECTION_METHOD_LIVE_STREAM_DISPLAY, StoragePath = null, IsDefault = true},
                        new PluginCollectionMethodDto() { Name = COLLECTION_METHOD_SD_CARD, DisplayName = COLLECTION_METHOD_SD_CARD_DISPLAY, StoragePath = null, IsDefault = false}
                    },
                    DeviceConnections = new List<PluginDeviceConnectionDto> {
                        new PluginDeviceConnectionDto() { 
                            // Serial is the only connection listed, so it is also the default. Its
                            // MaxLiveSampleRate of 417 is just above the motion source's 416 rate,
                            // which leaves 833 and 1660 above it.
                            DisplayName = CONNECTION_DISPLAY_NAME_SERIAL_PORT,
                            Value = 1L,
                            IsDefault = true,
                            PluginSerialConfiguration = new PluginSerialConfigurationDto() { 
                                Baud = 115200,
                                Parity = 0,
                                Handshake = 0,
                                StopBits = 1,
                                MaxLiveSampleRate = 417
                            }
                        },
                    },
                    CaptureSources = new List<PluginCaptureSourceDto> {
                        new PluginCaptureSourceDto {
                            // The motion source is the default capture source. Its rates run from
                            // highest to lowest, and the default of 104 is one of the listed
                            // values.
                            Name = SOURCE_MOTION_NAME,
                            Part = "Default",
                            IsDefault = true,
                            SampleRates  = new List<int> { 1660, 833, 416, 208, 104,  52, 26 },
                            DefaultSampleRate = 104,
                            DevicePluginSensors = new List<DevicePluginSensorDto>{
                                new DevicePluginSensorDto {
                                    // Three columns, one per axis, named by the X, Y and Z
                                    // suffixes in that order. The sensor is marked default and can
                                    // live stream.
                                    Type = SENSOR_ACCELEROMETER_NAME,
                                    ColumnCount = 3,
                                    ColumnSuffixNames = new List<string>{ "X", "Y", "Z"},
                                    IsDefault = true,
                                    CanLiveStream = true,
                                    SensorId = CommandValues.SensorEngValueAccel,
                                    Parameters = new List<PluginSensorParameterDto>{
                                        new PluginSensorParameterDto {
                                            // Each range's stored value is ten times its G figure:
                                            // "+/- 2G" maps to 20 and "+/- 16G" maps to 160. Each
                                            // value is one byte, and the 2G range is the default.
                                            Name = PARAMETER_RANGE_NAME,
                                            Values = new List<PluginSensorParameterValueDto>{
                                                new PluginSensorParameterValueDto{DisplayValue="+/- 2G", Value=20, NumBytes=1, IsDefault = true},
                                                new PluginSensorParameterValueDto{DisplayValue="+/- 4G", Value=40, NumBytes=1},
                                                new PluginSensorParameterValueDto{DisplayValue="+/- 8G", Value=80, NumBytes=1},
                                                new PluginSensorParameterValueDto{DisplayValue="+/- 16G", Value=160, NumBytes=1},
                                            }
                                        } 
                                    }
                                },
                                new DevicePluginSensorDto {
                                    Type = SENSOR_GYROSCOPE_NAME,
                                    ColumnCount = 3,
                                    ColumnSuffixNames = new List<string>{ "X", "Y", "Z"},
                                    IsDefault = true,
                                    CanLiveStream = true,
                                    SensorId = CommandValues.SensorEngValueGyro,
                                    Parameters = new List<PluginSensorParameterDto>{
                                        new PluginSensorParameterDto {
                                            // Unlike the accelerometer, gyroscope range values are
                                            // indexes 0 to 4 running from the widest range to the
                                            // narrowest. For example, "+/- 250 DPS" maps to 3, and
                                            // 2000 DPS at index 0 is the default.
                                            Name = PARAMETER_RANGE_NAME,
                                            Values = new List<PluginSensorParameterValueDto>{
                                                new PluginSensorParameterValueDto{DisplayValue="+/- 2000 DPS", Value=0, NumBytes=1,  IsDefault = true},
                                                new PluginSensorParameterValueDto{DisplayValue="+/- 1000 DPS", Value=1, NumBytes=1},
                                                new PluginSensorParameterValueDto{DisplayValue="+/- 500 DPS", Value=2, NumBytes=1},
                                                new PluginSensorParameterValueDto{DisplayValue="+/- 250 DPS", Value=3, NumBytes=1},
                                                new PluginSensorParameterValueDto{DisplayValue="+/- 125 DPS", Value=4,  NumBytes=1},
                                            }
                                        }
                                    }
                                },
                            },
                            SensorCombinations = new List<PluginSensorCombinationDto> {
                                new PluginSensorCombinationDto {
                                    // The combined ID is the arithmetic sum of the IMU base value
                                    // and the accelerometer and gyroscope bit values.
                                    // SensorsInCombination names the two sensor IDs that this
                                    // combined ID stands for.
                                    CombinedId = CommandValues.SensorEngValueImuBase + CommandValues.SensorEngValueImuAgmAccelBit + CommandValues.SensorEngValueImuAgmGyroBit,
                                    SensorsInCombination = new List<uint>{CommandValues.SensorEngValueAccel, CommandValues.SensorEngValueGyro},
                                }
                            }
                        },



                        new PluginCaptureSourceDto{
                            Name = SOURCE_SOUND_NAME,
                            Part = "Default",
                            IsDefault = false,
                            SampleRates  = new List<int> { 16000},
                            DefaultSampleRate = 16000,
                            DevicePluginSensors = new List<DevicePluginSensorDto>{
                                new DevicePluginSensorDto {
                                    // Audio cannot live stream, so it is captured only through a
                                    // non-live collection method. It has one column with an empty
                                    // suffix and one sample rate of 16000, which is also the
                                    // default.
                                    Type = SENSOR_AUDIO_NAME,
                                    ColumnCount = 1,
                                    CanLiveStream = false,
                                    ColumnSuffixNames = new List<string>{""},
                                    SensorId = CommandValues.SensorAudio,
                                    IsDefault = true,
                                    Parameters = new List<PluginSensorParameterDto>{
                                        new PluginSensorParameterDto {
                                            // Bits per sample and channels each have one value,
                                            // and that value is the default, so neither is a real
                                            // choice. The bits value 0x10 is shown as "16".
                                            Name = PARAMETER_BITS_PER_SAMPLE,
                                            Values = new List<PluginSensorParameterValueDto>{
                                                new PluginSensorParameterValueDto{Value = 0x10, NumBytes=1,DisplayValue = "16", IsDefault=true}
                                            }
                                        },
                                        new PluginSensorParameterDto {
                                            Name = PARAMETER_CHANNELS,
                                            Values = new List<PluginSensorParameterValueDto>{
                                                new PluginSensorParameterValueDto{Value = 0x1, NumBytes=8, DisplayValue="One", IsDefault=true}
                                            }
                                        }
                                    }
                                },
                            }
                        }
                    }
                };

              

                // Only this fully populated DTO is returned; nothing in the getter is cached or
                // shared between calls.
                return pluginDto;
            }
        }

    }
}
