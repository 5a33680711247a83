using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.Metadata;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.DataAccess.Local;
using DataStudio.Models.ProjectExplorer;
using DataStudio.Properties;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace DataStudio.BusinessAccess
{
    /// <summary>
    /// A capture file of the project. Where it lives is derived from its cloud Uuid and its local
    /// file; changes go to the cloud first when a cloud project is connected, otherwise they are
    /// queued on the local entity through its LocalStatus.
    /// </summary>
    public class Capture : ObservableContent
    {
        private Guid? uuid;
        private string nameWithExtension;
        private string localFilePath;
        private List<VideoInfo> videoConfigurations;
        private CaptureUploadState? uploadState;
        private bool isSelected;
        private bool isExpanded;
        private int numberOfSegmentsPrimary;
        private int numberOfSegmentsSecondary;
        private List<LabelDistributionDto> labelDistributionPrimary = new List<LabelDistributionDto>();
        private List<LabelDistributionDto> labelDistributionSecondary = new List<LabelDistributionDto>();
        private bool isLoadingPrimarySegments;
        private bool isLoadingSecondarySessionSegments;
        private bool isLoadingPrimaryLabelDistribution;
        private bool isLoadingSecondaryLabelDistribution;

        #region Properties

        public int LocalId { get; private set; }

        public Guid? Uuid
        {
            get { return uuid; }
            set
            {
                uuid = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ServerState));
            }
        }

        /// <summary>
        /// The name is stored with its extension, as the file is named in the capture directory.
        /// </summary>
        public string NameWithExtension
        {
            get { return nameWithExtension; }
            set
            {
                nameWithExtension = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(NameNoExtension));
            }
        }

        public string NameNoExtension => Path.GetFileNameWithoutExtension(NameWithExtension);

        /// <summary>
        /// Null while the file is not on this computer, for example a capture that is only in the
        /// cloud.
        /// </summary>
        public string LocalFilePath
        {
            get { return localFilePath; }
            set
            {
                localFilePath = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsFileLocal));
                OnPropertyChanged(nameof(ServerState));
            }
        }

        public bool IsFileLocal => !string.IsNullOrEmpty(LocalFilePath);

        public bool IsWavFile => string.Equals(Path.GetExtension(NameWithExtension), Resources.ExtensionWav, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A capture with a Uuid is in the cloud; LocalAndCloud and LocalOnly also have their file
        /// here. A capture that was never uploaded and has no file is Missing.
        /// </summary>
        public ServerState ServerState
        {
            get
            {
                if (Uuid == null)
                {
                    return IsFileLocal ? ServerState.LocalOnly : ServerState.Missing;
                }

                return IsFileLocal ? ServerState.LocalAndCloud : ServerState.CloudOnly;
            }
        }

        public int? SetSampleRate { get; set; }
        public double? CalculatedSampleRate { get; set; }
        public int? FileSize { get; set; }
        public int? NumberSamples { get; set; }
        public int Samples => NumberSamples ?? 0;
        public double? TrimSensorStart { get; set; }
        public double? TrimSensorEnd { get; set; }
        public int Version { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? CreatedAtLocal => CreatedAt?.ToLocalTime();
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Length of the file in seconds. As for segments, the capture configuration rate wins and
        /// SetSampleRate is only the fallback; without a rate there is no length.
        /// </summary>
        public double? TotalSeconds
        {
            get
            {
                int? sampleRate = CaptureConfiguration?.SampleRate > 0 ? CaptureConfiguration.SampleRate : SetSampleRate;
                return sampleRate > 0 ? (double?)NumberSamples / sampleRate : null;
            }
        }

        public CaptureConfiguration CaptureConfiguration { get; set; }
        public bool HasCaptureConfiguration => CaptureConfiguration != null;

        public bool HasDroppedPackets { get; set; }

        /// <summary>
        /// Sample range of this capture when several captures are read as one sequence.
        /// </summary>
        public long SequenceStart { get; set; }
        public long SequenceEnd { get; set; }

        /// <summary>
        /// Video paths are stored relative to the project file; a video without an absolute path
        /// gets one here, from the folder of the open project.
        /// </summary>
        public List<VideoInfo> VideoConfigurations
        {
            get { return videoConfigurations; }
            set
            {
                videoConfigurations = value;
                foreach (var videoInfo in videoConfigurations?.Where(v => v.AbsoluteFilePath == null && v.FilePath != null) ?? Enumerable.Empty<VideoInfo>())
                {
                    // The open project is read only when a video needs its folder.
                    var projectDirectory = Path.GetDirectoryName(ProjectExplorerSupport.Model.CurrentProjectFilePath ?? "") ?? "";
                    videoInfo.AbsoluteFilePath = Path.GetFullPath(Path.Combine(projectDirectory, videoInfo.FilePath));
                }
                OnPropertyChanged();
                OnPropertyChanged(nameof(VideoStatus));
            }
        }

        /// <summary>
        /// Missing as soon as one linked video is not on disk.
        /// </summary>
        public VideoStatus VideoStatus
        {
            get
            {
                if (VideoConfigurations == null || VideoConfigurations.Count == 0)
                {
                    return VideoStatus.None;
                }

                return VideoConfigurations.Any(v => !File.Exists(v.AbsoluteFilePath)) ? VideoStatus.Missing : VideoStatus.Linked;
            }
        }

        public List<CaptureFileMetadata> FileMetadata { get; set; } = new List<CaptureFileMetadata>();

        /// <summary>
        /// Processing state of the upload as the cloud reports it; null when nothing is known.
        /// </summary>
        public CaptureUploadState? UploadState
        {
            get { return uploadState; }
            set
            {
                uploadState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The cloud object of this capture in the connect model's capture list, null when there is
        /// none.
        /// </summary>
        public CaptureDao Dao => MainWindowSupport.Model.ConnectModel.CaptureList.FirstOrDefault(c => c.Uuid != null && c.Uuid == Uuid);

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged();
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                OnPropertyChanged();
            }
        }

        public int NumberOfSegmentsPrimary
        {
            get { return numberOfSegmentsPrimary; }
            set
            {
                numberOfSegmentsPrimary = value;
                OnPropertyChanged();
            }
        }

        public int NumberOfSegmentsSecondary
        {
            get { return numberOfSegmentsSecondary; }
            set
            {
                numberOfSegmentsSecondary = value;
                OnPropertyChanged();
            }
        }

        public List<LabelDistributionDto> LabelDistributionPrimary
        {
            get { return labelDistributionPrimary; }
            set
            {
                labelDistributionPrimary = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(LabelDistributionPrimaryString));
            }
        }

        public List<LabelDistributionDto> LabelDistributionSecondary
        {
            get { return labelDistributionSecondary; }
            set
            {
                labelDistributionSecondary = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(LabelDistributionSecondaryString));
            }
        }

        /// <summary>
        /// Built as for sessions; entries without a label value are skipped.
        /// </summary>
        public string LabelDistributionPrimaryString => GetLabelDistributionString(LabelDistributionPrimary);
        public string LabelDistributionSecondaryString => GetLabelDistributionString(LabelDistributionSecondary);

        public bool IsLoadingPrimarySegments
        {
            get { return isLoadingPrimarySegments; }
            set
            {
                isLoadingPrimarySegments = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoadingSecondarySessionSegments
        {
            get { return isLoadingSecondarySessionSegments; }
            set
            {
                isLoadingSecondarySessionSegments = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoadingPrimaryLabelDistribution
        {
            get { return isLoadingPrimaryLabelDistribution; }
            set
            {
                isLoadingPrimaryLabelDistribution = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoadingSecondaryLabelDistribution
        {
            get { return isLoadingSecondaryLabelDistribution; }
            set
            {
                isLoadingSecondaryLabelDistribution = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructors

        public Capture()
        {
        }

        public Capture(CaptureConfiguration configuration)
        {
            CaptureConfiguration = configuration;
        }

        /// <summary>
        /// Builds from a stored record; the local file path and the dropped-packets flag are set by
        /// the caller, which knows the capture directory.
        /// </summary>
        public Capture(CaptureEntity captureEntity, CaptureConfiguration configuration)
        {
            LocalId = captureEntity.Id;
            Uuid = captureEntity.Uuid;
            NameWithExtension = captureEntity.Name;
            SetSampleRate = captureEntity.SetSampleRate;
            CalculatedSampleRate = captureEntity.CalculatedSampleRate;
            FileSize = captureEntity.FileSize;
            NumberSamples = captureEntity.NumberSamples;
            TrimSensorStart = captureEntity.TrimSensorStart;
            TrimSensorEnd = captureEntity.TrimSensorEnd;
            VideoConfigurations = captureEntity.VideoConfigurations;
            Version = captureEntity.Version;
            CreatedAt = captureEntity.CreatedAt;
            LastModified = captureEntity.LastModified;
            CaptureConfiguration = configuration;
        }

        #endregion

        #region Access to DataAccess or cloud classes

        /// <summary>
        /// With upload and a connected cloud project the file goes to the cloud first, and the
        /// local row is written with the cloud identity. Otherwise the row is stored as ToBeAdded,
        /// or as HasDroppedPackets, which keeps it from being uploaded later.
        /// </summary>
        public DataAccessResults Add(bool upload)
        {
            var captureEntity = new CaptureEntity(ProjectExplorerSupport.Model.CurrentProject.LocalId, CaptureConfiguration?.LocalId);
            captureEntity.Map(this);

            if (upload && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                var captureDao = CreateDao();
                var results = captureDao.Add(ReadFileData());
                if (!results.Success)
                {
                    return results;
                }

                // The cloud add has already succeeded at this point, so a failed local add leaves
                // the capture on the server and in CaptureList with no local row.
                MainWindowSupport.Model.ConnectModel.CaptureList.Add(captureDao);
                SetCloudProperties(captureDao);
                captureEntity.SetCloudProperties(captureDao);
            }
            else
            {
                captureEntity.LocalStatus = HasDroppedPackets ? LocalStatusCapture.HasDroppedPackets : LocalStatusCapture.ToBeAdded;
            }

            var localResults = captureEntity.Add();
            if (localResults.Success)
            {
                LocalId = captureEntity.Id;
            }

            return localResults;
        }

        /// <summary>
        /// The cloud object is found in CaptureList by Uuid. Offline the row is only updated: a
        /// capture has no pending-update state, the cloud copy keeps its values.
        /// </summary>
        public DataAccessResults Update()
        {
            var captureEntity = GetCaptureEntity();
            captureEntity.Map(this);

            if (Uuid != null && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                var captureDao = Dao;
                captureDao.Map(this);
                var results = captureDao.Update();
                if (!results.Success)
                {
                    return results;
                }

                SetCloudProperties(captureDao);
                captureEntity.SetCloudProperties(captureDao);
            }

            return captureEntity.Update();
        }

        /// <summary>
        /// Saves the local values (name, rates, trim, videos, configuration) to the database only.
        /// </summary>
        public DataAccessResults UpdateOfflineProperties()
        {
            var captureEntity = GetCaptureEntity();
            captureEntity.Map(this);
            return captureEntity.Update();
        }

        /// <summary>
        /// Offline, a capture that is in the cloud is kept as ToBeDeleted under a unique
        /// placeholder name, so its file name becomes free; a sync deletes it in the cloud.
        /// </summary>
        public DataAccessResults Remove()
        {
            var captureEntity = GetCaptureEntity();
            if (Uuid != null && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                var captureDao = Dao;
                var results = captureDao.Remove();
                if (!results.Success)
                {
                    return results;
                }

                MainWindowSupport.Model.ConnectModel.CaptureList.Remove(captureDao);
                return captureEntity.Remove();
            }

            if (Uuid != null)
            {
                captureEntity.LocalStatus = LocalStatusCapture.ToBeDeleted;
                captureEntity.Name = "ToBeDeleted_" + Guid.NewGuid().ToString();
                return captureEntity.Update();
            }

            return captureEntity.Remove();
        }

        /// <summary>
        /// Pushes the local file of an existing capture to the cloud as a new capture, then writes
        /// the cloud identity onto the same local row.
        /// </summary>
        public DataAccessResults Upload()
        {
            var captureDao = CreateDao();
            var results = captureDao.Add(ReadFileData());
            if (!results.Success)
            {
                return results;
            }

            MainWindowSupport.Model.ConnectModel.CaptureList.Add(captureDao);
            return SaveCloudProperties(captureDao);
        }

        /// <summary>
        /// Sends the capture to the cloud again so its modification time follows the local edits,
        /// and stores the version and time the cloud returns.
        /// </summary>
        public DataAccessResults UpdateLastModified()
        {
            var captureDao = Dao;
            var results = captureDao.Update();
            return results.Success ? SaveCloudProperties(captureDao) : results;
        }

        /// <summary>
        /// Takes the values the cloud holds for this capture onto it and onto its local row.
        /// </summary>
        internal DataAccessResults SaveCloudProperties(CaptureDao captureDao)
        {
            SetCloudProperties(captureDao);
            var captureEntity = GetCaptureEntity();
            captureEntity.SetCloudProperties(captureDao);
            return captureEntity.Update();
        }

        #endregion

        /// <summary>
        /// Updates this instance in place from a freshly loaded capture, so bindings and selection
        /// on it survive a reload.
        /// </summary>
        public void Reload(Capture capture)
        {
            uuid = capture.Uuid;
            nameWithExtension = capture.NameWithExtension;
            localFilePath = capture.LocalFilePath;
            SetSampleRate = capture.SetSampleRate;
            CalculatedSampleRate = capture.CalculatedSampleRate;
            FileSize = capture.FileSize;
            NumberSamples = capture.NumberSamples;
            TrimSensorStart = capture.TrimSensorStart;
            TrimSensorEnd = capture.TrimSensorEnd;
            videoConfigurations = capture.VideoConfigurations;
            Version = capture.Version;
            CreatedAt = capture.CreatedAt;
            LastModified = capture.LastModified;
            CaptureConfiguration = capture.CaptureConfiguration;
            HasDroppedPackets = capture.HasDroppedPackets;
            // An empty name refreshes every binding on this capture.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// The segments of this capture in the given sessions, read from the project database.
        /// </summary>
        public List<CaptureLabelValue> GetCaptureLabelValues(ObservableCollection<Session> sessions, List<Label> labels)
        {
            var captureLabelValueEntities = DatabaseSupport.GetCaptureLabelValueEntities(this);
            return DatabaseSupport.GetCaptureLabelValues(captureLabelValueEntities, sessions.ToList(), new List<Capture> { this }, labels);
        }

        public List<CaptureMetadataValue> GetCaptureMetadataValues(List<Label> labels)
        {
            var captureMetadataValueEntities = DatabaseSupport.GetCaptureMetadataValueEntities(this);
            return DatabaseSupport.GetCaptureMetadataValues(captureMetadataValueEntities, new List<Capture> { this }, labels);
        }

        private CaptureEntity GetCaptureEntity()
        {
            return DatabaseSupport.GetCaptureEntities().FirstOrDefault(c => c.Id == LocalId);
        }

        private CaptureDao CreateDao()
        {
            var captureDao = new CaptureDao();
            captureDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
            captureDao.Map(this);
            return captureDao;
        }

        /// <summary>
        /// Null when the file is not on disk, which CaptureDao.Add reports as nothing to upload.
        /// </summary>
        private byte[] ReadFileData()
        {
            return File.Exists(LocalFilePath) ? File.ReadAllBytes(LocalFilePath) : null;
        }

        /// <summary>
        /// A zero or missing sample count from the cloud keeps the local count, as on the entity.
        /// </summary>
        private void SetCloudProperties(CaptureDao captureDao)
        {
            Uuid = captureDao.Uuid;
            Version = captureDao.Version;
            CreatedAt = captureDao.CreatedAt;
            LastModified = captureDao.LastModified;
            FileSize = captureDao.FileSize;
            if (captureDao.NumberSamples > 0)
            {
                NumberSamples = captureDao.NumberSamples;
            }
            UploadState = captureDao.TaskState;
            OnPropertyChanged(nameof(CreatedAtLocal));
        }

        private static string GetLabelDistributionString(List<LabelDistributionDto> labelDistribution)
        {
            var str = "";
            foreach (var d in labelDistribution.Where(d => d.LabelValue != null))
            {
                str += $"{d.LabelValue.AnnotationColor} {d.LabelValue.Value} ";
            }
            return str;
        }
    }
}
