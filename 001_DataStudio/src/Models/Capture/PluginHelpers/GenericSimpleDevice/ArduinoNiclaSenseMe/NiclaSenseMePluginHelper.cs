/*
 * Builds a fixed plugin descriptor for one board, returned by a read-only property as a new
 * DevicePluginDto. The descriptor holds identity, firmware and documentation links, a live-stream
 * collection method, three connection options and one motion capture source with an accelerometer
 * and a gyroscope. Shared values come from the base helper: the protocol id, collection method
 * names, connection display names and sensor names. That leaves this class only the
 * device-specific numbers and strings. Nothing is cached, so every read of the property builds the
 * whole object graph again.
 */
using System;
using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.ArduinoNiclaSenseMe
{
    /// <summary>
    /// Holds no instance state. The whole device description lives in the DevicePlugin override,
    /// and the only other member is the static identity below.
    /// </summary>
    public class NiclaSenseMePluginHelper : GenericSimpleDevicePluginHelper
    {
        /// <summary>
        /// Fixed identity of this plugin, copied into the descriptor's Uuid. Being static readonly,
        /// it can be read without creating the helper, and changing it changes the identity every
        /// descriptor from this class reports.
        /// </summary>
        public static readonly Guid UUID = new Guid("667bdda1-c2e5-4a25-9c6b-6c44b93a049f");

        /// <summary>
        /// Override of the base helper's descriptor property. The expression-bodied getter
        /// allocates a fresh descriptor on each access, so a caller that edits the returned lists
        /// or flags affects only its own copy.
        /// </summary>
        public override DevicePluginDto DevicePlugin
        {
            // The top-level IsDefault marks the plugin itself as a default choice. The nested
            // IsDefault flags mark defaults within each list: the single collection method, the
            // serial connection, the motion source and both sensors.
            get => new DevicePluginDto
            {
                Uuid = UUID,
                ProtocolUuid = PROTOCOL_UUID,
                DeviceName = "Nicla Sense ME",
                DeviceManufacturer = "Arduino",
                PluginDeveloper = "Northwind Analytics",
                FirmwareDownloadLinks = new List<PluginLink>
                {
                    new PluginLink
                    {
                        // Each link is stored as a plain string with a title and description, and
                        // nothing here checks or resolves it.
                        Link = "https://docs.vendor.example/documentation/firmware/arduino-nicla-sense-me/arduino-nicla-sense-me.html",
                        Title = "Data Collection Firmware",
                        Description = "Northwind Analytics documentation for building data collection and recognition firmware"
                    },
                },
                DocumentationLinks = new List<PluginLink>
                {
                    new PluginLink
                    {
                        // Documentation links form a separate list from the firmware links, so
                        // either can gain or lose entries without touching the other.
                        Link = "https://docs.arduino.cc/hardware/nicla-sense-me",
                        Title = "Arduino Product Page",
                        Description = "Product and support documentation for the Arduino Nicla Sense ME"
                    }
                },
                IsDefault = true,
                IsLittleEndian = true,
                CollectionMethods = new List<PluginCollectionMethodDto>
                {
                    new PluginCollectionMethodDto
                    {
                        // Live streaming is the only collection method, so it is also the default.
                        // StoragePath is left null for it.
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
                        // Serial is the default of the three connections, at 460800 baud, parity
                        // and handshake 0, and one stop bit, and a serial link to the board uses
                        // these settings. The Wi-Fi entry carries an empty configuration object.
                        // The BLE entry gives service, configuration and data-out GUIDs that share
                        // one base and differ only in the first group.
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
                        PluginWiFiConfiguration = new PluginWiFiConfigurationDto
                        {
                        }
                    },
                    new PluginDeviceConnectionDto
                    {
                        DisplayName = CONNECTION_DISPLAY_NAME_BLE,
                        Value = (int)DeviceConnection.BluetoothLE,
                        PluginBluetoothConfiguration = new PluginBluetoothConfigurationDto
                        {
                            UuidService = new Guid("16480000-0525-4ad5-b4fb-6dd83f49546b"),
                            UuidDeviceConfiguration = new Guid("16480001-0525-4ad5-b4fb-6dd83f49546b"),
                            UuidSensorDataOut = new Guid("16480002-0525-4ad5-b4fb-6dd83f49546b")
                        }
                    }
                },
                CaptureSources = new List<PluginCaptureSourceDto>
                {
                    new PluginCaptureSourceDto
                    {
                        // SampleRates runs from highest to lowest (400, 200, 100, 50), and
                        // DefaultSampleRate 200 is one of its entries. Keep the default inside the
                        // list when editing the rates.
                        Name = SOURCE_MOTION_NAME,
                        Part = "Default",
                        IsDefault = true,
                        SampleRates = new List<int> { 400, 200, 100, 50},
                        DefaultSampleRate = 200,
                        DevicePluginSensors = new List<DevicePluginSensorDto>
                        {
                            new DevicePluginSensorDto
                            {
                                // ColumnCount 3 matches the three suffix names X, Y, Z, so each
                                // sensor contributes three columns and the source six. Parameters
                                // is an empty list rather than null. CanLiveStream and SensorId
                                // are left at the DTO's defaults.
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
                    }
                }
            };
        }

    }
}
