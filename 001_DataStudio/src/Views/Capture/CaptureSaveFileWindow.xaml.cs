/*
 * A confirm-and-close dialog for a finished capture. Done awaits CaptureDataSupport.SaveFile, and
 * Cancel asks for confirmation before calling CaptureDataSupport.DiscardFile. Either button closes
 * the window only when that call returns true, so a failed save or discard leaves the dialog open.
 * The capture state lives in the shared CaptureDataSupport.Model, not in the window.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Support;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataStudio.Views.Capture
{
    /// <summary>
    /// Interaction logic for CaptureSaveFileWindow.xaml
    /// </summary>
    public partial class CaptureSaveFileWindow : ChildWindowBase
    {
        public CaptureSaveFileWindow()
        {
            // When offline editing is not allowed, auto-upload is forced on before
            // InitializeComponent runs. Otherwise the flag is left as it was.
            if (MainWindowSupport.Model.ConnectModel.CanEditOffline == false)
            {
                CaptureDataSupport.Model.AutoUploadCapture = true;
            }

            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the confirmation is open, so a second click cannot
            // open another one. The finally block re-enables it on every path, including the early
            // return on No.
            ButtonCancel.IsEnabled = false;

            try
            {
                var message = "Are you sure you want to discard the sensor data?";
                var result = MessageBox.Show(message, "Discard confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                var fileDiscarded = CaptureDataSupport.DiscardFile();
                if (fileDiscarded)
                {
                    Close();
                }
            }
            finally
            {
                ButtonCancel.IsEnabled = true;
            }
        }

        private async void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled across the await, so a repeated click cannot start a
            // second save while the first is still running.
            ButtonDone.IsEnabled = false;

            try
            {
                var saveComplete = await CaptureDataSupport.SaveFile();
                if (saveComplete)
                {
                    Close();
                }
            }
            finally
            {
                ButtonDone.IsEnabled = true;
            }
        }

        private void FileNameTemplateControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ObjectHelper.ScrollViewMousePreviewOffset(ScrollViewerFileName, e);
        }
    }
}
