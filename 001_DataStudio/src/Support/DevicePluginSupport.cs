/*
 * Validates custom device plugin definitions read from JSON files, keeps the user's imported
 * plugins in application settings, and maps a plugin to the capture helper that drives a device.
 * An import runs ParseSsfFile, then ParsePluginProperties, which calls each Parse* validator in a
 * fixed order; these trim and fill in values on the DTO as they check it. SavePlugin and
 * DeletePlugin update both the persisted JSON list and the shared Model.AvailableDevicePlugins,
 * then reload plugin details for every project capture configuration that uses the plugin.
 * SetupCaptureConfiguration reads the user's selections from Model to build a version 3 capture
 * configuration, and GetCapturePluginHelper later turns that configuration's plugin into a helper
 * instance.
 */
using DataStudio.Common;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Models.Capture.PluginHelpers.Chilkat;
using DataStudio.Models.Capture.PluginHelpers.EmptyDevice;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.ArduinoNiclaSenseMe;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.M5StackM5StickCPlus;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.MicrochipAvr128;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.MicrochipPic;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.MicrochipSAMD21;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.Nano33BleSense;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.QuickFeather;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.Rsl10Sense;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.SiliconLabsXg24DevKit;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.SparkFunCylaNixThingPlus;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice.ThunderboardSense2;
using DataStudio.Models.Capture.PluginHelpers.MqttDevice;
using DataStudio.Models.Capture.PluginHelpers.NordicThingy;
using DataStudio.Models.Capture.PluginHelpers.QuickAI;
using DataStudio.Models.Capture.PluginHelpers.QuickFeather;
using DataStudio.Models.Capture.PluginHelpers.SensorTile;
using DataStudio.Models.Capture.PluginHelpers.SensorTile.Box;
using DataStudio.Models.CaptureConfiguration;
using DataStudio.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DataStudio.Support
{
    /// <summary>
    /// Static helpers that share state through Model, ProjectExplorerSupport.Model,
    /// CaptureDataSupport.Model and SensorConfigurationSupport.Model, so calls affect the whole
    /// application rather than one instance.
    /// </summary>
    public static class DevicePluginSupport
    {
        /// <summary>
        /// Regex to identify invalid characters in the name of a device plugin
        /// </summary>
        public static Regex InvalidPluginPropertyRegex = new Regex(@"[!#$%^&*<>;{},'+=]+");

        /// <summary>
        /// Shared plugin state: the list of available plugins, which duplicate checks and lookups
        /// search, and the device, capture source and sample rate the user selected, which
        /// SetupCaptureConfiguration and the rule checks read.
        /// </summary>
        public static readonly DevicePluginModel Model = new DevicePluginModel();

        /// <summary>
        /// Built-in device plugins, keyed by plugin UUID, mapped to assembly-qualified type names
        /// that GetCapturePluginHelper resolves with Type.GetType. The collection initializer calls
        /// Add, so a repeated UUID would throw when the class is first used.
        /// </summary>
        internal static readonly Dictionary<Guid, string> DevicePluginDictionary = new Dictionary<Guid, string>()
        {
            { QuickAiPluginHelper.UUID, typeof(QuickAiPluginHelper).AssemblyQualifiedName!},
            { Nano33BleSensePluginHelper.UUID, typeof(Nano33BleSensePluginHelper).AssemblyQualifiedName!},
            { NordicThingyPluginHelper.UUID, typeof(NordicThingyPluginHelper).AssemblyQualifiedName!},
            { M5StickCPlusPluginHelper.UUID, typeof(M5StickCPlusPluginHelper).AssemblyQualifiedName!},
            { PicIotPluginHelper.UUID, typeof(PicIotPluginHelper).AssemblyQualifiedName!},
            { QuickFeatherPluginHelper.UUID, typeof(QuickFeatherPluginHelper).AssemblyQualifiedName!},
            { QuickFeatherSimplePluginHelper.UUID, typeof(QuickFeatherSimplePluginHelper).AssemblyQualifiedName!},
            { Rsl10SensePluginHelper.UUID, typeof(Rsl10SensePluginHelper).AssemblyQualifiedName!},
            { Psoc6PluginHelper.UUID, typeof(Psoc6PluginHelper).AssemblyQualifiedName!},
            { Samd21EvalKitPluginHelper.UUID, typeof(Samd21EvalKitPluginHelper).AssemblyQualifiedName!},
            { Avr128CuriosityNanoPluginHelper.UUID, typeof(Avr128CuriosityNanoPluginHelper).AssemblyQualifiedName!},
            { SensorTilePluginHelper.UUID, typeof(SensorTilePluginHelper).AssemblyQualifiedName!},
            { NiclaSenseMePluginHelper.UUID, typeof(NiclaSenseMePluginHelper).AssemblyQualifiedName!},
            { SensorTileMqttPluginHelper.UUID, typeof(SensorTileMqttPluginHelper).AssemblyQualifiedName!},
            { QuickAiMqttPluginHelper.UUID, typeof(QuickAiMqttPluginHelper).AssemblyQualifiedName!},
            { ChilkatPluginHelper.UUID, typeof(ChilkatPluginHelper).AssemblyQualifiedName!},
            { EmptyDevicePluginHelper.UUID, typeof(EmptyDevicePluginHelper).AssemblyQualifiedName!},
            { SensorTileBoxPluginHelper.UUID, typeof(SensorTileBoxPluginHelper).AssemblyQualifiedName!},
            { SparkFunCylaNixThingPlusDevicePluginHelper.UUID, typeof(SparkFunCylaNixThingPlusDevicePluginHelper).AssemblyQualifiedName!},
            {ThunderboardSense2PluginHelper.UUID, typeof(ThunderboardSense2PluginHelper).AssemblyQualifiedName!},
            {Xg24DevKitPluginHelper.UUID, typeof(Xg24DevKitPluginHelper).AssemblyQualifiedName!},
        };

        /// <summary>
        /// Generic protocol helpers keyed by protocol UUID. GetCapturePluginHelper uses them for
        /// plugins that are not in DevicePluginDictionary and passes the plugin DTO to the helper's
        /// constructor.
        /// </summary>
        private static readonly Dictionary<Guid, string> CaptureProtocolDictionary = new Dictionary<Guid, string>()
        {
            { GenericMqttPluginHelper.PROTOCOL_UUID, typeof(GenericMqttPluginHelper).AssemblyQualifiedName!},
            { GenericSimpleDevicePluginHelper.PROTOCOL_UUID, typeof(GenericSimpleDevicePluginHelper).AssemblyQualifiedName!},
        };

        /// <summary>
        /// Returns a fully validated plugin, or null after logging the reason. The checks run in
        /// order: file extension, JSON parse, non-empty UUID, UUID not already available, then all
        /// property rules.
        /// </summary>
        public static DevicePluginDto? ParseSsfFile(string filePath)
        {
            LogManager.Info(Resources.LogTagDevicePlugin + " Validating " + Resources.ExtensionNameSsf + " file...");

            var filePathCanonicalized = filePath;
            // The extension is compared with Resources.ExtensionSsf ignoring case, so upper-case
            // and lower-case forms of the extension both pass. The file is not read when the
            // extension is wrong.
            if (!Path.GetExtension(filePathCanonicalized).Equals(Resources.ExtensionSsf, StringComparison.OrdinalIgnoreCase))
            {
                LogManager.ErrorToast(Resources.LogTagImport + " '" + Path.GetFileName(filePathCanonicalized) + "' must be a " + Resources.ExtensionSsf + " file");
                return null;
            }

            try
            {
                var json = File.ReadAllText(filePathCanonicalized);
                // DeserializeObject gives null for empty content, which the next check reports as
                // an empty file.
                var plugin = JsonConvert.DeserializeObject<DevicePluginDto>(json);
                if (plugin == null)
                {
                    LogManager.ErrorToast(Resources.LogTagDevicePlugin + " " + Path.GetFileName(filePathCanonicalized) + " is empty");
                    return null;
                }
                // Anything loaded from a file is marked as custom, whatever the JSON says.
                plugin.IsCustom = true;

                // A Guid.Empty UUID would also be the value of a missing uuid property, and it
                // could collide with other plugins in lookups keyed by UUID.
                if (plugin.Uuid == Guid.Empty)
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " Plugin uuid cannot be empty");
                    return null;
                }

                // UUIDs must be unique across all available plugins, built-in or imported, because
                // GetPlugin and GetCapturePluginHelper look plugins up by UUID.
                if (Model.AvailableDevicePlugins.Any(c => c.Uuid.Equals(plugin.Uuid)))
                {
                    LogManager.Error($"{Resources.LogTagDevicePlugin} A plugin with the uuid '{plugin.Uuid}' already exists");
                    return null;
                }

                // ParsePluginProperties trims and fills defaults in place, so the DTO returned
                // here is the normalised one.
                var success = ParsePluginProperties(plugin);
                if (!success) return null;

                return plugin;
            }
            catch (JsonReaderException jsonRE)
            {
                // Both JSON exception types produce the same message. The details helper receives
                // the exception, which carries the position of the failing property.
                LogManager.Error(Resources.LogTagDevicePlugin + " " + Path.GetFileName(filePathCanonicalized) + " could not be parsed. Check that the JSON properties are formatted correctly in the file");
                ObjectHelper.PrintJsonPropertyDetails(jsonRE);
            }
            catch (JsonSerializationException jsonSE)
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " " + Path.GetFileName(filePathCanonicalized) + " could not be parsed. Check that the JSON properties are formatted correctly in the file");
                ObjectHelper.PrintJsonPropertyDetails(jsonSE);
            }
            catch (Exception ex)
            {
                // Any other failure, such as an unreadable file, ends up here and the method
                // returns null below.
                LogManager.Error(Resources.LogTagDevicePlugin + " " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Runs the validators in a fixed order and stops at the first group that fails. For
        /// example, a bad documentation link means collection methods, connections and capture
        /// sources are not checked or logged at all.
        /// </summary>
        public static bool ParsePluginProperties(DevicePluginDto plugin)
        {
            // The trimmed value is written back, so "  Board  " is stored as "Board".
            plugin.DeviceName = plugin.DeviceName?.Trim();
            var validDeviceName = PluginPropertyNameValidation(plugin.DeviceName, "device_name");
            if (!validDeviceName) return false;

            // The device name must pass two character sets: the plugin regex above and the project
            // explorer value regex. The null-forgiving operator is safe here because the previous
            // check has already rejected null or empty names.
            if (ProjectExplorerSupport.InvalidValueRegex.IsMatch(plugin.DeviceName!))
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " device_name '" + plugin.DeviceName + "' contains invalid characters");
                return false;
            }

            plugin.DeviceManufacturer = plugin.DeviceManufacturer?.Trim();
            // Manufacturer and developer are optional. They are only validated when non-empty
            // after trimming.
            if (!string.IsNullOrEmpty(plugin.DeviceManufacturer))
            {
                var validDevManu = PluginPropertyNameValidation(plugin.DeviceManufacturer, "device_manufacturer");
                if (!validDevManu) return false;
            }

            plugin.PluginDeveloper = plugin.PluginDeveloper?.Trim();
            if (!string.IsNullOrEmpty(plugin.PluginDeveloper))
            {
                var validPlugDev = PluginPropertyNameValidation(plugin.PluginDeveloper, "plugin_developer");
                if (!validPlugDev) return false;
            }

            // Only little-endian plugins are accepted, so every stored plugin has IsLittleEndian
            // true, and SetupCaptureConfiguration copies that value into the capture
            // configuration.
            if (!plugin.IsLittleEndian)
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " 'is_little_endian' must be set to true. Big endian is not supported.");
                return false;
            }

            var validFirmwareLinks = ParseFirmwareDownloadLinks(plugin);
            if (!validFirmwareLinks) return false;

            var validDocLinks = ParseDocumentationLinks(plugin);
            if (!validDocLinks) return false;

            var validCollectionMethods = ParseCollectionMethods(plugin);
            if (!validCollectionMethods) return false;
            
            var validDeviceConnections = ParseDeviceConnections(plugin);
            if (!validDeviceConnections) return false;

            var validCaptureSources = ParseCaptureSources(plugin);
            if (!validCaptureSources) return false;

            return true;
        }

        /// <summary>
        /// A missing or empty list is replaced by a single default live method and counts as valid.
        /// Otherwise every method is checked and every failure is logged before the result is
        /// returned.
        /// </summary>
        public static bool ParseCollectionMethods(DevicePluginDto plugin)
        {
            if (plugin.CollectionMethods == null || plugin.CollectionMethods.Count == 0)
            {
                //for backwards compatibility
                plugin.CollectionMethods = new List<PluginCollectionMethodDto>
                {
                    new PluginCollectionMethodDto
                    {
                        IsDefault = true,
                        Name = "live",
                        DisplayName = "Live Stream Capture",
                    }
                };
                return true;
            }

            var valid = true;

            // Each failure sets valid to false and moves on to the next method, so a file with
            // several bad methods reports all of them.
            foreach (var method in plugin.CollectionMethods)
            {
                method.Name = method.Name?.Trim();
                var validName = PluginPropertyNameValidation(method.Name, "collection_method - name");
                if (!validName)
                {
                    valid = false;
                    continue;
                }
                // The list's Contains uses case-sensitive ordinal string equality, so a name must
                // match one of the three constants exactly after trimming.
                var supportedMethodNames = new List<string> { CapturePluginHelper.COLLECTION_METHOD_LIVE_STREAM, CapturePluginHelper.COLLECTION_METHOD_SD_CARD, CapturePluginHelper.COLLECTION_METHOD_ONBOARD_FLASH };
                if (!supportedMethodNames.Contains(method.Name))
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " 'collection_method - name' is invalid. Supported names: " + string.Join(", ", supportedMethodNames));
                    valid = false;
                    continue;
                }
                method.DisplayName = method.DisplayName?.Trim();
                var validDisplayName = PluginPropertyNameValidation(method.DisplayName, "collection_method - display_name");
                if (!validDisplayName)
                {
                    valid = false;
                    continue;
                }
            }

            return valid;
        }

        /// <summary>
        /// At least one connection is required. Each one is checked, and all errors are logged
        /// before the result is returned.
        /// </summary>
        public static bool ParseDeviceConnections(DevicePluginDto plugin)
        {
            if (plugin.DeviceConnections == null || plugin.DeviceConnections.Count == 0)
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " No device_connections found in " + Resources.ExtensionNameSsf + " file");
                return false;
            }

            var valid = true;

            foreach (var connection in plugin.DeviceConnections)
            {
                // Connection values are stored as long and compared against the enum values cast
                // to long. Any value outside these three is rejected before the configuration
                // checks.
                var supportedConValues = new List<long> { (long)DeviceConnectionMethod.BluetoothLowEnergy, (long)DeviceConnectionMethod.SerialPort, (long)DeviceConnectionMethod.WiFi };
                if (!supportedConValues.Contains(connection.Value))
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " 'device_connection - value' is invalid. Supported values: " + string.Join(", ", supportedConValues));
                    valid = false;
                    continue;
                }

                // BLE and serial connections need their matching configuration object. Checking
                // null here lets later code use those objects without null checks.
                if (connection.Value.Equals((long)DeviceConnectionMethod.BluetoothLowEnergy) && connection.PluginBluetoothConfiguration == null)
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " bluetooth_le_configuration cannot be empty in Bluetooth-LE connections");
                    valid = false;
                    continue;
                }
                else if (connection.Value.Equals((long)DeviceConnectionMethod.SerialPort) && connection.PluginSerialConfiguration == null)
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " serial_port_configuration property cannot be empty in Serial Port connections");
                    valid = false;
                    continue;
                }
                else if (connection.Value.Equals((long)DeviceConnectionMethod.WiFi))
                {
                    //wifi does not have a wifi_configuration currently
                    connection.PluginWiFiConfiguration = new PluginWiFiConfigurationDto();
                }

                // The display name is checked last, so a connection that fails an earlier check
                // does not also report its display name.
                connection.DisplayName = connection.DisplayName?.Trim();
                var validSourceName = PluginPropertyNameValidation(connection.DisplayName, "device_connection - display_name");
                if (!validSourceName)
                {
                    valid = false;
                    continue;
                }
            }

            return valid;
        }

        /// <summary>
        /// A missing list is valid. The first invalid link ends the check, so later links are not
        /// logged.
        /// </summary>
        public static bool ParseFirmwareDownloadLinks(DevicePluginDto plugin)
        {
            if (plugin.FirmwareDownloadLinks == null) return true;

            foreach (var link in plugin.FirmwareDownloadLinks)
            {
                var valid = ValidatePluginLink(link);
                if (!valid) return false;
            }

            return true;
        }

        /// <summary>
        /// Same rules as firmware links: a null list passes and the first invalid link stops the
        /// check.
        /// </summary>
        public static bool ParseDocumentationLinks(DevicePluginDto plugin)
        {
            if (plugin.DocumentationLinks == null) return true;

            foreach (var link in plugin.DocumentationLinks)
            {
                var valid = ValidatePluginLink(link);
                if (!valid) return false;
            }

            return true;
        }

        /// <summary>
        /// Trims link and title in place. It requires a non-empty link that parses as an absolute
        /// URI and a non-empty title. A relative path such as docs/setup.html fails the URI check.
        /// </summary>
        private static bool ValidatePluginLink(PluginLink pluginLink)
        {
            pluginLink.Link = pluginLink.Link?.Trim();
            if (string.IsNullOrEmpty(pluginLink.Link))
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " 'link' cannot be empty");
                return false;
            }

            var valid = Uri.TryCreate(pluginLink.Link, UriKind.Absolute, out var _);
            if (!valid)
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " 'link' is not formatted properly in '" + pluginLink.Link + "'");
                return false;
            }

            pluginLink.Title = pluginLink.Title?.Trim();
            if (string.IsNullOrEmpty(pluginLink.Title))
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " 'title' cannot be empty for '" + pluginLink.Link + "'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// At least one capture source is required. Each source is checked for a valid name, a
        /// non-empty sample rate list and its sensors, and then source names must be unique across
        /// the plugin.
        /// </summary>
        public static bool ParseCaptureSources(DevicePluginDto plugin)
        {
            if (plugin.CaptureSources == null || plugin.CaptureSources.Count == 0)
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " No capture_sources found in " + Resources.ExtensionNameSsf + " file");
                return false;
            }

            var valid = true;

            foreach(var captureSource in plugin.CaptureSources)
            {
                captureSource.Name = captureSource.Name?.Trim();
                var validSourceName = PluginPropertyNameValidation(captureSource.Name, "capture_source - name");
                if(!validSourceName)
                {
                    valid = false;
                    continue;
                }

                // Only the presence of sample rates is checked here, not their values.
                // RunValidationRules later rejects a selected rate of zero or less.
                if (captureSource.SampleRates == null || captureSource.SampleRates.Count <= 0)
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " '" + captureSource.Name + "' sample rate list is empty");
                    valid = false;
                    continue;
                }

                // A sensor failure returns false at once, so the remaining sources and the
                // duplicate-name check are skipped. A name or sample rate failure, by contrast,
                // only moves on to the next source.
                var validSensorsInfo = ParseDevicePluginSensors(captureSource);
                if (!validSensorsInfo) return false;
            }

            // Names were trimmed in the loop above, so "Main " and "Main" count as duplicates.
            // Each duplicate returned is logged once.
            var dupSensorNames = plugin.CaptureSources.Select(m => m.Name).ToList().GetDuplicates();
            if (dupSensorNames.Count > 0)
            {
                foreach (var dup in dupSensorNames)
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " capture_source '" + dup + "' appears more than once. Capture sources must be unique.");
                }
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Validates every sensor of one source: type, column count and suffixes, and parameters.
        /// It then requires unique types and unique non-zero sensor IDs. Most failures are logged
        /// and skipped, but a space in a type or in a suffix returns false immediately.
        /// </summary>
        public static bool ParseDevicePluginSensors(PluginCaptureSourceDto captureSource)
        {
            if (captureSource.DevicePluginSensors == null || captureSource.DevicePluginSensors.Count == 0)
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " '" + captureSource.Name + "' sensor list is empty");
                return false;
            }

            var valid = true;

            foreach (var pluginSensorInfo in captureSource.DevicePluginSensors)
            {
                pluginSensorInfo.Type = pluginSensorInfo.Type?.Trim();
                // The capture source name is added to the property label so messages show which
                // source the sensor belongs to.
                var validName = PluginPropertyNameValidation(pluginSensorInfo.Type, captureSource.Name + " sensor - type");
                if (!validName)
                {
                    valid = false;
                    continue;
                }
                
                // Types must not contain spaces, and this failure stops the whole source check
                // rather than moving to the next sensor. PluginPropertyNameValidation has already
                // ruled out a null type at this point.
                if (pluginSensorInfo.Type.Contains(" "))
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " sensor - type '" + pluginSensorInfo.Type + "' cannot have spaces in the name");
                    return false;
                }

                if(pluginSensorInfo.ColumnCount <= 0)
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " '" + pluginSensorInfo.Type + "' column_count must be greater than 0");
                    valid = false;
                    continue;
                }

                // A single-column sensor needs no suffixes. With more than one column, the suffix
                // count must equal the column count: for example, column_count 3 with suffixes
                // ["x","y"] gives 3 != 2 and is rejected.
                if (pluginSensorInfo.ColumnCount > 1)
                {
                    if(pluginSensorInfo.ColumnSuffixNames == null || pluginSensorInfo.ColumnSuffixNames.Count <= 0)
                    {
                        LogManager.Error(Resources.LogTagDevicePlugin + " '" + pluginSensorInfo.Type + "' column_suffixes cannot be empty");
                        valid = false;
                        continue;
                    }

                    if (pluginSensorInfo.ColumnCount != pluginSensorInfo.ColumnSuffixNames.Count)
                    {
                        LogManager.Error(Resources.LogTagDevicePlugin + " " + pluginSensorInfo.Type + " 'column_count' and 'column_suffixes' totals do not match");
                        LogManager.Error($"column_count: {pluginSensorInfo.ColumnCount}\ncolumn_suffixes total: {pluginSensorInfo.ColumnSuffixNames.Count}");
                        valid = false;
                        continue;
                    }

                    for (int i = 0; i < pluginSensorInfo.ColumnSuffixNames.Count; i++) 
                    { 
                        // Suffixes are trimmed in place before they are checked, so the stored
                        // list never keeps surrounding whitespace.
                        pluginSensorInfo.ColumnSuffixNames[i] = pluginSensorInfo.ColumnSuffixNames[i]?.Trim();

                        var suffix = pluginSensorInfo.ColumnSuffixNames[i];
                        // Suffixes use the project explorer label regex rather than the plugin
                        // property regex.
                        if (ProjectExplorerSupport.InvalidLabelRegex.IsMatch(suffix))
                        {
                            LogManager.Error(Resources.LogTagDevicePlugin + " '" + pluginSensorInfo.Type + "' column_suffix is invalid. '" + suffix + "' contains invalid characters");
                            valid = false;
                            // This continue only moves to the next suffix of the same sensor. The
                            // duplicate check below still runs for this sensor.
                            continue;
                        }
                        
                        if (suffix.Contains(" "))
                        {
                            LogManager.Error(Resources.LogTagDevicePlugin + " column_suffix '" + suffix + "' cannot have spaces in the name");
                            return false;
                        }
                    }

                    var dupSuffixes = pluginSensorInfo.ColumnSuffixNames.GetDuplicates();
                    if (dupSuffixes.Count > 0)
                    {
                        foreach (var dup in dupSuffixes)
                        {
                            LogManager.Error(Resources.LogTagDevicePlugin + " '" + pluginSensorInfo.Type + "' column_suffix '" + dup + "' appears more than once. Suffix names must be unique.");
                        }
                        valid = false;
                    }
                }
                

                // Parameters are checked even if the suffix checks already failed, so their errors
                // are reported in the same pass.
                var validParams = ParseSensorParameters(pluginSensorInfo);
                if (!validParams) valid = false;
            }

            var dupSensorNames = captureSource.DevicePluginSensors.Select(m => m.Type).ToList().GetDuplicates();
            if (dupSensorNames.Count > 0)
            {
                foreach (var dup in dupSensorNames)
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " sensor type '" + dup + "' appears more than once. Sensor names must be unique.");
                }
                valid = false;
            }

            // A SensorId of 0 is treated as unset and excluded, so any number of sensors may have
            // ID 0. Non-zero IDs are turned into strings for the duplicate helper.
            var dupSensorIds = captureSource.DevicePluginSensors.Where(s => s.SensorId != 0).Select(m => m.SensorId.ToString()).ToList().GetDuplicates();
            if (dupSensorIds.Count > 0)
            {
                foreach (var dup in dupSensorIds)
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " sensor_id '" + dup + "' appears more than once. Sensor IDs must be unique.");
                }
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Parameters are optional. A null list is replaced with an empty one so later code, such
        /// as the parameter loop in SetupCaptureConfiguration, can iterate it without null checks.
        /// </summary>
        public static bool ParseSensorParameters(DevicePluginSensorDto pluginSensorInfo)
        {
            //sensor parameters are optional
            if (pluginSensorInfo.Parameters == null) pluginSensorInfo.Parameters = new List<PluginSensorParameterDto>();

            if (pluginSensorInfo.Parameters.Count == 0) return true;

            var valid = true;

            // Each parameter needs a valid name and a valid value list, and all failures are
            // logged before the result is returned.
            foreach (var parameter in pluginSensorInfo.Parameters)
            {
                parameter.Name = parameter.Name?.Trim();
                var validName = PluginPropertyNameValidation(parameter.Name, "sensor " + pluginSensorInfo.Type + " - parameter - name");
                if (!validName)
                {
                    valid = false;
                    continue;
                }

                var validValue = ParseSensorParameterValues(parameter);
                if (!validValue)
                {
                    valid = false;
                    continue;
                }
            }

            return valid;
        }

        /// <summary>
        /// Every parameter must offer at least one value. Each value needs a non-empty display text
        /// and a positive byte count, and both the raw values and the display texts must be unique.
        /// </summary>
        public static bool ParseSensorParameterValues(PluginSensorParameterDto pluginSensorParameter)
        {
            //this property is required
            if(pluginSensorParameter.Values == null || pluginSensorParameter.Values.Count == 0)
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " '" + pluginSensorParameter.Name + "' value list is empty");
                return false;
            }

            var valid = true;

            foreach (var value in pluginSensorParameter.Values)
            {
                value.DisplayValue = value.DisplayValue?.Trim();

                if(string.IsNullOrEmpty(value.DisplayValue))
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " '" + pluginSensorParameter.Name + "' parameter display_value cannot be empty");
                    valid = false;
                    continue;
                }

                // NumBytes is copied into SensorParameter when a configuration is built, so a
                // value of zero or less is rejected here.
                if(value.NumBytes <= 0)
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " '" + pluginSensorParameter.Name + "' - '" + value.DisplayValue + "' parameter num_bytes must be greater than 0");
                    valid = false;
                    continue;
                }
            }

            // Duplicates are checked over all values, including ones that already failed above.
            // Raw values are compared as strings.
            var dupValues = pluginSensorParameter.Values.Select(c => c.Value.ToString()).ToList().GetDuplicates();
            if (dupValues.Count > 0)
            {
                foreach (var dup in dupValues)
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " '" + pluginSensorParameter.Name + "' parameter value '" + dup + "' appears more than once. Parameter values must be unique.");
                }
                valid = false;
            }

            var dupDispValues = pluginSensorParameter.Values.Select(c => c.DisplayValue.ToString()).ToList().GetDuplicates();
            if (dupDispValues.Count > 0)
            {
                foreach (var dup in dupDispValues)
                {
                    LogManager.Error(Resources.LogTagDevicePlugin + " '" + pluginSensorParameter.Name + "' parameter display_value '" + dup + "' appears more than once. Parameter values must be unique.");
                }
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Shared rule for name-like properties: the value must be non-empty and free of any
        /// character matched by InvalidPluginPropertyRegex. propertyName is only used to label the
        /// log messages.
        /// </summary>
        public static bool PluginPropertyNameValidation(string newValue, string propertyName)
        {
            if (string.IsNullOrEmpty(newValue))
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " '" + propertyName + "' cannot be empty");
                return false;
            }

            if (InvalidPluginPropertyRegex.IsMatch(newValue))
            {
                LogManager.Error(Resources.LogTagDevicePlugin + " '" + propertyName + "' (" + newValue + ") contains invalid characters");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the available plugin for a saved configuration. Version 3 and later match by
        /// PluginUuid, while older versions match the plugin's OldPluginName against the
        /// configuration's Name. It returns null when the configuration is null or nothing matches.
        /// </summary>
        public static DevicePluginDto? GetPlugin(CaptureDeviceInfo? captureConfiguration)
        {
            if (captureConfiguration == null) return null;
            DevicePluginDto? devicePluginDto = null;
            // SetupCaptureConfiguration writes Version = 3, so configurations created through it
            // always take the UUID path.
            if (captureConfiguration.Version >= 3)
            {
                devicePluginDto = Model.AvailableDevicePlugins.FirstOrDefault(a => a.Uuid.Equals(captureConfiguration.PluginUuid));
            }
            else
            {
                devicePluginDto = Model.AvailableDevicePlugins.FirstOrDefault(a => a.OldPluginName == captureConfiguration.Name);
            }
            return devicePluginDto;
        }

        /// <summary>
        /// Creates the helper that drives capture for a configuration. It returns null if the
        /// configuration has no plugin, if the update check returns false, if a type name cannot be
        /// resolved, or if the plugin matches neither dictionary.
        /// </summary>
        public static CapturePluginHelper? GetCapturePluginHelper(BusinessAccess.CaptureConfiguration captureConfiguration)
        {
            // The null-forgiving operator assumes the configuration always has sensor
            // configuration details. They are only read here for the log messages.
            var capInfo = captureConfiguration.SensorConfiguration!;
            var devicePlugin = captureConfiguration.DevicePlugin;

            if (devicePlugin == null) 
            {
                LogManager.Error("The plugin for sensor configuration '" + capInfo.Name + "' has not been imported to the current computer");
                LogManager.Error($"Plugin: '{capInfo.Name}' - UUID: '{capInfo.PluginUuid}'");
                LogManager.Error("The plugin for sensor configuration '" + capInfo.Name + "' was saved using an external device plugin. Visit https://docs.example/documentation/data-studio/adding-custom-device-firmware.html for how to import external device plugins");
                LogManager.ErrorToast("The plugin for '" + capInfo.Name + "' could not be found. See event log for details");
                return null; 
            }

            //Update sensor configuration if newly imported plugin has changes
            var cancelLoad = SensorConfigurationSupport.CheckForCaptureConfigurationUpdates(captureConfiguration);
            // The update check must return true for loading to continue. Any false result ends
            // with null and no helper.
            if (!cancelLoad) return null;

            //This plugin type is a device plugin.
            //The device, connection, collection method, sampling rate, and sensors are all pre-determined by the plugin, and only need to be loaded into the UI
            if (DevicePluginDictionary.Keys.Contains(devicePlugin.Uuid))
            {
                // Built-in device plugins are matched first by plugin UUID and created with their
                // parameterless constructor. A plugin whose UUID is built in never reaches the
                // protocol lookup.
                var capPluginTypeForDevice = Type.GetType(DevicePluginDictionary[devicePlugin.Uuid]);
                if (capPluginTypeForDevice == null) return null;
                return Activator.CreateInstance(capPluginTypeForDevice) as CapturePluginHelper;
            }
            else if (CaptureProtocolDictionary.Keys.Contains(devicePlugin.ProtocolUuid))
            {
                var capPluginType = Type.GetType(CaptureProtocolDictionary[devicePlugin.ProtocolUuid]);
                if (capPluginType == null) return null;
                // Generic protocol helpers are constructed with the plugin DTO as their only
                // constructor argument, so one helper type can serve many imported plugins.
                return Activator.CreateInstance(capPluginType, new[] { devicePlugin, }) as CapturePluginHelper;
            }

            return null;
        }

        /// <summary>
        /// Adds a plugin to the persisted list and to the available plugins, refreshes matching
        /// project configurations, and saves settings. MQTT plugins must pass MqttImportValidation
        /// first; if they fail, nothing is changed.
        /// </summary>
        public static bool SavePlugin(DevicePluginDto pluginSensorConfig, CaptureProtocol selectedProtocol)
        {
            if (selectedProtocol.ProtocolUuid == GenericMqttPluginHelper.PROTOCOL_UUID)
            {
                var valid = DevicePluginSupport.MqttImportValidation(pluginSensorConfig);
                if (!valid) return false;
            }

            var devicePluginList = LoadDevicePlugins();

            // The list could be null if the stored setting holds JSON null, in which case saving
            // stops before anything changes.
            if (devicePluginList == null) return false;

            // The same DTO object is stored in the list that is serialized below, so the
            // ProtocolUuid assigned afterwards is still included in the saved JSON.
            devicePluginList.Add(pluginSensorConfig);

            if (selectedProtocol.ProtocolUuid.Equals(GenericMqttPluginHelper.PROTOCOL_UUID))
            {
                // The model receives the helper's DevicePlugin, which is not necessarily the same
                // object as pluginSensorConfig. A protocol that matches neither branch is saved
                // but not added to the model.
                Model.AvailableDevicePlugins.Add(new GenericMqttPluginHelper(pluginSensorConfig).DevicePlugin);
                pluginSensorConfig.ProtocolUuid = GenericMqttPluginHelper.PROTOCOL_UUID;
            }
            else if (selectedProtocol.ProtocolUuid.Equals(GenericSimpleDevicePluginHelper.PROTOCOL_UUID))
            {
                Model.AvailableDevicePlugins.Add(new GenericSimpleDevicePluginHelper(pluginSensorConfig).DevicePlugin);
                pluginSensorConfig.ProtocolUuid = GenericSimpleDevicePluginHelper.PROTOCOL_UUID;
            }

            //Refresh all capture configurations in the project
            foreach(var captureConfigurationInfo in ProjectExplorerSupport.Model.CaptureConfigurations)
            {
                // Only configurations whose plugin UUID matches are reloaded with the new plugin
                // details.
                if (captureConfigurationInfo.SensorConfiguration?.PluginUuid == pluginSensorConfig.Uuid)
                    SensorConfigurationSupport.LoadPluginDetails(captureConfigurationInfo, pluginSensorConfig);
            }
            
            // The whole list is written back on each save, replacing the previous JSON in
            // settings.
            Settings.Default.DevicePlugins = JsonConvert.SerializeObject(devicePluginList);
            Settings.Default.Save();

            return true;
        }

        /// <summary>
        /// Removes a plugin from settings and from the model, clears the current capture
        /// configuration if it uses the plugin, and reloads affected project configurations with no
        /// plugin. It returns false only when the stored list is null.
        /// </summary>
        public static bool DeletePlugin(DevicePluginDto pluginSensorConfig)
        {
            var devicePluginList = LoadDevicePlugins();

            if (devicePluginList == null) return false;

            // The persisted list is filtered by UUID, so every stored copy with that UUID is
            // removed. The model list below removes only the given object reference.
            devicePluginList.RemoveAll(c => c.Uuid == pluginSensorConfig.Uuid);

            Model.AvailableDevicePlugins.Remove(pluginSensorConfig);

            if(pluginSensorConfig.Uuid == CaptureDataSupport.Model.CurrentCaptureConfiguration?.SensorConfiguration?.PluginUuid) CaptureDataSupport.Model.CurrentCaptureConfiguration = null;

            //Refresh all capture configurations in the project
            foreach (var captureConfigurationInfo in ProjectExplorerSupport.Model.CaptureConfigurations)
            {
                if (captureConfigurationInfo.SensorConfiguration?.PluginUuid == pluginSensorConfig.Uuid)
                    SensorConfigurationSupport.LoadPluginDetails(captureConfigurationInfo, null);
            }

            Settings.Default.DevicePlugins = JsonConvert.SerializeObject(devicePluginList);
            Settings.Default.Save();

            return true;
        }

        /// <summary>
        /// Returns the persisted plugins. Missing or empty settings give an empty list. If
        /// deserializing throws, the error is logged and the empty list created before the try
        /// block is returned.
        /// </summary>
        public static List<DevicePluginDto> LoadDevicePlugins()
        {
            List<DevicePluginDto> devicePluginList = new List<DevicePluginDto>();
            try
            {
                if (!string.IsNullOrEmpty(Settings.Default.DevicePlugins))
                    devicePluginList = JsonConvert.DeserializeObject<List<DevicePluginDto>>(Settings.Default.DevicePlugins)!;
            }
            catch(Exception ex)
            {
                LogManager.ErrorToast("Device plugins could not be loaded from your computer");
                ObjectHelper.PrintJsonPropertyDetails(ex);
                LogManager.ServerLog("Could not load device plugins", ex);
            }

            return devicePluginList;
        }

        /// <summary>
        /// Builds a version 3 capture configuration from the user's current selections and stores
        /// it as SensorConfigurationSupport.Model.SelectedCaptureConfiguration. It returns false,
        /// and stores nothing, if the validation rules or the throughput rule fail.
        /// </summary>
        public static bool SetupCaptureConfiguration()
        {
            var validSettings = RunValidationRules();
            if(!validSettings) return false;

            var captureSource = Model.SelectedSensorSource;

            //Build out sensors list
            var sensors = new List<SensorInfo>();
            // Only selected sensors are copied. Every parameter of a selected sensor must already
            // have a selected value, because its Value and NumBytes are read without a null check.
            foreach (var sensor in captureSource!.DevicePluginSensors)
            {
                if (sensor.IsSelected)
                {
                    var parameters = new List<SensorParameter>();

                    foreach (var param in sensor.Parameters)
                    {
                        parameters.Add(new SensorParameter
                        {
                            Name = param.Name,
                            Value = param.SelectedParameterValue!.Value,
                            NumBytes = param.SelectedParameterValue.NumBytes,
                        });
                    }

                    sensors.Add(new SensorInfo
                    {
                        Type = sensor.Type!,
                        Parameters = parameters,
                        SensorId = sensor.SensorId,
                        ColumnCount = sensor.ColumnCount,
                        CanLiveStream = sensor.CanLiveStream,
                        ColumnSuffixNames = new List<string>(sensor.ColumnSuffixNames),
                    });
                }
            }

            CaptureDeviceInfo captureDeviceInfo = new CaptureDeviceInfo
            {
                Version = 3,
                Name = Model.SelectedDevicePlugin!.DeviceName!,
                ProtocolUuid = Model.SelectedDevicePlugin.ProtocolUuid,
                PluginUuid = Model.SelectedDevicePlugin.Uuid,
                CaptureSources = new List<CaptureSource>()
                {
                    new CaptureSource
                    {
                        Name = captureSource.Name!,
                        Part = captureSource.Part!,
                        SampleRate = (int)(Model.SelectedSampleRate!),
                        SensorInfos = sensors,
                        SensorCombinations = new List<SensorCombination>(),
                    },
                },
                IsLittleEndian = Model.SelectedDevicePlugin.IsLittleEndian
            };

            // some plugin files have sensor combinations even if they support individual sensors
            // in the plugin's binary protocol. So we need to filter sensor combinations that don't
            // matter for OSS data studio.
            if (Model.SelectedSensorSource.SensorCombinations != null)
            {
                // A combination is kept only if every one of its sensor IDs belongs to a selected
                // sensor. For example, combination {1,2} is kept when sensors 1, 2 and 3 are
                // selected, but dropped when only 1 and 3 are, because the loop breaks at ID 2.
                foreach(var comb in Model.SelectedSensorSource.SensorCombinations)
                {
                    // The flag starts false, so a combination with no member IDs is never kept.
                    bool individualsSelected = false;
                    foreach(var individualId in comb.SensorsInCombination)
                    {
                        if(!sensors.Any(info => info.SensorId == individualId))
                        {
                            individualsSelected = false;
                            break;
                        }
                        else
                        {
                            individualsSelected = true;
                        }
                    }

                    if(individualsSelected)
                    {
                        captureDeviceInfo.CaptureSources[0].SensorCombinations.Add(new SensorCombination{
                                CombinedId = comb.CombinedId,
                                SensorsInCombination = comb.SensorsInCombination
                        });
                    }
                }
            }

            // run business rules. Returns false when validation fails
            var validRun = RunBusinessRules(captureDeviceInfo);
            if(!validRun) return false;

            // Plugin details are loaded before the configuration is published as the selected one,
            // so anything reading SelectedCaptureConfiguration sees the full plugin information.
            var captureConf = new BusinessAccess.CaptureConfiguration(captureDeviceInfo);
            SensorConfigurationSupport.LoadPluginDetails(captureConf, Model.SelectedDevicePlugin);
            SensorConfigurationSupport.Model.SelectedCaptureConfiguration = captureConf;

            return true;
        }

        /// <summary>
        /// A max throughput of zero or less means no limit. Otherwise each source's sample rate
        /// times its number of selected sensors must not exceed the limit: for example, 100 Hz with
        /// 3 sensors gives 300, which fails against a limit of 250.
        /// </summary>
        private static bool RunBusinessRules(CaptureDeviceInfo captureDeviceInfo)
        {
            var maxThroughput = Model.SelectedSensorSource!.MaxThroughput;
            //business rules
            if (maxThroughput > 0)
            {
                //verify sensor rates do not exceed the max throughput from the capture source
                foreach (var captureSource in captureDeviceInfo.CaptureSources)
                {
                    var currentThroughput = captureSource.SampleRate * captureSource.SensorInfos.Count();
                    if (currentThroughput > maxThroughput)
                    {
                        LogManager.InfoToast($"Current sensor exceeds max throughput: {maxThroughput}");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the user's selections before a configuration is built: the sample rate must be
        /// set and positive, and a source that has sensors must have at least one of them selected.
        /// </summary>
        private static bool RunValidationRules()
        {
            if (!Model.SelectedSampleRate.HasValue || Model.SelectedSampleRate <= 0)
            {
                LogManager.InfoToast("Enter a valid sample rate");
                return false;
            }

            // The threshold applies only to the one plugin UUID checked below. A rate at or above
            // 1667 only triggers the question about auto-import; it never makes validation fail.
            var sampleRateThreshold = 1667;
            if (Model.SelectedDevicePlugin!.Uuid == SensorTileBoxPluginHelper.UUID)
            {
                if (Model.SelectedSampleRate.HasValue && Model.SelectedSampleRate >= sampleRateThreshold)
                {
                    if (CaptureDataSupport.Model.ImportMqttSnSdFiles)
                    {
                        var message = $"The Auto-Import setting is currently enabled. This will import files from the device SD card to your computer as you collect data. " +
                            $"This can sometimes take a long time for sample rate {sampleRateThreshold} and above.\n\nWould you like to disable this setting? (You can change " +
                            "this setting at any time in the Capture Settings menu)";

                        var messageBoxResult = System.Windows.MessageBox.Show(message, "Auto-Import Setting", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk);
                        // Answering Yes turns off auto-import both in the capture model and in the
                        // current project's settings, then saves the project settings. Answering
                        // No leaves it enabled, and validation continues either way.
                        if (messageBoxResult == System.Windows.MessageBoxResult.Yes)
                        {
                            CaptureDataSupport.Model.ImportMqttSnSdFiles = false;
                            ProjectExplorerSupport.Model.CurrentProject!.Settings!.ImportMqttSnSdFiles = false;
                            SettingsSupport.SaveProjectSettings();
                        }
                    }
                }
            }

            var captureSource = Model.SelectedSensorSource;

            // Sources without sensors skip the selection check, so they can pass with no sensors
            // selected.
            if (captureSource!.HasSensors)
            {
                //validate sensor
                if (!captureSource.DevicePluginSensors.Where(s => s.IsSelected).Any())
                {
                    LogManager.InfoToast("Select a sensor to continue");
                    return false;
                }
            }

            return true;
        }

        //The MQTT SN interface has limited capability. It can only:
        //    * use serial port connections
        //    * reference sensors by IDs instead of other properties
        public static bool MqttImportValidation(DevicePluginDto devicePluginDto)
        {
            // The checks run in order and stop at the first failure. Bluetooth LE connections are
            // checked before Wi-Fi, then sensor IDs.
            if(devicePluginDto.DeviceConnections.Any(c => c.Value == (long)DeviceConnectionMethod.BluetoothLowEnergy))
            {
                LogManager.ErrorToast("The MQTT-SN Interface does not support Bluetooth-Low Energy connections");
                return false;
            }

            // Wi-Fi is detected by comparing connection values with SensorConnection.WifiTcpSocket
            // cast to long, not with DeviceConnectionMethod.
            if (devicePluginDto.DeviceConnections.Any(c => c.Value == (long)(SensorConnection.WifiTcpSocket)))
            {
                LogManager.ErrorToast("The MQTT-SN Interface does not support Wi-Fi connections");
                return false;
            }

            // Every sensor in every capture source that has ID 0 is collected, so one message
            // lists all the sensors that need an ID.
            var sensors = new List<string>();
            foreach(var source in devicePluginDto.CaptureSources)
            {
                foreach(var sensor in source.DevicePluginSensors)
                {
                    if (sensor.SensorId == 0)
                        sensors.Add(sensor.Type!);
                }
            }

            if (sensors.Count > 0)
            {
                LogManager.ErrorToast("The MQTT-SN Interface requires all sensors have a sensor_id. The sensor_id property was empty in the sensors: " + string.Join(", ", sensors));
                return false;
            }

            return true;
        }
    }
}
