/*
 * Builds a fixed board description whose DevicePlugin override returns a new DevicePluginDto on
 * each read, filled from literals, this class's UUID, the inherited PROTOCOL_UUID and shared name
 * constants. Both sensors use IDs from DeviceCommandValues and declare no parameters.
 */
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using System.Collections.Generic;
using System;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.SparkFunCylaNixThingPlus
{
    /// <summary>
    /// Describes the SparkFun CylaNix Thing Plus board: one live-stream method, one serial
    /// connection, a motion source with an accelerometer and a sound source with one audio channel.
    /// </summary>
    class SparkFunCylaNixThingPlusDevicePluginHelper : GenericSimpleDevicePluginHelper
    {

        /// <summary>
        /// Fixed identity copied into Uuid on every read; it differs from the other helpers' Guids.
        /// </summary>
        public static readonly Guid UUID
            = new Guid("7b526079-d67c-45ef-be29-cfdf17c2872b");

        /// <summary>
        /// Re-evaluated on each access, so callers never share the returned lists.
        /// </summary>
        public override DevicePluginDto DevicePlugin => new DevicePluginDto()
        {
            Uuid = UUID,
            ProtocolUuid = PROTOCOL_UUID,
            DeviceName = "SparkFun CylaNix Thing Plus EOS S3",
            DeviceManufacturer = "SparkFun",
            PluginDeveloper = "CylaNix",
            FirmwareDownloadLinks = new List<PluginLink>()
            {                 
                new PluginLink {
                    // This firmware entry sets only Link and Title, leaving Description at its
                    // default.
                    Link = "https://norlerio.com/documentation/firmware/sparkfun-thing-plus-cylanix-eos-s3/sparkfun-thing-plus-cylanix-eos-s3.html",
                    Title = "Data Collection Firmware",
                }
            },
            IsDefault = true,
            IsLittleEndian = true,
            CollectionMethods = new List<PluginCollectionMethodDto>
            {
                new PluginCollectionMethodDto
                {
                    // Single live-stream method, marked as the default, with a null StoragePath.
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
                    // The only connection listed is serial at 921600 baud; unlike the other
                    // helpers shown, there is no Wi-Fi entry.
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
                }
            },
            CaptureSources = new List<PluginCaptureSourceDto>
            {
                new PluginCaptureSourceDto
                {
                    // Five rates, 333, 250, 200, 100, 50, with default 100 as the fourth; this is
                    // the default source, while the sound source below sets IsDefault false.
                    Name = SOURCE_MOTION_NAME,
                    Part = "ST_LIS2DH12TR",
                    IsDefault = true,
                    SampleRates = new List<int>
                    {
                        333,
                        250,
                        200,
                        100,
                        50,
                    },
                    DefaultSampleRate = 100,
                    DevicePluginSensors = new List<DevicePluginSensorDto>
                    {
                        new DevicePluginSensorDto
                        {
                            // Three X, Y, Z columns and live streaming enabled, but an empty
                            // Parameters list, so no range choices are offered.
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
                            },
                        }
                    },
                },
                new PluginCaptureSourceDto
                {
                    Name = SOURCE_SOUND_NAME,
                    Part = "VM3011",
                    IsDefault = false,
                    SampleRates = new List<int>
                    {
                        16000
                    },
                    DefaultSampleRate = 16000,
                    DevicePluginSensors = new List<DevicePluginSensorDto>
                    {
                        new DevicePluginSensorDto
                        {
                            // One column with a single empty suffix matches ColumnCount 1; unlike
                            // the other board's audio sensor, this one also sets CanLiveStream to
                            // true.
                            Type = SENSOR_AUDIO_NAME,
                            ColumnCount = 1,
                            ColumnSuffixNames = new List<string>
                            {
                                ""
                            },
                            IsDefault = true,
                            CanLiveStream = true,
                            SensorId = DeviceCommandValues.SensorAudio,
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
