/*
 * A child window for scanning for devices and choosing one before connecting. The scan button
 * reads the selected connection method and starts or stops either a Bluetooth scan on the capture
 * model or a serial-port scan run on a background thread. The done button and a list double-click
 * both finish through Done, which runs the find-devices rules and, only when they pass, queues
 * connection setup and closes. Closing the window by any route stops whichever scan is still
 * running.
 */
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Windows.Devices.Radios;
using DataStudio.Common.Utilities;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.Capture
{
    /// <summary>
    /// Interaction logic for FindDevicesWindow.xaml
    /// </summary>
    public partial class FindDevicesWindow : ChildWindowBase
    {
        #region FINDDEVICEWINDOW INITIAL CONFIG

        /// <summary>
        /// Initializes new, blank instance of an FindDevicesWindow
        /// </summary>
        public FindDevicesWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region UI EVENT HANDLERS

        /// <summary>
        /// Begins scanning for available devices matching the criterion of the current plugin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Scan_Click(object sender, RoutedEventArgs e)
        {
            // A null method or a value of 0 means Bluetooth and 1 means serial; any other value
            // makes the click do nothing.
            if (CaptureDataSupport.Model.SelectedConnectionMethod == null ||
               CaptureDataSupport.Model.SelectedConnectionMethod.Value == 0L)
            {
                IReadOnlyList<Radio> radios = await Radio.GetRadiosAsync();
                //It's possible that on a machine without sufficient permissions or with no bluetooth hardware that
                // we'll get back here without any radios.
                Radio bluetoothRadio = radios.FirstOrDefault(radio => radio.Kind == RadioKind.Bluetooth);
                // The scan is blocked only when a Bluetooth radio is found and it is off or
                // disabled; with no radio found, bluetoothRadio is null and the scan still starts.
                if (bluetoothRadio != null && (bluetoothRadio.State == RadioState.Off || bluetoothRadio.State == RadioState.Disabled))
                {
                    LogManager.InfoToast("Enable Windows Bluetooth setting to scan for devices");
                    return;
                }

                // The same button toggles, so a click during a running scan stops it instead of
                // starting another.
                if(CaptureDataSupport.Model.IsScanning)
                    CaptureDataSupport.Model.StopScan();
                else
                    CaptureDataSupport.Model.StartScan();
            }
            else if (CaptureDataSupport.Model.SelectedConnectionMethod.Value == 1L)
            {
                // The serial scan goes to a background thread, while stopping it is called
                // directly.
                if (CaptureDataSupport.Model.IsScanning)
                    CaptureDataSupport.StopScanForSerialPorts();
                else
                    ObjectHelper.RunBackgroundThread(() => { CaptureDataSupport.ScanForSerialPorts(); });
            }
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            Done();
        }

        private void Done()
        {
            // Disabling the button stops a second click from re-entering while the rules run, and
            // the finally block re-enables it on every exit, including the early return.
            ButtonDone.IsEnabled = false;
            try
            {
                bool success = CaptureDataSupport.RunFindDevicesBusinessRules();
                // When the rules fail the window stays open so the user can change the selection.
                if (!success)
                    return;
                // run in background to keep hardware registration IO off UI thread
                ObjectHelper.ThreadInvoke(async () => { await CaptureDataSupport.SetupDeviceConnectionAndConnect(); });
                
                // Close runs right after the connection work is queued and does not wait for it to
                // finish.
                Close();
            }
            finally
            {
                ButtonDone.IsEnabled = true;
            }
        }

        private void ChildWindow_Closing(object sender, CancelEventArgs e)
        {
            if (CaptureDataSupport.Model.IsScanning)
            {
                // With the null-conditional, a null method falls to StopScan, which matches
                // Scan_Click treating null as Bluetooth.
                if (CaptureDataSupport.Model.SelectedConnectionMethod?.Value == 1L)
                {
                    CaptureDataSupport.StopScanForSerialPorts();
                }
                else
                {
                    CaptureDataSupport.Model.StopScan();
                }
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Done();
        }

        #endregion
    }
}
