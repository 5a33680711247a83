/*
 * Describes the same motion device for the QuickAiPluginHelper base, as a DevicePluginDto rebuilt
 * on every read of DevicePlugin. Compared with ChilkatMqttPluginHelper it sets no device
 * connections, byte order, sensor ids, column suffixes or sensor combinations, and lists only
 * three sample rates. Each sensor offers a single fixed range, so there is no range to switch.
 */
using System;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;

using System.Collections.Generic;

using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using Newtonsoft.Json;
using DataStudio.Support;
using static DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol.DeviceCommandValues;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice;
using DataStudio.Models.Capture.PluginHelpers.QuickAI;

namespace DataStudio.Models.Capture.PluginHelpers.Chilkat
{
    public class ChilkatPluginHelper : QuickAiPluginHelper
    {
        /// <summary>
        /// Plugin id stored in the DTO's Uuid; it differs from ChilkatMqttPluginHelper.UUID, so the
        /// two descriptions of this device are told apart.
        /// </summary>
        public static readonly Guid UUID = new Guid("885c73cc-f474-4176-9fa6-ed9739ec491d");
        /// <summary>
        /// Protocol id for this helper; it is not the PROTOCOL_UUID that ChilkatMqttPluginHelper
        /// inherits from GenericMqttPluginHelper.
        /// </summary>
        public static readonly Guid PROTOCOL_UUID = new Guid("91821a6e-32a0-4433-add8-eb623276b0d0");

        /// <summary>
        /// A new DTO per read, so changes to a returned object do not persist. IsLittleEndian is
        /// left unset here, unlike the MQTT description.
        /// </summary>
        public override DevicePluginDto DevicePlugin => new DevicePluginDto
        {
            Uuid = UUID,
            ProtocolUuid = PROTOCOL_UUID,
            OldPluginName = "Chilkat",
            DeviceName = "Chilkat",
            DeviceManufacturer = "CylaNix",
            PluginDeveloper = "CylaNix",
            FirmwareDownloadLinks = new List<PluginLink>
            {
                new PluginLink
                {
                    Link =
                        "https://firmware.example/products/sensor-hdk/",
                    Title = "Data Collection Firmware"
                }
            },
            IsDefault = true, 
            CollectionMethods = new List<PluginCollectionMethodDto> 
            { 
                new PluginCollectionMethodDto 
                { 
                    Name = COLLECTION_METHOD_LIVE_STREAM, 
                    DisplayName = COLLECTION_METHOD_LIVE_STREAM_DISPLAY, 
                    StoragePath = null, IsDefault = true
                } 
            }, 
            CaptureSources = new List<PluginCaptureSourceDto> 
            { 
                new PluginCaptureSourceDto 
                { 
                    // The highest rate, 100, is also the default; the MQTT description of the same
                    // source goes up to 400.
                    Name = SOURCE_MOTION_NAME, 
                    Part = "Default", 
                    IsDefault = true, 
                    SampleRates = new List<int>{100, 50, 25}, 
                    DefaultSampleRate = 100, 
                    DevicePluginSensors = new List<DevicePluginSensorDto>
                        {
                            new DevicePluginSensorDto
                            {
                                Type = SENSOR_ACCELEROMETER_NAME, 
                                ColumnCount = 3, 
                                IsDefault = true,
                                Parameters = new List<PluginSensorParameterDto>
                                {
                                    new PluginSensorParameterDto
                                    {
                                        Name = PARAMETER_RANGE_NAME,
                                        Values = new List<PluginSensorParameterValueDto>
                                        {
                                            new PluginSensorParameterValueDto
                                            {
                                                // The one accelerometer range encodes +/- 2G as 2,
                                                // whereas ChilkatMqttPluginHelper encodes the same
                                                // range as 20, so code mapping between the two
                                                // descriptions cannot assume a shared encoding.
                                                DisplayValue = "+/- 2G", 
                                                Value = 2,
                                                NumBytes = 1,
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
                                IsDefault = false,
                                Parameters = new List<PluginSensorParameterDto>
                                {
                                    new PluginSensorParameterDto
                                    {
                                        Name = PARAMETER_RANGE_NAME,
                                        Values = new List<PluginSensorParameterValueDto>
                                        {
                                            new PluginSensorParameterValueDto
                                            {
                                                // Single gyroscope range; its Value 0 matches the
                                                // +/- 2000 DPS entry in ChilkatMqttPluginHelper.
                                                DisplayValue = "+/- 2000 DPS", 
                                                Value = 0,
                                                NumBytes = 1,
                                                IsDefault = true
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
        };
    }
}
