/*
 * Drives the webcam service from the UI and mirrors its state in the shared Model. Each operation
 * posts or fetches through RestClientWebcamSupport and then updates flags such as
 * IsCameraConnected and IsCameraRecording. The Dialog variants wrap an operation in a cancelable
 * progress dialog whose Cancel button aborts the pending request, which is why most paths skip
 * error toasts on a cancelled result. Once started, a DispatcherTimer re-reads the camera config
 * every six seconds and stops a running capture recording when the camera drops or stops
 * recording. IsRecordStatusLoading and IsCameraProgressDialogOpen make that timer ignore a tick
 * while another operation is changing the state.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.Models.Capture;
using DataStudio.Properties;
using Newtonsoft.Json;

namespace DataStudio.Support
{
    public static class WebcamSupport
    {
        /// <summary>
        /// Single shared state for the webcam UI; RestClientWebcamSupport also reads its BaseUrl
        /// when that class is first used.
        /// </summary>
        public static readonly WebcamModel Model = new WebcamModel();

        /// <summary>
        /// Milliseconds; status checks use this shorter server timeout, which is below the 6000 ms
        /// tick interval.
        /// </summary>
        public const int STATUS_CHECK_SERVER_TIMEOUT = 5000;
        public const int STATUS_CHECK_THREADING_INTERVAL = 6000;

        private static DispatcherTimer WebcamStatusTimer { get; set; }

        public static async Task LoadAvailableVideoSources()
        {
            var controller = await OpenProgressDialog("Loading cameras...");
            var result = await RestClientWebcamSupport.Get("scan-video");

            // The dialog closes before the result is handled, whether the request succeeded,
            // failed or was cancelled.
            await controller.CloseAsync();

            if (result.Success)
            {
                var scanData = JsonConvert.DeserializeObject<ScanVideoDao>(result.ResponseContent);
                Model.AvailableVideoSourceList = scanData.VideoSources;
                // Selects the first source, or null when the scan returned none.
                Model.SelectedVideoSource = Model.AvailableVideoSourceList.FirstOrDefault();
            }
            else
            {
                // On failure the list is emptied rather than left stale, and a cancelled scan
                // gives no toast.
                Model.AvailableVideoSourceList = new System.Collections.Generic.List<VideoSourceDao>();

                if (!result.IsCanceled)
                {
                    LogManager.ErrorToast.Invoke(result.ErrorMessage);
                }
            }
        }

        public static async Task<DataAccessResults> LoadConfigVideo()
        {
            var result = await RestClientWebcamSupport.Get("config-video");
            if (result.Success)
            {
                WebcamConfigDao configData;
                try
                {
                    configData = JsonConvert.DeserializeObject<WebcamConfigDao>(result.ResponseContent);
                }
                catch (Exception e)
                {
                    LogManager.ServerLog("LoadConfigVideo", $"{result.ResponseContent}, Exception: {e}");
                    // A malformed body turns the successful result into an error, and the Model is
                    // left unchanged.
                    result.ErrorResponse("Camera status was invalid");
                    return result;
                }
                Model.IsCameraConnected = configData.CameraOn;
                Model.IsCameraRecording = configData.CameraRecord;

                // The selection is replaced only when the service reports an index; otherwise the
                // current selection stays.
                if (configData.CameraIndex.HasValue)
                {
                    var selectedVideoSource = new VideoSourceDao
                    {
                        Index = configData.CameraIndex.GetValueOrDefault(),
                        Name = configData.CameraName
                    };
                    Model.SelectedVideoSource = selectedVideoSource;
                }
            }
            else
            {
                // Any failed or cancelled read counts as the camera being off, which the status
                // timer then acts on.
                Model.IsCameraConnected = false;
                Model.IsCameraRecording = false;
            }

            return result;
        }

        public static async Task CameraOn(VideoSourceDao videoSource)
        {
            var controller = await OpenProgressDialog("Connecting to camera...");

            var webcamData = new WebcamDao
            {
                EventType = "camera-on",
                CameraIndex = videoSource.Index
            };

            var result = await RestClientWebcamSupport.Post("config-video", webcamData);

            await controller.CloseAsync();

            if (result.Success)
            {
                LogManager.SuccessToast.Invoke("Camera connected");
                Model.IsCameraConnected = true;
            }
            else if (!result.IsCanceled)
            {
                LogManager.ErrorToast.Invoke(result.ErrorMessage);
            }
        }

        /// <summary>
        /// Shows no dialog; CameraOffDialog is the variant that wraps it in a cancelable dialog.
        /// </summary>
        public static async Task CameraOff()
        {
            var webcamData = new WebcamDao
            {
                EventType = "camera-off"
            };

            var result = await RestClientWebcamSupport.Post("config-video", webcamData);
            if (result.Success)
            {
                Model.IsCameraConnected = false;
                Model.IsCameraRecording = false;
            }
            else if (!result.IsCanceled)
            {
                LogManager.ErrorToast.Invoke(result.ErrorMessage);
            }
        }

        public static async Task CameraOffDialog()
        {
            var controller = await OpenProgressDialog("Disconnecting from camera...");
            await CameraOff();
            await controller.CloseAsync();
        }

        public static async Task RecordStart(string filePath)
        {
            // Held true for the whole request so that timer ticks ignore the interim state.
            Model.IsRecordStatusLoading = true;
            var webcamData = new WebcamDao
            {
                EventType = "record-start",
                FileName = filePath
            };

            var result = await RestClientWebcamSupport.Post("record-video", webcamData);
            if (result.Success)
            {
                Model.IsCameraRecording = true;
            }
            else if (!result.IsCanceled)
            {
                LogManager.Error.Invoke(result.ErrorMessage);
                LogManager.ErrorToast.Invoke("Could not start camera recording. See event log for details");
            }
            Model.IsRecordStatusLoading = false;
        }

        public static async Task RecordStop()
        {
            Model.IsRecordStatusLoading = true;
            var webcamData = new WebcamDao
            {
                EventType = "record-stop"
            };

            var result = await RestClientWebcamSupport.Post("record-video", webcamData);
            if (result.Success)
            {
                Model.IsCameraRecording = false;
            }
            else if (!result.IsCanceled)
            {
                LogManager.Error.Invoke(result.ErrorMessage);
                LogManager.ErrorToast.Invoke("Camera recording failed to stop. You may need to reconnect to your camera.");
                // Even a failed stop marks the camera as not recording.
                Model.IsCameraRecording = false;
            }
            Model.IsRecordStatusLoading = false;
        }

        public static async Task RecordStopDialog()
        {
            var controller = await OpenProgressDialog("Stopping recording...");
            await RecordStop();
            await controller.CloseAsync();
        }

        private static async Task<CustomDialogController> OpenProgressDialog(string message)
        {
            // Set before the dialog exists, so the status timer ignores ticks from here until the
            // Closed event clears it.
            Model.IsCameraProgressDialogOpen = true;

            var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", message);
            controller.SetCancelable(true);
            // Cancel aborts the pending webcam request, which then comes back as a cancelled
            // result.
            controller.AddCanceledEvent((sender, args) =>
            {
                RestClientWebcamSupport.CancelRestTask();
            });
            controller.AddClosedEvent((sender, args) =>
            {
                Model.IsCameraProgressDialogOpen = false;
            });

            return controller;
        }

        /// <summary>
        /// async void, so callers cannot await it. Does nothing unless the Model already records a
        /// connected camera.
        /// </summary>
        public static async void CheckCameraStatus()
        {
            if (Model.IsCameraConnected)
            {
                var result = await LoadConfigVideo();

                // LoadConfigVideo has just refreshed the flag: if the camera is still connected,
                // monitoring resumes; otherwise the toast says whether the service answered or the
                // read failed.
                if (Model.IsCameraConnected)
                {
                    StartWebcamStatusTimer();
                }
                else if (result.Success)
                {
                    LogManager.InfoToast.Invoke("Camera disconnected");
                }
                else if (!result.Success)
                {
                    LogManager.ErrorToast.Invoke("Camera disconnected. Could not load camera status. " + result.ErrorMessage);
                }
            }
        }

        public static async Task<bool> CheckCameraStatusDialog()
        {
            var controller = await OpenProgressDialog("Loading camera status...");
            var result = await LoadConfigVideo();

            await controller.CloseAsync();

            // Returns false after a toast for an ordinary failure, throws TaskCanceledException
            // when the user cancelled the dialog, and returns true on success.
            if (!result.Success)
            {
                if (!result.IsCanceled)
                {
                    LogManager.InfoToast.Invoke(result.ErrorMessage ?? "");
                    return false;
                }
                else if (result.IsCanceled)
                {
                    throw new TaskCanceledException();
                }
            }
            return true;
        }

        public static async Task<bool> CheckUseCamera()
        {
            // Acts only when the Model reports the camera in use; otherwise it returns true at
            // once.
            if (Model.CameraInUse)
            {
                // Stopped while the question is open so that a tick cannot react to the recording
                // being stopped from here.
                StopWebcamStatusTimer();

                var message = "Your camera is currently recording in another application.\n" +
                              "\nDo you want to stop the recording and use the camera in the " + Resources.AppTitle + "?";

                var dialogResult = MessageBox.Show(message,
                    "Camera In Use",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);
                switch (dialogResult)
                {
                    case MessageBoxResult.Yes:
                        // Stopping recording through API to allow for the use of Video Source
                        await RecordStopDialog();
                        // If the stop did not take, the question is asked again, recursing until
                        // the user answers No or recording stops.
                        if (Model.IsCameraRecording)
                        {
                            return await CheckUseCamera();
                        }
                        else
                        {
                            // if recording stopped then we should issue the timer one last time before we allow the window to open
                            StartWebcamStatusTimer();
                        }
                        break;
                    case MessageBoxResult.No:
                        // No leaves the other application's recording alone but marks the camera
                        // here as disconnected and not recording.
                        Model.IsCameraRecording = false;
                        Model.IsCameraConnected = false;
                        return true;
                }
            }
            // Every path through this method returns true.
            return true;
        }

        #region Webcam status check timer

        public static void StartWebcamStatusTimer()
        {
            // An enabled timer is kept as is, so repeated calls never stack timers; otherwise a
            // new one is made, and this DispatcherTimer constructor starts it on the current
            // dispatcher.
            if (WebcamStatusTimer == null || !WebcamStatusTimer.IsEnabled)
            {
                WebcamStatusTimer = new DispatcherTimer(
                    TimeSpan.FromMilliseconds(STATUS_CHECK_THREADING_INTERVAL),
                    DispatcherPriority.Background,
                    WebcamStatusCheck_EventHandler,
                    Dispatcher.CurrentDispatcher);
            }
        }

        public static void StopWebcamStatusTimer()
        {
            if ((WebcamStatusTimer != null) && (WebcamStatusTimer.IsEnabled))
            {
                WebcamStatusTimer.Stop();
            }
        }

        public static async void WebcamStatusCheck_EventHandler(object source, EventArgs e)
        {
            // The shared client's timeout is lowered only for this read and restored right after;
            // any request started elsewhere in between also runs with the shorter timeout.
            RestClientWebcamSupport.RestClient.Timeout = STATUS_CHECK_SERVER_TIMEOUT;
            var result = await LoadConfigVideo();
            RestClientWebcamSupport.RestClient.Timeout = RestClientWebcamSupport.DEFAULT_SERVER_TIMEOUT;

            // The config read has still updated the Model, but no action is taken while a record
            // request or a progress dialog is in flight.
            if (Model.IsRecordStatusLoading || Model.IsCameraProgressDialogOpen) { return; }

            // Server camera no longer connected
            if (!Model.IsCameraConnected || (CaptureDataSupport.Model.IsRecording && !Model.IsCameraRecording))
            {
                // Monitoring stops for either cause: the camera is off, or a capture is running
                // while the service no longer records video.
                StopWebcamStatusTimer();

                // Recording isn't cancelled, it's just stopped, since the server already stopped
                if (CaptureDataSupport.Model.IsRecording)
                {
                    if (result.Success)
                    {
                        LogManager.InfoToast.Invoke("Camera disconnected. Stopping recording...");

                    }
                    else
                    {
                        LogManager.Error.Invoke(result.ErrorMessage);
                        LogManager.ErrorToast.Invoke("Could not load camera status. Stopping recording. " +
                            "You may need to reconnect to your camera");
                    }
                    await CaptureDataSupport.StopRecording();
                }
                else
                {
                    if (result.Success)
                    {
                        LogManager.InfoToast.Invoke("Camera disconnected");
                    }
                    else
                    {
                        LogManager.Error.Invoke(result.ErrorMessage);
                        LogManager.ErrorToast.Invoke("Could not load camera status. You may need to reconnect to your camera");
                    }
                }
            }
        }

        #endregion

        public static bool UpdateBaseUrl()
        {
            var baseUrl = Model.BaseUrl.Trim();
            if (string.IsNullOrEmpty(baseUrl))
            {
                LogManager.ErrorToast.Invoke("Address is empty");
                return false;
            }
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }

            // A relative address such as "camera/" fails here, and the Model keeps its previous
            // value.
            bool isValidUri = Uri.TryCreate(baseUrl + "", UriKind.Absolute, out _);
            if (!isValidUri)
            {
                LogManager.ErrorToast.Invoke("Address is not formatted properly");
                return false;
            }

            Model.BaseUrl = baseUrl;
            // Replaces the shared client, so only requests started after this use the new address.
            RestClientWebcamSupport.UpdateRestClient(baseUrl);
            return true;
        }

        public static async Task Disconnect()
        {
            // Asks for confirmation when the camera is in use elsewhere: No cancels the
            // disconnect, and Yes stops that recording before the camera is turned off.
            if (Model.CameraInUse)
            {
                var message = "Your camera is currently recording in another application. Disconnecting will stop the recording.\n" +
                              "\nDo you want to continue?";

                var dialogResult = MessageBox.Show(message,
                    "Camera In Use",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);
                switch (dialogResult)
                {
                    case MessageBoxResult.Yes:
                        await WebcamSupport.RecordStopDialog();
                        break;
                    case MessageBoxResult.No:
                        return;
                }
            }

            await CameraOffDialog();
        }
    }
}
