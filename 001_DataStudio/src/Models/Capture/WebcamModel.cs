/*
 * Holds bindable webcam state for the capture screen: the available video sources, the selected
 * source, and the connected and recording flags. Setters raise notifications for the derived texts
 * and brush that depend on them, so the status label, button text and colour follow the flags. A
 * camera counts as in use when it records while the shared capture model does not. In that case a
 * connected camera shows Connected in green rather than Recording in red.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace DataStudio.Models.Capture
{
    public class WebcamModel : ObservableContent
    {
        private string baseUrl = "http://localhost:5555/";

        private VideoSourceDao selectedVideoSource;
        private List<VideoSourceDao> availableVideoSourceList = new List<VideoSourceDao>(); // stores list of available input sources
        private bool isCameraProgressDialogOpen;
        private bool isCameraConnected;
        private bool isCameraRecording;
        public string BaseUrl
        {
            get { return baseUrl; }
            set
            {
                baseUrl = value;
                OnPropertyChanged(nameof(BaseUrl));
            }
        }

        public List<VideoSourceDao> AvailableVideoSourceList
        {
            get { return availableVideoSourceList; }
            set
            {
                availableVideoSourceList = value;
                OnPropertyChanged(nameof(AvailableVideoSourceList));
                // HasVideoSources is derived from the list, so replacing the list notifies it too.
                OnPropertyChanged(nameof(HasVideoSources));
            }
        }

        public bool HasVideoSources => AvailableVideoSourceList.Count > 0;

        public VideoSourceDao SelectedVideoSource
        {
            get { return selectedVideoSource; }
            set
            {
                selectedVideoSource = value;
                OnPropertyChanged(nameof(SelectedVideoSource));
                OnPropertyChanged(nameof(IsVideoSourceSelected));
                OnPropertyChanged(nameof(CameraNameText));
            }
        }

        public bool IsVideoSourceSelected => SelectedVideoSource != null;

        public bool IsCameraProgressDialogOpen
        {
            get { return isCameraProgressDialogOpen; }
            set
            {
                isCameraProgressDialogOpen = value;
                OnPropertyChanged(nameof(IsCameraProgressDialogOpen));
            }
        }

        public bool IsRecordStatusLoading { get; set; }
        public bool IsCameraConnected
        {
            get { return isCameraConnected; }
            set
            {
                isCameraConnected = value;
                OnPropertyChanged(nameof(IsCameraConnected));
                OnPropertyChanged(nameof(CameraStatusText));
                OnPropertyChanged(nameof(CameraStatusColor));
                OnPropertyChanged(nameof(TextCameraConnection));
            }
        }

        /// <summary>
        /// Example: if the camera and the capture model are both recording, this is false and the
        /// status reads Recording. If the camera records alone, this is true.
        /// </summary>
        public bool CameraInUse => IsCameraRecording && !CaptureDataSupport.Model.IsRecording;
        public bool IsCameraRecording
        {
            get { return isCameraRecording; }
            set
            {
                isCameraRecording = value;
                // No notification is raised for CameraInUse itself, only for the texts and brush
                // that read it.
                OnPropertyChanged(nameof(IsCameraRecording));
                OnPropertyChanged(nameof(CameraStatusText));
                OnPropertyChanged(nameof(CameraStatusColor));
            }
        }

        /// <summary>
        /// Disconnected takes priority over any recording state. When connected, Recording appears
        /// only if the camera and the capture model are both recording.
        /// </summary>
        public string CameraStatusText => IsCameraConnected ? (IsCameraRecording && !CameraInUse ? "Recording" : "Connected") : "Disconnected";

        public string TextCameraConnection => IsCameraConnected ? "Disconnect" : "Connect";

        public string CameraNameText
        {
            get
            {
                // A missing source, or one with an empty name, falls back to a generic label.
                if(String.IsNullOrEmpty(SelectedVideoSource?.Name))
                {
                    return "Webcam";
                }
                return SelectedVideoSource?.Name;
            }
        }

        public SolidColorBrush CameraStatusColor
        {
            get
            {
                // Red uses the same condition as Recording in CameraStatusText, so the colour and
                // text stay in step.
                return (IsCameraRecording && !CameraInUse) ? SolidColorBrushHelper.Load(System.Windows.Media.Colors.Red) : (IsCameraConnected ? SolidColorBrushHelper.Load(System.Windows.Media.Colors.MediumSeaGreen): SolidColorBrushHelper.Load(System.Windows.Media.Colors.Gray));
            }
        }
    }
}
