/*
 * Maps a version report in which each of two applications has three string fields: an unsuffixed
 * version, a Minimum version and Release Notes text.
 */
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud
{
    public class SoftwareVersionDao
    {
        [JsonProperty(PropertyName = "Data_Capture_Lab_Windows")]
        public string DataCaptureLabWindows { get; set; }


        /// <summary>
        /// Held as a plain string, so no version parsing or comparison takes place in this class.
        /// </summary>
        [JsonProperty(PropertyName = "Data_Capture_Lab_Windows_Minimum")]
        public string DataCaptureLabWindowsMinimum { get; set; }

        [JsonProperty(PropertyName = "Data_Capture_Lab_Windows_Release_Notes")]
        public string DataCaptureLabWindowsReleaseNotes { get; set; }

        [JsonProperty(PropertyName = "Data_Studio_Windows")]
        public string DataStudioWindows { get; set; }

        [JsonProperty(PropertyName = "Data_Studio_Windows_Minimum")]
        public string DataStudioWindowsMinimum { get; set; }

        [JsonProperty(PropertyName = "Data_Studio_Windows_Release_Notes")]
        public string DataStudioWindowsReleaseNotes { get; set; }
    }
}
