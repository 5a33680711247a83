/*
 * Builds the fixed plugin descriptor for an evaluation board that can carry either of two motion
 * sensor parts, through a read-only property that returns a new DevicePluginDto on each read. The
 * descriptor offers live streaming only, serial (default) and Wi-Fi connections, and two capture
 * sources, one per part, each with an accelerometer and a gyroscope. Unlike the plainer helpers,
 * every sensor here carries a SensorId from DeviceCommandValues, is flagged for live streaming and
 * lists selectable range values. Each range value has a display string, a numeric value, a byte
 * size of 4 and a default flag. Names for methods, connections, sensors and parameters come from
 * the base helper.
 */
using System;
using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using Newtonsoft.Json;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.MicrochipAvr128
{
    /// <summary>
    /// Declared internal, unlike the public helpers for the other boards, so it is reachable only
    /// within its own assembly. Like them, it keeps no instance state and exposes its data only
    /// through the overridden property.
    /// </summary>
    internal class Avr128CuriosityNanoPluginHelper : GenericSimpleDevicePluginHelper
    {
        /// <summary>
        /// Plugin identity copied into the descriptor's Uuid. It is static so it can be read
        /// without an instance, and changing it changes the identity every descriptor from this
        /// class reports.
        /// </summary>
        public static readonly Guid UUID = new Guid("991f2466-6af4-4cd2-8c00-95426c035358");
        /// <summary>
        /// Each access runs the getter below and allocates a whole new descriptor tree, including
        /// every sensor and range value object. Results are therefore never shared between callers,
        /// and edits to one returned object do not carry over to the next read.
        /// </summary>
        public override DevicePluginDto DevicePlugin
        {
            // This descriptor sets no DocumentationLinks, so that property keeps whatever the DTO
            // gives it by default. IsLittleEndian declares the byte order in which the board's
            // data is described.
            get => new DevicePluginDto
            {
                Uuid = UUID,
                ProtocolUuid = PROTOCOL_UUID,
                DeviceName = "AVR128DA48 Curiosity Nano Evaluation Kit",
                DeviceManufacturer = "Microchip Technology",
                PluginDeveloper = "Microchip Technology",
                FirmwareDownloadLinks = new List<PluginLink>
                {
                    new PluginLink
                    {
                        // The only firmware link. It is stored as given, with its title and
                        // description, and nothing here checks it.
                        Link = "https://github.com/MicrochipTech/ml-avrda-cnano-imu-data-logger",
                        Title = "Data Collection Firmware",
                        Description = "Microchip Technology GitHub repository for data collection source code"
                    },
                },
                IsDefault = true,
                IsLittleEndian = true,
                CollectionMethods = new List<PluginCollectionMethodDto>
                {
                    new PluginCollectionMethodDto
                    {
                        // Live streaming is the only collection method, so it is also the default.
                        // StoragePath is left null.
                        Name = COLLECTION_METHOD_LIVE_STREAM,
                        DisplayName = COLLECTION_METHOD_LIVE_STREAM_DISPLAY,
                        StoragePath = null,
                        IsDefault = true
                    },
                },
                DeviceConnections = new List<PluginDeviceConnectionDto>
                {
                    new PluginDeviceConnectionDto
                    {
                        // Serial is the default connection: 115200 baud, parity and handshake 0,
                        // and one stop bit. The Wi-Fi entry is explicitly not default and has an
                        // empty configuration object. This board offers no Bluetooth LE
                        // connection, unlike the other two helpers in this folder.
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
                        IsDefault = false,
                        PluginWiFiConfiguration = new PluginWiFiConfigurationDto
                        {
                        }
                    },
                },
                CaptureSources = new List<PluginCaptureSourceDto>
                {
                    new PluginCaptureSourceDto
                    {
                        // First of two capture sources, told apart by Name and Part; both sources
                        // set IsDefault to true. Its rates run from 1600 down to 25, each half of
                        // the one before (1600, 800, 400, 200, 100, 50, 25), and the default 100
                        // is among them.
                        Name = "Motion (BMI160)",
                        Part = "BMI160",
                        IsDefault = true,
                        SampleRates = new List<int> { 1600, 800, 400, 200, 100, 50, 25 },
                        DefaultSampleRate = 100,
                        DevicePluginSensors = new List<DevicePluginSensorDto>
                        {
                            new DevicePluginSensorDto
                            {
                                // Accelerometer of this part. It has three columns named by the X,
                                // Y, Z suffixes, and ColumnCount must stay equal to the suffix
                                // count. It can be live streamed and is tied to the device command
                                // protocol through its SensorId.
                                Type = SENSOR_ACCELEROMETER_NAME,
                                ColumnCount = 3,
                                ColumnSuffixNames = new List<string> {"X", "Y", "Z"},
                                IsDefault = true,
                                CanLiveStream = true,
                                SensorId = DeviceCommandValues.SensorEngValueAccel,
                                Parameters = new List<PluginSensorParameterDto>
                                {
                                    new PluginSensorParameterDto
                                    {
                                        // Range is the only parameter on this sensor. Its values
                                        // are listed in ascending order from 2 to 16, and only the
                                        // last entry, 16, is marked default.
                                        Name = PARAMETER_RANGE_NAME,
                                        Values = new List<PluginSensorParameterValueDto>
                                        {
                                            new PluginSensorParameterValueDto
                                            {
                                                // Value holds the number shown in DisplayValue
                                                // without the plus-minus sign and unit; for example,
                                                // "+/- 4G" maps to 4. NumBytes is 4 for every entry
                                                // in these range lists.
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
                                            },
                                        }
                                    },
                                }
                            },
                            new DevicePluginSensorDto
                            {
                                Type = SENSOR_GYROSCOPE_NAME,
                                ColumnCount = 3,
                                ColumnSuffixNames = new List<string> {"X", "Y", "Z"},
                                IsDefault = true,
                                CanLiveStream = true,
                                SensorId = DeviceCommandValues.SensorEngValueGyro,
                                Parameters = new List<PluginSensorParameterDto>
                                {
                                    new PluginSensorParameterDto
                                    {
                                        // The gyroscope range list runs the other way, from 2000
                                        // down to 125, with the first entry as default. Position
                                        // in the list therefore does not mark the default; read
                                        // the IsDefault flags instead.
                                        Name = PARAMETER_RANGE_NAME,
                                        Values = new List<PluginSensorParameterValueDto>
                                        {
                                            new PluginSensorParameterValueDto
                                            {
                                                // Each Value equals the degrees-per-second figure in
                                                // its display string, halving at each step: 2000,
                                                // 1000, 500, 250, 125. Exactly one entry, this first
                                                // one, carries IsDefault.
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
                                            },
                                        }
                                    },
                                }
                            }
                        }
                    },
                    new PluginCaptureSourceDto
                    {
                        Name = "Motion (ICM-42688-P)",
                        Part = "ICM-42688-P",
                        IsDefault = true,
                        SampleRates = new List<int> { 16000, 8000, 4000, 2000, 1000, 500, 200, 100, 50, 25 },
                        DefaultSampleRate = 100,
                        DevicePluginSensors = new List<DevicePluginSensorDto>
                        {
                            new DevicePluginSensorDto
                            {
                                // The second source (ten rates from 16000 down to 25, default 100)
                                // starts with an accelerometer defined the same way as the first
                                // part's. It even has the same SensorId, so the two parts differ
                                // only by the capture source that holds them, not by the sensor
                                // entry.
                                Type = SENSOR_ACCELEROMETER_NAME,
                                ColumnCount = 3,
                                ColumnSuffixNames = new List<string> {"X", "Y", "Z"},
                                IsDefault = true,
                                CanLiveStream = true,
                                SensorId = DeviceCommandValues.SensorEngValueAccel,
                                Parameters = new List<PluginSensorParameterDto>
                                {
                                    new PluginSensorParameterDto
                                    {
                                        // Same four accelerometer ranges as the first part, with
                                        // 16 as default. Each list is written out separately, so a
                                        // change to one part's ranges is not mirrored to the
                                        // other.
                                        Name = PARAMETER_RANGE_NAME,
                                        Values = new List<PluginSensorParameterValueDto>
                                        {
                                            new PluginSensorParameterValueDto
                                            {
                                                // Entries go 2, 4, 8, 16 with the default flag only
                                                // on the last. Every value object is created anew on
                                                // each read, so the two sources never share value
                                                // entries.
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
                                            },
                                        }
                                    },
                                }
                            },
                            new DevicePluginSensorDto
                            {
                                Type = SENSOR_GYROSCOPE_NAME,
                                ColumnCount = 3,
                                ColumnSuffixNames = new List<string> {"X", "Y", "Z"},
                                IsDefault = true,
                                CanLiveStream = true,
                                SensorId = DeviceCommandValues.SensorEngValueGyro,
                                Parameters = new List<PluginSensorParameterDto>
                                {
                                    new PluginSensorParameterDto
                                    {
                                        // In this gyroscope list +/- 2000 DPS is the default.
                                        Name = PARAMETER_RANGE_NAME,
                                        Values = new List<PluginSensorParameterValueDto>
                                        {
                                            new PluginSensorParameterValueDto
                                            {
                                                // As in the first part, each Value equals the
                                                // degrees per second in DisplayValue and uses 4
                                                // bytes. The list matches the first part's gyroscope
                                                // ranges entry for entry.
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
                                            },
                                        }
                                    },
                                }
                            }
                        }
                    }
                }
            };
        }
    }

}
