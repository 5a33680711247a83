/*
 * Builds a fixed description of a board with one motion source, an accelerometer plus a gyroscope,
 * each with selectable ranges. The DevicePlugin override returns a new DevicePluginDto on every
 * read, filled from literals, this class's UUID, the inherited PROTOCOL_UUID and shared name
 * constants. It offers a single live-stream method and two connections, serial at 460800 baud and
 * Wi-Fi, and takes sensor IDs from DeviceCommandValues.
 */
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using System;
using System.Collections.Generic;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.Rsl10Sense
{
    /// <summary>
    /// Same shape as the other generic simple device helpers: UUID plus one DevicePlugin override.
    /// </summary>
    class Rsl10SensePluginHelper : GenericSimpleDevicePluginHelper
    {

        /// <summary>
        /// Static readonly, so it is parsed once and every DTO this class returns carries the same
        /// Uuid.
        /// </summary>
        public static readonly Guid UUID
            = new Guid("1139e55f-378c-4fef-b001-2d8606137799");

        /// <summary>
        /// The =&gt; body runs on every access, so each caller gets its own lists and can change
        /// them freely.
        /// </summary>
        public override DevicePluginDto DevicePlugin => new DevicePluginDto()
        {
            Uuid = UUID,
            ProtocolUuid = PROTOCOL_UUID,
            DeviceName = "RSL10 Sense",
            DeviceManufacturer = "onsemi",
            PluginDeveloper = "onsemi",
            FirmwareDownloadLinks = new List<PluginLink>()
            {
                new PluginLink {
                    // Only firmware entry; Description, Link and Title are set and any other
                    // PluginLink members stay at their defaults.
                    Description = "User guide for firmware toolchain installation and verification of an onsemi.NorleRio CMSIS pack",
                    Link = "https://www.onsemi.com/pub/collateral/rsl10%20norlerio%20software%20getting%20started%20guide.pdf",
                    Title = "Getting Started Guide",
                }
            },
            IsDefault = true,
            IsLittleEndian = true,
            CollectionMethods = new List<PluginCollectionMethodDto>
            {
                new PluginCollectionMethodDto
                {
                    // Live streaming is the only method offered, marked as the default, with
                    // StoragePath null.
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
                    // The cast stores DeviceConnection.SerialCom as an int; serial uses 460800
                    // baud, parity and handshake 0 and one stop bit, and the Wi-Fi entry after it
                    // also sets IsDefault true and gets an empty but non-null configuration
                    // object.
                    DisplayName = CONNECTION_DISPLAY_NAME_SERIAL_PORT,
                    Value = (int)DeviceConnection.SerialCom,
                    IsDefault = true,
                    PluginSerialConfiguration = new PluginSerialConfigurationDto
                    {
                        Baud = 460800,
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
                    PluginWiFiConfiguration = new PluginWiFiConfigurationDto() { }
                    
                }
            },
            CaptureSources = new List<PluginCaptureSourceDto>
            {
                new PluginCaptureSourceDto
                {
                    // Six rates, 1000, 500, 200, 100, 20, 10, listed largest first;
                    // DefaultSampleRate 100 is the fourth entry, so the default is one of the
                    // listed rates.
                    Name = SOURCE_MOTION_NAME,
                    Part = "BHI160",
                    IsDefault = true,
                    SampleRates = new List<int>
                    {
                        1000,
                        500,
                        200,
                        100,
                        20,
                        10,
                    },
                    DefaultSampleRate = 100,
                    DevicePluginSensors = new List<DevicePluginSensorDto>
                    {
                        new DevicePluginSensorDto
                        {
                            // Three columns match the X, Y, Z suffixes; CanLiveStream is true and
                            // SensorId comes from DeviceCommandValues, the same constant the other
                            // helpers use for their accelerometers.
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
                                    // Four range options, of which only +/- 16G is marked as the
                                    // default.
                                    Name = PARAMETER_RANGE_NAME,
                                    Values = new List<PluginSensorParameterValueDto>
                                    {
                                        new PluginSensorParameterValueDto
                                        {
                                           // Value 2 is the number shown in "+/- 2G"; every option
                                           // uses NumBytes 4.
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
                                    // Five gyroscope ranges halving from 2000 to 125, widest
                                    // first.
                                    Name = PARAMETER_RANGE_NAME,
                                    Values = new List<PluginSensorParameterValueDto>
                                    {
                                        new PluginSensorParameterValueDto
                                        {
                                           // The widest range, 2000, is the default, mirroring the
                                           // accelerometer, whose default is also its widest
                                           // range, 16G.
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
            },
        };
    }
}
