/*
 * Keeps the choices for an export as bindable properties: which parts to export, the session, the
 * captures, the output folder and file name, and how video paths are written. Setting
 * ExportFileList or IncludeSensorData logs each capture that is not stored locally and raises
 * change notifications for IsMissingDataFiles and MissingDataFilesText, which are recomputed on
 * every read. The export folder lives in application Settings and is saved on every set, while the
 * other fields belong to the instance. The selected path-type text is turned into VideoPathType
 * inside its setter.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.LabelExplorer;
using DataStudio.Properties;
using DataStudio.Support;
using System.Collections.Generic;
using System.Linq;

namespace DataStudio.Models.Export
{
    using Capture = DataStudio.BusinessAccess.Capture;
    public class ExportModel : ObservableContent
    {
        /// <summary>
        /// Display strings for the path-type picker; SelectedVideoPathTypeText matches against
        /// these same resources, so this list and that mapping must stay in step.
        /// </summary>
        public List<string> VideoPathTypes { get; set; } = new List<string>
        {
            Resources.PathTypeAbsolute,
            Resources.PathTypeRelativeToDai,
            Resources.PathTypeRelativeToProject
        };

        private bool exportSegments = true;
        public bool ExportSegments
        {
            get { return exportSegments; }
            set
            {
                exportSegments = value;
                OnPropertyChanged("ExportSegments");
            }
        }

        private bool exportMetadata = true;
        public bool ExportMetadata
        {
            get { return exportMetadata; }
            set
            {
                exportMetadata = value;
                OnPropertyChanged("ExportMetadata");
            }
        }

        private bool exportVideoInformation = true;
        public bool ExportVideoInformation
        {
            get { return exportVideoInformation; }
            set
            {
                exportVideoInformation = value;
                OnPropertyChanged("ExportVideoInformation");
            }
        }

        /// <summary>
        /// The setter logs missing files before notifying, because whether the missing-file warning
        /// applies depends on this flag as well as on the file list.
        /// </summary>
        private bool includeSensorData = true;
        public bool IncludeSensorData
        {
            get { return includeSensorData; }
            set
            {
                includeSensorData = value;
                LogMissingFiles();
                OnPropertyChanged("IncludeSensorData");
                OnPropertyChanged("IsMissingDataFiles");
                OnPropertyChanged("MissingDataFilesText");
            }
        }

        private List<string> sessionList = new List<string>();
        public List<string> SessionList
        {
            get { return sessionList; }
            set
            {
                sessionList = value;
                OnPropertyChanged("SessionList");
            }
        }

        private string selectedExportSession;
        public string SelectedExportSession
        {
            get { return selectedExportSession; }
            set
            {
                selectedExportSession = value;
                OnPropertyChanged("SelectedExportSession");
            }
        }

        /// <summary>
        /// Only assigning a new list runs the logging and notifications; adding to the existing
        /// list does neither.
        /// </summary>
        private List<Capture> exportFileList = new List<Capture>();
        public List<Capture> ExportFileList
        {
            get { return exportFileList; }
            set
            {
                exportFileList = value;
                LogMissingFiles();
                OnPropertyChanged("ExportFileList");
                OnPropertyChanged("IsMissingDataFiles");
                OnPropertyChanged("MissingDataFilesText");
            }
        }

        /// <summary>
        /// True only when sensor data is wanted and at least one capture is not local; an empty
        /// file list gives false.
        /// </summary>
        public bool IsMissingDataFiles
        {
            get
            {
                return IncludeSensorData && MissingDataFiles.Count > 0;
            }
        }

        /// <summary>
        /// Builds a new filtered list on each read, so it always reflects the current
        /// ExportFileList.
        /// </summary>
        public List<Capture> MissingDataFiles
        {
            get
            {
                return ExportFileList.Where(f => !f.IsFileLocal).ToList();
            }
        }

        /// <summary>
        /// Reads live connection state through MainWindowSupport. No notification is raised when
        /// that state changes, so bindings to this and to the text properties below refresh only
        /// when another setter here notifies.
        /// </summary>
        public bool CanDownloadDataFiles
        {
            get
            {
                return MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected;
            }
        }

        /// <summary>
        /// Logs each missing file name and then the summary text as errors; for example, two
        /// non-local captures give three entries. Nothing is logged when IncludeSensorData is
        /// false.
        /// </summary>
        private void LogMissingFiles()
        {
            if (IsMissingDataFiles)
            {
                foreach (var file in MissingDataFiles)
                {
                    LogManager.Error(file.NameWithExtension);
                }
                LogManager.Error(MissingDataFilesText);
            }
        }

        /// <summary>
        /// The wording follows CanDownloadDataFiles, so it says files will be downloaded only while
        /// a cloud project is connected.
        /// </summary>
        public string MissingDataFilesText
        {
            get
            {
                if (CanDownloadDataFiles)
                {
                    return "One or more files have not been saved to your computer. These files will automatically be downloaded";
                }

                return "One or more files have not been saved to your computer. Connect to the cloud to include these files";
            }
        }

        /// <summary>
        /// Returns null while downloads are possible, so no tooltip is shown then.
        /// </summary>
        public string DownloadDataFilesTooltip
        {
            get
            {
                if (CanDownloadDataFiles)
                {
                    return null;
                }

                return "Connect to cloud to download data files";
            }
        }

        /// <summary>
        /// Each set writes to Settings and saves at once, so the folder persists across sessions.
        /// </summary>
        public string ExportFolderLocation
        {
            get
            {
                return Settings.Default.ExportFolderLocation;
            }
            set
            {
                Settings.Default.ExportFolderLocation = value;
                Settings.Default.Save();
                OnPropertyChanged("ExportFolderLocation");
            }
        }

        private string exportFileName = "Export.dai";

        public string ExportFileName
        {
            get { return exportFileName; }
            set
            {
                exportFileName = value;
                OnPropertyChanged("ExportFileName");
            }
        }

        private string exportWarningText;

        /// <summary>
        /// Derived from the warning text; the ExportWarningText setter raises both notifications.
        /// </summary>
        public bool IsExportWarning
        {
            get { return !string.IsNullOrEmpty(ExportWarningText); }
        }

        public string ExportWarningText
        {
            get { return exportWarningText; }
            set
            {
                exportWarningText = value;
                OnPropertyChanged("ExportWarningText");
                OnPropertyChanged("IsExportWarning");
            }
        }

        /// <summary>
        /// Raises no change notification; SelectedVideoPathTypeText is the path that keeps it in
        /// step with the picker.
        /// </summary>
        public VideoPathType VideoPathType { get; set; } = VideoPathType.Absolute;

        private string selectedVideoPathTypeText = Resources.PathTypeAbsolute;
        public string SelectedVideoPathTypeText
        {
            get { return selectedVideoPathTypeText; }
            set
            {
                selectedVideoPathTypeText = value;

                // The value must not be null, since Equals is called on it. Text matching none of
                // the three resources is stored, but VideoPathType keeps its previous value.
                if (selectedVideoPathTypeText.Equals(Resources.PathTypeRelativeToDai))
                {
                    VideoPathType = VideoPathType.RelativeToDai;
                }
                else if (selectedVideoPathTypeText.Equals(Resources.PathTypeRelativeToProject))
                {
                    VideoPathType = VideoPathType.RelativeToProject;
                }
                else if (selectedVideoPathTypeText.Equals(Resources.PathTypeAbsolute))
                {
                    VideoPathType = VideoPathType.Absolute;
                }

                OnPropertyChanged("SelectedVideoPathTypeText");
            }
        }
    }
}
