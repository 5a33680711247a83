/*
 * Builds a fixed board description with a motion source and a sound source, returned as a new
 * DevicePluginDto on each read of the DevicePlugin override. It sets the inherited PROTOCOL_UUID
 * and the shared name constants, and lists one live-stream method plus a serial connection and a
 * Wi-Fi connection. No range parameters are declared, and only the audio sensor takes an ID from
 * DeviceCommandValues.
 */
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using System;
using System.Collections.Generic;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.Rsl10Sense
{
    /// <summary>
    /// Inherits from GenericSimpleDevicePluginHelper like the other helpers and adds only UUID and
    /// the DevicePlugin override.
    /// </summary>
    class Psoc6PluginHelper : GenericSimpleDevicePluginHelper
    {

        /// <summary>
        /// Fixed identity copied into Uuid on every read; it is distinct from the other helpers'
        /// Guids.
        /// </summary>
        public static readonly Guid UUID
            = new Guid("1e0d8c49-15ef-4b12-b444-f99f70136516");

        /// <summary>
        /// Each get builds a new object graph, so returned lists are never shared between callers.
        /// </summary>
        public override DevicePluginDto DevicePlugin => new DevicePluginDto()
        {
            Uuid = UUID,
            ProtocolUuid = PROTOCOL_UUID,
            DeviceName = "PSoC 6 Wi-Fi BT Pioneer Kit",
            DeviceManufacturer = "Infineon",
            PluginDeveloper = "NorleRio",
            FirmwareDownloadLinks = new List<PluginLink>()
            {
                new PluginLink {
                    // Firmware entry with Description, Link and Title set; this helper also fills
                    // DocumentationLinks below, as a separate list.
                    Description = "NorleRio documentation for building data collection and recognition firmware",
                    Link = "https://norlerio.com/documentation/firmware/infineon-psoc6/infineon-psoc6-cy8ckit-062s2-43012.html",
                    Title = "Data Collection Firmware",
                }
            },
            DocumentationLinks = new List<PluginLink>()
            {
                 new PluginLink {
                    // DocumentationLinks holds one product-page entry and is kept apart from
                    // FirmwareDownloadLinks.
                    Description = "Product and support documentation for the Infineon PSoC 6 Wi-Fi BT Pioneer Kit",
                    Link = "https://www.infineon.com/cms/en/product/evaluation-boards/cy8ckit-062s2-43012/",
                    Title = "Infineon Product Page",
                }
            },
            IsDefault = true,
            IsLittleEndian = true,
            CollectionMethods = new List<PluginCollectionMethodDto>
            {
                new PluginCollectionMethodDto
                {
                    // Single live-stream method, with StoragePath null and IsDefault true.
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
                    // Serial runs at 1000000 baud; the Wi-Fi entry after it leaves IsDefault
                    // unset, so only this entry is marked as the default.
                    DisplayName = CONNECTION_DISPLAY_NAME_SERIAL_PORT,
                    Value = (int)DeviceConnection.SerialCom,
                    IsDefault = true,
                    PluginSerialConfiguration = new PluginSerialConfigurationDto
                    {
                        Baud = 1000000,
                        Parity = 0,
                        Handshake = 0,
                        StopBits = 1
                    }
                },
                new PluginDeviceConnectionDto
                {
                    DisplayName = CONNECTION_DISPLAY_NAME_WIFI,
                    Value = (int)DeviceConnection.WiFi,
                    PluginWiFiConfiguration = new PluginWiFiConfigurationDto
                    {
                    }
                      
                }
            },
            CaptureSources = new List<PluginCaptureSourceDto>
            {
                new PluginCaptureSourceDto
                {
                    // Five rates, 400 down to 10, with default 100 as the third; this is the
                    // default source, and the sound source below is not.
                    Name = SOURCE_MOTION_NAME,
                    Part = "BMX160",
                    IsDefault = true,
                    SampleRates = new List<int>
                    {
                        400,
                        200,
                        100,
                        50,
                        10,
                    },
                    DefaultSampleRate = 100,
                    DevicePluginSensors = new List<DevicePluginSensorDto>
                    {
                        new DevicePluginSensorDto
                        {
                            // The accelerometer and the gyroscope each declare three X, Y, Z
                            // columns but leave SensorId and CanLiveStream unset and have empty
                            // Parameters lists, unlike the audio sensor below.
                            Type = SENSOR_ACCELEROMETER_NAME,
                            ColumnCount = 3,
                            ColumnSuffixNames = new List<string>
                            {
                                "X", "Y", "Z"
                            },
                            IsDefault = true,
                            Parameters = new List<PluginSensorParameterDto>
                            {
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
                             Parameters = new List<PluginSensorParameterDto>
                            {
                            }
                        }
                    },
                },
                new PluginCaptureSourceDto
                {
                    Name = SOURCE_SOUND_NAME,
                    Part = "Default",
                    IsDefault = false,
                    SampleRates = new List<int>
                    {
                        16000,
                    },
                    DefaultSampleRate = 16000,
                    DevicePluginSensors = new List<DevicePluginSensorDto>
                    {
                        new DevicePluginSensorDto
                        {
                            // One column with a single empty suffix keeps the suffix count equal
                            // to ColumnCount; the source's only rate, 16000, is also its default.
                            Type = SENSOR_AUDIO_NAME,
                            ColumnCount = 1,
                            ColumnSuffixNames = new List<string>
                            {
                                ""
                            },
                            SensorId = DeviceCommandValues.SensorAudio,
                            IsDefault = true,
                            Parameters = new List<PluginSensorParameterDto>
                            {
                            }
                        }
                    }
                }
            },
        };
    }
}
