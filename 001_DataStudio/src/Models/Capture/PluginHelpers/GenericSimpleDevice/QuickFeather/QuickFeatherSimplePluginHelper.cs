/*
 * Describes one board for the simple-stream protocol. The description gives its identity, live
 * streaming, serial and Wi-Fi connections, and accelerometer and audio sources. It has no
 * Bluetooth LE connection. So when the inherited parameterless constructor runs the scan setup, it
 * finds no Bluetooth configuration and leaves DeviceWatcher unset. The description is rebuilt each
 * time DevicePlugin is read.
 */
using System;
using System.Collections.Generic;

using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.QuickFeather
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly, unlike the public
    /// Nano33BleSensePluginHelper. It adds no constructor and overrides only DevicePlugin.
    /// </summary>
    class QuickFeatherSimplePluginHelper : GenericSimpleDevicePluginHelper
    {
        /// <summary>
        /// Plugin id written to Uuid, next to the shared PROTOCOL_UUID.
        /// </summary>
        public static readonly Guid UUID = new Guid("87de53ab-17dd-4395-873a-7904496e9546");
        /// <summary>
        /// Returns a freshly built DTO on each read, including the read made during base
        /// construction, so edits to a returned object do not carry over.
        /// </summary>
        public override DevicePluginDto DevicePlugin
        {
            get
            {
                return new DevicePluginDto()
                {
                    Uuid = UUID,
                    ProtocolUuid = GenericSimpleDevicePluginHelper.PROTOCOL_UUID,
                    OldPluginName = "QuickFeather Simple Stream",
                    DeviceName = "QuickFeather",
                    DeviceManufacturer = "CylaNix",
                    PluginDeveloper = "CylaNix",
                    FirmwareDownloadLinks = new List<PluginLink>()
                    {
                        new PluginLink()
                        {
                            Link = "https://docs.example/documentation/firmware/cylanix-quickfeather/cylanix-quickfeather.html",
                            Title = "Data Collection Firmware",
                        },
                    },
                    IsDefault = true,
                    IsLittleEndian = true,
                    CollectionMethods = new List<PluginCollectionMethodDto>()
                    {
                        new PluginCollectionMethodDto()
                        {
                            // Live streaming is the only collection method and the default one.
                            Name = COLLECTION_METHOD_LIVE_STREAM,
                            DisplayName = COLLECTION_METHOD_LIVE_STREAM_DISPLAY,
                            StoragePath = default,
                            IsDefault = true,
                        }
                    },
                    DeviceConnections = new List<PluginDeviceConnectionDto>()
                    {
                        new PluginDeviceConnectionDto()
                        {
                            // Serial runs at 460800 baud, half the 921600 of the other two
                            // helpers. Both connections are default and store the
                            // CommunicationMode numbers 1 and 2.
                            DisplayName = CONNECTION_DISPLAY_NAME_SERIAL_PORT,
                            Value = (long)CommunicationMode.COMM_SERIAL,
                            IsDefault = true,
                            PluginSerialConfiguration = new PluginSerialConfigurationDto()
                            {
                                Baud = 460800,
                                Parity = 0,
                                Handshake = 0,
                                StopBits = 1
                            }
                        },
                        new PluginDeviceConnectionDto()
                        {
                            DisplayName = CONNECTION_DISPLAY_NAME_WIFI,
                            Value = (long)CommunicationMode.COMM_WIFI,
                            IsDefault = true,
                            PluginWiFiConfiguration = new PluginWiFiConfigurationDto()
                        }
                    },
                    CaptureSources = new List<PluginCaptureSourceDto>()
                    {
                        new PluginCaptureSourceDto()
                        {
                            // Motion source with only an accelerometer, so three columns in all.
                            // The default rate of 100 is taken from listed rates running from 333
                            // down to 50.
                            Name = SOURCE_MOTION_NAME,
                            Part = "MC3635",
                            IsDefault = true,
                            SampleRates = new List<int>() {333,250,200,100,50 },
                            DefaultSampleRate = 100,
                            DevicePluginSensors = new List<DevicePluginSensorDto>()
                            {
                                new DevicePluginSensorDto()
                                {
                                    // SensorId ties this sensor to a DeviceCommandValues entry,
                                    // and CanLiveStream marks it for streaming. ColumnSuffixNames
                                    // has three entries to match ColumnCount 3.
                                    Type = SENSOR_ACCELEROMETER_NAME,
                                    ColumnCount = 3,
                                    ColumnSuffixNames = new List<string>() {"X","Y","Z" },
                                    IsDefault = true,
                                    CanLiveStream = true,
                                    SensorId = DeviceCommandValues.SensorEngValueAccel,
                                    Parameters = new List<PluginSensorParameterDto>() { }
                                }
                            },
                        },
                        new PluginCaptureSourceDto()
                        {
                            Name = SOURCE_SOUND_NAME,
                            Part = "Default",
                            IsDefault = false,
                            SampleRates = new List<int>() { 16000 },
                            DefaultSampleRate = 16000,
                            DevicePluginSensors = new List<DevicePluginSensorDto>()
                            {
                                new DevicePluginSensorDto()
                                {
                                    // The audio sensor lists one suffix entry for its one column.
                                    // Its source is not default and has the single rate 16000.
                                    Type = SENSOR_AUDIO_NAME,
                                    ColumnCount = 1,
                                    CanLiveStream = true,
                                    ColumnSuffixNames = new List<string>() {""},
                                    SensorId = DeviceCommandValues.SensorAudio,
                                    IsDefault = true,
                                    Parameters = new List<PluginSensorParameterDto>() { }
                                },
                            },
                        },
                    }
                };
            }
        }
    }
}
