/*
 * Lets the user set a webcam service's base URL, list its video sources, and connect, disconnect
 * or open a preview. Each action that contacts the service first calls WebcamSupport.UpdateBaseUrl
 * and stops if the URL is reported invalid. The base URL at opening is remembered so that closing
 * with an invalid URL restores it. Closing while connected starts the webcam status timer.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DataStudio.Views.Capture
{
    /// <summary>
    /// Interaction logic for WebcamSettingsWindow.xaml
    /// </summary>
    public partial class WebcamSettingsWindow : ChildWindowBase
    {
        /// <summary>
        /// Holds the result of the latest UpdateBaseUrl call. Each handler overwrites it before
        /// reading it.
        /// </summary>
        bool isUrlValid;
        readonly string originalBaseUrl;

        public WebcamSettingsWindow()
        {
            InitializeComponent();

            // Captured right after InitializeComponent, before the user can edit the URL.
            originalBaseUrl = WebcamSupport.Model.BaseUrl;
        }

        private async void ButtonLoadCameras_Click(object sender, RoutedEventArgs e)
        {
            isUrlValid = WebcamSupport.UpdateBaseUrl();
            if (!isUrlValid)
            {
                return;
            }

            await WebcamSupport.LoadAvailableVideoSources();

        }

        private async void ButtonConnect_Click(object sender, RoutedEventArgs e)
        {
            isUrlValid = WebcamSupport.UpdateBaseUrl();
            if (!isUrlValid)
            {
                return;
            }

            await WebcamSupport.CameraOn(WebcamSupport.Model.SelectedVideoSource);
        }

        private async void ButtonDisconnect_Click(object sender, RoutedEventArgs e)
        {
            await WebcamSupport.Disconnect();
            // The source list is reloaded only if the disconnect has actually taken effect.
            if (WebcamSupport.Model.IsCameraConnected == false)
            {
                await WebcamSupport.LoadAvailableVideoSources();
            }
        }

        private void ButtonPreview_Click(object sender, RoutedEventArgs e)
        {
            var message = "This will open the Camera Preview in a new browser window.\n\nDo you want to continue?";
            var result = MessageBox.Show(message, "Camera Preview", MessageBoxButton.YesNo, MessageBoxImage.Information);
            if (result == MessageBoxResult.Yes)
            {
                // The preview address is the base URL with stream-video appended directly, with no
                // separator added.
                HyperLinkHelper.OpenHyperlink(WebcamSupport.Model.BaseUrl + "stream-video");
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            HyperLinkHelper.OpenHyperlink("https://docs.example/documentation/open-gateway/overview.html");
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Validation runs once more on close, and an invalid edit is rolled back to the URL
            // from when the window opened.
            isUrlValid = WebcamSupport.UpdateBaseUrl();
            if (!isUrlValid)
            {
                WebcamSupport.Model.BaseUrl = originalBaseUrl;
            }

            if (WebcamSupport.Model.IsCameraConnected)
            {
                WebcamSupport.StartWebcamStatusTimer();
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
