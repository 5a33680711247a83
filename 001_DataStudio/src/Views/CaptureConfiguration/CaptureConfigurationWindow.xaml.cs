/*
 * Window code that shows a capture configuration's plugin details. It sets the given configuration
 * as the selected one on the shared sensor configuration model, and it lets the user copy plugin
 * links or open them after a yes/no prompt. On closing, it clears that selection unless told not
 * to. Mouse-wheel scrolling over the list is passed on to the enclosing details scroll viewer.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Support;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace DataStudio.Views.CaptureConfiguration
{
    /// <summary>
    /// Interaction logic for CaptureConfigurationWindow.xaml
    /// </summary>
    public partial class CaptureConfigurationWindow : ChildWindowBase
    {
        #region Constructor

        public CaptureConfigurationWindow(BusinessAccess.CaptureConfiguration captureConfiguration, bool clearOnExit = true)
        {
            // This is set before InitializeComponent so the selection is already on the model when
            // the window's content is built.
            SensorConfigurationSupport.Model.SelectedCaptureConfiguration = captureConfiguration;
            this.clearOnExit = clearOnExit;
            this.InitializeComponent();
        }

        #endregion

        #region Private Fields

        private bool clearOnExit;

        #endregion

        #region Event Handlers

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            PluginLink link = (sender as MenuItem).DataContext as PluginLink;
            Clipboard.SetText(link.Link);
        }

        private void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive Delta means the wheel moved up, so subtracting it scrolls the outer
            // viewer up. For example, Delta 120 at offset 300 moves the view to offset 180.
            ScrollViewerPluginDetails.ScrollToVerticalOffset(ScrollViewerPluginDetails.ContentVerticalOffset - e.Delta);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            PluginLink link = (sender as Hyperlink).DataContext as PluginLink;

            string text = $"{link.Link}\n\nThis will open the external link above in a new browser window.\n\nDo you want to continue?";

            MessageBoxResult result = MessageBox.Show(text, "Open External Link", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (result == MessageBoxResult.Yes)
            {
                HyperLinkHelper.OpenHyperlink(link.Link);
            }
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Passing false for clearOnExit keeps the selection on the shared model after this
            // window closes.
            if (clearOnExit)
            {
                SensorConfigurationSupport.Model.SelectedCaptureConfiguration = null;
            }
        }

        #endregion
    }
}
