/*
 * Holds the state of Label mode and the operations on it: which capture is open, its segments and
 * metadata values, the primary and secondary sessions, the sensor trim, the zoom scrollbar link,
 * the confusion matrix grids and the keyboard shortcuts. Segments and metadata come from
 * DatabaseSupport into flat lists for the one open capture, and the two SegmentExplorerModel
 * instances from LabelExplorerSupport are fed from them. Setting a session or the capture pushes
 * the change out to those models, to the graph and to the saved project settings. Pending edits
 * are marked with SaveStatus values rather than written at once, and CaptureNeedSaving tracks
 * whether any exist. Trim values are kept in the extractor's time units and bound the graph's
 * visible range whenever trim mode is left.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Controls.LabelExplorer;
using DataStudio.DataAccess.Local;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer.SelectMetadata;
using DataStudio.Support;
using DataStudio.Views.LabelExplorer;
using MahApps.Metro.SimpleChildWindow;
using SciChart.Charting.Visuals;
using SciChart.Data.Model;

namespace DataStudio.Models.LabelExplorer
{
    using CaptureConfiguration = DataStudio.BusinessAccess.CaptureConfiguration;
    using Label = DataStudio.BusinessAccess.Label;
    using Capture = DataStudio.BusinessAccess.Capture;
    using Session = DataStudio.BusinessAccess.Session;
    using CustomSessionObject = DataStudio.Models.Session.CustomSessionObject;

    /// <summary>
    /// State of Label mode: the open capture, its segments and metadata, the primary and secondary
    /// sessions, the sensor trim and the label settings of the project.
    /// </summary>
    public class LabelExplorerModel : ObservableContent
    {
        #region Fields

        private Capture currentFileInfo;
        private Session selectedPrimarySession;
        private Session selectedSecondarySession;
        private bool isSecondarySessionTabSelected;
        private bool captureNeedSaving;
        private bool isSaveEnabled;
        private bool autoAddSegmentLabel;
        private bool isTrimSensorDataMode;
        /// <summary>
        /// Start and end of the trimmed window in the extractor's time values; both start at 0, so
        /// the first segment load sees end &lt;= start and loads the saved trim.
        /// </summary>
        private double trimSensorStart;
        private double trimSensorEnd;
        private double sensorDataTrimPosition;
        private int segmentLabelTransparency;
        /// <summary>
        /// Set once the handler that keeps the zoom scrollbar on the graph's range is attached, so
        /// RefreshOverviewTrack never attaches it twice.
        /// </summary>
        private bool isZoomScrollbarFollowing;

        #endregion Fields

        #region Capture

        /// <summary>
        /// The capture open in Label mode.
        /// </summary>
        public Capture CurrentFileInfo
        {
            get => currentFileInfo;
            set
            {
                currentFileInfo = value;
                // The configuration is copied from the capture, so closing (null) clears it as
                // well.
                CurrentFileCaptureConfiguration = value?.CaptureConfiguration;
                if (value == null)
                {
                    // Closing empties the segment list so no segments of the old file stay in it;
                    // RefreshCaptureOpen then raises the flags derived from the capture.
                    CaptureLabelValueList.Clear();
                }
                OnPropertyChanged(nameof(CurrentFileInfo));
                RefreshCaptureOpen();
            }
        }

        public CaptureConfiguration CurrentFileCaptureConfiguration { get; set; }

        /// <summary>
        /// IsCaptureOpen and IsCaptureAudio are computed, so RefreshCaptureOpen must raise them
        /// whenever the capture changes.
        /// </summary>
        public bool IsCaptureOpen => CurrentFileInfo != null;

        public bool IsCaptureAudio => CurrentFileInfo?.IsWavFile == true;

        public bool IsCurrentCapture(Capture capture)
        {
            // False whenever no capture is open; otherwise the two captures are matched by
            // LocalId, not by reference.
            return IsCaptureOpen && capture?.LocalId == CurrentFileInfo.LocalId;
        }

        public void RefreshCaptureOpen()
        {
            OnPropertyChanged(nameof(IsCaptureOpen));
            OnPropertyChanged(nameof(IsCaptureAudio));
        }

        /// <summary>
        /// Unsaved segment or metadata changes in the open capture.
        /// </summary>
        public bool CaptureNeedSaving
        {
            get => captureNeedSaving;
            set
            {
                captureNeedSaving = value;
                // Save is enabled exactly when there is something to save, and each change also
                // refreshes the Label window title.
                IsSaveEnabled = value;
                OnPropertyChanged(nameof(CaptureNeedSaving));
                MainWindowSupport.Model.RefreshLabelWindowTitle();
            }
        }

        public bool IsSaveEnabled
        {
            get => isSaveEnabled;
            set
            {
                isSaveEnabled = value;
                OnPropertyChanged(nameof(IsSaveEnabled));
            }
        }

        /// <summary>
        /// Every segment of the open capture, in all sessions, including pending ones.
        /// </summary>
        public List<CaptureLabelValue> CaptureLabelValueList { get; private set; } = new List<CaptureLabelValue>();

        /// <summary>
        /// Every metadata value of the open capture, including pending ones.
        /// </summary>
        public List<CaptureMetadataValue> CaptureMetadataValueList { get; private set; } = new List<CaptureMetadataValue>();

        /// <summary>
        /// The metadata values shown for the open capture.
        /// </summary>
        public ObservableCollection<CaptureMetadataValue> MetadataList { get; } = new ObservableCollection<CaptureMetadataValue>();

        /// <summary>
        /// Loads the capture's stored segments and lists those of the two sessions.
        /// </summary>
        public void LoadCaptureLabelValues(Capture capture)
        {
            // Rows already marked ToBeDeleted are dropped here, so deleted segments never come
            // back on reload.
            var entities = DatabaseSupport.GetCaptureLabelValueEntities(capture).Where(c => c.LocalStatus != LocalStatus.ToBeDeleted).ToList();
            // The segments are built against every project session and the project's labels, so
            // each one can be tied to its session and label value.
            CaptureLabelValueList = DatabaseSupport.GetCaptureLabelValues(entities, SessionSupport.Model.ProjectSessions.ToList(),
                new List<Capture> { capture }, MainWindowSupport.Model.ProjectPropertiesModel.Labels);
            // The trim is loaded once per file; a reload of the segments keeps the view.
            if (TrimSensorEnd <= TrimSensorStart)
            {
                LoadTrimSensorValues();
            }
            // Both session models get the same full list and each takes the segments of its own
            // session from it.
            LabelExplorerSupport.ModelPrimarySession.LoadCaptureLabelValues(CaptureLabelValueList);
            LabelExplorerSupport.ModelSecondarySession.LoadCaptureLabelValues(CaptureLabelValueList);
            // The matrix compares the sessions' segments, so it is recomputed from the freshly
            // loaded list.
            ConfusionMatrixSupport.Model.StartConfusionMatrixThread();
            // What was just loaded matches the database, so nothing is pending.
            CaptureNeedSaving = false;
        }

        public void LoadCaptureMetadataValues(Capture capture)
        {
            var entities = DatabaseSupport.GetCaptureMetadataValueEntities(capture).Where(c => c.LocalStatus != LocalStatus.ToBeDeleted).ToList();
            // The same ToBeDeleted filter as for segments; RefreshMetadataBinding then rebuilds
            // the shown list from the new values.
            CaptureMetadataValueList = DatabaseSupport.GetCaptureMetadataValues(entities, new List<Capture> { capture }, MainWindowSupport.Model.ProjectPropertiesModel.Labels);
            RefreshMetadataBinding();
        }

        /// <summary>
        /// Sets, changes or clears the open capture's value of one metadata label; the change is
        /// saved with the segments.
        /// </summary>
        public void SetMetadataLabels(AvailableMetadata availableMetadata)
        {
            // Values already marked DeleteCheck are skipped, so setting a label again after
            // clearing it creates a new value and leaves the deleted one to be removed on save.
            var captureMetadataValue = CaptureMetadataValueList.FirstOrDefault(m => m.Label.LocalId == availableMetadata.Label.LocalId && m.SaveStatus != SaveStatus.DeleteCheck);
            var labelValue = availableMetadata.SelectedLabelValue;
            if (labelValue == null)
            {
                if (captureMetadataValue == null)
                {
                    return;
                }
                // A value that was already stored (it has a LocalId) is only marked, so the save
                // can delete its row; a value never stored is dropped at once.
                if (captureMetadataValue.LocalId.HasValue)
                {
                    captureMetadataValue.SaveStatus = SaveStatus.DeleteCheck;
                }
                else
                {
                    CaptureMetadataValueList.Remove(captureMetadataValue);
                }
                // Either way it leaves the shown list at once.
                MetadataList.Remove(captureMetadataValue);
                return;
            }

            // No live value for this label yet: a new one is created and shown; it still passes
            // through to be marked UpdateCheck below.
            if (captureMetadataValue == null)
            {
                captureMetadataValue = new CaptureMetadataValue(CurrentFileInfo, availableMetadata.Label, labelValue);
                CaptureMetadataValueList.Add(captureMetadataValue);
                MetadataList.Add(captureMetadataValue);
            }
            else if (captureMetadataValue.LabelValue?.LocalId == labelValue.LocalId)
            {
                // The same label value is already set, so nothing changes and nothing is marked
                // for saving.
                return;
            }
            captureMetadataValue.LabelValue = labelValue;
            captureMetadataValue.SaveStatus = SaveStatus.UpdateCheck;
        }

        /// <summary>
        /// Moves a segment's sample range to where its segment is on the graph.
        /// </summary>
        public void ReloadCaptureLabelValueTrim(CaptureLabelValue captureLabelValue)
        {
            var segmentModel = captureLabelValue.SegmentModel;
            // A segment that is not drawn on the graph keeps its stored sample range.
            if (segmentModel == null)
            {
                return;
            }
            captureLabelValue.CaptureSampleSequenceStart = segmentModel.StartSample;
            captureLabelValue.CaptureSampleSequenceEnd = segmentModel.EndSample;
        }

        /// <summary>
        /// Drops segments whose label was deleted in the project properties.
        /// </summary>
        public void RemoveCaptureLabelValueBindings(List<CaptureLabelValue> captureLabelValues)
        {
            // Removed from the capture's list and from both session models, so no view keeps a
            // segment whose label no longer exists.
            CaptureLabelValueList.RemoveAll(c => captureLabelValues.Contains(c));
            LabelExplorerSupport.ModelPrimarySession.RemoveCaptureLabelValues(captureLabelValues);
            LabelExplorerSupport.ModelSecondarySession.RemoveCaptureLabelValues(captureLabelValues);
        }

        /// <summary>
        /// Drops a metadata value whose label was deleted in the project properties.
        /// </summary>
        public void RemoveCaptureMetadataValueBindings(CaptureMetadataValue captureMetadataValue)
        {
            CaptureMetadataValueList.Remove(captureMetadataValue);
            MetadataList.Remove(captureMetadataValue);
        }

        public void RefreshMetadataBinding()
        {
            // Rebuilt from scratch: values marked DeleteCheck are left out and the rest are
            // ordered by label name, with a missing label name sorting first.
            MetadataList.Clear();
            foreach (var captureMetadataValue in CaptureMetadataValueList.Where(m => m.SaveStatus != SaveStatus.DeleteCheck).OrderBy(m => m.Label?.Name))
            {
                MetadataList.Add(captureMetadataValue);
            }
        }

        public void RefreshLabelDataBinding()
        {
            LabelExplorerSupport.RefreshLabelBinding();
        }

        /// <summary>
        /// Puts the open capture's segments into every session's list and totals.
        /// </summary>
        public void UpdateSessionCaptureLabelValues()
        {
            // Without an open capture there are no segments to push.
            if (!IsCaptureOpen)
            {
                return;
            }
            foreach (var session in SessionSupport.Model.ProjectSessions)
            {
                // Every project session gets the full list; each session picks its own segments
                // from it.
                session.UpdateSessionCaptureLabelValues(CurrentFileInfo, CaptureLabelValueList);
            }
        }

        /// <summary>
        /// Segments need a label before they can be saved.
        /// </summary>
        public bool CheckBusinessRules()
        {
            // Only segments with pending changes (UpdateCheck) are checked; stored segments
            // without a label do not block the save.
            var unlabelled = CaptureLabelValueList.Where(c => c.SaveStatus == SaveStatus.UpdateCheck && c.LabelValue == null).ToList();
            if (unlabelled.Count == 0)
            {
                return true;
            }
            // N0 prints the count with group separators, e.g. 1,234.
            LogManager.InfoDialog("Save", $"{unlabelled.Count:N0} segment(s) have no label. Add a label to every segment before saving.");
            return false;
        }

        #endregion Capture

        #region Metadata selection

        /// <summary>
        /// Used by the metadata selection when several files get metadata at once, and to carry
        /// chosen values forward when RememberFileMetadata is set.
        /// </summary>
        public bool IsMultipleMetadataFileList { get; set; }

        public List<Capture> MultipleMetadataFileList { get; set; } = new List<Capture>();

        public bool RememberFileMetadata { get; set; }

        public List<LabelValue> RememberedFileMetadataList { get; set; } = new List<LabelValue>();

        #endregion Metadata selection

        #region Sessions

        /// <summary>
        /// The project's sessions, for the Project Explorer's "in session" menus.
        /// </summary>
        public ObservableCollection<Session> Sessions => SessionSupport.Model.ProjectSessions;

        /// <summary>
        /// The project's sessions as menu items; rebuilt when a session is added or removed.
        /// </summary>
        public List<CustomSessionObject> CustomSessionObjects => Sessions.Select(s => new CustomSessionObject(s, null)).ToList();

        public void RefreshCustomSessionObjects()
        {
            OnPropertyChanged(nameof(CustomSessionObjects));
        }

        public Session SelectedPrimarySession
        {
            get => selectedPrimarySession;
            set
            {
                // The old session is kept so that it, as well as the new one, can be told to
                // unselect.
                var previous = selectedPrimarySession;
                selectedPrimarySession = value;
                previous?.Unselect();
                value?.Unselect();
                // The primary segment list follows the chosen session before the bindings and the
                // active session list are refreshed.
                LabelExplorerSupport.ModelPrimarySession.CurrentSession = value;
                RefreshPrimarySessionBindings();
                RefreshActiveSessionList();
                // Clearing the primary session (as ResetSessions does) leaves the saved session id
                // and the Project Explorer totals as they were.
                if (value != null)
                {
                    // Kept in the project so it opens on the same session, and the Project
                    // Explorer totals follow the session.
                    ProjectExplorerSupport.Model.CurrentProject.Settings.LastLabelModeSessionId = value.LocalId;
                    // The project settings are written on every change of primary session, not
                    // only on exit.
                    SettingsSupport.SaveProjectSettings();
                    ProjectExplorerSupport.RefreshProjectExplorerSegmentTotals(LabelExplorerSupport.ModelPrimarySession);
                }
            }
        }

        public Session SelectedSecondarySession
        {
            get => selectedSecondarySession;
            set
            {
                var previous = selectedSecondarySession;
                selectedSecondarySession = value;
                previous?.Unselect();
                value?.Unselect();
                // Only the step from a session to none closes the secondary session.
                if (value == null && previous != null)
                {
                    // Its track is found through the session, so it goes before the list is emptied.
                    LabelExplorerSupport.CloseSecondarySession(previous);
                }
                LabelExplorerSupport.ModelSecondarySession.CurrentSession = value;
                // The secondary track is added only when no live graph track of type Secondary
                // exists, so switching between secondary sessions reuses the one track.
                if (value != null && !IsSecondarySessionTrackAdded)
                {
                    LabelExplorerSupport.AddSecondarySessionTrack();
                }
                if (value != null)
                {
                    ProjectExplorerSupport.Model.CurrentProject.Settings.LastSecondarySessionId = value.LocalId;
                    SettingsSupport.SaveProjectSettings();
                    // The Project Explorer gets columns for the new secondary session, then its
                    // saved column layout, then its segment totals.
                    ProjectExplorerSupport.AddSecondarySessionColumns(value);
                    ProjectExplorerSupport.LoadSavedSecondarySessionColumnsSettings(value);
                    ProjectExplorerSupport.RefreshProjectExplorerSegmentTotals(LabelExplorerSupport.ModelSecondarySession);
                }
                RefreshSecondarySessionBindings();
                RefreshActiveSessionList();
                // The matrix compares the primary and secondary sessions, so it is recomputed
                // whenever the secondary one changes while a file is open.
                if (IsCaptureOpen)
                {
                    ConfusionMatrixSupport.Model.StartConfusionMatrixThread();
                }
            }
        }

        public bool IsSecondarySessionSelected => SelectedSecondarySession != null;

        /// <summary>
        /// Looks at the live graph tracks, so it is true only while a Secondary track is actually
        /// on the graph.
        /// </summary>
        public bool IsSecondarySessionTrackAdded => GraphSupport.Model.LiveGraphViewModels.Any(t => t.TrackType == TrackType.Secondary);

        /// <summary>
        /// Holds zero, one or two sessions, primary first; HasMultipleActiveSessions is true only
        /// when both are set.
        /// </summary>
        public List<Session> ActiveSessions => new[] { SelectedPrimarySession, SelectedSecondarySession }.Where(s => s != null).ToList();

        public bool HasMultipleActiveSessions => ActiveSessions.Count > 1;

        /// <summary>
        /// Results of a model are offered a new session of their own when the project asks for it.
        /// </summary>
        public bool NeedsCreateSessionPrompt => ProjectExplorerSupport.Model.CurrentProject?.Settings?.HasModelCreatePrompt == true;

        public bool IsSecondarySessionTabSelected
        {
            get => isSecondarySessionTabSelected;
            set
            {
                // SelectedSessionModel is derived from this flag, so both changes are raised.
                isSecondarySessionTabSelected = value;
                OnPropertyChanged(nameof(IsSecondarySessionTabSelected));
                OnPropertyChanged(nameof(SelectedSessionModel));
            }
        }

        /// <summary>
        /// The segment list of the selected session tab, which the segment commands act on.
        /// </summary>
        public SegmentExplorerModel SelectedSessionModel => IsSecondarySessionTabSelected ? LabelExplorerSupport.ModelSecondarySession : LabelExplorerSupport.ModelPrimarySession;

        public Session GetSelectedSessionTab()
        {
            return SelectedSessionModel.CurrentSession;
        }

        public void FocusSessionModel(SegmentExplorerModel segmentExplorerModel)
        {
            // Switches the tab to match the given model: the secondary tab for the secondary
            // model, otherwise the primary one.
            IsSecondarySessionTabSelected = LabelExplorerSupport.GetIsSecondarySessionModel(segmentExplorerModel);
        }

        public void ResetSessions()
        {
            // Primary first, then secondary; clearing the secondary session also closes its track.
            SelectedPrimarySession = null;
            SelectedSecondarySession = null;
        }

        /// <summary>
        /// Shows the segment list tab again.
        /// </summary>
        public void ResetTabIndex()
        {
            // Without a Label mode window there is no tab to select.
            if (MainWindowSupport.LabelModeWindow != null)
            {
                MainWindowSupport.LabelModeWindow.SegmentExplorerTabItem.IsSelected = true;
            }
        }

        public bool IsLoadingSessionDetails => SessionSupport.Model.IsLoadingSessionDetails;

        /// <summary>
        /// The value lives in SessionSupport, so views only see a new value after this raises the
        /// change.
        /// </summary>
        public void CheckIsLoadingSessionDetails()
        {
            OnPropertyChanged(nameof(IsLoadingSessionDetails));
        }

        public void RefreshPrimarySessionBindings()
        {
            OnPropertyChanged(nameof(SelectedPrimarySession));
        }

        public void RefreshSecondarySessionBindings()
        {
            OnPropertyChanged(nameof(SelectedSecondarySession));
            OnPropertyChanged(nameof(IsSecondarySessionSelected));
            OnPropertyChanged(nameof(IsSecondarySessionTrackAdded));
        }

        public void RefreshActiveSessionList()
        {
            OnPropertyChanged(nameof(ActiveSessions));
            OnPropertyChanged(nameof(HasMultipleActiveSessions));
        }

        /// <summary>
        /// Runs the model selected in the Model tab over the open file; its segments replace the
        /// session's segments in the file as pending changes.
        /// </summary>
        public async Task RunModelOnCurrentFile(Session session)
        {
            // Only the first of the selected models is run.
            var knowledgePack = KnowledgePackSupport.ModelGraph.SelectedKnowledgePacks.FirstOrDefault();
            // All three are needed; one toast covers any missing one.
            if (knowledgePack == null || !IsCaptureOpen || session == null)
            {
                LogManager.InfoToast("Open a file and select a model and a session to run the model");
                return;
            }

            // The prompt is shown only when the project asks for it; declining keeps the session
            // that was passed in.
            if (NeedsCreateSessionPrompt && LogManager.InfoDialogResponse("Create Session", "Do you want to create a new session for your model results?"))
            {
                // If no session could be created the run is abandoned before the model starts.
                if (!LabelExplorerSupport.CreateModelResultsSession())
                {
                    return;
                }
                // After creation the results go to whatever session is then the secondary one.
                session = SelectedSecondarySession;
            }

            var results = KnowledgePackSupport.RunLocalModel(session, knowledgePack, new List<Capture> { CurrentFileInfo });
            // No results: nothing is added and the tab is not switched.
            if (results == null)
            {
                return;
            }
            // The tab of the target session is selected before the results arrive, so the segment
            // commands act on that session.
            FocusSessionModel(LabelExplorerSupport.GetSegmentExplorerModelFromSession(session));
            // The results are added as pending changes, so they are only written when the capture
            // is saved.
            await SessionSupport.AddPendingSegmentResults(session, results);
        }

        #endregion Sessions

        #region Segments

        /// <summary>
        /// New segments get one segment per label value here; with none, one unlabelled segment.
        /// </summary>
        public List<LabelValue> AutoAddSegmentLabels { get; } = new List<LabelValue>();

        /// <summary>
        /// Whether new segments are labelled automatically; turning it off forgets the labels.
        /// </summary>
        public bool AutoAddSegmentLabel
        {
            get => autoAddSegmentLabel;
            set
            {
                autoAddSegmentLabel = value;
                // Switching automatic labelling off forgets the chosen labels, so turning it on
                // again starts from an empty list.
                if (!value)
                {
                    AutoAddSegmentLabels.Clear();
                }
                OnPropertyChanged(nameof(AutoAddSegmentLabel));
            }
        }

        /// <summary>
        /// Length of a new segment in milliseconds.
        /// </summary>
        public int DefaultSegmentLength { get; set; }

        /// <summary>
        /// Samples a segment moves per arrow key.
        /// </summary>
        public int SegmentMoveIncrement { get; set; }

        public int SegmentLabelTransparency
        {
            get => segmentLabelTransparency;
            set
            {
                segmentLabelTransparency = value;
                // No property change is raised; the new transparency is pushed to the drawn
                // segments directly.
                LabelExplorerSupport.UpdateTransparency();
            }
        }

        /// <summary>
        /// The step lengths are used by StepPosition: audio in milliseconds, video in frames, trim
        /// in samples.
        /// </summary>
        public bool ShowPacketLoss { get; set; }

        public int StepForwardLengthAudio { get; set; }

        public int StepForwardLengthVideo { get; set; }

        public int StepForwardLengthTrim { get; set; }

        /// <summary>
        /// The default segment length in samples at the open file's sample rate; at least 1.
        /// </summary>
        public int GetDefaultSegmentLength()
        {
            // The length is stored in milliseconds and converted here with the graph's sample
            // rate.
            int sampleRate = GraphSupport.Model.SampleRate;
            if (sampleRate <= 0)
            {
                // With no known sample rate the millisecond value is used as a sample count, still
                // at least 1.
                return Math.Max(1, DefaultSegmentLength);
            }
            // E.g. 500 ms at 100 Hz gives 500 * 100 / 1000 = 50 samples; 3 ms at 100 Hz gives 0.3,
            // which rounds to 0 and is raised to 1.
            return Math.Max(1, (int)Math.Round(DefaultSegmentLength * sampleRate / 1000d));
        }

        /// <summary>
        /// LastMouseEnterModel and LastZoomSegmentModel keep the segment last hovered and the
        /// segment last zoomed to, for code that needs them later.
        /// </summary>
        public bool IsSegmentSelectedBindingsSuspended { get; set; }

        public SegmentBoxModel LastMouseEnterModel { get; set; }

        public SegmentModel LastZoomSegmentModel { get; set; }

        #endregion Segments

        #region Sensor trim

        /// <summary>
        /// While set, the whole file is shown and the trim can be placed.
        /// </summary>
        public bool IsTrimSensorDataMode
        {
            get => isTrimSensorDataMode;
            set
            {
                isTrimSensorDataMode = value;
                OnPropertyChanged(nameof(IsTrimSensorDataMode));
                // Entering trim mode shows the full range limit so markers can go anywhere in the
                // file; leaving it with a capture open narrows the view back to the trim.
                if (value)
                {
                    MainWindowSupport.LabelModeWindow?.LoadTrimTimeMarkers();
                    GraphSupport.Model.XVisibleRange = GraphSupport.Model.XVisibleRangeLimit;
                }
                else if (IsCaptureOpen)
                {
                    GraphSupport.Model.XVisibleRange = new DoubleRange(TrimSensorStart, TrimSensorEnd);
                }
                // The current position marker is refreshed in both cases, since the visible range
                // just changed.
                GraphSupport.Model.RefreshCurrentPosition();
            }
        }

        public double TrimSensorStart
        {
            get => trimSensorStart;
            set
            {
                trimSensorStart = value;
                OnPropertyChanged(nameof(TrimSensorStart));
            }
        }

        public double TrimSensorEnd
        {
            get => trimSensorEnd;
            set
            {
                trimSensorEnd = value;
                OnPropertyChanged(nameof(TrimSensorEnd));
            }
        }

        /// <summary>
        /// The trim marker's sample, kept inside the file.
        /// </summary>
        public double SensorDataTrimPosition
        {
            get => sensorDataTrimPosition;
            set
            {
                // Clamped into the extracted range: with first 0 and last 999, a value of 1200
                // becomes 999 and -5 becomes 0.
                sensorDataTrimPosition = Math.Max(MainWindowSupport.Extractor.FirstExtractedTimeValue, Math.Min(value, MainWindowSupport.Extractor.LastExtractedTimeValue));
                OnPropertyChanged(nameof(SensorDataTrimPosition));
                GraphSupport.Model.RefreshCurrentPosition();
            }
        }

        /// <summary>
        /// Takes the saved trim; without a valid one the whole file is used.
        /// </summary>
        public void LoadTrimSensorValues()
        {
            double first = MainWindowSupport.Extractor.FirstExtractedTimeValue;
            double last = MainWindowSupport.Extractor.LastExtractedTimeValue;
            double start = MainWindowSupport.Extractor.SavedTrimSensorStart;
            double end = MainWindowSupport.Extractor.SavedTrimSensorEnd;
            // A saved trim is used only if it lies inside the file and start is before end; e.g. a
            // saved 0..0 on a file from 10 to 500 fails and the whole 10..500 is used.
            if (start < first || end > last || start >= end)
            {
                start = first;
                end = last;
            }
            TrimSensorStart = start;
            TrimSensorEnd = end;
            // The marker starts at the trim start, and the graph shows just the trimmed window.
            SensorDataTrimPosition = start;
            GraphSupport.Model.XVisibleRange = new DoubleRange(start, end);
            // For a WAV file with no video display, the audio playback trim follows the sensor
            // trim.
            if (IsCaptureAudio && MainWindowSupport.Model.MediaDataModel.CurrentVideoDisplay == null)
            {
                SetAudioTrimValues();
            }
        }

        public void PlaceTrimSensorStart()
        {
            // Keeps the trim start strictly before the end: with the end at 800, a marker at 800
            // or later is refused.
            if (SensorDataTrimPosition >= TrimSensorEnd)
            {
                LogManager.InfoToast("The trim start must be before the trim end");
                return;
            }
            TrimSensorStart = SensorDataTrimPosition;
        }

        public void PlaceTrimSensorEnd()
        {
            // Likewise the end must lie strictly after the start.
            if (SensorDataTrimPosition <= TrimSensorStart)
            {
                LogManager.InfoToast("The trim end must be after the trim start");
                return;
            }
            TrimSensorEnd = SensorDataTrimPosition;
        }

        /// <summary>
        /// A WAV capture's audio is its sensor data, so its playback trim is the sensor trim.
        /// </summary>
        public void SetAudioTrimValues()
        {
            double total = MainWindowSupport.Extractor.GetTotalExtractedTimeDuration();
            // A file with no extracted duration would divide by zero, so the media trim is left
            // alone.
            if (total <= 0)
            {
                return;
            }
            var mediaDataModel = MainWindowSupport.Model.MediaDataModel;
            double first = MainWindowSupport.Extractor.FirstExtractedTimeValue;
            // Positions become fractions of the total duration: with first 0, total 1000, start
            // 100 and end 899, TrimVideoStart is 0.1 and TrimVideoEnd is (899 + 1) / 1000 = 0.9.
            mediaDataModel.TrimVideoStart = (TrimSensorStart - first) / total;
            mediaDataModel.TrimVideoEnd = (TrimSensorEnd - first + 1) / total;
            // The media model then loads the new fractions into playback.
            mediaDataModel.LoadTrimVideoValues();
        }

        #endregion Sensor trim

        #region Graph

        /// <summary>
        /// Set while the zoom scrollbar follows the graph, so the scrollbar handler leaves the
        /// graph alone.
        /// </summary>
        public bool IsScrollChange { get; set; }

        /// <summary>
        /// Set while the zoom scrollbar moves the graph, so the scrollbar is not moved back.
        /// </summary>
        public bool IsClickChange { get; set; }

        /// <summary>
        /// Attaches the overview to the graph surface, and the zoom scrollbar follows the graph's
        /// visible range from then on.
        /// </summary>
        public void RefreshOverviewTrack(ISciChartSurface surface)
        {
            var graphingControl = MainWindowSupport.LabelModeWindow?.GraphingControl;
            if (graphingControl == null)
            {
                return;
            }
            // The overview is pointed at the surface on every call; the range handler is attached
            // only the first time.
            graphingControl.TrimOverview.ParentSurface = surface;
            if (!isZoomScrollbarFollowing)
            {
                GraphSupport.Model.PropertyChanged += GraphModel_PropertyChanged;
                isZoomScrollbarFollowing = true;
            }
        }

        private void GraphModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var visibleRange = GraphSupport.Model.XVisibleRange;
            var graphingControl = MainWindowSupport.LabelModeWindow?.GraphingControl;
            double windowSize = TrimSensorEnd - TrimSensorStart;
            // The handler only reacts to XVisibleRange, and not while the scrollbar itself is
            // moving the graph; it also needs a window, a range and a trim of positive width.
            if (e.PropertyName != nameof(GraphModel.XVisibleRange) || IsClickChange || visibleRange == null || graphingControl == null || windowSize <= 0)
            {
                return;
            }

            // The inverse of the scrollbar handler's mapping into the trimmed window.
            double min = (visibleRange.Min - TrimSensorStart) / windowSize * DataGraphingControl.TICK_NUMBER - 1;
            double max = (visibleRange.Max - TrimSensorStart) / windowSize * DataGraphingControl.TICK_NUMBER - 1;
            // Flagged while the scrollbar is set, so its own handler leaves the graph alone;
            // finally clears the flag even if setting the range throws.
            IsScrollChange = true;
            try
            {
                graphingControl.ZoomScrollbar.SelectedRange = new DoubleRange(min, max);
            }
            finally
            {
                IsScrollChange = false;
            }
        }

        #endregion Graph

        #region Confusion matrix

        public void ResetGrids()
        {
            var window = MainWindowSupport.LabelModeWindow;
            if (window == null)
            {
                return;
            }
            // The grid methods only add rows, columns and cells, so the four grids must be cleared
            // before a new matrix is drawn.
            foreach (var grid in new[] { window.ConfusionMatrixCoreValueGrid, window.ConfusionMatrixSupportGrid, window.ConfusionMatrixPredictedGrid, window.ConfusionMatrixAccuracyGrid })
            {
                grid.Children.Clear();
                grid.RowDefinitions.Clear();
                grid.ColumnDefinitions.Clear();
            }
        }

        /// <summary>
        /// Draws the matrix: ground truth rows, predicted columns and the metric rows and columns,
        /// one cell per value, with the accuracy below.
        /// </summary>
        public void GenerateCoreValuesGrid(ConfusionMatrix confusionMatrix)
        {
            var window = MainWindowSupport.LabelModeWindow;
            if (window == null)
            {
                return;
            }

            // Reserved rows are added after the label rows, and only those the matrix has as keys.
            var rowHeaders = confusionMatrix.GetRowHeaders().Concat(ConfusionMatrix.ReservedRowHeaders.Where(confusionMatrix.ContainsKey)).ToList();
            var columnHeaders = confusionMatrix.GetColumnHeaders();
            // The returned header list is extended in place; a reserved column is added only if at
            // least one row has a value for it.
            columnHeaders.AddRange(ConfusionMatrix.ReservedColumnHeaders.Where(c => confusionMatrix.Values.Any(r => r.ContainsKey(c))));

            var grid = window.ConfusionMatrixCoreValueGrid;
            // One extra row and column for the headers: e.g. two label rows plus a support row
            // give three headers and four row definitions.
            for (int i = 0; i <= rowHeaders.Count; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            for (int i = 0; i <= columnHeaders.Count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }

            // Column headers go in row 0 and row headers in column 0, so data cells start at row
            // 1, column 1.
            for (int column = 0; column < columnHeaders.Count; column++)
            {
                AddGridText(grid, 0, column + 1, GetHeaderDisplay(columnHeaders[column]), null, null, null);
            }
            for (int row = 0; row < rowHeaders.Count; row++)
            {
                AddGridText(grid, row + 1, 0, GetHeaderDisplay(rowHeaders[row]), null, null, null);
                for (int column = 0; column < columnHeaders.Count; column++)
                {
                    var cell = new ConfusionMatrixCell(rowHeaders[row], columnHeaders[column]);
                    // A missing row or column value leaves the cell with its default value rather
                    // than skipping it, so every position gets a text block.
                    if (confusionMatrix.TryGetValue(rowHeaders[row], out var rowValues) && rowValues.TryGetValue(columnHeaders[column], out var value))
                    {
                        cell.CellValue = value;
                    }
                    AddGridText(grid, row + 1, column + 1, cell.CellValueFormatted, cell.CellValueToolTip, cell.Background, cell.TextColor);
                }
            }

            // The accuracy comes from the matrix's metrics and is drawn only when present, in its
            // own grid below the matrix.
            if (confusionMatrix.Metrics.TryGetValue(ConfusionMatrix.HEADER_ACCURACY, out var accuracy))
            {
                var accuracyCell = new ConfusionMatrixCell(null, ConfusionMatrix.HEADER_ACCURACY) { CellValue = accuracy };
                AddGridText(window.ConfusionMatrixAccuracyGrid, 0, 0, $"{ConfusionMatrix.HEADER_ACCURACY_DISPLAY}: {accuracyCell.CellValueFormatted}", null, null, null);
            }
        }

        private static void AddGridText(Grid grid, int row, int column, string text, string toolTip, System.Windows.Media.Brush background, System.Windows.Media.Brush foreground)
        {
            var textBlock = new TextBlock
            {
                Text = text,
                ToolTip = toolTip,
                Padding = new Thickness(6, 3, 6, 3),
                TextAlignment = TextAlignment.Center
            };
            // A null brush leaves the text block's default background or foreground in place.
            if (background != null)
            {
                textBlock.Background = background;
            }
            if (foreground != null)
            {
                textBlock.Foreground = foreground;
            }
            Grid.SetRow(textBlock, row);
            Grid.SetColumn(textBlock, column);
            grid.Children.Add(textBlock);
        }

        private static string GetHeaderDisplay(string header)
        {
            // Reserved header keys are shown with their display text; label names pass through
            // unchanged.
            if (header == ConfusionMatrix.HEADER_TOTAL_PREDICTED) return ConfusionMatrix.HEADER_TOTAL_PREDICTED_DISPLAY;
            if (header == ConfusionMatrix.HEADER_PREDICTED) return ConfusionMatrix.HEADER_PREDICTED_DISPLAY;
            if (header == ConfusionMatrix.HEADER_POSITIVE_PREDICTED) return ConfusionMatrix.HEADER_POSITIVE_PREDICTED_DISPLAY;
            if (header == ConfusionMatrix.HEADER_SUPPORT) return ConfusionMatrix.HEADER_SUPPORT_DISPLAY;
            if (header == ConfusionMatrix.HEADER_SENSITIVITY) return ConfusionMatrix.HEADER_SENSITIVITY_DISPLAY;
            return header;
        }

        #endregion Confusion matrix

        #region Keyboard

        /// <summary>
        /// Set while a child window is open over Label mode.
        /// </summary>
        public bool IsChildWindowOpen { get; set; }

        public bool IgnoreKeyboardShortcuts { get; set; }

        /// <summary>
        /// The keyboard shortcuts of Label mode, as the keyboard shortcut window lists them.
        /// </summary>
        public async Task KeyDown(KeyEventArgs e)
        {
            // Shortcuts are off while a child window is open, with no capture, when explicitly
            // ignored, or while a text box has focus, so typing is not taken as commands.
            if (IgnoreKeyboardShortcuts || IsChildWindowOpen || !IsCaptureOpen || Keyboard.FocusedElement is TextBox)
            {
                return;
            }

            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var modifiers = Keyboard.Modifiers;
            bool isControl = modifiers.HasFlag(ModifierKeys.Control);
            bool isShift = modifiers.HasFlag(ModifierKeys.Shift);
            bool isAlt = modifiers.HasFlag(ModifierKeys.Alt);
            var segmentExplorerModel = SelectedSessionModel;
            var mediaDataModel = MainWindowSupport.Model.MediaDataModel;
            var window = MainWindowSupport.LabelModeWindow;
            // Marked handled up front; cases that do not use the key set it back to false so it
            // reaches other handlers.
            e.Handled = true;

            // Case guards are tested top to bottom, so each more specific combination is listed
            // before the plainer one: Alt+arrow before arrow, Ctrl+Shift+E before Ctrl+E,
            // Ctrl+Shift+L and Ctrl+Alt+L before Ctrl+L, Ctrl+Alt+F before Ctrl+F.
            switch (key)
            {
                case Key.Left when isAlt:
                case Key.Right when isAlt:
                    StepPosition(key == Key.Right, isControl);
                    break;
                case Key.Left:
                case Key.Right:
                    // Plain arrows move the selected segments when the move toggle is on; with
                    // neither move nor select on, the key is passed on unhandled.
                    if (window?.ToggleButtonKeyboardSegmentMove.IsChecked == true)
                    {
                        MoveSelectedSegments(key == Key.Right ? SegmentMoveIncrement : -SegmentMoveIncrement);
                    }
                    else if (window?.ToggleButtonKeyboardSegmentSelect.IsChecked != true)
                    {
                        e.Handled = false;
                    }
                    else if (key == Key.Right)
                    {
                        segmentExplorerModel.SelectNextSegment();
                    }
                    else
                    {
                        segmentExplorerModel.SelectPreviousSegment();
                    }
                    break;
                // Without loaded media, Space and the Alt+V and Alt+B shortcuts fall through to
                // the default case and stay unhandled.
                case Key.Space when mediaDataModel.MediaDataLoaded:
                    mediaDataModel.PlayingVideo = !mediaDataModel.PlayingVideo;
                    break;
                case Key.A when isAlt:
                    // Alt+A adds one segment over the whole extracted range.
                    segmentExplorerModel.AddAManualSegment(MainWindowSupport.Extractor.FirstExtractedTimeValue, MainWindowSupport.Extractor.LastExtractedTimeValue);
                    break;
                case Key.V when isAlt && mediaDataModel.MediaDataLoaded:
                    // Alt+V adds a segment starting at the sample of the current video position,
                    // as long as the default segment length in samples.
                    int start = (int)Math.Round(mediaDataModel.RawSensorDataVideoPosition);
                    segmentExplorerModel.AddAManualSegment(start, start + GetDefaultSegmentLength());
                    break;
                case Key.B when isAlt && mediaDataModel.MediaDataLoaded && segmentExplorerModel.CurrentSegmentModel != null:
                    // Alt+B moves the video to the start of the current segment.
                    mediaDataModel.RawSensorDataVideoPosition = segmentExplorerModel.CurrentSegmentModel.StartSample;
                    break;
                case Key.A when isControl:
                    segmentExplorerModel.SelectAllSegments();
                    break;
                case Key.E when isControl && isShift:
                    await LabelExplorerSupport.EditSegmentLocation();
                    break;
                case Key.E when isControl:
                    LabelExplorerSupport.EditSegmentLabel();
                    break;
                case Key.Delete:
                    segmentExplorerModel.DeleteSelectedCaptureLabelValues();
                    break;
                case Key.L when isControl && isShift:
                    await LabelExplorerSupport.AdjustSegmentLength();
                    break;
                case Key.L when isControl && isAlt:
                    await LabelExplorerSupport.AdjustSegmentSize();
                    break;
                case Key.L when isControl:
                    await LabelExplorerSupport.AdjustSegmentLocation();
                    break;
                case Key.H when isControl:
                    segmentExplorerModel.ToggleUnselectedSegmentsHidden();
                    break;
                case Key.M when isControl:
                    segmentExplorerModel.ZoomToSegment();
                    break;
                case Key.F when isControl && isAlt:
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new FindCaptureByUuidWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
                    break;
                case Key.F when isControl:
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new FindSegmentByUuidWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
                    break;
                case Key.R when isControl:
                    GraphSupport.Model.ResetTrackHeights();
                    break;
                case Key.I when IsTrimSensorDataMode:
                    PlaceTrimSensorStart();
                    break;
                case Key.O when IsTrimSensorDataMode:
                    PlaceTrimSensorEnd();
                    break;
                default:
                    e.Handled = false;
                    break;
            }
        }

        /// <summary>
        /// Moves the selected segments; segments of a locked session move only once it is unlocked.
        /// </summary>
        private void MoveSelectedSegments(int sampleNumber)
        {
            var session = SelectedSessionModel.CurrentSession;
            // Nothing moves without a session or a selection, or when the session lock check
            // returns false.
            if (session == null || SelectedSessionModel.SelectedCaptureLabelValues.Count == 0 || !SessionSupport.CheckSessionLocked(session, SessionLockType.Location))
            {
                return;
            }
            // The sign of the sample count gives the direction: the right arrow passes
            // +SegmentMoveIncrement, the left arrow the negative.
            GraphSupport.MoveSegments(sampleNumber);
        }

        /// <summary>
        /// Alt+arrow steps: in trim mode the trim marker by 1 or the trim step of samples, else
        /// the media by 1 frame or the video step of frames, or for audio by 100 ms or the audio
        /// step.
        /// </summary>
        private void StepPosition(bool isForward, bool isLongStep)
        {
            int direction = isForward ? 1 : -1;
            if (IsTrimSensorDataMode)
            {
                // In trim mode the step moves the trim marker, whose setter keeps it inside the
                // file.
                SensorDataTrimPosition += direction * (isLongStep ? StepForwardLengthTrim : 1);
                return;
            }

            var mediaDataModel = MainWindowSupport.Model.MediaDataModel;
            var window = MainWindowSupport.LabelModeWindow;
            if (!mediaDataModel.MediaDataLoaded || window == null)
            {
                return;
            }

            double milliseconds;
            // Audio-only media (no video display) steps in milliseconds: 100 ms, or
            // StepForwardLengthAudio with Ctrl.
            if (mediaDataModel.CurrentVideoDisplay == null)
            {
                milliseconds = isLongStep ? StepForwardLengthAudio : 100;
            }
            else
            {
                // Frames become milliseconds at the video's rate, or 30 fps if none is known: one
                // frame at 30 fps is about 33.3 ms, 10 frames at 25 fps are 400 ms.
                double framesPerSecond = mediaDataModel.VideoFps > 0 ? mediaDataModel.VideoFps : 30;
                milliseconds = (isLongStep ? StepForwardLengthVideo : 1) * 1000 / framesPerSecond;
            }

            // Playback is paused so the step is not overtaken by the running video.
            mediaDataModel.PlayingVideo = false;
            var position = window.MediaView.Position + TimeSpan.FromMilliseconds(direction * milliseconds);
            // A step back past the start stops at zero, and the graph's time line is then moved to
            // the new position.
            window.MediaView.Position = position < TimeSpan.Zero ? TimeSpan.Zero : position;
            GraphSupport.UpdatePlotTimeLine(VideoTimeStatus.Update);
        }

        #endregion Keyboard
    }
}
