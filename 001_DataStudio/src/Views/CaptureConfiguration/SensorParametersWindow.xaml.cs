/*
 * Handles the sensor-parameter step of the capture-configuration wizard. Next applies the setup
 * and moves on to naming, and Cancel goes back to a new plugin details window.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DataStudio.Views.CaptureConfiguration
{
    public partial class SensorParametersWindow : ChildWindowBase
    {
        public SensorParametersWindow()
        {
            InitializeComponent();
        }
        private async void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button blocks repeat clicks while setup and the next window run. The
            // finally block turns it back on at every exit, including a failed setup or an
            // exception.
            ButtonNext.IsEnabled = false;

            try
            {
                bool _setupCaptureConfigurationSuccess = DevicePluginSupport.SetupCaptureConfiguration();
                if (!_setupCaptureConfigurationSuccess)
                {
                    // A failed setup keeps the user on this step with the window still open.
                    return;
                }
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new NameConfigurationWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
                Close();
            }
            finally
            {
                ButtonNext.IsEnabled = true;
            }
        }
        private async void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new PluginDetailsWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
            Close();
        }
    }
}
