/*
 * Describes one MQTT device plugin as a DTO: its identity, one download link, a single live-stream
 * collection method, a serial connection, and two capture sources (motion and sound) with their
 * sensors and parameters. The unqualified upper-case constants come from the
 * GenericMqttPluginHelper base class. Because DevicePlugin is an expression-bodied property, every
 * read builds a fresh descriptor.
 */
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.MqttDevice;
using System;

namespace DataStudio.Models.Capture.PluginHelpers.QuickFeather
{
    class QuickFeatherPluginHelper : GenericMqttPluginHelper
    {
        /// <summary>
        /// The descriptor's Uuid is read from this field, so the two always match.
        /// </summary>
        public static readonly Guid UUID = new Guid("9d870c8f-bbbc-4186-a9c0-6701c08715ed");

        /// <summary>
        /// A new object is returned on each access, so a caller that changes the returned
        /// descriptor does not affect the next read.
        /// </summary>
        public override DevicePluginDto DevicePlugin => new DevicePluginDto
        {
            Uuid = UUID,
            ProtocolUuid = PROTOCOL_UUID,
            OldPluginName = "QuickFeather MQTT-SN",
            DeviceName = "QuickFeather",
            DeviceManufacturer = "CylaNix",
            PluginDeveloper = "CylaNix",
            FirmwareDownloadLinks = new System.Collections.Generic.List<PluginLink>
            {
                new PluginLink
                {
                    Link = "https://docs.example/documentation/firmware/cylanix-quickfeather/cylanix-quickfeather.html",
                    Title = "Data Collection Firmware",
                },
            },
            IsDefault = true,
            IsLittleEndian = true,
            CollectionMethods = new System.Collections.Generic.List<PluginCollectionMethodDto>
            {
                new PluginCollectionMethodDto
                {
                    // Live streaming is the only collection method. StoragePath stays null because
                    // this method names no storage location.
                    Name = COLLECTION_METHOD_LIVE_STREAM,
                    DisplayName = COLLECTION_METHOD_LIVE_STREAM_DISPLAY,
                    StoragePath = null,
                    IsDefault = true,
                },
            },
            DeviceConnections = new System.Collections.Generic.List<PluginDeviceConnectionDto>
            {
                new PluginDeviceConnectionDto
                {
                    // A serial port is the only connection: 921600 baud, Parity 0, Handshake 0 and
                    // one stop bit. Its MaxLiveSampleRate of 16001 sits just above the sound
                    // source's 16000.
                    DisplayName = CONNECTION_DISPLAY_NAME_SERIAL_PORT,
                    Value = 1,
                    IsDefault = true,
                    PluginSerialConfiguration = new PluginSerialConfigurationDto
                    {
                        Baud = 921600,
                        Parity = 0,
                        Handshake = 0,
                        StopBits = 1,
                        MaxLiveSampleRate = 16001,
                    },
                },
            },

            //=====================================================================================================
            // Capture Sources
            //=====================================================================================================
            CaptureSources = new System.Collections.Generic.List<PluginCaptureSourceDto>
            {
                new PluginCaptureSourceDto
                {
                    // The motion source is the default source. Its seven sample rates run from
                    // highest to lowest, and the default of 105 is one of them.
                    Name = SOURCE_MOTION_NAME,
                    Part = "MC3635",
                    IsDefault = true,
                    SampleRates = new System.Collections.Generic.List<int> { 600, 400, 210, 105, 54, 28, 14 },
                    DefaultSampleRate = 105,
                    DevicePluginSensors = new System.Collections.Generic.List<DevicePluginSensorDto>
                    {
                        new DevicePluginSensorDto
                        {
                            // The three suffixes give three columns, which SensorMap names as this
                            // type followed by X, Y and Z, matching ColumnCount.
                            Type = SENSOR_ACCELEROMETER_NAME,
                            ColumnCount = 3,
                            ColumnSuffixNames = new System.Collections.Generic.List<string> { "X", "Y", "Z" },
                            IsDefault = true,
                            CanLiveStream = true,
                            SensorId = DeviceCommandProtocol.DeviceCommandValues.SensorEngValueAccel,
                            Parameters = new System.Collections.Generic.List<PluginSensorParameterDto>
                            {
                                new PluginSensorParameterDto
                                {
                                    // Range offers four choices, each sent as a single byte, with
                                    // +/- 2G as the default.
                                    Name = PARAMETER_RANGE_NAME,
                                    Values = new System.Collections.Generic.List<PluginSensorParameterValueDto>
                                    {
                                        new PluginSensorParameterValueDto
                                        {
                                            DisplayValue = "+/- 2G",
                                            Value = 0x14,
                                            NumBytes = 1,
                                            IsDefault = true,
                                        },
                                        new PluginSensorParameterValueDto
                                        {
                                            DisplayValue = "+/- 4G",
                                            Value = 0x28,
                                            NumBytes = 1,
                                            IsDefault = false,
                                        },
                                        new PluginSensorParameterValueDto
                                        {
                                            DisplayValue = "+/- 8G",
                                            Value = 0x50,
                                            NumBytes = 1,
                                            IsDefault = false,
                                        },
                                        new PluginSensorParameterValueDto
                                        {
                                            DisplayValue = "+/- 16G",
                                            Value = 0xA0,
                                            NumBytes = 1,
                                            IsDefault = false,
                                        },
                                    },
                                },
                            },
                        },
                    },
                },
                new PluginCaptureSourceDto
                {
                    Name = SOURCE_SOUND_NAME,
                    Part = "Default",
                    IsDefault = false,
                    SampleRates = new System.Collections.Generic.List<int> { 16000 },
                    DefaultSampleRate = 16000,
                    DevicePluginSensors = new System.Collections.Generic.List<DevicePluginSensorDto>
                    {
                        new DevicePluginSensorDto
                        {
                            // Audio has one empty column suffix, so SensorMap names its single
                            // column with the type alone. Its source offers only the 16000 rate.
                            Type = SENSOR_AUDIO_NAME,
                            ColumnCount = 1,
                            CanLiveStream = true,
                            ColumnSuffixNames = new System.Collections.Generic.List<string> { "" },
                            SensorId = DeviceCommandProtocol.DeviceCommandValues.SensorAudio,
                            IsDefault = true,
                            Parameters = new System.Collections.Generic.List<PluginSensorParameterDto>
                            {
                                new PluginSensorParameterDto
                                {
                                    // Bits per sample has one choice, 16, sent as a single byte,
                                    // so that choice is also the default.
                                    Name = PARAMETER_BITS_PER_SAMPLE,
                                    Values = new System.Collections.Generic.List<PluginSensorParameterValueDto>
                                    {
                                        new PluginSensorParameterValueDto
                                        {
                                            Value = 16,
                                            NumBytes = 1,
                                            DisplayValue = "16",
                                            IsDefault = true,
                                        },
                                    },
                                },
                                new PluginSensorParameterDto
                                {
                                    Name = PARAMETER_CHANNELS,
                                    Values = new System.Collections.Generic.List<PluginSensorParameterValueDto>
                                    {
                                        new PluginSensorParameterValueDto
                                        {
                                            // Channels has a single value of 1, shown as "One",
                                            // and because it is the only entry it is also the
                                            // default.
                                            Value = 1,
                                            NumBytes = 8,
                                            DisplayValue = "One",
                                            IsDefault = true,
                                        },
                                    },
                                },
                            },
                        },
                    },
                },
            },
        };
    }
}
