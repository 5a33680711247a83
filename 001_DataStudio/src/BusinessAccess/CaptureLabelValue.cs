/*
 * Represents one labeled segment of a capture: an inclusive range of sample numbers tagged with a
 * label and label value within a session, exposed to WPF bindings through change notifications.
 * Setters re-raise the computed properties that depend on them, such as SampleSize, Time,
 * ServerState and the colors, so the view refreshes whenever a field moves. Add, Update and Remove
 * change the server copy first when the capture has a Uuid and a cloud project is connected, then
 * the local database row; otherwise only the local row changes and is flagged with a LocalStatus
 * for later sync. Upload pushes an existing local row to the server. Every successful server
 * change increments Capture.Version, and the shared CaptureLabelValueList cache follows adds and
 * removals.
 */
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DataStudio.BusinessAccess
{
    public class CaptureLabelValue : ObservableContent
    {
        /// <summary>
        /// Shown with a tinted background whenever it is non-empty; see LabelErrorBackgroundColor.
        /// </summary>
        string labelErrorText;
        /// <summary>
        /// Server identifier; while null, ServerState reports LocalOnly unless a save check is
        /// pending.
        /// </summary>
        Guid? uuid;

        /// <summary>
        /// Inclusive sample bounds of the segment within the capture; both feed SampleSize and
        /// Time.
        /// </summary>
        int captureSampleSequenceStart;
        int captureSampleSequenceEnd;
        DateTime? createdAt;
        DateTime? lastModified;

        Session session;
        Label label;
        LabelValue labelValue;

        /// <summary>
        /// A pending save check; while set it overrides every other ServerState result.
        /// </summary>
        SaveStatus? saveStatus;
        string classificationName;
        /// <summary>
        /// Per-segment color override; when null, the color of LabelValue is shown instead.
        /// </summary>
        SolidColorBrush annotationColor;

        /// <summary>
        /// Graph-side model for this segment; RefreshLabelValueBindings forwards its refresh to it.
        /// </summary>
        [JsonIgnore]
        public SegmentModel SegmentModel { get; set; }

        [JsonIgnore]
        public int SampleSize
        {
            // Both bounds are inclusive, so a segment from sample 100 to 199 holds 199 + 1 - 100 =
            // 100 samples.
            get { return CaptureSampleSequenceEnd + 1 - CaptureSampleSequenceStart; }
        }

        [JsonIgnore]
        public string Time
        {
            get
            {
                // The configured capture rate takes precedence; SetSampleRate is used only when
                // the configuration has no rate or a zero rate.
                int sampleRate = 0;
                if (Capture?.CaptureConfiguration?.SampleRate > 0)
                {
                    sampleRate = Capture.CaptureConfiguration.SampleRate;
                }
                else if (Capture?.SetSampleRate > 0)
                {
                    sampleRate = Capture.SetSampleRate.Value;
                }

                if (sampleRate > 0)
                {
                    // Duration is samples divided by rate, e.g. 100 samples at 50 Hz gives 2
                    // seconds; the double cast keeps fractions, so 75 samples at 50 Hz gives 1.5
                    // seconds rather than 1.
                    TimeSpan timeSpan = TimeSpan.FromSeconds((double)SampleSize / sampleRate);
                    return ObjectHelper.FormatTimeMilliseconds(timeSpan);
                }
                else
                {
                    // A zero or missing rate would divide by zero, so a message is returned in
                    // place of a duration.
                    return "Sample rate not set";
                }
            }
        }

        [JsonIgnore]
        public string LabelErrorText
        {
            get
            {
                return labelErrorText;
            }
            set
            {
                labelErrorText = value;
                // The background color depends on this text, so both properties are re-raised.
                OnPropertyChanged(nameof(LabelErrorText));
                OnPropertyChanged(nameof(LabelErrorBackgroundColor));
            }
        }

        [JsonIgnore]
        public SolidColorBrush LabelErrorBackgroundColor
        {
            get
            {
                // Transparent when there is no error text, a fixed tint otherwise.
                return string.IsNullOrEmpty(LabelErrorText) ? SolidColorBrushHelper.Load(Colors.Transparent) : SolidColorBrushHelper.Load("#26000000");
            }
        }

        /// <summary>
        /// Re-raises every label-derived property after the referenced Label or LabelValue has
        /// changed elsewhere, for example after a rename, and then refreshes the graph segment as
        /// well.
        /// </summary>
        public void RefreshLabelValueBindings()
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Label));
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(AnnotationColor));
            OnPropertyChanged(nameof(BorderBrushColor));
            SegmentModel.RefreshLabelBindings();
        }

        /// <summary>
        /// Row id of the local database record; set by Load and after a successful local insert in
        /// Add.
        /// </summary>
        public int? LocalId { get; set; }

        public Guid? Uuid
        {
            get
            {
                return uuid;
            }
            set
            {
                uuid = value;
                OnPropertyChanged(nameof(Uuid));
                // ServerState depends on whether Uuid has a value, so the state and its text are
                // re-raised.
                OnPropertyChanged(nameof(ServerState));
                OnPropertyChanged(nameof(ServerStateText));
            }
        }

        public string Name
        {
            get 
            { 
                // Name and Value read through to the referenced objects and have no fields of
                // their own; the Label and LabelValue setters raise them.
                return Label?.Name; 
            }
        }

        public string Value
        {
            get 
            {
                return LabelValue?.Value;
            }
        }

        public int CaptureSampleSequenceStart
        {
            get
            {
                return captureSampleSequenceStart;
            }
            set
            {
                captureSampleSequenceStart = value;
                OnPropertyChanged(nameof(CaptureSampleSequenceStart));
                // Changing either bound changes the length and duration, so those computed
                // properties are re-raised.
                OnPropertyChanged(nameof(SampleSize));
                OnPropertyChanged(nameof(Time));
            }
        }

        public int CaptureSampleSequenceEnd
        {
            get
            {
                return captureSampleSequenceEnd;
            }
            set
            {
                captureSampleSequenceEnd = value;
                OnPropertyChanged(nameof(CaptureSampleSequenceEnd));
                OnPropertyChanged(nameof(SampleSize));
                OnPropertyChanged(nameof(Time));
            }
        }

        public DateTime? CreatedAt
        {
            get
            {
                // The stored value is returned converted to local time; the setter stores whatever
                // it receives unchanged.
                return createdAt?.ToLocalTime();
            }
            set
            {
                createdAt = value;
                OnPropertyChanged(nameof(CreatedAt));
            }
        }

        public DateTime? LastModified
        {
            get
            {
                return lastModified?.ToLocalTime();
            }
            set
            {
                lastModified = value;
                OnPropertyChanged(nameof(LastModified));
            }
        }

        /// <summary>
        /// Owning capture; Time, ServerState and the persistence methods read it, and server
        /// changes increment its Version.
        /// </summary>
        public Capture Capture { get; set; }

        public Session Session
        {
            get
            {
                return session;
            }
            set
            {
                session = value;
                OnPropertyChanged(nameof(Session));
            }
        }

        public Label Label
        {
            get
            {
                return label;
            }
            set
            {
                label = value;
                // Raises Name, the computed property that reads the label.
                OnPropertyChanged(nameof(Name));
            }
        }

        public LabelValue LabelValue
        {
            get
            {
                return labelValue;
            }
            set
            {
                labelValue = value;
                // AnnotationColor falls back to the value's color, so the colors are re-raised
                // along with Value.
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(AnnotationColor));
                OnPropertyChanged(nameof(BorderBrushColor));
            }
        }

        /// <summary>
        /// Sync flag copied from the local row; when set it makes ServerState report a pending
        /// local state.
        /// </summary>
        public LocalStatus? LocalStatus { get; set; }

        /// <summary>
        /// Checks run in priority order: a pending SaveStatus check, then a missing Uuid, then a
        /// cloud-only capture, then local flags. For example, a segment with a Uuid, a capture that
        /// is not cloud-only and LocalStatus ToBeUpdated reports LocalOnly, while the same segment
        /// with SaveStatus UpdateCheck reports ToBeSaved.
        /// </summary>
        public ServerState ServerState
        {
            get
            {
                if (SaveStatus == Common.Utilities.Enumerations.SaveStatus.UpdateCheck)
                {
                    return ServerState.ToBeSaved;
                }
                else if (SaveStatus == Common.Utilities.Enumerations.SaveStatus.DeleteCheck)
                {
                    return ServerState.ToBeDeleted;
                }
                else if (!Uuid.HasValue)
                {
                    return ServerState.LocalOnly;
                }
                else if (Capture.ServerState == ServerState.CloudOnly)
                {
                    return ServerState.CloudOnly;
                }
                else if (LocalStatus == Common.Utilities.Enumerations.LocalStatus.ToBeDeleted)
                {
                    return ServerState.ToBeDeleted;
                }
                else if (LocalStatus.HasValue)
                {
                    return ServerState.LocalOnly;
                }
                else
                {
                    return ServerState.LocalAndCloud;
                }
            }
        }

        public string ServerStateText
        {
            get
            {
                // Prefixes the shared tooltip wording for the current state with "Label ".
                return "Label " + ServerStateToolTip.GetServerToolTip(ServerState);
            }
        }

        /// <summary>
        /// Sets the status and refreshes the state display without marking the capture as needing a
        /// save; the SaveStatus setter adds that marking.
        /// </summary>
        public void SetSaveStatus(SaveStatus? saveStatus)
        {
            this.saveStatus = saveStatus;
            OnPropertyChanged(nameof(ServerState));
            OnPropertyChanged(nameof(ServerStateText));
        }

        public SaveStatus? SaveStatus
        {
            get
            {
                return saveStatus;
            }
            set
            {
                SetSaveStatus(value);
                // Only a non-null status marks the capture as needing a save; clearing it to null
                // leaves the explorer flag as it was.
                if (saveStatus != null)
                {
                    LabelExplorerSupport.Model.CaptureNeedSaving = true;
                }
            }
        }

        public string ClassificationName
        {
            get
            {
                return classificationName;
            }
            set
            {
                classificationName = value;
                OnPropertyChanged(nameof(ClassificationName));
            }
        }

        /// <summary>
        /// Moves the segment to another label value and that value's parent label, flags it
        /// UpdateCheck through SetSaveStatus so the capture flag is not raised here, and mirrors
        /// the value text into ClassificationName. A null labelValue clears Label, LabelValue and
        /// ClassificationName.
        /// </summary>
        public void UpdateLabelValue(LabelValue labelValue, bool setAnnotationColor)
        {
            SetSaveStatus(Common.Utilities.Enumerations.SaveStatus.UpdateCheck);
            Label = labelValue?.Label;
            LabelValue = labelValue;
            ClassificationName = labelValue?.Value;
            if (setAnnotationColor)
            {
                // Copies the value's current brush into the override, so a new color later
                // assigned to the value no longer shows on this segment.
                AnnotationColor = labelValue?.AnnotationColor;
            }
        }

        public SolidColorBrush AnnotationColor
        {
            get
            {
                // Use the capture label value color unless it is set to a specific color
                return annotationColor == null ? LabelValue?.AnnotationColor : annotationColor;
            }
            set
            {
                annotationColor = value;
                OnPropertyChanged(nameof(AnnotationColor));
                OnPropertyChanged(nameof(BorderBrushColor));
            }
        }

        public SolidColorBrush BorderBrushColor
        {
            get
            {
                // The light border is drawn only when some annotation color exists, from the
                // override or the value.
                return AnnotationColor == null ? null : SolidColorBrushHelper.Load("#BBFFFFFF");
            }
        }

        public string TextDeleteToolTip
        {
            get
            {
                // Null, meaning no tooltip, for manual sessions or when no session is set.
                return Session?.IsAuto ?? false ? "Segments can only be deleted in manual sessions" : null;
            }
        }

        public string TextAdjustToolTip
        {
            get
            {
                return Session?.IsAuto ?? false ? "Segments can only be adjusted in manual sessions" : null;
            }
        }

        // For Data transfer object being passed for update
        private CaptureLabelValue()
        {
        }

        /// <summary>
        /// Without an entity the segment starts unsaved, with no LocalId or Uuid; with one, Load
        /// copies the stored row in after the references are set.
        /// </summary>
        public CaptureLabelValue(Capture capture, Session session, Label label, LabelValue labelValue, CaptureLabelValueEntity captureLabelValueEntity = null)
        {
            Capture = capture;
            Session = session;
            Label = label;
            LabelValue = labelValue;
            if (captureLabelValueEntity != null)
            {
                Load(captureLabelValueEntity);
            }
        }

        public void Load(CaptureLabelValueEntity captureLabelValueEntity)
        {
            // Copies stored fields through the property setters so each raises its notifications;
            // the Label and LabelValue references are left as passed in.
            LocalId = captureLabelValueEntity.Id;
            Uuid = captureLabelValueEntity.Uuid;
            LocalStatus = captureLabelValueEntity.LocalStatus;
            CaptureSampleSequenceStart = captureLabelValueEntity.CaptureSampleSequenceStart;
            CaptureSampleSequenceEnd = captureLabelValueEntity.CaptureSampleSequenceEnd;
            CreatedAt = captureLabelValueEntity.CreatedAt;
            LastModified = captureLabelValueEntity.LastModified;
        }

        /// <summary>
        /// Pushes a segment that already has a local row to the server without the connection
        /// checks made by Add, then writes the returned cloud properties onto that row. A failed
        /// server call returns its result and leaves the local row unchanged.
        /// </summary>
        public DataAccessResults Upload()
        {
            CaptureLabelValueEntity captureLabelValueEntity = DatabaseSupport.GetCaptureLabelValueEntity(this);
            CaptureLabelValueDao captureLabelValueDao = new CaptureLabelValueDao();
            captureLabelValueDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
            captureLabelValueDao.Map(this);
            DataAccessResults dataAccessResults = captureLabelValueDao.Add();
            if (dataAccessResults.Success)
            {
                // Caching the server record lets Update and Remove find it later by Uuid.
                MainWindowSupport.Model.ConnectModel.CaptureLabelValueList.Add(captureLabelValueDao);
                Uuid = captureLabelValueDao.Uuid;
                // Each successful server change bumps the capture version.
                Capture.Version++;
                captureLabelValueEntity.SetCloudProperties(captureLabelValueDao);
                return captureLabelValueEntity.Update();
            }
            else
            {
                return dataAccessResults;
            }
        }

        /// <summary>
        /// Builds a new local row tied to the project, capture, label, value and session by their
        /// local ids. The server is tried only when the capture has a Uuid, uploadToCloud is true
        /// and a cloud project is connected; otherwise the row is saved locally as ToBeAdded.
        /// </summary>
        public DataAccessResults Add(bool uploadToCloud = true)
        {
            int projectId = ProjectExplorerSupport.Model.CurrentProject.LocalId;
            CaptureLabelValueEntity captureLabelValueEntity = new CaptureLabelValueEntity(projectId, Capture.LocalId, Label.LocalId, LabelValue.LocalId, Session.LocalId);
            captureLabelValueEntity.Map(this);

            if (Capture.Uuid.HasValue && uploadToCloud && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                CaptureLabelValueDao captureLabelValueDao = new CaptureLabelValueDao();
                captureLabelValueDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
                captureLabelValueDao.Map(this);
                // Server first: if it fails, its result is returned and no local row is written.
                DataAccessResults dataAccessResults = captureLabelValueDao.Add();
                if (dataAccessResults.Success)
                {
                    MainWindowSupport.Model.ConnectModel.CaptureLabelValueList.Add(captureLabelValueDao);
                    Uuid = captureLabelValueDao.Uuid;
                    Capture.Version++;
                    captureLabelValueEntity.SetCloudProperties(captureLabelValueDao);
                    // The local row is inserted with the cloud properties already set, and its
                    // result is what the caller receives.
                    DataAccessResults localDataAccessResults = captureLabelValueEntity.Add();
                    if (localDataAccessResults.Success)
                    {
                        LocalId = captureLabelValueEntity.Id;
                    }
                    return localDataAccessResults;
                }
                else
                {
                    return dataAccessResults;
                }
            }
            else
            {
                // The flag is set on both the row and this object so ServerState reflects it
                // without reloading.
                captureLabelValueEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
                LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
                DataAccessResults dataAccessResults = captureLabelValueEntity.Add();
                if (dataAccessResults.Success)
                {
                    LocalId = captureLabelValueEntity.Id;
                }
                return dataAccessResults;
            }                   
        }

        /// <summary>
        /// Maps the current fields onto the existing local row, then sends the change to the server
        /// first when a cached server record can be used.
        /// </summary>
        public DataAccessResults Update(bool uploadToCloud = true)
        {
            CaptureLabelValueEntity captureLabelValueEntity = DatabaseSupport.GetCaptureLabelValueEntity(this);
            captureLabelValueEntity.Map(this);

            // This uses the cached server record added by Add or Upload or loaded with the project.
            // Without one, the change is saved locally.
            CaptureLabelValueDao captureLabelValueDao = Capture.Uuid.HasValue && uploadToCloud && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected
                ? MainWindowSupport.Model.ConnectModel.CaptureLabelValueList.FirstOrDefault(c => c.Uuid.Equals(Uuid))
                : null;
            if (captureLabelValueDao != null)
            {
                captureLabelValueDao.Map(this);
                DataAccessResults dataAccessResults = captureLabelValueDao.Update();
                if (dataAccessResults.Success)
                {
                    Capture.Version++;
                    captureLabelValueEntity.SetCloudProperties(captureLabelValueDao);
                    return captureLabelValueEntity.Update();
                }
                else
                {
                    return dataAccessResults;
                }
            }
            else
            {
                // Only rows already known to the server are flagged ToBeUpdated; a row still
                // awaiting its first upload keeps its existing status.
                if (captureLabelValueEntity.Uuid.HasValue)
                {
                    captureLabelValueEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeUpdated;
                    LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeUpdated;
                }
                return captureLabelValueEntity.Update();
            }          
        }

        /// <summary>
        /// segmentDeleteSampleNumber is used only when the deletion has to be deferred and the row
        /// kept.
        /// </summary>
        public DataAccessResults Remove(int segmentDeleteSampleNumber)
        {
            CaptureLabelValueEntity captureLabelValueEntity = DatabaseSupport.GetCaptureLabelValueEntity(this);

            // Removal does not take uploadToCloud, so it goes straight to the server whenever the
            // capture is uploaded, a project is connected and the cached server record exists.
            CaptureLabelValueDao captureLabelValueDao = Capture.Uuid.HasValue && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected
                ? MainWindowSupport.Model.ConnectModel.CaptureLabelValueList.FirstOrDefault(c => c.Uuid.Equals(Uuid))
                : null;
            if (captureLabelValueDao != null)
            {
                DataAccessResults dataAccessResults = captureLabelValueDao.Remove();
                if (dataAccessResults.Success)
                {
                    Capture.Version++;
                    MainWindowSupport.Model.ConnectModel.CaptureLabelValueList.Remove(captureLabelValueDao);
                    // Server record, cache entry and local row are removed in that order; the
                    // local delete's result is returned.
                    return captureLabelValueEntity.Remove();
                }
                else
                {
                    return dataAccessResults;
                }
            }
            else
            {
                if (captureLabelValueEntity.Uuid.HasValue)
                {
                    captureLabelValueEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeDeleted;
                    // The row is kept, flagged ToBeDeleted, with both bounds set to the negated
                    // sample number, e.g. 250 becomes -250 for start and end.
                    captureLabelValueEntity.CaptureSampleSequenceStart = -segmentDeleteSampleNumber;
                    captureLabelValueEntity.CaptureSampleSequenceEnd = -segmentDeleteSampleNumber;
                    LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeDeleted;
                    return captureLabelValueEntity.Update();
                }
                else
                {
                    // A row never uploaded has nothing on the server to delete, so it is removed
                    // outright.
                    return captureLabelValueEntity.Remove();
                }
            }                 
        }
    }
}
