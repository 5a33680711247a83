/*
 * Builds a fixed description of a board whose two motion capture sources each pair an
 * accelerometer and a gyroscope with selectable ranges. The class derives from
 * GenericSimpleDevicePluginHelper and overrides DevicePlugin, which assembles a DevicePluginDto
 * from literals, this class's UUID and shared name constants, with sensor IDs taken from
 * DeviceCommandValues. The description offers one live-stream collection method and two
 * connections, serial and Wi-Fi. Nothing is stored between reads, so no call order is needed.
 */
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using System.Collections.Generic;
using System;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.MicrochipSAMD21
{
    /// <summary>
    /// Declares only UUID and the DevicePlugin override; PROTOCOL_UUID and the upper-case name
    /// constants it uses are shared with the sibling helpers in this namespace tree rather than
    /// declared here.
    /// </summary>
    class Samd21EvalKitPluginHelper : GenericSimpleDevicePluginHelper
    {

        /// <summary>
        /// Parsed once when the type is initialized and copied into Uuid on every read, so each DTO
        /// this class returns carries the same identity; its value differs from the Guids used by
        /// the other helpers shown.
        /// </summary>
        public static readonly Guid UUID
            = new Guid("4a915608-c5ca-4813-890c-7d20f6e7c283");

        /// <summary>
        /// Expression-bodied property, so each get re-runs the whole initializer and returns a new
        /// DTO with new lists; two reads give equal but separate objects, and a caller changing one
        /// does not affect the next read.
        /// </summary>
        public override DevicePluginDto DevicePlugin => new DevicePluginDto()
        {
            Uuid = UUID,
            ProtocolUuid = PROTOCOL_UUID,
            DeviceName = "SAMD21 ML Eval Kit",       
            DeviceManufacturer = "Microchip Technology",
            PluginDeveloper = "Microchip Technology",
            FirmwareDownloadLinks = new List<PluginLink>()
            {                 
                new PluginLink {
                    // The only firmware entry sets Link, Title and Description; any other
                    // PluginLink members keep their default values.
                    Link = "https://github.com/MicrochipTech/ml-samd21-iot-imu-data-logger",
                    Title = "Data Collection Firmware",
                    Description = "Microchip Technology GitHub repository for data collection source code"
                }
            },
            IsDefault = true,
            IsLittleEndian = true,
            CollectionMethods = new List<PluginCollectionMethodDto>
            {
                new PluginCollectionMethodDto
                {
                    // The single collection method is live streaming; StoragePath is explicitly
                    // null and IsDefault is true, so this is the only choice and also the default.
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
                    // The (int) cast stores the DeviceConnection member as its underlying number,
                    // since Value is an int; serial runs at 115200 baud with parity and handshake
                    // 0 and one stop bit, and this entry and the Wi-Fi entry both set IsDefault to
                    // true.
                    DisplayName = CONNECTION_DISPLAY_NAME_SERIAL_PORT,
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
                    DisplayName = CONNECTION_DISPLAY_NAME_WIFI,
                    Value = (int)DeviceConnection.WiFi,
                    IsDefault = true,
                    PluginWiFiConfiguration = new PluginWiFiConfigurationDto
                    {
                    }
                }
            },
            CaptureSources = new List<PluginCaptureSourceDto>
            {
                new PluginCaptureSourceDto
                {
                    // The seven rates each halve the one before, 1600, 800, 400 down to 25, and
                    // DefaultSampleRate 100 is the fifth entry, so the default is one of the
                    // listed rates; this source and the next both set IsDefault to true.
                    Name = "Motion (BMI160)",
                    Part = "BMI160",
                    IsDefault = true,
                    SampleRates = new List<int>
                    {
                        1600,
                        800,
                        400,
                        200,
                        100,
                        50,
                        25
                    },
                    DefaultSampleRate = 100,
                    DevicePluginSensors = new List<DevicePluginSensorDto>
                    {
                        new DevicePluginSensorDto
                        {
                            // ColumnCount 3 matches the three suffixes X, Y and Z, so the suffix
                            // list and the count stay equal; with the gyroscope below this source
                            // declares 3 + 3 = 6 columns in all.
                            Type = SENSOR_ACCELEROMETER_NAME,
                            ColumnCount = 3,
                            ColumnSuffixNames = new List<string>
                            {
                                "X", "Y", "Z"
                            },
                            IsDefault = true,
                            CanLiveStream = true,
                            SensorId = DeviceCommandValues.SensorEngValueAccel,
                            Parameters = new List<PluginSensorParameterDto>
                            {
                                new PluginSensorParameterDto
                                {
                                    // The range parameter offers four options, and checking each
                                    // shows exactly one is marked IsDefault, the +/- 16G entry.
                                    Name = PARAMETER_RANGE_NAME,
                                    Values = new List<PluginSensorParameterValueDto>
                                    {
                                        new PluginSensorParameterValueDto
                                        {
                                           // Value holds the plain G number that also appears in
                                           // DisplayValue, 2 for "+/- 2G"; every option sets
                                           // NumBytes to 4, so the width does not change with the
                                           // chosen range.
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
                            ColumnSuffixNames = new List<string>
                            {
                                "X", "Y", "Z"
                            },
                            IsDefault = true,
                            CanLiveStream = true,
                            SensorId = DeviceCommandValues.SensorEngValueGyro,
                            Parameters = new List<PluginSensorParameterDto>
                            {
                                new PluginSensorParameterDto
                                {
                                    // The five gyroscope ranges halve from one entry to the next,
                                    // 2000, 1000, 500, 250, 125, listed largest first, the reverse
                                    // of the accelerometer list.
                                    Name = PARAMETER_RANGE_NAME,
                                    Values = new List<PluginSensorParameterValueDto>
                                    {
                                        new PluginSensorParameterValueDto
                                        {
                                           // Value 2000 matches the display text; as with the
                                           // accelerometer, where 16G is the default, the widest
                                           // range is the one marked IsDefault.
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
                    },
                },
                new PluginCaptureSourceDto
                {
                    Name = "Motion (ICM-42688-P)",
                    Part = "ICM-42688-P",
                    IsDefault = true,
                    SampleRates = new List<int>
                    {
                        16000,
                        8000,
                        4000,
                        2000,
                        1000,
                        500,
                        200,
                        100,
                        50,
                        25
                    },
                    DefaultSampleRate = 100,
                    DevicePluginSensors = new List<DevicePluginSensorDto>
                    {
                        new DevicePluginSensorDto
                        {
                            // This sensor is set up exactly as the first source's accelerometer,
                            // same SensorId, columns and four ranges; the source itself differs in
                            // Name, Part and its ten rates, 16000 down to 25, where the default
                            // 100 is the eighth entry and the steps are not all halvings (500 to
                            // 200).
                            Type = SENSOR_ACCELEROMETER_NAME,
                            ColumnCount = 3,
                            ColumnSuffixNames = new List<string>
                            {
                                "X", "Y", "Z"
                            },
                            IsDefault = true,
                            CanLiveStream = true,
                            SensorId = DeviceCommandValues.SensorEngValueAccel,
                            Parameters = new List<PluginSensorParameterDto>
                            {
                                new PluginSensorParameterDto
                                {
                                    // Same four-option range list as the first source, again with
                                    // only +/- 16G marked as the default.
                                    Name = PARAMETER_RANGE_NAME,
                                    Values = new List<PluginSensorParameterValueDto>
                                    {
                                        new PluginSensorParameterValueDto
                                        {
                                           // Value 2 with NumBytes 4, the same pair the first
                                           // source uses for this option.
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
                            ColumnSuffixNames = new List<string>
                            {
                                "X", "Y", "Z"
                            },
                            IsDefault = true,
                            CanLiveStream = true,
                            SensorId = DeviceCommandValues.SensorEngValueGyro,
                            Parameters = new List<PluginSensorParameterDto>
                            {
                                new PluginSensorParameterDto
                                {
                                    // The gyroscope range list holds five choices; 2000 DPS is
                                    // the default.
                                    Name = PARAMETER_RANGE_NAME,
                                    Values = new List<PluginSensorParameterValueDto>
                                    {
                                        new PluginSensorParameterValueDto
                                        {
                                           // Marked as the default.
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
                }
            },
        };
    }
}
