using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;

// ReSharper disable once CheckNamespace
namespace DataStudio.Views.CaptureConfiguration
{
    /// <summary>
    /// Interaction logic for SampleRateWindow.xaml
    /// </summary>
    public partial class SampleRateWindow : ChildWindowBase
    {
        /// <summary>
        /// This constructor is used if we are expecting the user to enter a sample rate, likely for unknown hardware.
        /// </summary>
        public SampleRateWindow()
        {
            InitializeComponent();
        }

        private async void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The plugin is cleared before going back, so plugin selection starts again from
            // nothing.
            DevicePluginSupport.Model.SelectedDevicePlugin = null;
            //Open previous window
            await ChildWindowManager.ShowChildWindowAsync(
                MainWindowSupport.CurrentWindow, 
                new SelectPluginWindow(
                    SensorConfigurationSupport.Model.WindowOrigin), 
                    ChildWindowManager.OverlayFillBehavior.FullWindow);
                    
            Close();
        }

        private async void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            await MakeUpdates();
        }

        private async void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return: await MakeUpdates();
                    break;
            }
        }

        private async Task MakeUpdates()
        {
            if (!ButtonNext.IsEnabled)
                return;
            // The button is disabled before the binding update and stays that way until finally,
            // so repeated Enter presses do not set up the configuration more than once.
            ButtonNext.IsEnabled = false;
            //in case user switches between suggested and entered input 
            //manually update sample rate binding so the model is aware of what's in the UI
            TextBoxSampleRate.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            try
            {
                //create configuration
                bool success = DevicePluginSupport.SetupCaptureConfiguration();
                // When setup fails this window stays open, and finally turns Next back on so the
                // rate can be fixed.
                if (!success)
                    return;

                //open name configuration window
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new NameConfigurationWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);

                Close();
            }
            finally
            {
                ButtonNext.IsEnabled = true;
            }


        }
    }
}
