/*
 * Represents one label/value pair attached to a capture and keeps it in step across a local
 * database row and a cloud record. Add, Update and Remove each build or fetch the local entity
 * first. When the capture has a cloud id and a cloud project is connected, they write through to
 * the cloud DAO; otherwise they change only the local row and mark a pending LocalStatus where one
 * is needed. A successful cloud write stores the returned Uuid, bumps the capture's Version and
 * copies cloud properties onto the local entity before saving it. ServerState is derived from
 * SaveStatus, Uuid, the capture's own state and LocalStatus, and setters raise change
 * notifications so bound views refresh it.
 */
using System;
using System.Linq;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Support;

namespace DataStudio.BusinessAccess
{
    public class CaptureMetadataValue : ObservableContent
    {
        /// <summary>
        /// Id of the local database row; null until Load runs or a local Add succeeds.
        /// </summary>
        public int? LocalId { get; set; }

        private Guid? uuid;
        /// <summary>
        /// Cloud identifier. Null means the value has never reached the cloud, which ServerState
        /// reports as LocalOnly, so the setter also notifies ServerState and ServerStateText.
        /// </summary>
        public Guid? Uuid
        {
            get { return uuid; }
            set
            {
                uuid = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(this.ServerState));
                OnPropertyChanged(nameof(this.ServerStateText));
            }
        }

        private Label label;
        private LabelValue labelValue;

        /// <summary>
        /// Both yield null when Label or LabelValue is null; the Label and LabelValue setters raise
        /// change notifications under these two names.
        /// </summary>
        public string Name => Label?.Name;
        public string Value => LabelValue?.Value;

