/*
 * Describes one motion-sensing device to the capture layer by building a DevicePluginDto, and
 * inherits the shared protocol identifier and the collection, connection, source and sensor names
 * from GenericSimpleDevicePluginHelper. The DevicePlugin getter assembles the whole description in
 * one expression: identity, one firmware link, a single live-stream collection method, a serial
 * and a Wi-Fi connection option, and one capture source with accelerometer, gyroscope and trigger
 * channels.
 */
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using System;
using System.Collections.Generic;
using static DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.GenericSimpleDevicePluginHelper;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.M5StackM5StickCPlus
{
    /// <summary>
    /// DevicePlugin is the only member overridden here; PROTOCOL_UUID, SOURCE_MOTION_NAME and the
    /// SENSOR_ names used below without a prefix come from the base class through inheritance and
    /// the static using.
    /// </summary>
    class M5StickCPlusPluginHelper : GenericSimpleDevicePluginHelper
    {
        // Universally Unique Identifier: https://en.wikipedia.org/wiki/Universally_unique_identifier
        // Used to identity the specific device plugin.
        public static readonly Guid UUID = new Guid("4d048c7d-9326-4d55-9cde-4bd47780a400");

        /// <summary>
        /// Returns the M5StickCPlusPluginHelper Device Plugin
        /// </summary>
        public override DevicePluginDto DevicePlugin
        {
            // Every read allocates a new object graph, so a caller that edits the returned lists
            // or values changes only its own copy and never what the next read returns.
            get
            {
                // Uuid repeats the static UUID so the class and the description it produces carry
                // the same identifier, while ProtocolUuid ties the device to the protocol shared
                // by the base helper.
                return new DevicePluginDto
                {
                    Uuid = M5StickCPlusPluginHelper.UUID,
                    ProtocolUuid = PROTOCOL_UUID,
                    DeviceName = "M5StickC Plus",
                    DeviceManufacturer = "M5Stack",
                    PluginDeveloper = "NorleRio",
                    FirmwareDownloadLinks = new List<PluginLink>
                    {
                        new PluginLink()
                        {
                            // The list holds a single firmware entry; Title and Description are
                            // text shown beside the link, which is kept as a plain string.
                            Link="https://docs.example/data-studio/flashing-data-collection-firmware.html",
                            Title="Data Collection Firmware",
                            Description="NorleRio documentation for building data collection firmware"
                        }
                    },
                    IsDefault = true,
                    IsLittleEndian = true,
                    CollectionMethods = new List<PluginCollectionMethodDto>
                    {
                        new PluginCollectionMethodDto
                        {
                            // Live stream is the only collection method and is marked default;
                            // StoragePath is left null, so no on-device storage location is given.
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
                            // Serial is the default connection at 460800 baud, with Parity and
                            // Handshake set to 0 and StopBits to 1 as plain integers; the Wi-Fi
                            // option after it is not default and gets an empty configuration
                            // object rather than null.
                            DisplayName = GenericSimpleDevicePluginHelper.CONNECTION_DISPLAY_NAME_SERIAL_PORT,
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
                            // One capture source with Part set to the fixed text Default; its
                            // eight sample rates run from 1000 down to 10, and the default of 100
                            // is one of them.
                            Name = SOURCE_MOTION_NAME,
                            Part = "Default",
                            IsDefault = true,
                            SampleRates = new List<int>{1000, 500, 250, 200, 125, 100, 50, 10},
                            DefaultSampleRate = 100,
                            DevicePluginSensors = new List<DevicePluginSensorDto>
                            {
                                new DevicePluginSensorDto
                                {
                                    // Accelerometer and gyroscope each give three columns suffixed
                                    // X, Y and Z, and the trigger adds one column with no suffix
                                    // list, so all three sensors together give 3 + 3 + 1 = 7
                                    // columns; each Parameters list is empty but not null, so no
                                    // range choice is offered.
                                    Type = SENSOR_ACCELEROMETER_NAME,
                                    ColumnCount = 3,
                                    ColumnSuffixNames = new List<string> {"X","Y","Z"},
                                    IsDefault = true,
                                    Parameters = new List<PluginSensorParameterDto>()
                                },
                                new DevicePluginSensorDto
                                {
                                    Type = SENSOR_GYROSCOPE_NAME,
                                    ColumnCount = 3,
                                    ColumnSuffixNames = new List<string> { "X", "Y", "Z" },
                                    IsDefault = true,
                                    Parameters = new List<PluginSensorParameterDto>()
                                },
                                new DevicePluginSensorDto
                                {
                                    Type = "Trigger",
                                    ColumnCount = 1,
                                    IsDefault = true,
                                    Parameters = new List<PluginSensorParameterDto>()
                                 },
                            }
                        }
                    }
                };
            }
        }
    }
}
