/*
 * Describes a development board to the capture layer as a DevicePluginDto, using protocol and
 * naming constants from GenericSimpleDevicePluginHelper and sensor identifiers from
 * DeviceCommandValues. The getter builds the full description each time it is read: identity, a
 * firmware link, a single live-stream method, serial and Wi-Fi connection options, and two capture
 * sources for two different motion parts. Each source offers an accelerometer and a gyroscope,
 * each with its own selectable measurement range. The two sources differ only in name, part and
 * the sample rates they offer; their sensor and range definitions are the same.
 */
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using System;
using System.Collections.Generic;
using static DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.GenericSimpleDevicePluginHelper;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.MicrochipPic
{
    /// <summary>
    /// DevicePlugin is the only member overridden here; the unprefixed constants such as
    /// PROTOCOL_UUID, SENSOR_ACCELEROMETER_NAME and PARAMETER_RANGE_NAME resolve to the base class
    /// through inheritance and the static using.
    /// </summary>
    class PicIotPluginHelper : GenericSimpleDevicePluginHelper
    {
        /// <summary>
        /// Static identifier of this plugin, copied into the Uuid of every description the getter
        /// builds so the class and its output share one value.
        /// </summary>
        public static readonly Guid UUID = new Guid("9d40a42d-8972-48f5-b014-dce43b414dff");

        /// <summary>
        /// Returns the PIC-IoT Device Plugin
        /// </summary>
        public override DevicePluginDto DevicePlugin
        {
            // Every read allocates a new DevicePluginDto with new lists, so edits a caller makes
            // to the returned object do not carry over into later reads.
            get
            {
                // The device identity fields are fixed text; IsLittleEndian is set to true for
                // this device's data and IsDefault marks the plugin as a default choice.
                return new DevicePluginDto
                {
                    Uuid = PicIotPluginHelper.UUID,
                    ProtocolUuid = PROTOCOL_UUID,
                    DeviceName = "PIC-IoT WG Development Board",
                    DeviceManufacturer = "Microchip Technology",
                    PluginDeveloper = "Microchip Technology",
                    FirmwareDownloadLinks = new List<PluginLink>
                    {
                        new PluginLink()
                        {
                            // Only one firmware link is listed; its Title and Description are
                            // display text, and the link itself is a plain string.
                            Link="https://firmware.example/pic-iot-imu-template",
                            Title="Data Collection Firmware",
                            Description="Microchip Technology GitHub repository for data collection source code"
                        }
                    },
                    IsDefault = true,
                    IsLittleEndian = true,
                    CollectionMethods = new List<PluginCollectionMethodDto>
                    {
                        new PluginCollectionMethodDto
                        {
                            // Live stream is the only collection method and is marked default;
                            // StoragePath stays null because no on-device storage location is
                            // given.
                            Name = GenericSimpleDevicePluginHelper.COLLECTION_METHOD_LIVE_STREAM,
                            DisplayName = GenericSimpleDevicePluginHelper.COLLECTION_METHOD_LIVE_STREAM_DISPLAY,
                            StoragePath = null,
                            IsDefault = true
                        }
                    },
                    DeviceConnections = new List<PluginDeviceConnectionDto>
                    {
                        new PluginDeviceConnectionDto
                        {
                            // Serial is the default connection at 115200 baud, lower than the
                            // 460800 used by the other plugin in this document, with Parity and
                            // Handshake 0 and StopBits 1 as plain integers. The Wi-Fi entry after
                            // it is not default and receives an empty configuration object rather
                            // than null.
                            DisplayName = GenericSimpleDevicePluginHelper.CONNECTION_DISPLAY_NAME_SERIAL_PORT,
                            Value = (int)DeviceConnection.SerialCom,
                            IsDefault = true,
                            PluginSerialConfiguration = new PluginSerialConfigurationDto
                            {
                                Baud = 115200,
                                Parity = 0,
                                Handshake = 0,
                                StopBits = 1
                            }
                        },
                        new PluginDeviceConnectionDto
                        {
                            DisplayName = GenericSimpleDevicePluginHelper.CONNECTION_DISPLAY_NAME_WIFI,
                            Value = (int)DeviceConnection.WiFi,
                            IsDefault = false,
                            PluginWiFiConfiguration = new PluginWiFiConfigurationDto()
                        }
                    },
                    CaptureSources = new List<PluginCaptureSourceDto>
                    {
                        new PluginCaptureSourceDto
                        {
                            // First of two capture sources, both marked IsDefault, so the flag
                            // does not single one of them out. This one offers seven rates from
                            // 1600 down to 25 and defaults to 100, which is in its list; the Part
                            // string names the sensor part the source reads.
                            Name = "Motion (BMI160)",
                            Part = "BMI160",
                            IsDefault = true,
                            SampleRates = new List<int>{1600, 800, 400, 200, 100, 50, 25},
                            DefaultSampleRate = 100,
                            DevicePluginSensors = new List<DevicePluginSensorDto>
                            {
                                new DevicePluginSensorDto
                                {
                                    // Unlike the simpler plugin, each sensor here sets
                                    // CanLiveStream and a SensorId taken from DeviceCommandValues,
                                    // which ties the sensor entry to a value in the device command
                                    // protocol instead of leaving it identified by its name alone.
                                    Type = SENSOR_ACCELEROMETER_NAME,
                                    ColumnCount = 3,
                                    ColumnSuffixNames = new List<string> {"X","Y","Z"},
                                    IsDefault = true,
                                    CanLiveStream = true,
                                    SensorId = DeviceCommandValues.SensorEngValueAccel,
                                    Parameters = new List<PluginSensorParameterDto>
                                    {
                                        new PluginSensorParameterDto
                                        {
                                            // The accelerometer has one parameter, the range,
                                            // named by the shared PARAMETER_RANGE_NAME constant,
                                            // with four choices listed below.
                                            Name = PARAMETER_RANGE_NAME,
                                            Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto
                                                {
                                                    // In each range choice the numeric Value matches the
                                                    // number in DisplayValue and NumBytes is 4. For
                                                    // example, picking "+/- 8G" yields Value 8 sent as a
                                                    // 4-byte value. The choices run from the smallest
                                                    // range up, and the last one, 16G, is the only entry
                                                    // marked default.
                                                    DisplayValue = "+/- 2G",
                                                    Value = 2,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 4G",
                                                    Value = 4,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 8G",
                                                    Value = 8,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 16G",
                                                    Value = 16,
                                                    NumBytes = 4,
                                                    IsDefault = true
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
                                    IsDefault = true,
                                    CanLiveStream = true,
                                    SensorId = DeviceCommandValues.SensorEngValueGyro,
                                    Parameters = new List<PluginSensorParameterDto>
                                    {
                                        new PluginSensorParameterDto
                                        {
                                            Name = PARAMETER_RANGE_NAME,
                                            Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto
                                                {
                                                    // The gyroscope ranges are listed from the largest
                                                    // down: 2000, 1000, 500, 250 and 125, each with
                                                    // NumBytes 4. The first entry, 2000, is the only one
                                                    // marked default, so the default sits at the
                                                    // opposite end of the list from the accelerometer's
                                                    // default.
                                                    DisplayValue = "+/- 2000 DPS",
                                                    Value = 2000,
                                                    NumBytes = 4,
                                                    IsDefault = true
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 1000 DPS",
                                                    Value = 1000,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 500 DPS",
                                                    Value = 500,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 250 DPS",
                                                    Value = 250,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 125 DPS",
                                                    Value = 125,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new PluginCaptureSourceDto
                        {
                            Name = "Motion (ICM-42688-P)",
                            Part = "ICM-42688-P",
                            IsDefault = true,
                            SampleRates = new List<int>{16000, 8000, 4000, 2000, 1000, 500, 200, 100, 50, 25},
                            DefaultSampleRate = 100,
                            DevicePluginSensors = new List<DevicePluginSensorDto>
                            {
                                new DevicePluginSensorDto
                                {
                                    // The second source, also marked default, offers ten rates
                                    // from 16000 down to 25 with the same default of 100. Its
                                    // accelerometer entry matches the first source's, with the
                                    // same SensorId and CanLiveStream, so only the source-level
                                    // name, part and rate list tell the two apart.
                                    Type = SENSOR_ACCELEROMETER_NAME,
                                    ColumnCount = 3,
                                    ColumnSuffixNames = new List<string> {"X","Y","Z"},
                                    IsDefault = true,
                                    CanLiveStream = true,
                                    SensorId = DeviceCommandValues.SensorEngValueAccel,
                                    Parameters = new List<PluginSensorParameterDto>
                                    {
                                        new PluginSensorParameterDto
                                        {
                                            // The range parameter is defined again rather than
                                            // shared, so a change to the ranges must be made in
                                            // both sources to keep them the same.
                                            Name = PARAMETER_RANGE_NAME,
                                            Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto
                                                {
                                                    // These are the same four choices as the first
                                                    // source, 2, 4, 8 and 16, each 4 bytes, with 16G as
                                                    // the default.
                                                    DisplayValue = "+/- 2G",
                                                    Value = 2,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 4G",
                                                    Value = 4,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 8G",
                                                    Value = 8,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 16G",
                                                    Value = 16,
                                                    NumBytes = 4,
                                                    IsDefault = true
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
                                    IsDefault = true,
                                    CanLiveStream = true,
                                    SensorId = DeviceCommandValues.SensorEngValueGyro,
                                    Parameters = new List<PluginSensorParameterDto>
                                    {
                                        new PluginSensorParameterDto
                                        {
                                            // The gyroscope range parameter repeats the first
                                            // source's definition and uses the same
                                            // SensorEngValueGyro identifier.
                                            Name = PARAMETER_RANGE_NAME,
                                            Values = new List<PluginSensorParameterValueDto>
                                            {
                                                new PluginSensorParameterValueDto
                                                {
                                                    // The five choices are again 2000 down to 125 DPS,
                                                    // and 2000 is the only default, matching the first
                                                    // source.
                                                    DisplayValue = "+/- 2000 DPS",
                                                    Value = 2000,
                                                    NumBytes = 4,
                                                    IsDefault = true
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 1000 DPS",
                                                    Value = 1000,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 500 DPS",
                                                    Value = 500,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 250 DPS",
                                                    Value = 250,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                },
                                                new PluginSensorParameterValueDto
                                                {
                                                    DisplayValue = "+/- 125 DPS",
                                                    Value = 125,
                                                    NumBytes = 4,
                                                    IsDefault = false
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },
                    }
                };
            }
        }
    }
}
