/*
 * Deletes the plugin that the user selected in the shared plugin model. If nothing is selected, a
 * toast asks for a selection and the window stays open. Otherwise the plugin is deleted, a success
 * toast appears only if the delete returned true, and the window closes in either case.
 */
using System.ComponentModel;
using System.Windows;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Support;

// ReSharper disable once CheckNamespace

namespace DataStudio.Views.CaptureConfiguration
{
    /// <summary>
    /// Interaction logic for DeletePluginWindow.xaml
    /// </summary>
    public partial class DeletePluginWindow : ChildWindowBase
    {
        public DeletePluginWindow()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            DevicePluginDto plugin = DevicePluginSupport.Model.SelectedPluginToDelete;

            if (plugin == null)
            {
                DataStudio.Support.LogManager.InfoToast("Select a plugin to delete");
                return;
            }

            bool deleted = DevicePluginSupport.DeletePlugin(plugin);
            if (deleted)
            {
                DataStudio.Support.LogManager.SuccessToast($"Device plugin '{plugin.DeviceName}' deleted");
            }

            // The window closes even when DeletePlugin returns false, and no toast is shown then.
            Close();
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Clearing the selection on every close, including cancel, means the next open starts
            // with nothing selected.
            DataStudio.Support.DevicePluginSupport.Model.SelectedPluginToDelete = null;
        }
    }
}
