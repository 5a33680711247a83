/*
 * Dialog that lets the user pick a sensor protocol for an imported device plugin and saves the
 * plugin with that protocol. The selection lives in shared state on DevicePluginSupport.Model, not
 * in this window. Select saves and closes on success, and every close clears that shared
 * selection.
 */
using System.ComponentModel;
using System.Windows;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Support;

namespace DataStudio.Views.CaptureConfiguration
{
    /// <summary>
    /// Interaction logic for SelectProtocolWindow.xaml
    /// </summary>
    public partial class SelectProtocolWindow
    {
        private readonly DevicePluginDto importedDevicePluginDto;
        public SelectProtocolWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before the plugin is
        /// stored.
        /// </summary>
        public SelectProtocolWindow(DevicePluginDto pluginSensorConfig) : this()
        {
            importedDevicePluginDto = pluginSensorConfig;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // With no protocol chosen, an error toast is shown and the window stays open.
            if (DevicePluginSupport.Model.SelectedSensorProtocolMap == null)
            {
                LogManager.ErrorToast("Select a protocol to continue");
                return;
            }

            var currentSelectedProtocol = DevicePluginSupport.Model.SelectedSensorProtocolMap;
            var isSavedSuccessful = DevicePluginSupport.SavePlugin(importedDevicePluginDto, currentSelectedProtocol);
            // If the save fails, the window stays open and shows no toast of its own.
            if (isSavedSuccessful)
            {
                LogManager.SuccessToast($"Device plugin '{importedDevicePluginDto.DeviceName}' imported");
                Close();
            }
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close, whether after Cancel or a successful Select, so a protocol
            // chosen here does not carry over into the next time this window opens.
            DevicePluginSupport.Model.SelectedSensorProtocolMap = null;
        }
    }
}
