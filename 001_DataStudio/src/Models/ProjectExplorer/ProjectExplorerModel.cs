/*
 * Backs the project explorer view with the open project, its captures and the user's current
 * selection of captures. The view reads flags and text from computed properties, so changing the
 * filter text, the selection or upload states must be followed by the matching Refresh call to
 * raise their notifications. The filter text drives both the shared collection view's filter and
 * the item count text. RefreshUploadStatus copies server task states onto captures by Uuid; the
 * upload summary text and its colour are then derived from those states. The remaining members
 * hold directories derived from the project file, loading flags set on every capture, and print
 * settings copied from the project.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Models.LabelExplorer;
using DataStudio.Properties;
using DataStudio.Support;
using static DataStudio.Support.MainWindowSupport;
using SciChart.Data;
using Xceed.Wpf.Toolkit.Core.Utilities;

namespace DataStudio.Models.ProjectExplorer
{
    using Capture = DataStudio.BusinessAccess.Capture;
    using CaptureConfiguration = DataStudio.BusinessAccess.CaptureConfiguration;
    using Project = DataStudio.BusinessAccess.Project;
    public class ProjectExplorerModel : ObservableContent
    {
        /// <summary>
        /// Starts empty rather than null so CaptureFilter and CaptureItemText can call ToLower on
        /// it before any text is typed.
        /// </summary>
        private string captureFilterText = "";
        public ObservableCollection<Capture> CaptureFileInfos { get; } = new ObservableCollection<Capture>();
        public List<CaptureConfiguration> CaptureConfigurations { get; set; } = new List<CaptureConfiguration>();
        public ObservableCollection<ColumnHeader> ProjectExplorerColumnHeaders { get; set; } = new ObservableCollection<ColumnHeader>();
        public RunModelModel LastRunModelModel { get; set; } = new RunModelModel();

        private Project currentProject;
        public bool IsProjectOpen => currentProject != null;
        
        /// <summary>
        /// Setting a project also refreshes the connect model's sync state and raises
        /// IsProjectOpen, which is true for any non-null project.
        /// </summary>
        public Project CurrentProject
        {
            get => currentProject;
            set
            {
                currentProject = value;

                MainWindowSupport.Model.ConnectModel.RefreshIsSyncProject();

                OnPropertyChanged("IsProjectOpen");
            }
        }
        
        /// <summary>
        /// Expects each item to be a Capture and matches the filter as a case-insensitive substring
        /// of the name without extension: "walk" matches "Walking_01".
        /// </summary>
        public bool CaptureFilter(object captureObject)
        {
            var capture = captureObject as Capture;
            return capture.NameNoExtension.ToLower().Contains(CaptureFilterText.ToLower());
        }
        
        public string CurrentProjectFilePath { get; set; }
        /// <summary>
        /// Each directory is a resource-named folder beside the project file, so
        /// CurrentProjectFilePath must be set before these are read.
        /// </summary>
        public string CaptureFileDirectory => Path.Combine(Path.GetDirectoryName(CurrentProjectFilePath), Resources.DirectoryCaptureData);
        public string VideoDirectory => Path.Combine(Path.GetDirectoryName(CurrentProjectFilePath), Resources.DirectoryVideo);
        public string ModelsDirectory => Path.Combine(Path.GetDirectoryName(CurrentProjectFilePath), Resources.DirectoryModels);
        public string TransformDirectory => Path.Combine(Path.GetDirectoryName(CurrentProjectFilePath), Resources.DirectoryTransforms);
        
        public string CaptureFilterText { 
            get => captureFilterText;
            set {
                captureFilterText = value;
                RefreshCaptureNameFilter();
            }
        }

        /// <summary>
        /// An empty filter removes the filter so every capture shows, instead of testing each
        /// against an empty substring. The selection refresh at the end updates CaptureItemText,
        /// whose count depends on the filter.
        /// </summary>
        public void RefreshCaptureNameFilter()
        {
            var filteredFiles = ProjectExplorerSupport.GetListCollectionView();
            if (filteredFiles != null)
            {
                if (string.IsNullOrEmpty(captureFilterText))
                {
                    filteredFiles.Filter = null;
                }
                else
                {
                    filteredFiles.Filter = CaptureFilter;
                }
            }
            OnPropertyChanged("CaptureFilterText");
            
            RefreshSelectedCaptureFiles();
        }
        
        private int tabIndexProjectExplorer;

        public int TabIndexProjectExplorer
        {
            get => tabIndexProjectExplorer;
            set
            {
                tabIndexProjectExplorer = value;
                OnPropertyChanged("TabIndexProjectExplorer");
            }
        }
        
        public bool IsSingleFileSelected => SelectedCaptureFiles.Count == 1;
        
        /// <summary>
        /// Only a single selected capture can report a configuration; none or several give false.
        /// </summary>
        public bool HasSensorConfiguration
        {
            get
            {
                if (IsSingleFileSelected)
                {
                    return SelectedCaptureFiles.FirstOrDefault()?.HasCaptureConfiguration ?? false;
                }
                
                return false;
            }
        }

        /// <summary>
        /// True when at least one selected capture exists only locally.
        /// </summary>
        public bool FilesCanBeUploaded => SelectedCaptureFiles.Where(s => s.ServerState == ServerState.LocalOnly).Count() > 0;
        
        public bool IsDownloadEnabled => SelectedCaptureFiles.Where(s => s.ServerState == ServerState.CloudOnly).Count() > 0;
        
        /// <summary>
        /// True when any selected capture has a failed or revoked upload and is not cloud-only.
        /// </summary>
        public bool ShowTryAgain => GetFailedUploadFiles().Count() > 0;
        
        public bool IsAddVideoEnabled => IsSingleFileSelected && !IsMissingVideos;

        /// <summary>
        /// True as soon as one selected capture has a missing video, which also disables adding a
        /// video.
        /// </summary>
        public bool IsMissingVideos => SelectedCaptureFiles.Where(s => s.VideoStatus == VideoStatus.Missing).Count() > 0;

        public string ToolTipLocateMissingVideos
        {
            get
            {
                if (IsMissingVideos)
                {
                    return "Locate or remove missing video links to enable";
                }

                return null;
            }
        }
        
        public bool FilesHaveVideoLinks => SelectedCaptureFiles.Where(s => s.VideoStatus != VideoStatus.None).Count() > 0;
        
        /// <summary>
        /// Cloud-only captures are left out, since there is no local file to send again.
        /// </summary>
        public List<Capture> GetFailedUploadFiles()
        {
            return SelectedCaptureFiles.Where(s => s.ServerState != ServerState.CloudOnly &&
                                                       (s.UploadState == CaptureUploadState.Failure ||
                                                       s.UploadState == CaptureUploadState.Revoked)).ToList();
        }
        
        private List<Capture> selectedCaptureFiles = new List<Capture>();
        /// <summary>
        /// Only assigning a new list raises the dependent notifications; changing the current list
        /// in place needs an explicit RefreshSelectedCaptureFiles.
        /// </summary>
        public List<Capture> SelectedCaptureFiles { 
            get => selectedCaptureFiles;
            set {
                selectedCaptureFiles = value;
                RefreshSelectedCaptureFiles();
            }
        }

        /// <summary>
        /// Raises every selection-dependent property, then the video-status ones, so the whole
        /// panel re-reads after a selection or filter change.
        /// </summary>
        public void RefreshSelectedCaptureFiles()
        {
            OnPropertyChanged("CaptureItemText");
            OnPropertyChanged("ShowTryAgain");
            OnPropertyChanged("SelectedCaptureFiles");
            OnPropertyChanged("IsDownloadEnabled");
            OnPropertyChanged("FilesCanBeUploaded");
            OnPropertyChanged("IsSingleFileSelected");
            OnPropertyChanged("HasSensorConfiguration");
            RefreshSelectedCaptureVideoStatus();
        }

        public void RefreshSelectedCaptureVideoStatus()
        {
            OnPropertyChanged("IsMissingVideos");
            OnPropertyChanged("IsAddVideoEnabled");
            OnPropertyChanged("ToolTipLocateMissingVideos");
            OnPropertyChanged("FilesHaveVideoLinks");
        }

        /// <summary>
        /// The total counts only captures matching the filter, using the same test as CaptureFilter
        /// but over the support model's capture list. Example: 3 selected out of 1200 matches gives
        /// "3 of 1,200 items selected" (the separator follows the current culture); with no
        /// selection it gives "1,200 items".
        /// </summary>
        public string CaptureItemText 
        {
            get 
            {
                var numSelectedCaptures = SelectedCaptureFiles.Count();
                var numCaptures = ProjectExplorerSupport.Model.CaptureFileInfos.Where(c => c.NameNoExtension.ToLower().Contains(CaptureFilterText.ToLower()))
                    .Count();

                return numSelectedCaptures > 0
                    ? $"{numSelectedCaptures.ToString("N0")} of {numCaptures.ToString("N0")} items selected"
                    : $"{numCaptures.ToString("N0")} items";
            }
        }
        
        /// <summary>
        /// Shown when any capture has an upload state other than Success; captures with no state
        /// are ignored.
        /// </summary>
        public bool ShowUploadStatusList
        {
            get
            {
                return CaptureFileInfos.Any(captures =>
                    captures.UploadState != CaptureUploadState.Success && captures.UploadState != null);
            }
        }

        public SolidColorBrush UploadStateColor { get; set; }
        
        /// <summary>
        /// The getter also sets UploadStateColor: black, or red when it reports errors. Processing
        /// states take priority, so 2 uploads in progress among 10 captures gives "Files currently
        /// processing - 2/10" in black even when others have failed. With no captures, or all
        /// successful, it reports success.
        /// </summary>
        public string UploadsProcessingText
        {
            get
            {
                UploadStateColor = SolidColorBrushHelper.Load(Colors.Black);
                
                var captureFileCount = CaptureFileInfos.Count();
                var uploadsProcessingCount = CaptureFileInfos.Count(captures => captures.UploadState == CaptureUploadState.Sent || 
                                                      captures.UploadState == CaptureUploadState.Retry || 
                                                      captures.UploadState == CaptureUploadState.Started || 
                                                      captures.UploadState == CaptureUploadState.Received);

                if (uploadsProcessingCount > 0)
                {
                    return String.Format($"Files currently processing - {uploadsProcessingCount}/{captureFileCount}");
                }

                if (CaptureFileInfos.Any(captures => captures.UploadState == CaptureUploadState.Failure || captures.UploadState == CaptureUploadState.Revoked))
                {
                    UploadStateColor = SolidColorBrushHelper.Load(Colors.Red);
                    return "Some files had an error processing";
                }
                
                return "Files successfully processed";
            }
        }

        /// <summary>
        /// An inner join on Uuid means captures with no entry in the server list keep their current
        /// state.
        /// </summary>
        public void RefreshUploadStatus()
        {
            var capturesDaos = CaptureFileInfos.Join(MainWindowSupport.Model.ConnectModel.CaptureList,
                capture => capture.Uuid,
                captureDao => captureDao.Uuid,
                (capture, captureDao) => new { Capture = capture, CaptureDao = captureDao });

            foreach (var selectedCaptureDao in capturesDaos)
            {
                selectedCaptureDao.Capture.UploadState = selectedCaptureDao.CaptureDao.TaskState;
            }

            // UploadStateColor is raised after UploadsProcessingText because the text getter is
            // what sets the colour.
            OnPropertyChanged("ShowUploadStatusList");
            OnPropertyChanged("UploadsProcessingText");
            OnPropertyChanged("UploadStateColor");
        }
        
        public void CheckVideoColumnVisibility()
        {
            OnPropertyChanged("HasVideoFiles");
        }
        
        /// <summary>
        /// False when every capture has no video, including when there are no captures, since All
        /// is true for an empty collection.
        /// </summary>
        public bool HasVideoFiles
        {
            get
            {
                if (CaptureFileInfos.All(c => c.VideoStatus == VideoStatus.None))
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsProjectExplorerOpen
        {
            get;
            set;
        }

        public bool IsProgressDialogOpen
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the flag on every capture, on the secondary or primary label distribution depending
        /// on isSecondary.
        /// </summary>
        public void SetIsLoadingLabels(bool isSecondary, bool isLoadingLabels)
        {
            if (isSecondary)
            {
                foreach (var capture in CaptureFileInfos)
                {
                    capture.IsLoadingSecondaryLabelDistribution = isLoadingLabels;
                }
            }
            else
            {
                foreach (var capture in CaptureFileInfos)
                {
                    capture.IsLoadingPrimaryLabelDistribution = isLoadingLabels;
                }
            }
        }

        /// <summary>
        /// Sets the flag on every capture, on the secondary or primary segments depending on
        /// isSecondary.
        /// </summary>
        public void SetIsLoadingSegments(bool isSecondary, bool isLoadingSegments)
        {
            if (isSecondary)
            {
                foreach (var capture in CaptureFileInfos)
                {
                    capture.IsLoadingSecondarySessionSegments = isLoadingSegments;
                }
            }
            else
            {
                foreach (var capture in CaptureFileInfos)
                {
                    capture.IsLoadingPrimarySegments = isLoadingSegments;
                }
            }
        }
        
        public bool IsPrintClassificationResultEnabled { get; set; }
        public bool IsPrintClassProbabilityEnabled { get; set; }
        public bool IsPrintFeatureVectorEnabled { get; set; }

        /// <summary>
        /// Needs an open project; the three flags are copied from its settings without raising any
        /// change notifications.
        /// </summary>
        public void LoadKnowledgePackModelSettings()
        {
            SettingsDto settings = CurrentProject.Settings;

            IsPrintClassificationResultEnabled = settings.IsPrintClassificationResultEnabled;
            IsPrintClassProbabilityEnabled = settings.IsPrintClassProbabilityEnabled;
            IsPrintFeatureVectorEnabled = settings.IsPrintFeatureVectorEnabled;
        }
    }
}
