/*
 * Builds a fixed plugin descriptor for a development board through a read-only property that
 * returns a new DevicePluginDto on each read. It offers live streaming only and three connections,
 * with serial as default. There are two capture sources: motion, with an accelerometer and a
 * gyroscope, and sound, with a single audio column at one fixed rate. Constant names come from the
 * base helper. The sensors here carry no range parameters and set no SensorId or CanLiveStream.
 */
using System;
using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.SiliconLabsXg24DevKit
{
    /// <summary>
    /// Holds no instance state. All content comes from the DevicePlugin override, and the static
    /// identity below is the only other member.
    /// </summary>
    public class Xg24DevKitPluginHelper : GenericSimpleDevicePluginHelper
    {
        /// <summary>
        /// Plugin identity placed into the descriptor's Uuid. It is static so it is reachable
        /// without creating the helper.
        /// </summary>
        public static readonly Guid UUID = new Guid("fe3023be-b7c1-4918-9dc0-829ccc6b71f8");
        /// <summary>
        /// The expression-bodied getter allocates a new descriptor on every read, so the DTO graph
        /// is never shared between callers and edits to a returned copy do not persist.
        /// </summary>
        public override DevicePluginDto DevicePlugin
        {
            // No DocumentationLinks are set, which leaves that property at the DTO's default.
            // IsLittleEndian declares the byte order of the device data.
            get => new DevicePluginDto
            {
                Uuid = UUID,
                ProtocolUuid = PROTOCOL_UUID,
                DeviceName = "xG24 Dev Kit",
                DeviceManufacturer = "Silicon Labs",
                PluginDeveloper = "Silicon Labs",
                FirmwareDownloadLinks = new List<PluginLink>
                {
                    new PluginLink
                    {
                        Link = "https://docs.vendor.example/documentation/firmware/silicon-labs-xg24/silicon-labs-xg24.html",
                        Title = "Data Collection Firmware",
                        Description = "Northwind Analytics documentation for building data collection and recognition firmware"
                    },
                },
                IsDefault = true,
                IsLittleEndian = true,
                CollectionMethods = new List<PluginCollectionMethodDto>
                {
                    new PluginCollectionMethodDto
                    {
                        // The only collection method, and therefore the default. StoragePath stays
                        // null.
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
                        // Bluetooth LE is listed first but is not the default; the serial entry
                        // after it carries IsDefault, at 921600 baud, parity and handshake 0, and
                        // one stop bit. The three BLE GUIDs share one base and differ only in
                        // their first group.
                        DisplayName = CONNECTION_DISPLAY_NAME_BLE,
                        Value = (int)DeviceConnection.BluetoothLE,
                        PluginBluetoothConfiguration = new PluginBluetoothConfigurationDto
                        {
                            UuidService = new Guid("16480000-0525-4ad5-b4fb-6dd83f49546b"),
                            UuidDeviceConfiguration = new Guid("16480002-0525-4ad5-b4fb-6dd83f49546b"),
                            UuidSensorDataOut = new Guid("16480001-0525-4ad5-b4fb-6dd83f49546b")

                        }
                    },
                    new PluginDeviceConnectionDto
                    {
                        DisplayName = CONNECTION_DISPLAY_NAME_SERIAL_PORT,
                        Value = (int)DeviceConnection.SerialCom,
                        IsDefault = true,
                        PluginSerialConfiguration = new PluginSerialConfigurationDto
                        {
                            Baud = 921600,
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
                    },
                },
                CaptureSources = new List<PluginCaptureSourceDto>
                {
                    new PluginCaptureSourceDto
                    {
                        // Ten sample rates in descending order from 562 to 4, with 102 as the
                        // default. Keep DefaultSampleRate equal to one of these exact values when
                        // editing the list.
                        Name = SOURCE_MOTION_NAME,
                        Part = "Default",
                        IsDefault = true,
                        SampleRates = new List<int> { 562, 281, 187, 140, 102, 70, 48, 35, 17, 4 },
                        DefaultSampleRate = 102,
                        DevicePluginSensors = new List<DevicePluginSensorDto>
                        {
                            new DevicePluginSensorDto
                            {
                                // The accelerometer and the gyroscope each contribute three X, Y,
                                // Z columns, with ColumnCount matching the suffix count.
                                // Parameters is an empty list rather than null, so no range is
                                // offered.
                                Type = SENSOR_ACCELEROMETER_NAME,
                                ColumnSuffixNames = new List<string> {"X", "Y", "Z"},
                                ColumnCount = 3,
                                IsDefault = true,
                                Parameters = new List<PluginSensorParameterDto>()
                            },
                            new DevicePluginSensorDto
                            {
                                Type = SENSOR_GYROSCOPE_NAME,
                                ColumnSuffixNames = new List<string> {"X", "Y", "Z"},
                                ColumnCount = 3,
                                IsDefault = true,
                                Parameters = new List<PluginSensorParameterDto>()
                            }
                        }
                    },
                    new PluginCaptureSourceDto
                    {
                        Name = SOURCE_SOUND_NAME,
                        Part = "Default",
                        IsDefault = true,
                        SampleRates = new List<int> { 16000 },
                        DefaultSampleRate = 16000,
                        DevicePluginSensors = new List<DevicePluginSensorDto>
                        {
                            new DevicePluginSensorDto
                            {
                                // Audio uses one column and sets no ColumnSuffixNames, unlike the
                                // motion sensors. The sound source offers 16000 as its only rate,
                                // which is also its default.
                                Type = SENSOR_AUDIO_NAME,
                                ColumnCount = 1,
                                IsDefault = true,
                                Parameters = new List<PluginSensorParameterDto>()
                            }
                        }
                    }
                }
            };
        }

    }
}
