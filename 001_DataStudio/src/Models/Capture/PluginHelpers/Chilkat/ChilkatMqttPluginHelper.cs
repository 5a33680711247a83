/*
 * Describes a motion sensor device for the GenericMqttPluginHelper base as a DevicePluginDto built
 * fresh on every read of DevicePlugin. The DTO nests one live-stream collection method, one serial
 * connection, and one motion capture source with an accelerometer and a gyroscope, each with
 * selectable ranges, plus a combination that streams both together. Because this class overrides
 * DevicePlugin and has only the implicit parameterless constructor, the base constructor that
 * takes a DTO is never used for it.
 */
using System;
using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using Windows.Devices.Enumeration;

namespace DataStudio.Models.Capture.PluginHelpers.Chilkat
{
    public class ChilkatMqttPluginHelper : Models.Capture.PluginHelpers.MqttDevice.GenericMqttPluginHelper
    {

        /// <summary>
        /// Hides GenericMqttPluginHelper.UUID, which is Guid.Empty, so code reading the id through
        /// this class gets a distinct plugin id; the DTO's Uuid below uses this field.
        /// </summary>
        public static readonly Guid UUID = new Guid("b6fab83d-4cdf-4657-bd15-83fafcaa8901");

        /// <summary>
        /// Expression-bodied, so every read builds a new object: edits a caller makes to the
        /// returned DTO are lost on the next read. ProtocolUuid below resolves to the PROTOCOL_UUID
        /// inherited from GenericMqttPluginHelper, not the field of the same name in
        /// ChilkatPluginHelper.
        /// </summary>
        public override DevicePluginDto DevicePlugin => new DevicePluginDto
        {

            OldPluginName = "Chilkat MQTT-SN",
            DeviceName = "Chilkat",
            DeviceManufacturer = "CylaNix",
            PluginDeveloper = "CylaNix",
            FirmwareDownloadLinks = new List<PluginLink>
            {
                new PluginLink
                {
                    // A single firmware download entry, paired with its Title.
                    Link =
                        "https://firmware.example/products/sensor-hdk/",
                    Title = "Data Collection Firmware"
                }
            },
            Uuid = UUID,
            ProtocolUuid = PROTOCOL_UUID,
            IsDefault = true,
            IsLittleEndian = true,
            CollectionMethods = new List<PluginCollectionMethodDto>
            {
                new PluginCollectionMethodDto
                {
                    // Live streaming is the only collection method and also the default;
                    // StoragePath is null.
                    Name = COLLECTION_METHOD_LIVE_STREAM,
                    DisplayName = COLLECTION_METHOD_LIVE_STREAM_DISPLAY,
                    StoragePath = null,
                    IsDefault = true
                }
            },
            DeviceConnections = new List<PluginDeviceConnectionDto>
            {
                new PluginDeviceConnectionDto
                {
                    // Sole connection option, marked default, with Value 1. The serial settings
                    // are plain integers: 115200 baud, Parity 0, Handshake 0 and StopBits 1.
                    // MaxLiveSampleRate 400 equals the highest entry in SampleRates below, so
                    // every listed rate stays within the live limit.
                    DisplayName = CONNECTION_DISPLAY_NAME_SERIAL_PORT,
                    Value = 1,
                    IsDefault = true,
                    PluginSerialConfiguration = new PluginSerialConfigurationDto
                    {
                        Baud = 115200,
                        Parity = 0,
                        Handshake = 0,
                        StopBits = 1,
                        MaxLiveSampleRate = 400
                    },
                },
            },
            CaptureSources = new List<PluginCaptureSourceDto>
                {
                    new PluginCaptureSourceDto
                    {
                        // One capture source for both sensors. SampleRates halve from 400 down to
                        // 25, and DefaultSampleRate 100 is the third entry. ChilkatPluginHelper
                        // offers only 100, 50 and 25 for the same source.
                        Name = SOURCE_MOTION_NAME,
                        Part = "Default",
                        IsDefault = true,
                        SampleRates = new List<int>{400, 200, 100, 50, 25},
                        DefaultSampleRate = 100,
                        DevicePluginSensors = new List<DevicePluginSensorDto>
                        {
                            new DevicePluginSensorDto
                            {
                                // ColumnCount 3 matches the three ColumnSuffixNames. The
                                // accelerometer is the only default sensor here, and its SensorId
                                // is the same DeviceCommandValues constant listed in the
                                // combination below.
                                Type = SENSOR_ACCELEROMETER_NAME,
                                ColumnCount = 3,
                                ColumnSuffixNames = new List<string> { "X", "Y", "Z" },
                                IsDefault = true,
                                SensorId = DeviceCommandProtocol.DeviceCommandValues.SensorEngValueAccel,
                                CanLiveStream = true,
                                Parameters = new List<PluginSensorParameterDto>
                                {
                                    new PluginSensorParameterDto
                                    {
                                        // Range choices are encoded as ten times the G figure: +/-
                                        // 2G is 20 and +/- 16G is 160. Each fits in the single
                                        // byte NumBytes allows, since 160 is under 256. Only +/-
                                        // 2G is the default.
                                        Name = PARAMETER_RANGE_NAME,
                                        Values = new List<PluginSensorParameterValueDto>
                                        {
                                            new PluginSensorParameterValueDto
                                            {
                                                DisplayValue = "+/- 2G",
                                                Value = 20,
                                                NumBytes = 1,
                                                IsDefault = true
                                            },
                                            new PluginSensorParameterValueDto
                                            {
                                                DisplayValue = "+/- 4G",
                                                Value = 40,
                                                NumBytes = 1,
                                                IsDefault = false
                                            },
                                            new PluginSensorParameterValueDto
                                            {
                                                DisplayValue = "+/- 8G",
                                                Value = 80,
                                                NumBytes = 1,
                                                IsDefault = false
                                            },
                                            new PluginSensorParameterValueDto
                                            {
                                                DisplayValue = "+/- 16G",
                                                Value = 160,
                                                NumBytes = 1,
                                                IsDefault = false
                                            }
                                        }
                                    }
                                }
                            },
                            new DevicePluginSensorDto
                            {
                                Type = SENSOR_GYROSCOPE_NAME,
                                ColumnCount = 3,
                                ColumnSuffixNames = new List<string> { "X", "Y", "Z" },
                                IsDefault = false,
                                CanLiveStream = true,
                                SensorId = DeviceCommandProtocol.DeviceCommandValues.SensorEngValueGyro,
                                Parameters = new List<PluginSensorParameterDto>
                                {
                                    new PluginSensorParameterDto
                                    {
                                        // Same parameter name as the accelerometer's range, but
                                        // here the values are an index rather than a scaled
                                        // figure.
                                        Name = PARAMETER_RANGE_NAME,
                                        Values = new List<PluginSensorParameterValueDto>
                                        {
                                            new PluginSensorParameterValueDto
                                            {
                                                // Values 0 to 4 run from the widest range to the
                                                // narrowest, each range half the one before: 2000
                                                // DPS is 0, 1000 is 1, down to 125 DPS as 4. The
                                                // widest range is the default.
                                                DisplayValue = "+/- 2000 DPS",
                                                Value = 0,
                                                NumBytes = 1,
                                                IsDefault = true
                                            },
                                            new PluginSensorParameterValueDto
                                            {
                                                DisplayValue = "+/- 1000 DPS",
                                                Value = 1,
                                                NumBytes = 1,
                                                IsDefault = false
                                            },
                                            new PluginSensorParameterValueDto
                                            {
                                                DisplayValue = "+/- 500 DPS",
                                                Value = 2,
                                                NumBytes = 1,
                                                IsDefault = false
                                            },
                                            new PluginSensorParameterValueDto
                                            {
                                                DisplayValue = "+/- 250 DPS",
                                                Value = 3,
                                                NumBytes = 1,
                                                IsDefault = false
                                            },
                                            new PluginSensorParameterValueDto
                                            {
                                                DisplayValue = "+/- 125 DPS",
                                                Value = 4,
                                                NumBytes = 1,
                                                IsDefault = false
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        SensorCombinations = new List<PluginSensorCombinationDto>
                        {
                            new PluginSensorCombinationDto
                            {
                                // CombinedId adds the IMU base value to the accelerometer and
                                // gyroscope bit values, giving one id for the pair named in
                                // SensorsInCombination; the numbers come from DeviceCommandValues.
                                CombinedId = DeviceCommandProtocol.DeviceCommandValues.SensorEngValueImuBase +
                                             DeviceCommandProtocol.DeviceCommandValues.SensorEngValueImuAgmAccelBit +
                                             DeviceCommandProtocol.DeviceCommandValues.SensorEngValueImuAgmGyroBit,
                                SensorsInCombination = new List<uint>
                                {
                                    DeviceCommandProtocol.DeviceCommandValues.SensorEngValueAccel,
                                    DeviceCommandProtocol.DeviceCommandValues.SensorEngValueGyro
                                }
                            }
                        }
                }
            }
        };
    }
}
