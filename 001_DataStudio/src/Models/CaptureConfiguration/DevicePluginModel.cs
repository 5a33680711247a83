using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice;
using DataStudio.Models.Capture.PluginHelpers.MqttDevice;
using DataStudio.Support;

namespace DataStudio.Models.CaptureConfiguration
{
    /// <summary>
    /// The device-plugin catalogue (built-in plugins and those imported into the settings) and the
    /// choices of the capture-configuration wizard: plugin, capture source, sample rate, import
    /// protocol and the plugin to delete.
    /// </summary>
    public class DevicePluginModel : ObservableContent
    {
        private ObservableCollection<DevicePluginDto> availableDevicePlugins;
        private bool devicePluginsLoaded;
        private DevicePluginDto selectedDevicePlugin;
        private PluginCaptureSourceDto selectedSensorSource;
        private int? selectedSampleRate;
        private CaptureProtocol selectedSensorProtocolMap;
        private DevicePluginDto selectedPluginToDelete;

        /// <summary>
        /// Filled on first use, not in the constructor: DevicePluginSupport creates this model
        /// before its dictionary of built-in plugins exists.
        /// </summary>
        public ObservableCollection<DevicePluginDto> AvailableDevicePlugins
        {
            get
            {
                if (availableDevicePlugins == null)
                {
                    LoadAvailableDevicePlugins();
                }
                return availableDevicePlugins;
            }
        }

        /// <summary>
        /// False when the catalogue could not be built; capture mode is refused then.
        /// </summary>
        public bool DevicePluginsLoaded
        {
            get
            {
                if (availableDevicePlugins == null)
                {
                    LoadAvailableDevicePlugins();
                }
                return devicePluginsLoaded;
            }
        }

        /// <summary>
        /// The protocols an imported plugin can be saved with.
        /// </summary>
        public List<CaptureProtocol> SensorProtocolMapList { get; } = new List<CaptureProtocol>
        {
            new CaptureProtocol { DisplayName = "Simple Streaming", ProtocolUuid = GenericSimpleDevicePluginHelper.PROTOCOL_UUID },
            new CaptureProtocol { DisplayName = "MQTT-SN", ProtocolUuid = GenericMqttPluginHelper.PROTOCOL_UUID },
        };

        /// <summary>
        /// Choosing a plugin also chooses its default capture source (or its first one).
        /// </summary>
        public DevicePluginDto SelectedDevicePlugin
        {
            get => selectedDevicePlugin;
            set
            {
                selectedDevicePlugin = value;
                SelectedSensorSource = value?.CaptureSources?.FirstOrDefault(c => c.IsDefault) ?? value?.CaptureSources?.FirstOrDefault();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Choosing a source also sets its default sample rate, or its only one.
        /// </summary>
        public PluginCaptureSourceDto SelectedSensorSource
        {
            get => selectedSensorSource;
            set
            {
                selectedSensorSource = value;
                SelectedSampleRate = value?.DefaultSampleRate ?? (value?.SampleRates?.Count == 1 ? value.SampleRates[0] : null);
                OnPropertyChanged();
            }
        }

        public int? SelectedSampleRate
        {
            get => selectedSampleRate;
            set { selectedSampleRate = value; OnPropertyChanged(); }
        }

        public CaptureProtocol SelectedSensorProtocolMap
        {
            get => selectedSensorProtocolMap;
            set { selectedSensorProtocolMap = value; OnPropertyChanged(); }
        }

        public DevicePluginDto SelectedPluginToDelete
        {
            get => selectedPluginToDelete;
            set { selectedPluginToDelete = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Builds the catalogue: each built-in plugin helper's description, then each plugin saved
        /// in the settings, stamped by the helper of its protocol as SavePlugin does on import.
        /// </summary>
        private void LoadAvailableDevicePlugins()
        {
            availableDevicePlugins = new ObservableCollection<DevicePluginDto>();
            devicePluginsLoaded = true;
            foreach (var helperTypeName in DevicePluginSupport.DevicePluginDictionary.Values)
            {
                AddDevicePlugin(() => ((CapturePluginHelper)Activator.CreateInstance(Type.GetType(helperTypeName, true))).DevicePlugin);
            }

            foreach (var plugin in DevicePluginSupport.LoadDevicePlugins())
            {
                AddDevicePlugin(() => plugin.ProtocolUuid == GenericMqttPluginHelper.PROTOCOL_UUID
                    ? new GenericMqttPluginHelper(plugin).DevicePlugin
                    : new GenericSimpleDevicePluginHelper(plugin).DevicePlugin);
            }
        }

        /// <summary>
        /// A plugin whose helper cannot be built is left out and logged, and DevicePluginsLoaded
        /// then reports false; the others stay available.
        /// </summary>
        private void AddDevicePlugin(Func<DevicePluginDto> createPlugin)
        {
            try
            {
                availableDevicePlugins.Add(createPlugin());
            }
            catch (Exception ex)
            {
                devicePluginsLoaded = false;
                LogManager.Error("Device plugin could not be loaded: " + ex.GetBaseException().Message);
            }
        }
    }
}
