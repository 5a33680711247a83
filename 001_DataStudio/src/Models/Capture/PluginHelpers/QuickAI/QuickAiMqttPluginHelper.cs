/*
 * Describes the QuickAI device to the capture layer as one fixed plugin record. The record holds
 * identity, a firmware link, serial settings, collection methods, and three capture sources with
 * their sensors and parameter choices. The class adds nothing to its MQTT base except this
 * description and a static identifier, so behaviour comes from the base and this file supplies
 * only data. Unqualified names such as the source, sensor and parameter constants resolve through
 * the base class. Numeric sensor IDs and rate codes come from DeviceCommandValues.
 */
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataStudio.Models.Capture.PluginHelpers.QuickAI
{
    /// <summary>
    /// Holds no instance fields. DevicePlugin is the only member it overrides, so anything that
    /// reads the plugin description through the base type gets this QuickAI record.
    /// </summary>
    public class QuickAiMqttPluginHelper : MqttDevice.GenericMqttPluginHelper
    {
        /// <summary>
        /// Parsed once from a constant string when the type is first used, so it is identical on
        /// every run. It is copied into the descriptor's Uuid, and anything that compares against
        /// it stops matching if the string changes.
        /// </summary>
        public static readonly Guid UUID = new Guid("4c4a0069-c2d5-4d95-ae9b-bc6ffd88b029");

        /// <summary>
        /// Each get runs the whole initializer again and returns a new DevicePluginDto with new
        /// lists. A caller that edits the result changes only its own copy, and the next read
        /// starts from these literals again.
        /// </summary>
        public override DevicePluginDto DevicePlugin
        {
            get
            {
                // IsDefault and IsLittleEndian are set on the plugin as a whole. Of the two
                // collection methods, only live streaming is marked default, and neither gives a
                // StoragePath.
                return new DevicePluginDto
                {
                    Uuid = UUID,
                    ProtocolUuid = PROTOCOL_UUID,
                    OldPluginName = "QuickAI MQTT-SN",

                    DeviceName = "QuickAI",
                    DeviceManufacturer = "CylaNix",
                    PluginDeveloper = "CylaNix",
                    FirmwareDownloadLinks = new List<PluginLink>
                    {
                        new PluginLink
                        {
                            Link = "https://docs.example/firmware/quickai/quickai.html",
                            Title = "Data Collection Firmware"
                        }
                    },
                    IsDefault = true,
                    IsLittleEndian = true,
                    CollectionMethods = new List<PluginCollectionMethodDto>
                    {
                        new PluginCollectionMethodDto { Name = COLLECTION_METHOD_LIVE_STREAM, DisplayName = COLLECTION_METHOD_LIVE_STREAM_DISPLAY, StoragePath = null, IsDefault = true },
                        new PluginCollectionMethodDto { Name = COLLECTION_METHOD_SD_CARD, DisplayName = COLLECTION_METHOD_SD_CARD_DISPLAY, StoragePath = null, IsDefault = false }
                    },
                    DeviceConnections = new List<PluginDeviceConnectionDto>
                    {
                        new PluginDeviceConnectionDto
                        {
                            // This is the only connection offered, with Value 1: 115200 baud,
                            // parity and handshake 0, one stop bit. MaxLiveSampleRate of 104
                            // equals the motion source's default rate code below, so the default
                            // motion rate is also the highest rate shown for live capture.
                            DisplayName = CONNECTION_DISPLAY_NAME_SERIAL_PORT,
                            Value = 1,
                            IsDefault = true,
                            PluginSerialConfiguration = new PluginSerialConfigurationDto
                            {
                                Baud = 115200,
                                Parity = 0,
                                Handshake = 0,
                                StopBits = 1,
                                MaxLiveSampleRate = 104 // it *actually* streams at 416 Hz, but we can't show that beacuse the SampleRate is a key to the set of IMU, barometer, magnetometer

                            }
                        }
                    },
                    CaptureSources = new List<PluginCaptureSourceDto>
                    {
                        new PluginCaptureSourceDto
                        {
                            // Offers seven rates in descending order, each about half the one
                            // before (1660, 833, 416, down to 26). The default rate, 104, is one
                            // of them. Both motion sensors are marked default and can live stream,
                            // and the combination list below ties them together.
                            Name = SOURCE_MOTION_NAME, Part = "Default", IsDefault = true,

                            SampleRates = new List<int>() { 1660, 833, 416, 208, 104, 52, 26 }, // these are what we desire to name the commands, we need to derive from them the Ticks
                            DefaultSampleRate = (int?) DeviceCommandValues.SensorEngSampleRate104Hz, // we dn't have to resolve this against the device's firmware -- the capabilities response will be used for that

                            DevicePluginSensors = new List<DevicePluginSensorDto>
                            {
                                new DevicePluginSensorDto
                                {
                                    // Three columns named by axis suffix. The range values are ten
                                    // times the G figure in their display text: +/- 2G is sent as
                                    // 20 and +/- 16G as 160. Each value is one byte, and 2G is the
                                    // default.
                                    Type = SENSOR_ACCELEROMETER_NAME, ColumnCount = 3, ColumnSuffixNames = new List<string> { "X", "Y", "Z" }, IsDefault = true, CanLiveStream = true, SensorId = DeviceCommandValues.SensorEngValueAccel,
                                    Parameters = new List<PluginSensorParameterDto>
                                    {
                                        new PluginSensorParameterDto
                                        {
                                            // Range is the only parameter on the accelerometer, so
                                            // choosing a range is the only per-sensor setting for
                                            // it.
                                            Name = PARAMETER_RANGE_NAME,
                                            Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto { DisplayValue = "+/- 2G", Value = 20, NumBytes = 1, IsDefault = true},
                                                new PluginSensorParameterValueDto { DisplayValue = "+/- 4G", Value = 40, NumBytes = 1, IsDefault = false},
                                                new PluginSensorParameterValueDto { DisplayValue = "+/- 8G", Value = 80, NumBytes = 1, IsDefault = false},
                                                new PluginSensorParameterValueDto { DisplayValue = "+/- 16G", Value = 160, NumBytes = 1, IsDefault = false}
                                            }
                                        }
                                    }
                                },
                                new DevicePluginSensorDto
                                {
                                    Type = SENSOR_GYROSCOPE_NAME, ColumnCount = 3, ColumnSuffixNames = new List<string> { "X", "Y", "Z" }, IsDefault = true, CanLiveStream = true, SensorId = DeviceCommandValues.SensorEngValueGyro,
                                    Parameters = new List<PluginSensorParameterDto>
                                    {
                                        new PluginSensorParameterDto
                                        {
                                            // Unlike the accelerometer, these range values are
                                            // plain indices 0 to 4 and are not derived from the
                                            // display text. Index 0, +/- 2000 DPS, is the widest
                                            // span and the default, and each higher index halves
                                            // the span, down to 125 DPS at 4.
                                            Name = PARAMETER_RANGE_NAME,
                                            Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto { DisplayValue = "+/- 2000 DPS", Value = 0, NumBytes = 1, IsDefault = true},
                                                new PluginSensorParameterValueDto { DisplayValue = "+/- 1000 DPS", Value = 1, NumBytes = 1, IsDefault = false},
                                                new PluginSensorParameterValueDto { DisplayValue = "+/- 500 DPS", Value = 2, NumBytes = 1, IsDefault = false},
                                                new PluginSensorParameterValueDto { DisplayValue = "+/- 250 DPS", Value = 3, NumBytes = 1, IsDefault = false},
                                                new PluginSensorParameterValueDto { DisplayValue = "+/- 125 DPS", Value = 4, NumBytes = 1, IsDefault = false}
                                            }
                                        }
                                    }
                                }
                            },
                            SensorCombinations = new List<PluginSensorCombinationDto>
                            {
                                new PluginSensorCombinationDto
                                {
                                    // The combined ID is the sum of a base value and two bit
                                    // values, one for accelerometer and one for gyroscope. It is
                                    // paired with the two individual sensor IDs it stands for, so
                                    // selecting accelerometer and gyroscope together corresponds
                                    // to this single ID.
                                    CombinedId = DeviceCommandValues.SensorEngValueImuBase + DeviceCommandValues.SensorEngValueImuAgmAccelBit + DeviceCommandValues.SensorEngValueImuAgmGyroBit,
                                    SensorsInCombination = new List<uint>{ DeviceCommandValues.SensorEngValueAccel, DeviceCommandValues.SensorEngValueGyro }
                                }
                            }
                        },
                        new PluginCaptureSourceDto
                        {
                            Name = SOURCE_SOUND_NAME, Part = "Default", IsDefault = false,
                            SampleRates = new List<int> { 16000 }, DefaultSampleRate = (int?) DeviceCommandValues.SensorEngSampleRate16000Hz,            // we dn't have to resolve this against the device's firmware -- the capabilities response will be used for that

                            DevicePluginSensors = new List<DevicePluginSensorDto>
                            {
                                new DevicePluginSensorDto
                                {
                                    // Audio has one column with an empty suffix and cannot live
                                    // stream. It sits in a source whose only rate is 16000, and
                                    // its default rate is the 16000 Hz code.
                                    Type = SENSOR_AUDIO_NAME, ColumnCount = 1, CanLiveStream = false, ColumnSuffixNames = new List<string> { "" }, SensorId = DeviceCommandValues.SensorAudio, IsDefault = true,
                                    Parameters = new List<PluginSensorParameterDto>
                                    {
                                        new PluginSensorParameterDto
                                        {
                                            // Each audio parameter lists a single value that is
                                            // also the default, so neither gives a real choice.
                                            // Bits per sample uses one byte, while the channel
                                            // value is declared with eight bytes.
                                            Name = PARAMETER_BITS_PER_SAMPLE,
                                            Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto { Value = DeviceCommandValues.SensorBitsPerSample16bit, NumBytes = 1, DisplayValue = "16", IsDefault = true},
                                            }
                                        },
                                        new PluginSensorParameterDto
                                        {
                                            Name = PARAMETER_CHANNELS,
                                            Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto { Value = DeviceCommandValues.SensorChannelOne, NumBytes = 8, DisplayValue = "One", IsDefault = true},
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new PluginCaptureSourceDto
                        {
                            Name = SOURCE_LTC1859_MAYHEW_NAME, Part = "Default", MaxThroughput=100000, IsDefault = false,
                            SampleRates = new List<int> { 100000, 16000, 8000, 4000, 2000, 1000 }, DefaultSampleRate = (int?) DeviceCommandValues.SensorEngSampleRate16000Hz,            // we dn't have to resolve this against the device's firmware -- the capabilities response will be used for that

                            DevicePluginSensors = new List<DevicePluginSensorDto>
                            {
                                new DevicePluginSensorDto
                                {
                                    // Four columns, Ch1 to Ch4, one per ADC input. MaxThroughput
                                    // of 100000 equals the fastest of its six listed rates, and
                                    // the default rate is the 16000 Hz code. The sensor cannot
                                    // live stream.
                                    Type = SENSOR_MAYHEW_ADC, ColumnCount = 4, ColumnSuffixNames = new List<string> { "Ch1", "Ch2", "Ch3", "Ch4" }, IsDefault = true, CanLiveStream = false, SensorId = DeviceCommandValues.SensorAdcMayhewLtc1859A,
                                    Parameters = new List<PluginSensorParameterDto>
                                    {
                                        new PluginSensorParameterDto
                                        {
                                            // All four channel parameters follow one arithmetic
                                            // pattern. Channel n adds 16 times (n - 1) to the
                                            // channel 1 codes, single-ended adds 128, and the 10V
                                            // range adds 4. For example, channel 3 at +/-10V
                                            // single-ended is 32 + 128 + 4 = 164. Off is 255 on
                                            // every channel and is the default, so a new capture
                                            // starts with all four channels off.
                                            Name = PARAMETER_CHANNEL_1,
                                            Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto { DisplayValue = "Off", IsDefault = true, Value = 255, NumBytes = 1},
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-5V Single-Ended", Value = 128, NumBytes = 1},
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-10V Single-Ended", Value = 132, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-5V Differential", Value = 0, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-10V Differential", Value = 4, NumBytes = 1 }
                                            }
                                        },
                                        new PluginSensorParameterDto
                                        {
                                        Name = PARAMETER_CHANNEL_2,
                                        Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto { DisplayValue = "Off", IsDefault = true, Value = 255, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-5V Single-Ended", Value = 144, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-10V Single-Ended", Value = 148, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-5V Differential", Value = 16, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-10V Differential", Value = 20, NumBytes = 1 },
                                            }
                                        },
                                        new PluginSensorParameterDto
                                        {
                                            Name = PARAMETER_CHANNEL_3,
                                            Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto { DisplayValue = "Off", IsDefault = true, Value = 255, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-5V Single-Ended", Value = 160, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-10V Single-Ended", Value = 164, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-5V Differential", Value = 32, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-10V Differential", Value = 36, NumBytes = 1 }
                                            }
                                        },
                                        new PluginSensorParameterDto
                                        {
                                            Name = PARAMETER_CHANNEL_4,
                                            Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto { DisplayValue = "Off", IsDefault = true, Value = 255, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-5V Single-Ended", Value = 176, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-10V Single-Ended", Value = 180, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-5V Differential", Value = 48, NumBytes = 1 },
                                                new PluginSensorParameterValueDto { DisplayValue = "+/-10V Differential", Value = 52, NumBytes = 1 },
                                            }
                                        },
                                    }
                                },
                            }
                        }
                    }
                };
            }
        }
        /// <summary>
        /// The constructor body is empty, so creating the helper only runs base initialization. The
        /// descriptor itself is built later, on each read of DevicePlugin.
        /// </summary>
        public QuickAiMqttPluginHelper()
        {


        }
    }


}
