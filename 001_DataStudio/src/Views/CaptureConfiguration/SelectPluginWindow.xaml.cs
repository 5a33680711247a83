/*
 * Shows the available device plugins in a sortable, resizable list;
 * SelectCaptureConfigurationWindow opens it with the window origin. Next, double-click and View
 * Details all open PluginDetailsWindow and then close this window. Skip, after a Yes confirmation,
 * selects the plugin whose Uuid equals EmptyDevicePluginHelper.UUID and jumps to SampleRateWindow
 * instead. Cancel clears the selected plugin and reopens SelectCaptureConfigurationWindow with the
 * origin kept on SensorConfigurationSupport.Model, so the user can move back and forth between the
 * two windows.
 */
using MahApps.Metro.SimpleChildWindow;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.EmptyDevice;

namespace DataStudio.Views.CaptureConfiguration
{
    public partial class SelectPluginWindow : ChildWindowBase
    {
        /// <summary>
        /// Column width bounds handed to ListViewWidthHandler on each header drag.
        /// </summary>
        private const int MAX_WIDTH = 800;
        private const int MIN_WIDTH = 35;

        /// <summary>
        /// Previous sort header and adorner, updated by reference by the sort helper on each header
        /// click.
        /// </summary>
        private System.Windows.Controls.GridViewColumnHeader lastSortColumn;
        private SortAdorner lastSortAdorner;

        public SelectPluginWindow(DataStudio.Common.Utilities.Enumerations.WindowOriginSensorConfiguration windowOrigin)
        {
            // Written to the shared model so Cancel can rebuild the configuration window with the
            // same origin.
            SensorConfigurationSupport.Model.WindowOrigin = windowOrigin;

            InitializeComponent();

            // As in the configuration window, handledEventsToo is true so header resize drags
            // reach the width handler.
            ListViewDevicePlugins.AddHandler(System.Windows.Controls.Primitives.Thumb.DragDeltaEvent, new System.Windows.Controls.Primitives.DragDeltaEventHandler(HeaderListView_DragDelta), true);

            var sortDescriptions = ListViewDevicePlugins.Items.SortDescriptions.ToList();

            // The default sort is applied only when none exists. Custom plugins come first, since
            // a descending sort on a bool puts true ahead of false, then manufacturer, device name
            // and capture protocol text, each ascending.
            if (sortDescriptions.Count == 0)
            {
                ListViewDevicePlugins.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription("IsCustom", System.ComponentModel.ListSortDirection.Descending));
                ListViewDevicePlugins.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription("DeviceManufacturer", System.ComponentModel.ListSortDirection.Ascending));
                ListViewDevicePlugins.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription("DeviceName", System.ComponentModel.ListSortDirection.Ascending));
                ListViewDevicePlugins.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription("CaptureProtocolText", System.ComponentModel.ListSortDirection.Ascending));
            }
        }

        private async void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // reset the selected plugin
            DevicePluginSupport.Model.SelectedDevicePlugin = null;

            // The configuration window is shown before this one closes, and it reloads its list in
            // its own constructor.
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(
                            new SelectCaptureConfigurationWindow(SensorConfigurationSupport.Model.WindowOrigin));

            Close();
        }

        private async void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            await Next();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the documentation page on adding custom device firmware.
            HyperLinkHelper.OpenHyperlink("https://docs.example/documentation/data-studio/adding-custom-device-firmware.html");
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            ObjectHelper.ListViewSortColumnHandler(
                ListViewDevicePlugins,
                sender as System.Windows.Controls.GridViewColumnHeader,
                ref lastSortColumn,
                ref lastSortAdorner);
        }

        private void HeaderListView_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            ObjectHelper.ListViewWidthHandler(e.OriginalSource as System.Windows.Controls.Primitives.Thumb, MAX_WIDTH, MIN_WIDTH);
        }

        private async void ButtonNoPlugin_Click(object sender, RoutedEventArgs e)
        {
            var confirmMessage = "Are you sure you want to skip this step?";
            var confirmMessageResult = MessageBox.Show(
                confirmMessage,
                "Skip",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // Anything but Yes cancels the skip and changes no state.
            if (confirmMessageResult != MessageBoxResult.Yes)
            {
                return;
            }

            // Skipping selects the plugin whose Uuid equals EmptyDevicePluginHelper.UUID, and the
            // flow goes straight to SampleRateWindow, bypassing PluginDetailsWindow.
            var device = DevicePluginSupport.Model.AvailableDevicePlugins.FirstOrDefault(c => c.Uuid.Equals(EmptyDevicePluginHelper.UUID));

            DevicePluginSupport.Model.SelectedDevicePlugin = device;
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SampleRateWindow());

            Close();
        }

        private async void MenuItem_ViewDetails_Click(object sender, RoutedEventArgs e)
        {
            // Behaves exactly like Next: viewing details and continuing both lead to
            // PluginDetailsWindow.
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new PluginDetailsWindow());

            Close();
        }

        private async void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await Next();
        }

        /// <summary>
        /// Shared by the Next button and double-click. The selected plugin stays on
        /// DevicePluginSupport.Model and is not passed to the details window.
        /// </summary>
        private async Task Next()
        {
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new PluginDetailsWindow());

            Close();
        }
    }
}
