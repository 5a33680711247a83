/*
 * Lets the user pick a saved capture configuration from a sortable, resizable list. On Done or
 * double-click it refreshes the configuration bindings and closes, or sends the user on to plugin
 * selection. Shared state lives on SensorConfigurationSupport.Model: the constructor stores the
 * window origin and loads the list, the list's selection feeds Done, view, rename and delete, and
 * closing clears the selection. When no configurations exist, Done and the hyperlink both close
 * this window and open SelectPluginWindow with the same origin. When the origin is FindDevices, a
 * completed Done also opens the find-devices window.
 */
using MahApps.Metro.SimpleChildWindow;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DataStudio.Views.CaptureConfiguration
{
    public partial class SelectCaptureConfigurationWindow : ChildWindowBase
    {
        /// <summary>
        /// Upper and lower bounds handed to ListViewWidthHandler whenever a column header is
        /// dragged.
        /// </summary>
        private const int MAX_WIDTH = 800;
        private const int MIN_WIDTH = 35;

        /// <summary>
        /// Header and adorner from the previous sort click, passed by reference so the sort helper
        /// can move the indicator and keep both current for the next click.
        /// </summary>
        private System.Windows.Controls.GridViewColumnHeader lastSortColumn;
        private SortAdorner lastSortAdorner;

        public SelectCaptureConfigurationWindow(DataStudio.Common.Utilities.Enumerations.WindowOriginSensorConfiguration windowOrigin)
        {
            // Stored on the shared model before anything else, so Done, the hyperlink and the
            // plugin window can pass the same origin along.
            SensorConfigurationSupport.Model.WindowOrigin = windowOrigin;

            InitializeComponent();

            // Registered with handledEventsToo set to true, so column resize drags reach the width
            // handler even after the header has marked them handled.
            ListViewCaptureConfigurations.AddHandler(System.Windows.Controls.Primitives.Thumb.DragDeltaEvent, new System.Windows.Controls.Primitives.DragDeltaEventHandler(HeaderListView_DragDelta), true);

            var sortDescriptions = ListViewCaptureConfigurations.Items.SortDescriptions.ToList();

            // Adds a default ascending sort by Name only when none is present, so a sort the list
            // already carries is kept.
            if(sortDescriptions.Count == 0)
            {
                ListViewCaptureConfigurations.Items.SortDescriptions.Add(
                    new SortDescription("Name", ListSortDirection.Ascending));
            }

            SensorConfigurationSupport.Model.LoadCaptureConfigurationList(windowOrigin);
        }

        private async void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // During a file import, the import window is shown again before this one closes.
            if(SensorConfigurationSupport.Model.IsFileImport)
            {
                await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new Import.ImportWindow());
            }

            Close();
        }

        private async void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            await SelectConfiguration();
        }

        private async Task SelectConfiguration()
        {
            // Configurations exist but none is selected: only a toast is shown, and the window
            // stays open.
            if (SensorConfigurationSupport.Model.HasCaptureConfigurations &&
                SensorConfigurationSupport.Model.SelectedCaptureConfiguration == null)
            {
                LogManager.InfoToast("Select a configuration to continue");
                return;
            }

            // Empty list: there is nothing to select, so the user goes straight to plugin
            // selection.
            if (!SensorConfigurationSupport.Model.HasCaptureConfigurations)
            {
                Close();
                await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectPluginWindow(SensorConfigurationSupport.Model.WindowOrigin));

                return;
            }

            // Done is disabled and a wait cursor shown while the bindings update. The finally
            // block restores both even if the update throws, and in that case Close is never
            // reached and the window stays open.
            ButtonDone.IsEnabled = false;
            Cursor = System.Windows.Input.Cursors.Wait;

            try
            {
                await SensorConfigurationSupport.UpdateCaptureConfigurationBindings();

                // Only when the window was opened from device discovery is the find-devices window
                // handed to ObjectHelper.ThreadInvoke; this window closes after that call.
                if (SensorConfigurationSupport.Model.WindowOrigin == DataStudio.Common.Utilities.Enumerations.WindowOriginSensorConfiguration.FindDevices)
                {
                    ObjectHelper.ThreadInvoke(async () =>
                    {
                        await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new Capture.FindDevicesWindow());
                    });
                }

                Close();
            }
            finally
            {
                ButtonDone.IsEnabled = true;
                Cursor = null;
            }
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            ObjectHelper.ListViewSortColumnHandler(
                ListViewCaptureConfigurations,
                sender as System.Windows.Controls.GridViewColumnHeader,
                ref lastSortColumn,
                ref lastSortAdorner);
        }

        private async void MenuItem_ViewDetails_Click(object sender, RoutedEventArgs e)
        {
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(
                new CaptureConfigurationWindow(SensorConfigurationSupport.Model.SelectedCaptureConfiguration, clearOnExit: false));
        }

        private void MenuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            var selectedCaptureConfiguration = SensorConfigurationSupport.Model.SelectedCaptureConfiguration;
            var confirmMessage = "Are you sure you want to delete '" + selectedCaptureConfiguration.Name + "'?";

            // Counts saved files whose capture configuration has the same LocalId as the
            // selection. For example, 3 matches add "3 files have been saved with this
            // configuration." to the prompt, and no match adds the "not any files" line instead.
            var captureFilesInfo = ProjectExplorerSupport.Model.CaptureFileInfos.Where(
                        c => c.CaptureConfiguration?.LocalId == selectedCaptureConfiguration.LocalId);

            var captureFileCount = captureFilesInfo.Count();

            if (captureFileCount > 0)
            {
                confirmMessage += string.Format("\n\n{0} files have been saved with this configuration.", captureFileCount);
            }
            else
            {
                confirmMessage += "\nThere are not any files currently saved with this configuration.";
            }

            var confirmMessageResult = MessageBox.Show(
                confirmMessage,
                "Delete configuration",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // Deletion happens only on Yes; No leaves everything unchanged.
            if (confirmMessageResult == MessageBoxResult.Yes)
            {
                SensorConfigurationSupport.DeleteCaptureConfiguration(selectedCaptureConfiguration);
            }
        }

        private void HeaderListView_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            ObjectHelper.ListViewWidthHandler(e.OriginalSource as System.Windows.Controls.Primitives.Thumb, MAX_WIDTH, MIN_WIDTH);
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Every close path clears the shared selection. SelectConfiguration updates the
            // bindings before it calls Close, so the selection is used before it is cleared.
            SensorConfigurationSupport.Model.SelectedCaptureConfiguration = null;
        }

        private async void MenuItem_Rename_Click(object sender, RoutedEventArgs e)
        {
            var captureConfiguration = SensorConfigurationSupport.Model.SelectedCaptureConfiguration;
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new RenameCaptureConfigurationWindow(captureConfiguration));
        }

        private async void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await SelectConfiguration();
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Same route as Done on an empty list: close, then open plugin selection with the
            // stored origin.
            Close();
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectPluginWindow(SensorConfigurationSupport.Model.WindowOrigin));
        }
    }
}