        public Capture Capture { get; set; }
        public Label Label
        {
            get { return label; }
            set
            {
                label = value; 
                OnPropertyChanged(nameof(Name));
            }
        }
        public LabelValue LabelValue
        {
            get { return labelValue; }
            set
            {
                labelValue = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Kept private, so outside code must supply a capture, label and value.
        /// </summary>
        private CaptureMetadataValue()
        {
            
        }

        /// <summary>
        /// The entity argument is optional; when it is given, Load copies its ids and LocalStatus
        /// after the three references are set.
        /// </summary>
        public CaptureMetadataValue(Capture capture,
                                    Label label, 
                                    LabelValue labelValue, 
                                    CaptureMetadataValueEntity captureLabelValueEntity = null)
        {
            this.Capture = capture;
            this.Label = label;
            this.LabelValue = labelValue;

            if(captureLabelValueEntity != null)
            {
                this.Load(captureLabelValueEntity);
            }
        }

        /// <summary>
        /// The row must not be null. Setting Uuid here also refreshes ServerState bindings through
        /// that setter.
        /// </summary>
        public void Load(CaptureMetadataValueEntity captureLabelValueEntity)
        {
            this.LocalId = captureLabelValueEntity.Id;
            this.Uuid = captureLabelValueEntity.Uuid;
            
            this.LocalStatus = captureLabelValueEntity.LocalStatus;
        }

        /// <summary>
        /// Checks run in priority order. A SaveStatus edit flag wins, then a missing Uuid means
        /// LocalOnly, then a capture that exists only in the cloud makes this value CloudOnly. Once
        /// Uuid is set, Capture must be non-null. Otherwise LocalStatus decides: ToBeDeleted maps
        /// to ToBeDeleted, no pending status means LocalAndCloud, and any other status, such as
        /// ToBeAdded or ToBeUpdated, counts as LocalOnly.
        /// </summary>
        public ServerState ServerState
        {
            get
            {
                if (SaveStatus == Common.Utilities.Enumerations.SaveStatus.UpdateCheck)
                {
                    return ServerState.ToBeSaved;
                }

                if (SaveStatus == Common.Utilities.Enumerations.SaveStatus.DeleteCheck)
                {
                    return ServerState.ToBeDeleted;
                }

                if (Uuid == null)
                {
                    return ServerState.LocalOnly;
                }

                if (Capture.ServerState == ServerState.CloudOnly)
                {
                    return ServerState.CloudOnly;
                }

                switch (this.LocalStatus)
                {
                    case Common.Utilities.Enumerations.LocalStatus.ToBeDeleted:
                        return ServerState.ToBeDeleted;

                    case null:
                        return ServerState.LocalAndCloud;

                    default:
                        return ServerState.LocalOnly;
                }
            }
        }

        /// <summary>
        /// Prefixes the shared tooltip phrase; for example, LocalAndCloud gives "Metadata is in
        /// sync with the cloud".
        /// </summary>
        public string ServerStateText => $"Metadata {ServerStateToolTip.GetServerToolTip(this.ServerState)}";

        private SaveStatus? saveStatus;
        /// <summary>
        /// Any non-null value flags the whole capture as needing a save. Setting it back to null
        /// does not clear that flag here, but it still refreshes the state bindings.
        /// </summary>
        public SaveStatus? SaveStatus
        {
            get { return saveStatus; }
            set
            {
                saveStatus = value;
                if (saveStatus != null)
                {
                    LabelExplorerSupport.Model.CaptureNeedSaving = true;
                }
                OnPropertyChanged(nameof(this.ServerState));
                OnPropertyChanged(nameof(this.ServerStateText));
            }
        }

        /// <summary>
        /// Pending sync action on the local row; null means nothing is pending. Its setter raises
        /// no notification, so ServerState bindings refresh only when Uuid or SaveStatus change.
        /// </summary>
        public LocalStatus? LocalStatus { get; set; }

        /// <summary>
        /// Pushes an already stored value to the cloud. Unlike Add, it does not check
        /// IsCloudProjectConnected or the capture's Uuid. On success it keeps the new Uuid, bumps
        /// the capture's Version and rewrites the local row with the cloud properties. On failure
        /// it returns the cloud result and leaves the local row as it was.
        /// </summary>
        public DataAccessResults Upload()
        {
            // Fetched before the cloud call so it can be updated with the cloud properties
            // afterwards.
            var captureMetadataValueEntity = DatabaseSupport.GetCaptureMetadataValueEntity(this);
            
            CaptureMetadataValueDao captureMetadataValueDao = new CaptureMetadataValueDao();
            captureMetadataValueDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
            captureMetadataValueDao.Map(this);
            DataAccessResults results = captureMetadataValueDao.Add();

            if (results.Success)
            {
                this.Uuid = captureMetadataValueDao.Uuid;
                this.Capture.Version++;

                captureMetadataValueEntity.SetCloudProperties(captureMetadataValueDao);
                return captureMetadataValueEntity.Update();
            }

            return results;
        }

        public DataAccessResults Add(bool uploadToCloud = true)
        {
            // The local row is keyed by the current project and the local ids of the capture,
            // label and value, so all three must already be stored locally.
            int projectLocalId = ProjectExplorerSupport.Model.CurrentProject.LocalId;
            var captureMetadataValueEntity = new CaptureMetadataValueEntity(projectLocalId,
                                                                            this.Capture.LocalId,
                                                                            this.Label.LocalId,
                                                                            this.LabelValue.LocalId);

            captureMetadataValueEntity.Map(this);

            if (uploadToCloud)
            {
                // Cloud write-through needs the parent capture to exist in the cloud and a
                // connected cloud project; otherwise control falls through to the local-only path
                // below.
                if (this.Capture.Uuid != null && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
                {
                    CaptureMetadataValueDao captureMetadataValueDao = new CaptureMetadataValueDao();
                    captureMetadataValueDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
                    captureMetadataValueDao.Map(this);
                    DataAccessResults results = captureMetadataValueDao.Add();

                    if (results.Success)
                    {
                        // Keeps the connection's cached DAO list current, because Update and
                        // Remove look the DAO up there by Uuid.
                        MainWindowSupport.Model.ConnectModel.CaptureMetadataValueList.Add(captureMetadataValueDao);

                        this.Uuid = captureMetadataValueDao.Uuid;
                        this.Capture.Version++;

                        captureMetadataValueEntity.SetCloudProperties(captureMetadataValueDao);
                        // The local row is inserted only after the cloud add succeeds, already
                        // carrying the cloud properties.
                        results = captureMetadataValueEntity.Add();

                        if (results.Success)
                        {
                            this.LocalId = captureMetadataValueEntity.Id;
                        }
                    }

                    // A cloud failure returns here without inserting any local row.
                    return results;
                }
            }

            // Local-only path: both the entity and this object are marked ToBeAdded, recording
            // that the cloud add is still outstanding.
            captureMetadataValueEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
            this.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;

            {
                DataAccessResults results = captureMetadataValueEntity.Add();

                if (results.Success)
                {
                    this.LocalId = captureMetadataValueEntity.Id;
                }

                return results;
            }
        }

        /// <summary>
        /// Writes through to the cloud only when the capture and this value both have a Uuid,
        /// uploadToCloud is true and a cloud project is connected; the cached DAO is found by Uuid.
        /// The local row is saved with cloud properties only after the cloud update succeeds.
        /// </summary>
        public DataAccessResults Update(bool uploadToCloud = true)
        {
            var captureMetadataValueEntity = DatabaseSupport.GetCaptureMetadataValueEntity(this);
            captureMetadataValueEntity.Map(this);

            if (this.Capture.Uuid != null && this.Uuid != null && uploadToCloud && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                var captureMetadataValueDao = MainWindowSupport.Model.ConnectModel.CaptureMetadataValueList.FirstOrDefault(c => c.Uuid.Equals(this.Uuid));

                captureMetadataValueDao.Map(this);
                DataAccessResults results = captureMetadataValueDao.Update();

                if (results.Success)
                {
                    this.Capture.Version++;
                    captureMetadataValueEntity.SetCloudProperties(captureMetadataValueDao);
                    return captureMetadataValueEntity.Update();
                }

                return results;
            }

            // A row that already has a cloud id is marked ToBeUpdated. A row without one keeps
            // whatever status it has, for example ToBeAdded.
            if (captureMetadataValueEntity.Uuid != null)
            {
                captureMetadataValueEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeUpdated;
                this.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeUpdated;
            }

            return captureMetadataValueEntity.Update();
        }

        /// <summary>
        /// When connected with both cloud ids, it deletes the cloud record, drops it from the
        /// cached list, bumps the capture Version and then deletes the local row. Offline, a row
        /// with a cloud id is only marked ToBeDeleted and kept, while a never-uploaded row is
        /// deleted outright.
        /// </summary>
        public DataAccessResults Remove()
        {
            var captureMetadataValueEntity = DatabaseSupport.GetCaptureMetadataValueEntity(this);

            if (this.Capture.Uuid != null && this.Uuid != null && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                var captureMetadataValueDao = MainWindowSupport.Model.ConnectModel.CaptureMetadataValueList.FirstOrDefault(c => c.Uuid.Equals(this.Uuid));
                DataAccessResults results = captureMetadataValueDao.Remove();

                if (results.Success)
                {
                    this.Capture.Version++;
                    MainWindowSupport.Model.ConnectModel.CaptureMetadataValueList.Remove(captureMetadataValueDao);
                    return captureMetadataValueEntity.Remove();
                }

                return results;
            }

            if (captureMetadataValueEntity.Uuid != null)
            {
                captureMetadataValueEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeDeleted;
                this.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeDeleted;
                return captureMetadataValueEntity.Update();
            }

            return captureMetadataValueEntity.Remove();
        }
    }
}
