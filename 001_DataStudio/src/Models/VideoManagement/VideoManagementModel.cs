using System.Collections.Generic;
using DataStudio.Common.Utilities;

namespace DataStudio.Models.VideoManagement
{
    /// <summary>
    /// State of the video management windows: the listed links and the search options.
    /// </summary>
    public class VideoManagementModel : ObservableContent
    {
        private List<VideoLink> videoLinkList = new List<VideoLink>();
        private VideoLink selectedVideoLink;
        private string videoSearchDirectory;

        public List<VideoLink> VideoLinkList
        {
            get => videoLinkList;
            set
            {
                videoLinkList = value;
                OnPropertyChanged(nameof(VideoLinkList));
            }
        }

        public VideoLink SelectedVideoLink
        {
            get => selectedVideoLink;
            set
            {
                selectedVideoLink = value;
                OnPropertyChanged(nameof(SelectedVideoLink));
            }
        }

        public string VideoSearchDirectory
        {
            get => videoSearchDirectory;
            set
            {
                videoSearchDirectory = value;
                OnPropertyChanged(nameof(VideoSearchDirectory));
            }
        }

        /// <summary>
        /// When a missing video is located, the other missing videos are looked for next to it.
        /// </summary>
        public bool IsAutoRelink { get; set; } = true;

        /// <summary>
        /// Video search: white space is dropped from both names before they are compared.
        /// </summary>
        public bool IgnoreWhiteSpace { get; set; }

        /// <summary>
        /// Video search: punctuation is dropped from both names before they are compared.
        /// </summary>
        public bool IgnorePunctuation { get; set; }
    }
}
