/*
 * Describes one Bluetooth LE capture device plugin and finds matching devices. The DevicePlugin
 * getter builds a new descriptor on every read, listing the collection methods, capture sources,
 * sample rates, sensors and the values each sensor parameter can take. The constructor creates a
 * watcher for unpaired BLE association endpoints and attaches two handlers. Each added endpoint is
 * opened by id, and its lowercased name must exactly match an entry in a fixed list before a
 * ChilkatDevice or QuickAiDevice model is registered with CaptureDataSupport. When the watcher
 * finishes its enumeration pass, the shared model's scan is stopped. Nothing here starts the
 * watcher, and a failure while creating it is logged instead of thrown.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using DataStudio.Support;
using DataStudio.Models.Capture.PluginHelpers.Chilkat;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using System.Windows.Threading;
using System.Windows.Controls;

namespace DataStudio.Models.Capture.PluginHelpers.QuickAI
{
    /// <summary>
    /// Plugin helper that provides the descriptor consumed through CapturePluginHelper, plus the
    /// BLE watcher used to find devices.
    /// </summary>
    public class QuickAiPluginHelper : CapturePluginHelper
    {
        /// <summary>
        /// Fixed identifiers copied into every descriptor that DevicePlugin returns, so each call
        /// reports the same Uuid and ProtocolUuid.
        /// </summary>
        public static readonly Guid UUID = System.Guid.Parse("b9463999-4a28-4eb0-a057-24ca5ec31c48");
        public static readonly Guid PROTOCOL_UUID = System.Guid.Parse("50460e2c-d673-464a-8a02-6b307e14a1a6");

        /// <summary>
        /// Every BLE name the watcher accepts, in lowercase, because it is compared with a
        /// ToLower() result using List.Contains, which is exact and case-sensitive. A name such as
        /// "QuickAI-01" lowercases to "quickai-01" and does not match.
        /// </summary>
        List<string> quickAiFullBleNameList = new List<string> { "quickai", "chilkat", "chillkat", "bluekat", "blukat" };
        /// <summary>
        /// The same entries as the full list minus "quickai"; any accepted name found here gets a
        /// ChilkatDevice model, and "quickai" gets a QuickAiDevice model.
        /// </summary>
        List<string> chilkatVariantList = new List<string> { "chilkat", "chillkat", "bluekat", "blukat" };
        /// <summary>
        /// Set only by the constructor; if CreateWatcher throws, the property stays unassigned.
        /// </summary>
        public override DeviceWatcher DeviceWatcher { get; set; }
        /// <summary>
        /// No backing field: each read allocates a whole new DTO graph, so two reads return
        /// separate objects, and changing one does not change the next read.
        /// </summary>
        public override DevicePluginDto DevicePlugin
        {
            get
            {

                // Plugin-level flags; IsDefault = true marks this plugin as a default choice among
                // plugins.
                return new DevicePluginDto
                {
                    Uuid = UUID,
                    ProtocolUuid = PROTOCOL_UUID,
                    OldPluginName = "QuickAI",
                    DeviceName = "QuickAI",
                    DeviceManufacturer = "CylaNix",
                    PluginDeveloper = "CylaNix",
                    FirmwareDownloadLinks = new List<PluginLink>
                        {
                            new PluginLink
                            {
                                Link = "https://firmware-docs.example/documentation/firmware/quickai/quickai.html",
                                Title = "Data Collection Firmware"
                            },
                        },
                    IsDefault = true,
                    CollectionMethods = new List<PluginCollectionMethodDto>
                        {
                            new PluginCollectionMethodDto
                            {
                                // Two collection methods, with live streaming as the default and
                                // SD card storage as the alternative; neither sets a StoragePath.
                                Name = COLLECTION_METHOD_LIVE_STREAM,
                                DisplayName = COLLECTION_METHOD_LIVE_STREAM_DISPLAY,
                                StoragePath = null,
                                IsDefault = true,
                            },
                            new PluginCollectionMethodDto
                            {
                                Name = COLLECTION_METHOD_SD_CARD,
                                DisplayName = COLLECTION_METHOD_SD_CARD_DISPLAY,
                                StoragePath = null,
                                IsDefault = false,
                            },
                        },
                    CaptureSources = new List<PluginCaptureSourceDto>
                        {
                            new PluginCaptureSourceDto
                            {
                                // Motion source, listed in descending rate order; its
                                // DefaultSampleRate of 104 is one of the listed rates.
                                Name = SOURCE_MOTION_NAME,
                                Part = "Default",
                                IsDefault = true,
                                SampleRates = new List<int> { 1660, 833, 416, 208, 104, 52, 26},
                                DefaultSampleRate = 104,
                                DevicePluginSensors = new List<DevicePluginSensorDto> {
                                        new DevicePluginSensorDto
                                        {
                                            // Three-axis sensors use ColumnCount = 3, while every
                                            // other sensor in this descriptor uses 1.
                                            Type = SENSOR_ACCELEROMETER_NAME,
                                            ColumnCount = 3,
                                            IsDefault = true,
                                            Parameters = new List<PluginSensorParameterDto>
                                            {
                                                new PluginSensorParameterDto
                                                {
                                                    // Only one range value is offered, so the default is
                                                    // also the sole choice; it differs from the
                                                    // gyroscope, whose value is 0.
                                                    Name = PARAMETER_RANGE_NAME,
                                                    Values = new List<PluginSensorParameterValueDto>
                                                    {
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/- 2G", NumBytes = 1, Value = 2, IsDefault = true },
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
                                                    // Gyroscope is listed but not enabled by default,
                                                    // and it also has exactly one range value.
                                                    Name = PARAMETER_RANGE_NAME,
                                                    Values = new List<PluginSensorParameterValueDto>
                                                    {
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/- 2000 DPS", NumBytes = 1, Value = 0, IsDefault = true },
                                                    }
                                                }
                                            }
                                        }
                                },
                            },
                            new PluginCaptureSourceDto
                            {
                                Name = SOURCE_SOUND_NAME,
                                Part = "Default",
                                IsDefault = true,
                                SampleRates = new List<int> { 16000},
                                DevicePluginSensors = new List<DevicePluginSensorDto> {
                                        new DevicePluginSensorDto
                                        {
                                            // Sound has a single 16000 rate and no
                                            // DefaultSampleRate, and like the motion source it is
                                            // marked IsDefault. Its sensor takes no parameters.
                                            Type = SENSOR_AUDIO_NAME,
                                            ColumnCount = 1,
                                            IsDefault = true,
                                            Parameters = new List<PluginSensorParameterDto>
                                            {
                                            }
                                        },
                                },
                            },
                            new PluginCaptureSourceDto
                            {
                                Name = SOURCE_LTC1859_MAYHEW_NAME,
                                Part = "Default",
                                MaxThroughput = 100000,
                                IsDefault = false,
                                SampleRates = new List<int> { 100000, 16000, 8000, 4000, 2000, 1000},
                                DefaultSampleRate = 16000,
                                DevicePluginSensors = new List<DevicePluginSensorDto> {
                                        
                                        new DevicePluginSensorDto
                                        {
                                            // Four single-column channels follow, each with one
                                            // configuration parameter that has four choices.
                                            // Channel 1 is the only one enabled by default.
                                            Type = SENSOR_CHANNEL_1,
                                            ColumnCount = 1,
                                            IsDefault = true,
                                            Parameters = new List<PluginSensorParameterDto>
                                            {
                                                new PluginSensorParameterDto
                                                {
                                                    // Each choice pairs a display label with a one-byte
                                                    // code. In each channel the "+/-5V Single-Ended"
                                                    // entry is the default, and the codes are kept
                                                    // exactly as listed per channel.
                                                    Name = PARAMETER_CONFIGURATION_NAME,
                                                    Values = new List<PluginSensorParameterValueDto>
                                                    {
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-5V Single-Ended", IsDefault=true, NumBytes = 1, Value = 0x80 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-10V Single-Ended", NumBytes = 1, Value = 0x84 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-5V Differential", NumBytes = 1, Value = 0x00 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-10V Differential", NumBytes = 1, Value = 0x04 },
                                                    }
                                                }
                                            }
                                        },
                                        new DevicePluginSensorDto
                                        {
                                            Type = SENSOR_CHANNEL_2,
                                            ColumnCount = 1,
                                            IsDefault = false,
                                            Parameters = new List<PluginSensorParameterDto>
                                            {
                                                new PluginSensorParameterDto
                                                {
                                                    // Same four labels as channel 1 but with this
                                                    // channel's own code values.
                                                    Name = PARAMETER_CONFIGURATION_NAME,
                                                    Values = new List<PluginSensorParameterValueDto>
                                                    {
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-5V Single-Ended", IsDefault=true, NumBytes = 1, Value = 0x90 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-10V Single-Ended", NumBytes = 1, Value = 0x94 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-5V Differential", NumBytes = 1, Value = 0x10 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-10V Differential", NumBytes = 1, Value = 0x14 },
                                                    }
                                                }
                                            }
                                        },
                                        new DevicePluginSensorDto
                                        {
                                            Type = SENSOR_CHANNEL_3,
                                            ColumnCount = 1,
                                            IsDefault = false,
                                            Parameters = new List<PluginSensorParameterDto>
                                            {
                                                new PluginSensorParameterDto
                                                {
                                                    // Same four labels again, with channel 3 codes.
                                                    Name = PARAMETER_CONFIGURATION_NAME,
                                                    Values = new List<PluginSensorParameterValueDto>
                                                    {
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-5V Single-Ended", IsDefault=true, NumBytes = 1, Value = 0xA0 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-10V Single-Ended", NumBytes = 1, Value = 0xA4 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-5V Differential", NumBytes = 1, Value = 0x20 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-10V Differential", NumBytes = 1, Value = 0x24 },
                                                    }
                                                }
                                            }
                                        },
                                        new DevicePluginSensorDto
                                        {
                                            Type = SENSOR_CHANNEL_4,
                                            ColumnCount = 1,
                                            IsDefault = false,
                                            Parameters = new List<PluginSensorParameterDto>
                                            {
                                                new PluginSensorParameterDto
                                                {
                                                    // Same four labels again, with channel 4 codes.
                                                    Name = PARAMETER_CONFIGURATION_NAME,
                                                    Values = new List<PluginSensorParameterValueDto>
                                                    {
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-5V Single-Ended", IsDefault=true, NumBytes = 1, Value = 0xB0 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-10V Single-Ended", NumBytes = 1, Value = 0xB4 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-5V Differential", NumBytes = 1, Value = 0x30 },
                                                        new PluginSensorParameterValueDto { DisplayValue = "+/-10V Differential", NumBytes = 1, Value = 0x34 },
                                                    }
                                                }
                                            }
                                        }
                                },
                            },
                            new PluginCaptureSourceDto
                            {
                                Name = SOURCE_AD7476_NAME,
                                Part = "Default",
                                MaxThroughput = 1000000,
                                IsDefault = false,
                                SampleRates = new List<int> { 1000000 },
                                DefaultSampleRate = 1000000,
                                DevicePluginSensors = new List<DevicePluginSensorDto> {

                                        new DevicePluginSensorDto
                                        {
                                            // This source offers one rate, 1000000, which equals
                                            // its MaxThroughput. In the same way, the top rate of
                                            // the previous source, 100000, equals that source's
                                            // MaxThroughput. This source has a single channel with
                                            // no parameters.
                                            Type = SENSOR_CHANNEL_1,
                                            ColumnCount = 1,
                                            IsDefault = true,
                                            Parameters = new List<PluginSensorParameterDto>
                                            {
                                            }
                                        },
                                },
                            },
                        },
                };
            }
        }
        /// <summary>
        /// All watcher setup sits inside try, so a machine without the WinRT Bluetooth APIs still
        /// gets a usable helper object, with an error logged and no watcher.
        /// </summary>
        public QuickAiPluginHelper()
        {
            try
            {
                // The selector limits results to BLE devices that are not paired.
                // BleRequestedProperties comes from the base class and sets which extra properties
                // each DeviceInformation carries.
                DeviceWatcher = DeviceInformation.CreateWatcher(BluetoothLEDevice.GetDeviceSelectorFromPairingState(false), BleRequestedProperties, DeviceInformationKind.AssociationEndpoint);

                // Async handler: it runs for each endpoint the watcher reports and awaits the
                // device lookup before filtering by name.
                DeviceWatcher.Added += async (watcher, deviceInfo) =>
                {
                    // FromIdAsync can yield null; the null-conditional chain below then produces a
                    // null name, which matches no list entry, so nothing is registered.
                    using (BluetoothLEDevice deviceLe = await BluetoothLEDevice.FromIdAsync(deviceInfo.Id))
                    {
                        // A missing device or missing name gives null here instead of throwing.
                        // Lowercasing makes "QuickAI" and "quickai" the same for the lookup.
                        string deviceName = deviceLe?.Name?.ToLower();
                        // Exact membership test, so only the five listed names pass and other
                        // nearby BLE devices are ignored.
                        if (quickAiFullBleNameList.Contains(deviceName))
                        {
                            CaptureDevice deviceModel;
                            // This choice reads the name from the watcher's DeviceInformation, not
                            // from the BluetoothLEDevice checked above. For "BlueKat" both give
                            // "bluekat" and ChilkatDevice is chosen; for "QuickAI" the test fails
                            // and QuickAiDevice is chosen.
                            if (chilkatVariantList.Contains(deviceInfo.Name.ToLower()))
                            {
                                // Passes the opened device and the plugin's display name. Reading
                                // DevicePlugin here builds the whole descriptor just to get
                                // DeviceName.
                                deviceModel = new ChilkatDevice(deviceLe, DevicePlugin.DeviceName);
                            }
                            else
                            {
                                // Fallback for an accepted name that is not a variant, which
                                // within the list means "quickai".
                                deviceModel = new QuickAiDevice(deviceLe, DevicePlugin.DeviceName);
                            }

                            // Registers the model in the shared capture support. This is the only
                            // point where a discovered device becomes visible to the rest of the
                            // capture code.
                            CaptureDataSupport.AddDeviceModel(deviceModel);
                        }
                    }
                };
                // EnumerationCompleted fires once the watcher has reported the devices found in
                // its first pass, so a scan ends there instead of waiting for later arrivals.
                DeviceWatcher.EnumerationCompleted += (watcher, obj) => CaptureDataSupport.Model.StopScan();

            }
            catch (MissingMethodException)
            {
                // MissingMethodException is treated as the BLE APIs being unavailable: it is
                // logged locally only and not sent to the server log.
                LogManager.Error($"BLE methods could not be initialized on this computer. The '{DevicePlugin.DeviceName}' device plugin may not work as expected");
            }
            catch (Exception ex)
            {
                // Any other failure writes the same local message and also sends the exception to
                // the server log under a fixed category name.
                LogManager.Error($"BLE methods could not be initialized on this computer. The '{DevicePlugin.DeviceName}' device plugin may not work as expected");
                LogManager.ServerLog("Plugin Initialization", ex);
            }
        }
        
    }
}
