/*
 * Static helpers for capture (sensor) configurations. They parse device JSON, check configuration
 * names against the open project, and upgrade older stored configurations for two known plugins.
 * They also save and delete configurations and route a chosen configuration to the window that
 * asked for it. The static Model is shared with the project explorer, label explorer and
 * capture-data models, so deleting or saving changes several views at once. LoadPluginDetails
 * attaches a plugin first and then fills the display fields in a fixed order, because the sensor
 * summary can fall back to the sensor text built just before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.CaptureConfiguration;
using DataStudio.Models.Capture.PluginHelpers.EmptyDevice;
using Newtonsoft.Json;
using DevicePluginHelpers = DataStudio.Models.Capture.PluginHelpers;

namespace DataStudio.Support
{
    public static class SensorConfigurationSupport
    {
        /// <summary>
        /// Shared view-model state for the configuration window. It holds the name being typed, the
        /// selectable list, the current selection, which window opened the selector, and the
        /// file-import flag.
        /// </summary>
        public static readonly SensorConfigurationModel Model = new SensorConfigurationModel();
        
        // constants
        public const int REQUIRED_VERSION = 1;

        /// <summary>
        /// Any exception during deserialization, such as malformed JSON, is swallowed and reported
        /// as null, so callers must treat null as "could not parse".
        /// </summary>
        public static CaptureDeviceInfo LoadCaptureConfiguration(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<CaptureDeviceInfo>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks whether a name can be used for a configuration
        /// </summary>
        /// <param name="newValue">the new configuration_name value</param>
        /// <param name="currentConfiguration">if renaming, the current configuration being renamed</param>
        /// <returns>An error message, or null if the value is valid for config names</returns>
        public static string CheckConfigurationName(string newValue, CaptureConfiguration currentConfiguration)
        {
            // Trimming first means a name of only spaces counts as empty, and leading or trailing
            // spaces never reach the duplicate check; a null name stays null and fails the next
            // check.
            newValue = newValue?.Trim();
            if (string.IsNullOrEmpty(newValue))
            {
                return "Name cannot be empty";
            }

            // The same invalid-character rule used for labels in the project explorer also applies
            // to configuration names.
            if (ProjectExplorerSupport.InvalidLabelRegex.IsMatch(newValue))
            {
                return $"The name '{newValue}' contains invalid characters";
            }

            // Matching ignores case, and the configuration being renamed is excluded by LocalId.
            // So renaming "Motion" to "motion" passes, while a different configuration already
            // called "Motion" produces the error below.
            var alreadyExists = ProjectExplorerSupport.Model.CaptureConfigurations.FirstOrDefault(s => s.Name.Equals(newValue, StringComparison.OrdinalIgnoreCase) && s.LocalId != currentConfiguration?.LocalId);
            if (alreadyExists != null)
            {
                return $"A configuration already exists in the current project with the name '{newValue}'";
            }

            return null;
        }

        /// <summary>
        /// On window load, we check for changes that should be added to the db.
        /// This is here so updates can be made when client updates, but shouldn't be able to modify a users config.
        /// </summary>
        /// <param name="captureConfiguration"></param>
        public static bool CheckForCaptureConfigurationUpdates(CaptureConfiguration captureConfiguration)
        {
            // Returns false only when there is no sensor configuration or an old sample rate
            // cannot be mapped. The Model-level save happens only when something was actually
            // changed.
            bool updated = false;
            var currentConfig = captureConfiguration.SensorConfiguration;
            if (currentConfig == null)
            {
                return false;
            }

            // Missing plugin and protocol ids are backfilled from the attached DevicePlugin, so
            // DevicePlugin must already be set (LoadPluginDetails does this) whenever these ids
            // are absent.
            if (!currentConfig.PluginUuid.HasValue)
            {
                currentConfig.PluginUuid = captureConfiguration.DevicePlugin.Uuid;
                updated = true;
            }
            if (!currentConfig.ProtocolUuid.HasValue)
            {
                currentConfig.ProtocolUuid = captureConfiguration.DevicePlugin.ProtocolUuid;
                updated = true;
            }

            if (currentConfig.PluginUuid == DevicePluginHelpers.GenericSimpleDevice.QuickFeather.QuickFeatherSimplePluginHelper.UUID)
            {
                // Only the first capture source is examined, and First() throws if the
                // configuration has no sources.
                var currentSource = currentConfig.CaptureSources.First();
                // The sample-rate check applies only to sources whose name contains "motion" in
                // any casing; other sources leave the method here.
                if (!currentSource.Name.ToLower().Contains("motion"))
                {
                    return true;
                }

                // These are the rates currently accepted for this plugin; a source already at one
                // of them needs no change.
                List<int> validSampleRates = new List<int>() {333, 250, 200, 100, 50};
                if (validSampleRates.Contains(currentSource.SampleRate))
                {
                    return true;
                }

                //These are old sample rates for the quick feather.
                switch (currentSource.SampleRate)
                {
                    // Old rates are mapped to their nearest current rate, for example 105 becomes
                    // 100, and the change is saved further down.
                    case 54:
                        currentSource.SampleRate = 50;
                        updated = true;
                        break;
                    case 105:
                        currentSource.SampleRate = 100;
                        updated = true;
                        break;
                    case 210:
                        currentSource.SampleRate = 200;
                        updated = true;
                        break;
                    // Any other old rate, such as 400, has no mapping: the user is told to create
                    // a new configuration, and nothing is written.
                    default:
                        //return false to show prompt and do nothing
                        LogManager.ErrorToast(
                            "Your sensor configuration was configured with a sample rate that is no longer valid. Please create a new configuration to use this sensor");
                        return false;
                }
            }
            else if (currentConfig.PluginUuid == DevicePluginHelpers.GenericSimpleDevice.Nano33BleSense.Nano33BleSensePluginHelper.UUID)
            {
                var currentSource = currentConfig.CaptureSources.First();
                // For each accelerometer or gyroscope without column suffixes, the default X/Y/Z
                // axis suffixes are added so its columns get distinct names.
                foreach (var sensor in currentSource.SensorInfos)
                {
                    if ((sensor.Type == "Accelerometer" || sensor.Type == "Gyroscope") &&
                        (sensor.ColumnSuffixNames == null || sensor.ColumnSuffixNames.Count == 0))
                    {
                        sensor.ColumnSuffixNames = new List<string>() { "X", "Y", "Z" };
                        updated = true;
                    }
                }
            }

            // Changes are persisted only when a field was rewritten. A failed save shows a toast,
            // but the method still returns true.
            if (updated)
            {
                var res = captureConfiguration.Update();
                if (!res.Success)
                {
                    res.PrintErrorToast($"Could not save configuration");
                }
            }

            return true;
        }

        public static void DeleteCaptureConfiguration(CaptureConfiguration captureConfiguration)
        {
            // The configuration is removed from storage first. In-memory lists and selections are
            // touched only if that succeeds, so a failed delete leaves the UI unchanged.
            var res = captureConfiguration.Remove();
            if (res.Success)
            {

                // remove from list
                ProjectExplorerSupport.Model.CaptureConfigurations.Remove(captureConfiguration);
                Model.SelectCaptureConfigurationList.Remove(captureConfiguration);

                // Selections in other views are cleared when they point at the deleted
                // configuration, compared by LocalId, so no view keeps a reference to a removed
                // record.
                if (LabelExplorerSupport.Model.CurrentFileCaptureConfiguration?.LocalId == captureConfiguration.LocalId)
                {
                    LabelExplorerSupport.Model.CurrentFileCaptureConfiguration = null;
                }

                if (CaptureDataSupport.Model.CurrentCaptureConfiguration?.LocalId == captureConfiguration.LocalId)
                {
                    CaptureDataSupport.Model.CurrentCaptureConfiguration = null;
                }

                //Set files with this capture configuration to null
                var captureFiles = ProjectExplorerSupport.Model.CaptureFileInfos.Where(c => c.CaptureConfiguration != null && c.CaptureConfiguration.LocalId == captureConfiguration.LocalId);
                // Capture files that used this configuration lose their reference in memory.
                foreach (var f in captureFiles)
                {
                    f.CaptureConfiguration = null;
                }

                // Listeners are notified once, after every list and reference has been updated.
                Model.CaptureConfigurationsChanged();

                LogManager.SuccessToast($"'{captureConfiguration.Name}' deleted");
                return;
            }

            // The detailed error goes to the log, while the user sees a short toast.
            LogManager.Error(res.ErrorMessage);
            LogManager.ErrorToast("Could not delete configuration. See log for details");
        }

        public static bool SaveCaptureConfiguration(CaptureConfiguration captureConfiguration)
        {
            // The trimmed name is written back so that the name validated and the name stored are
            // identical.
            Model.ConfigurationName = Model.ConfigurationName?.Trim();
            // Passing the configuration itself excludes it from the duplicate-name check.
            var error = CheckConfigurationName(Model.ConfigurationName, captureConfiguration);
            if (error != null)
            {
                LogManager.ErrorToast(error);
                return false;
            }

            // update model
            captureConfiguration.Name = Model.ConfigurationName;

            // The configuration is persisted before it is added to the project's list, so a failed
            // Add leaves the list unchanged.
            var res = captureConfiguration.Add();
            if (!res.Success)
            {
                res.PrintErrorToast("Could not save configuration");
                return false;
            }

            LogManager.SuccessToast($"'{captureConfiguration.Name}' configuration created");

            // add to configuration panel
            ProjectExplorerSupport.Model.CaptureConfigurations.Add(captureConfiguration);

            return true;
        }

        /// <summary>
        /// Upon finishing import process, update bindings with the selected capture configuration
        /// </summary>
        public static async Task UpdateCaptureConfigurationBindings()
        {
            // The selected configuration goes wherever the selector was opened from. For any other
            // origin, nothing is bound and the selection is simply cleared.
            switch (Model.WindowOrigin)
            {
                case WindowOriginSensorConfiguration.Import:
                    ImportSupport.ImportModel.ImportCaptureConfiguration = Model.SelectedCaptureConfiguration;
                    // IsFileImport is cleared before the import runs, and the import is awaited so
                    // that the selection is cleared only after it finishes.
                    Model.IsFileImport = false;
                    await ImportSupport.ImportFiles();
                    break;
                case WindowOriginSensorConfiguration.DataCollection:
                    CaptureDataSupport.Model.CurrentCaptureConfiguration = Model.SelectedCaptureConfiguration;
                    // The id is remembered in project settings so the same configuration can be
                    // preselected next time. LocalId.Value requires the selected configuration to
                    // have been saved.
                    ProjectExplorerSupport.Model.CurrentProject.Settings.LastCaptureConfigurationId = Model.SelectedCaptureConfiguration.LocalId.Value;
                    SettingsSupport.SaveProjectSettings();
                    break;
                case WindowOriginSensorConfiguration.ProjectExplorer:
                    var captureFiles = ProjectExplorerSupport.Model.SelectedCaptureFiles;
                    var captureConfiguration = Model.SelectedCaptureConfiguration;
                    
                    // The chosen configuration is applied to every capture file currently selected
                    // in the project explorer.
                    await ProjectExplorerSupport.UpdateCaptureConfiguration(captureFiles, captureConfiguration);
                    break;
            }

            // The selection is cleared after every branch so the next opening of the window starts
            // empty.
            Model.SelectedCaptureConfiguration = null;
        }

        public static void LoadPluginDetails(CaptureConfiguration captureConfiguration, DevicePluginDto devicePluginDto)
        {
            if (captureConfiguration == null)
            {
                return;
            }

            // The plugin is attached before the loaders run because the plugin-name and summary
            // loaders read it.
            captureConfiguration.DevicePlugin = devicePluginDto;
            try
            {
                // Order matters: LoadSensorText must run before LoadSensorSummary, which falls
                // back to SensorText when a source or plugin is missing.
                LoadSampleRate(captureConfiguration);
                LoadDevicePluginName(captureConfiguration);
                LoadSensorText(captureConfiguration);
                LoadSensorSummary(captureConfiguration);
            }
            catch (Exception ex)
            {
                // Any loader exception stops the remaining loaders, so fields set before the
                // failure keep their new values and later ones keep their old values.
                LogManager.ErrorToast($"Could not load details in sensor configuration '{captureConfiguration.Name}'. The plugin associated with this sensor configuration may be invalid.");
                LogManager.ServerLog("LoadPluginDetails", ex);
            }
        }
        
        private static void LoadSampleRate(CaptureConfiguration captureConfiguration)
        {
            // Only the first capture source is used, and the rate falls back to 0 when there is
            // none.
            var captureSource = captureConfiguration?.SensorConfiguration?.CaptureSources.FirstOrDefault();
            if (captureSource != null)
            {
                captureConfiguration.SampleRate = captureSource.SampleRate;
            }
            else
            {
                captureConfiguration.SampleRate = 0;
            }
        }
        
        private static void LoadDevicePluginName(CaptureConfiguration captureConfiguration)
        {
            var devicePlugin = captureConfiguration?.DevicePlugin;

            if (devicePlugin is not null)
            {
                // Configurations using the empty-device protocol show "N/A" instead of a
                // manufacturer and device name.
                if (devicePlugin.ProtocolUuid == EmptyDevicePluginHelper.PROTOCOL_UUID)
                {
                    captureConfiguration.DevicePluginName = "N/A";
                }
                else
                {
                    // For example, manufacturer "Acme" and device "Board" give "Acme Board".
                    captureConfiguration.DevicePluginName = $"{devicePlugin.DeviceManufacturer} {devicePlugin.DeviceName}";
                }
            }
            else
            {
                captureConfiguration.DevicePluginName = "Not Found";
            }
        }
        
        private static void LoadSensorText(CaptureConfiguration captureConfiguration)
        {
            var sensorText = new List<string>();
            var captureSource = captureConfiguration?.SensorConfiguration?.CaptureSources.FirstOrDefault();
            if (captureSource != null)
            {
                // Sensor types of the first capture source are collected in order, for example
                // "Accelerometer, Gyroscope"; an empty list becomes "N/A".
                foreach (var sensor in captureSource.SensorInfos)
                {
                     sensorText.Add(sensor.Type);
                }
            }

            if (sensorText.Count > 0)
            {
                captureConfiguration.SensorText = string.Join(", ", sensorText);
            }
            else
            {
                captureConfiguration.SensorText = "N/A";
            }
        }
        
        private static void LoadSensorSummary(CaptureConfiguration captureConfiguration)
        {
            var devicePlugin = captureConfiguration?.DevicePlugin;
            var captureSource = captureConfiguration?.SensorConfiguration?.CaptureSources?.FirstOrDefault();
            
            // Without a capture source or plugin, nothing can be matched, so the summary reuses
            // the sensor text set earlier.
            if (captureSource is null || devicePlugin is null)
            {
                captureConfiguration.SensorSummary = captureConfiguration.SensorText;
                return;
            }

            // The plugin's capture source is found by exact, case-sensitive name equality with the
            // stored source name.
            var matchCaptureSource = devicePlugin.CaptureSources?.FirstOrDefault(c => c.Name.Equals(captureSource.Name));
            if (matchCaptureSource is null)
            {
                captureConfiguration.SensorSummary = $"Could not find '{captureSource.Name}' in plugin capture_sources";
                return;
            }
            
            string summary = "";
            // sensorIndex counts sensors found in the plugin, and a newline separates entries once
            // at least one has been counted.
            int sensorIndex = 0;
            foreach (var sensor in captureSource.SensorInfos)
            {
                if (sensorIndex != 0)
                {
                    summary += "\n";
                }

                // Each stored sensor is matched to the plugin's sensor of the same type; unmatched
                // types are reported inline rather than failing the whole summary.
                var matchSensor = matchCaptureSource.DevicePluginSensors.FirstOrDefault(c => c.Type.Equals(sensor.Type));
                if (matchSensor is null)
                {
                    summary += $"{sensor.Type} not found";
                    continue;
                }

                summary += matchSensor.Type;
                if (sensor.Parameters != null && sensor.Parameters.Count > 0)
                {
                    foreach (var parameter in sensor.Parameters)
                    {
                        // Each stored parameter is looked up by name, and then its stored value is
                        // looked up among that parameter's allowed values.
                        var matchParameter = matchSensor.Parameters.FirstOrDefault(c => c.Name.Equals(parameter.Name));
                        if (matchParameter is null)
                        {
                            summary += $"\n{parameter.Name} not found";
                            continue;
                        }

                        var matchParameterValue = matchParameter.Values.FirstOrDefault(c => c.Value.Equals(parameter.Value));
                        if (matchParameterValue is null)
                        {
                            summary += $"\n{parameter.Value} not found";
                            continue;
                        }

                        // For example, parameter "Range" whose value 3 maps to display "4G" with 1
                        // byte adds the line "Range: 4G (Value: 3, Bytes: 1)".
                        summary += $"\n{matchParameter.Name}: {matchParameterValue.DisplayValue} (Value: {matchParameterValue.Value}, Bytes: {matchParameterValue.NumBytes})";
                    }
                }
                sensorIndex++;
            }

            // An empty summary, as when the source has no sensors, is shown as "N/A".
            if (string.IsNullOrEmpty(summary))
            {
                summary = "N/A";
            }

            captureConfiguration.SensorSummary = summary;
        }
    }
}
