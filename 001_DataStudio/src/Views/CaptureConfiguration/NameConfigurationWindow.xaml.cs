/*
 * The naming step of the capture-configuration flow, which saves the selected capture
 * configuration. Cancel goes back a step and picks the previous window by the selected plugin's
 * protocol. Save and the Return key both run MakeUpdates. It saves, refreshes the channel
 * bindings, clears the selected plugin, imports files for a file import, and reopens the
 * find-devices window when the flow began there.
 */
using DataStudio.Common.Utilities;
using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Models.Capture.PluginHelpers.EmptyDevice;
using DataStudio.Support;
using DataStudio.Views.Capture;
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataStudio.Views.CaptureConfiguration
{
    /// <summary>
    /// Interaction logic for NameConfigurationWindow.xaml
    /// </summary>
    public partial class NameConfigurationWindow : ChildWindowBase
    {
        public NameConfigurationWindow()
        {
            InitializeComponent();
        }

        private async void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            //Open previous window
            if (DevicePluginSupport.Model.SelectedDevicePlugin.ProtocolUuid == EmptyDevicePluginHelper.PROTOCOL_UUID)
            {
                // Empty-device plugins reach this window from the sample-rate step, so cancel
                // returns them there, and all other plugins go back to sensor parameters.
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SampleRateWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }
            else
            {
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SensorParametersWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }

            Close();
        }

        private void ConfigurationNameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Pushing the text to its source on every change keeps the model current when Return
            // is pressed while the box still has focus, because a TextBox binding normally updates
            // only on lost focus.
            ConfigurationNameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private async void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            await MakeUpdates();
        }

        private async void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // PreviewKeyDown tunnels through the whole window, so Return saves from any
                // control in it.
                case Key.Return: await MakeUpdates();
                    break;
            }
        }

        private async Task MakeUpdates()
        {
            // The disabled button acts as a busy flag, so a second Return or click during a save
            // returns immediately.
            if (!ButtonSave.IsEnabled)
                return;
            ButtonSave.IsEnabled = false;
            Cursor = Cursors.Wait; // busy from here one
            try
            {
                // updates selected capture configuration based on inputs
                bool success = SensorConfigurationSupport.SaveCaptureConfiguration(SensorConfigurationSupport.Model.SelectedCaptureConfiguration);
                // A failed save leaves the window open, and the finally block restores the button
                // and cursor.
                if (!success)
                    return;

                // update selected capture configuration with set channel display names
                await SensorConfigurationSupport.UpdateCaptureConfigurationBindings();
                DevicePluginSupport.Model.SelectedDevicePlugin = null;
                
                if (SensorConfigurationSupport.Model.IsFileImport)
                {
                    await ImportSupport.ImportFiles();
                }

                if (SensorConfigurationSupport.Model.WindowOrigin == Enumerations.WindowOriginSensorConfiguration.FindDevices)
                {
                    // The find-devices window is opened through ThreadInvoke without awaiting it,
                    // so Close below runs without waiting for it.
                    ObjectHelper.ThreadInvoke(async () =>
                    { await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new FindDevicesWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow); });

                    
                }
                
                Close();
            }
            finally
            {
                // This runs on both success and failure, which lets a retry happen after a failed
                // save.
                ButtonSave.IsEnabled = true;
                Cursor = null;
            }
            
        }
    }
}
