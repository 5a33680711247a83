/*
 * Drives a wizard step that shows plugin details and their links. Cancel and Next close this
 * window and then open a new child window over the main window, going back to plugin selection or
 * on to sensor parameters. A link can be copied from a menu or opened in a browser after a Yes/No
 * prompt.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace DataStudio.Views.CaptureConfiguration
{
    public partial class PluginDetailsWindow : ChildWindowBase
    {
        public PluginDetailsWindow()
        {            
            InitializeComponent();
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The clicked item's DataContext is expected to be the bound PluginLink, and its Link
            // text is what gets copied.
            PluginLink _pluginLink = (sender as MenuItem).DataContext as PluginLink;
            Clipboard.SetText(_pluginLink.Link);
        }
        private async void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // This window closes before the previous step opens, and the selection window is
            // rebuilt from the model's stored origin.
            Close();
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SelectPluginWindow(SensorConfigurationSupport.Model.WindowOrigin), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }
        private async void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            Close();
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SensorParametersWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel input is passed to the outer viewer, so scrolling over the list moves the
            // whole details panel. At offset 300, a Delta of 120 scrolls up to 180.
            ScrollViewerPluginDetails.ScrollToVerticalOffset(ScrollViewerPluginDetails.ContentVerticalOffset - e.Delta);
        }
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            PluginLink _pluginLink = (sender as Hyperlink).DataContext as PluginLink;
            string _externalURLMessage = _pluginLink.Link + "\n\nThis will open the external link above in a new browser window.\n\nDo you want to continue?";
            MessageBoxResult _messageBoxResult = MessageBox.Show(_externalURLMessage, "Open External Link", MessageBoxButton.YesNo, MessageBoxImage.Information);
            // Only an explicit Yes opens the link, and any other answer does nothing.
            if (_messageBoxResult == MessageBoxResult.Yes)
            {
                HyperLinkHelper.OpenHyperlink(_pluginLink.Link);
            }
        }
    }
}
