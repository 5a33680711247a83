using System.IO;
using DataStudio.Common.Utilities;

namespace DataStudio.Models.VideoManagement
{
    /// <summary>
    /// One row of the video link lists: a capture, the video it links to, and the new location
    /// chosen for that video. Only rows with IsVideoLinkUpdate set are saved.
    /// </summary>
    public class VideoLink : ObservableContent
    {
        private bool isVideoLinkUpdate;
        private bool isVideoLinkEnabled;
        private string newVideoName;
        private string newVideoDirectoryPath;

        public BusinessAccess.Capture Capture { get; set; }

        public string VideoName { get; set; }

        public string VideoDirectoryPath { get; set; }

        public string NewVideoName
        {
            get => newVideoName;
            set
            {
                newVideoName = value;
                OnPropertyChanged(nameof(NewVideoName));
            }
        }

        public string NewVideoDirectoryPath
        {
            get => newVideoDirectoryPath;
            set
            {
                newVideoDirectoryPath = value;
                OnPropertyChanged(nameof(NewVideoDirectoryPath));
            }
        }

        public bool IsVideoLinkUpdate
        {
            get => isVideoLinkUpdate;
            set
            {
                isVideoLinkUpdate = value;
                OnPropertyChanged(nameof(IsVideoLinkUpdate));
            }
        }

        public bool IsVideoLinkEnabled
        {
            get => isVideoLinkEnabled;
            set
            {
                isVideoLinkEnabled = value;
                OnPropertyChanged(nameof(IsVideoLinkEnabled));
            }
        }

        /// <summary>
        /// Points the row at a located video file, which also ticks and enables it.
        /// </summary>
        public void UpdateVideoPath(string videoFilePath)
        {
            NewVideoName = Path.GetFileName(videoFilePath);
            NewVideoDirectoryPath = Path.GetDirectoryName(videoFilePath);
            IsVideoLinkEnabled = true;
            IsVideoLinkUpdate = true;
        }
    }
}
