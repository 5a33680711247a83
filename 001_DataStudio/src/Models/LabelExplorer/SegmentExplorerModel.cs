using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Controls.LabelExplorer;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer.SelectSegments;
using DataStudio.Support;
using SciChart.Data.Model;

namespace DataStudio.Models.LabelExplorer
{
    using Session = DataStudio.BusinessAccess.Session;

    /// <summary>
    /// The segments of one session in the open file: the segment list of a SegmentExplorerControl
    /// and the segment boxes of the graph tracks bound to the session. Changes stay pending until
    /// SavePendingChanges.
    /// </summary>
    public class SegmentExplorerModel : ObservableContent
    {
        #region Fields

        private SegmentExplorerControl segmentExplorerControl;
        private bool isInitialized;
        private Session currentSession;
        private SegmentModel currentSegmentModel;
        private List<CaptureLabelValue> selectedCaptureLabelValues = new List<CaptureLabelValue>();
        private List<LabelValue> filteredLabelValues = new List<LabelValue>();
        private bool isUnselectedSegmentsHidden;
        private Task labelDistributionTask;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The session whose segments are listed. Setting it loads that session's segments of the
        /// open file.
        /// </summary>
        public Session CurrentSession
        {
            get => currentSession;
            set
            {
                currentSession = value;
                OnPropertyChanged(nameof(CurrentSession));
                LoadCaptureLabelValues(LabelExplorerSupport.Model.CaptureLabelValueList);
            }
        }

        /// <summary>
        /// The segments listed, one row per label.
        /// </summary>
        public ObservableCollection<CaptureLabelValue> CurrentSessionCaptureLabelValues { get; } = new ObservableCollection<CaptureLabelValue>();

        /// <summary>
        /// The boxes drawn on the graph, one per label.
        /// </summary>
        public List<SegmentBoxModel> SegmentBoxModels { get; } = new List<SegmentBoxModel>();

        /// <summary>
        /// Columns the segment list can show; the visible ones are added when the list is
        /// initialized.
        /// </summary>
        public List<ColumnHeader> SegmentColumnHeaders { get; } = new List<ColumnHeader>
        {
            new ColumnHeader {Header = "#", PropertyName = "SegmentModel.SegmentNumber", ColumnType = ColumnType.Integer, IsHeaderVisible = true, IsHeaderEnabled = true},
            new ColumnHeader {Header = "Label", PropertyName = "Name", ColumnType = ColumnType.String, IsHeaderVisible = true, IsHeaderEnabled = true},
            new ColumnHeader {Header = "Value", PropertyName = "Value", ColumnType = ColumnType.String, IsHeaderVisible = true, IsHeaderEnabled = true},
            new ColumnHeader {Header = "Start", PropertyName = "CaptureSampleSequenceStart", ColumnType = ColumnType.Integer, IsHeaderVisible = true, IsHeaderEnabled = true},
            new ColumnHeader {Header = "End", PropertyName = "CaptureSampleSequenceEnd", ColumnType = ColumnType.Integer, IsHeaderVisible = true, IsHeaderEnabled = true},
            new ColumnHeader {Header = "Length", PropertyName = "SampleSize", ColumnType = ColumnType.Integer, IsHeaderVisible = true, IsHeaderEnabled = true},
            new ColumnHeader {Header = "Time", PropertyName = "Time", ColumnType = ColumnType.String, IsHeaderVisible = false, IsHeaderEnabled = true},
            new ColumnHeader {Header = "Status", PropertyName = "ServerStateText", ColumnType = ColumnType.String, IsHeaderVisible = false, IsHeaderEnabled = true},
            new ColumnHeader {Header = "UUID", PropertyName = "Uuid", ColumnType = ColumnType.String, IsHeaderVisible = false, IsHeaderEnabled = true},
            new ColumnHeader {Header = "Created", PropertyName = "CreatedAt", ColumnType = ColumnType.DateTime, IsHeaderVisible = false, IsHeaderEnabled = true},
            new ColumnHeader {Header = "Modified", PropertyName = "LastModified", ColumnType = ColumnType.DateTime, IsHeaderVisible = false, IsHeaderEnabled = true}
        };

        /// <summary>
        /// The segment that was clicked or stepped to last; its boxes are selected.
        /// </summary>
        public SegmentModel CurrentSegmentModel
        {
            get => currentSegmentModel;
            set
            {
                var captureLabelValues = value?.LinkedSegmentBoxModels.Select(b => b.CaptureLabelValue).ToList() ?? new List<CaptureLabelValue>();
                SelectCaptureLabelValues(captureLabelValues);
                SetCurrentSegmentModel(value);
            }
        }

        /// <summary>
        /// The selected rows; setting it selects their boxes on the graph.
        /// </summary>
        public List<CaptureLabelValue> SelectedCaptureLabelValues
        {
            get => selectedCaptureLabelValues;
            set
            {
                selectedCaptureLabelValues = value ?? new List<CaptureLabelValue>();
                foreach (var segmentBoxModel in SegmentBoxModels)
                {
                    segmentBoxModel.IsSegmentSelected = selectedCaptureLabelValues.Contains(segmentBoxModel.CaptureLabelValue);
                }

                // The current segment follows the selection unless it is still part of it.
                if (currentSegmentModel == null || !selectedCaptureLabelValues.Any(c => c.SegmentModel == currentSegmentModel))
                {
                    SetCurrentSegmentModel(selectedCaptureLabelValues.LastOrDefault()?.SegmentModel);
                }
                OnPropertyChanged(nameof(SelectedCaptureLabelValues));
                OnPropertyChanged(nameof(IsSingleSegmentModelSelected));

                // The segment commands act on the session whose segments were selected last.
                if (selectedCaptureLabelValues.Count > 0)
                {
                    LabelExplorerSupport.Model.FocusSessionModel(this);
                }
            }
        }

        public bool IsSingleSegmentModelSelected => SelectedCaptureLabelValues.Select(c => c.SegmentModel).Distinct().Count() == 1;

        /// <summary>
        /// Label values whose segments are shown; an empty list shows all segments.
        /// </summary>
        public List<LabelValue> FilteredLabelValues
        {
            get => filteredLabelValues;
            set
            {
                filteredLabelValues = value ?? new List<LabelValue>();
                OnPropertyChanged(nameof(FilteredLabelValues));
                OnPropertyChanged(nameof(IsFilterEnabled));
                ApplySegmentFilter();
            }
        }

        public bool IsFilterEnabled => FilteredLabelValues.Count > 0;

        #endregion Properties

        #region Load

        /// <summary>
        /// Binds the model to its segment list and adds the visible columns.
        /// </summary>
        public void Initialize(SegmentExplorerControl segmentExplorerControl)
        {
            this.segmentExplorerControl = segmentExplorerControl;
            segmentExplorerControl.DataContext = this;
            foreach (var header in SegmentColumnHeaders.Where(h => h.IsHeaderVisible))
            {
                segmentExplorerControl.AddColumn(header);
            }
            segmentExplorerControl.ListViewSegmentExplorer.Items.Filter = IsShownByFilter;
            isInitialized = true;
            RefreshGroupColumn();
        }

        /// <summary>
        /// Lists this session's segments from the open file's segments.
        /// </summary>
        internal void LoadCaptureLabelValues(IEnumerable<CaptureLabelValue> captureLabelValues)
        {
            RemoveSegmentAnnotations();
            ClearSegmentsModels();
            if (CurrentSession == null)
            {
                return;
            }

            foreach (var captureLabelValue in captureLabelValues.Where(c => c.Session?.LocalId == CurrentSession.LocalId && c.SaveStatus != SaveStatus.DeleteCheck))
            {
                CurrentSessionCaptureLabelValues.Add(captureLabelValue);
            }
            ReloadSegments();
        }

        /// <summary>
        /// Builds the segments again from the listed rows: rows with the same start and end share
        /// one segment. The graph boxes are drawn again.
        /// </summary>
        public void ReloadSegments()
        {
            RemoveSegmentAnnotations();
            SegmentBoxModels.Clear();
            var segmentGroups = CurrentSessionCaptureLabelValues
                .GroupBy(c => new { c.CaptureSampleSequenceStart, c.CaptureSampleSequenceEnd })
                .ToList();
            foreach (var segmentGroup in segmentGroups)
            {
                var segmentModel = SetupSegmentModel(segmentGroup.Key.CaptureSampleSequenceStart, segmentGroup.Key.CaptureSampleSequenceEnd, segmentGroup.ToList());
                SegmentBoxModels.AddRange(segmentModel.LinkedSegmentBoxModels);
            }
            ReOrderSegmentsByStartSample();
            AddSegmentAnnotations(SegmentBoxModels);
            SelectedCaptureLabelValues = new List<CaptureLabelValue>();
        }

        /// <summary>
        /// Creates a segment over the given rows, bounded by the open file's samples, with one box
        /// per row. The segment is not listed until LoadSegmentModels.
        /// </summary>
        public SegmentModel SetupSegmentModel(int startSample, int endSample, List<CaptureLabelValue> captureLabelValues)
        {
            var capture = captureLabelValues.FirstOrDefault()?.Capture ?? LabelExplorerSupport.Model.CurrentFileInfo;
            var segmentModel = new SegmentModel(startSample, endSample, capture?.SetSampleRate ?? 0,
                MainWindowSupport.Extractor.FirstExtractedTimeValue, MainWindowSupport.Extractor.LastExtractedTimeValue, this);
            foreach (var captureLabelValue in captureLabelValues)
            {
                captureLabelValue.SegmentModel = segmentModel;
                segmentModel.LinkedSegmentBoxModels.Add(new SegmentBoxModel(segmentModel, captureLabelValue));
            }
            return segmentModel;
        }

        /// <summary>
        /// Lists new segment boxes and draws them.
        /// </summary>
        public void LoadSegmentModels(List<SegmentBoxModel> segmentBoxModels)
        {
            foreach (var segmentBoxModel in segmentBoxModels)
            {
                SegmentBoxModels.Add(segmentBoxModel);
                if (!CurrentSessionCaptureLabelValues.Contains(segmentBoxModel.CaptureLabelValue))
                {
                    CurrentSessionCaptureLabelValues.Add(segmentBoxModel.CaptureLabelValue);
                }
            }
            ReOrderSegmentsByStartSample();
            AddSegmentAnnotations(segmentBoxModels);
        }

        public void ClearSegmentsModels()
        {
            SegmentBoxModels.Clear();
            CurrentSessionCaptureLabelValues.Clear();
            selectedCaptureLabelValues = new List<CaptureLabelValue>();
            currentSegmentModel = null;
            OnPropertyChanged(nameof(CurrentSegmentModel));
            OnPropertyChanged(nameof(SelectedCaptureLabelValues));
        }

        /// <summary>
        /// Drops the session and its segments from the list and the graph.
        /// </summary>
        public void RemoveSessionModelObjects()
        {
            RemoveSegmentAnnotations();
            ClearSegmentsModels();
            currentSession = null;
            OnPropertyChanged(nameof(CurrentSession));
        }

        #endregion Load

        #region Edit

        /// <summary>
        /// Adds a pending segment between two graph locations, labelled with the auto-add labels
        /// if any are set, and selects it. The range is kept inside the open file.
        /// </summary>
        public void AddAManualSegment(long startSample, long endSample)
        {
            var capture = LabelExplorerSupport.Model.CurrentFileInfo;
            if (CurrentSession == null || capture == null)
            {
                LogManager.InfoToast("Select a session to add segments");
                return;
            }

            if (CurrentSession.IsAuto && !SessionSupport.CheckSessionLocked(CurrentSession, SessionLockType.Location))
            {
                return;
            }

            int start = (int)Math.Max(startSample, MainWindowSupport.Extractor.FirstExtractedTimeValue);
            int end = (int)Math.Min(endSample, MainWindowSupport.Extractor.LastExtractedTimeValue);
            if (start >= end)
            {
                LogManager.InfoToast("A segment must lie inside the file and be at least two samples long");
                return;
            }

            var captureLabelValues = LabelExplorerSupport.GetDefaultCaptureLabelValues(new List<Tuple<int, int>> { new Tuple<int, int>(start, end) }, capture, CurrentSession);
            LabelExplorerSupport.Model.CaptureLabelValueList.AddRange(captureLabelValues);
            var segmentModel = SetupSegmentModel(start, end, captureLabelValues);
            LoadSegmentModels(segmentModel.LinkedSegmentBoxModels.ToList());
            CurrentSegmentModel = segmentModel;
        }

        /// <summary>
        /// Marks the selected rows for deletion and takes their boxes off the list and the graph.
        /// </summary>
        public void DeleteSelectedCaptureLabelValues()
        {
            var captureLabelValues = SelectedCaptureLabelValues.ToList();
            if (captureLabelValues.Count == 0)
            {
                return;
            }

            if (CurrentSession?.IsAuto == true && !SessionSupport.CheckSessionLocked(CurrentSession, SessionLockType.Location))
            {
                return;
            }

            foreach (var captureLabelValue in captureLabelValues)
            {
                captureLabelValue.SaveStatus = SaveStatus.DeleteCheck;
            }
            RemoveCaptureLabelValues(captureLabelValues);
            SelectedCaptureLabelValues = new List<CaptureLabelValue>();
        }

        /// <summary>
        /// Takes rows off the list, their boxes off the graph and out of their segments.
        /// </summary>
        internal void RemoveCaptureLabelValues(List<CaptureLabelValue> captureLabelValues)
        {
            var segmentBoxModels = SegmentBoxModels.Where(b => captureLabelValues.Contains(b.CaptureLabelValue)).ToList();
            RemoveSegmentAnnotations(segmentBoxModels);
            foreach (var segmentBoxModel in segmentBoxModels)
            {
                SegmentBoxModels.Remove(segmentBoxModel);
                segmentBoxModel.SegmentModel.LinkedSegmentBoxModels.Remove(segmentBoxModel);
                segmentBoxModel.SegmentModel.RefreshLabelBindings();
            }
            foreach (var captureLabelValue in captureLabelValues)
            {
                CurrentSessionCaptureLabelValues.Remove(captureLabelValue);
            }
            ReOrderSegmentsByStartSample();
        }

        /// <summary>
        /// Applies the labels picked in the label selection to the selected segments: a picked
        /// value relabels the segment's row of that label (or its unlabelled row) or adds a row; a
        /// cleared pick removes the row of that label.
        /// </summary>
        public void SelectLabelValues()
        {
            var segmentModels = SegmentBoxModels.Where(s => s.IsSegmentSelected).Select(c => c.SegmentModel).Distinct().ToList();
            var newSegmentBoxModels = new List<SegmentBoxModel>();
            var removedCaptureLabelValues = new List<CaptureLabelValue>();
            foreach (var segmentModel in segmentModels)
            {
                foreach (AvailableSegmentLabel availableSegmentLabel in LabelSelectSupport.Model.AvailableSegmentLabelsList)
                {
                    var segmentBoxModel = segmentModel.LinkedSegmentBoxModels.FirstOrDefault(b => b.CaptureLabelValue.Label?.LocalId == availableSegmentLabel.Label.LocalId)
                                          ?? segmentModel.LinkedSegmentBoxModels.FirstOrDefault(b => b.CaptureLabelValue.Label == null);
                    var labelValue = availableSegmentLabel.SelectedLabelValue;
                    if (labelValue != null)
                    {
                        if (segmentBoxModel != null)
                        {
                            segmentBoxModel.CaptureLabelValue.UpdateLabelValue(labelValue, true);
                            continue;
                        }

                        var first = segmentModel.LinkedSegmentBoxModels.First().CaptureLabelValue;
                        var captureLabelValue = new CaptureLabelValue(first.Capture, CurrentSession, labelValue.Label, labelValue, null)
                        {
                            CaptureSampleSequenceStart = segmentModel.StartSample,
                            CaptureSampleSequenceEnd = segmentModel.EndSample,
                            SaveStatus = SaveStatus.UpdateCheck,
                            SegmentModel = segmentModel
                        };
                        var newSegmentBoxModel = new SegmentBoxModel(segmentModel, captureLabelValue);
                        segmentModel.LinkedSegmentBoxModels.Add(newSegmentBoxModel);
                        LabelExplorerSupport.Model.CaptureLabelValueList.Add(captureLabelValue);
                        newSegmentBoxModels.Add(newSegmentBoxModel);
                    }
                    else if (segmentBoxModel?.CaptureLabelValue.Label != null)
                    {
                        // The last row of a segment is kept unlabelled so the segment stays.
                        if (segmentModel.LinkedSegmentBoxModels.Count == 1)
                        {
                            segmentBoxModel.CaptureLabelValue.UpdateLabelValue(null, true);
                            continue;
                        }
                        segmentBoxModel.CaptureLabelValue.SaveStatus = SaveStatus.DeleteCheck;
                        removedCaptureLabelValues.Add(segmentBoxModel.CaptureLabelValue);
                    }
                }
                segmentModel.RefreshLabelBindings();
            }

            RemoveCaptureLabelValues(removedCaptureLabelValues);
            LoadSegmentModels(newSegmentBoxModels);
            LabelExplorerSupport.Model.CaptureNeedSaving = true;
            SelectCaptureLabelValues(segmentModels.SelectMany(s => s.LinkedSegmentBoxModels).Select(b => b.CaptureLabelValue).ToList());
        }

        /// <summary>
        /// Numbers the segments in graph order and sorts the list again.
        /// </summary>
        public void ReOrderSegmentsByStartSample()
        {
            var segmentModels = SegmentBoxModels.Select(b => b.SegmentModel).Distinct()
                .OrderBy(s => s.StartSample).ThenBy(s => s.EndSample).ToList();
            for (int i = 0; i < segmentModels.Count; i++)
            {
                segmentModels[i].SegmentNumber = i + 1;
            }

            if (isInitialized)
            {
                RefreshSegmentSortDescriptions();
                SegmentStatisticsSupport.UpdateSegmentStatistics(CurrentSegmentModel);
            }
        }

        /// <summary>
        /// Writes the session's pending segment changes of the open file: deletions, then updates,
        /// then additions. Runs off the UI thread.
        /// </summary>
        public bool SavePendingChanges()
        {
            var capture = LabelExplorerSupport.Model.CurrentFileInfo;
            if (CurrentSession == null || capture == null)
            {
                return true;
            }

            var sessionCaptureLabelValues = LabelExplorerSupport.Model.CaptureLabelValueList.Where(c => c.Session?.LocalId == CurrentSession.LocalId).ToList();
            var deletedCaptureLabelValues = sessionCaptureLabelValues.Where(c => c.SaveStatus == SaveStatus.DeleteCheck).ToList();
            var updatedCaptureLabelValues = sessionCaptureLabelValues.Where(c => c.SaveStatus == SaveStatus.UpdateCheck && c.LocalId.HasValue).ToList();
            var addedCaptureLabelValues = sessionCaptureLabelValues.Where(c => c.SaveStatus == SaveStatus.UpdateCheck && !c.LocalId.HasValue).ToList();
            var project = ProjectExplorerSupport.Model.CurrentProject;

            // Rows never stored need no delete.
            var storedDeletedCaptureLabelValues = deletedCaptureLabelValues.Where(c => c.LocalId.HasValue).ToList();
            if (storedDeletedCaptureLabelValues.Count > 0)
            {
                var result = project.RemoveCaptureLabelValuesBatch(storedDeletedCaptureLabelValues);
                if (!result.Success)
                {
                    result.PrintErrorToast("Could not delete segments");
                    return false;
                }
            }
            LabelExplorerSupport.Model.CaptureLabelValueList.RemoveAll(c => deletedCaptureLabelValues.Contains(c));

            if (updatedCaptureLabelValues.Count > 0)
            {
                var result = project.UpdateCaptureLabelValuesBatch(updatedCaptureLabelValues, CurrentSession, true);
                if (!result.Success)
                {
                    result.PrintErrorToast("Could not update segments");
                    return false;
                }
            }

            if (addedCaptureLabelValues.Count > 0)
            {
                var result = project.AddCaptureLabelValuesBatch(addedCaptureLabelValues, CurrentSession, true);
                if (!result.Success)
                {
                    result.PrintErrorToast("Could not add segments");
                    return false;
                }
            }

            foreach (var captureLabelValue in updatedCaptureLabelValues.Concat(addedCaptureLabelValues))
            {
                captureLabelValue.SetSaveStatus(null);
            }

            int totalChanges = deletedCaptureLabelValues.Count + updatedCaptureLabelValues.Count + addedCaptureLabelValues.Count;
            if (totalChanges > 0)
            {
                LogManager.Info($"{totalChanges:N0} segment change(s) saved in session '{CurrentSession.Name}' of file '{capture.NameWithExtension}'");
                var session = CurrentSession;
                ObjectHelper.ThreadInvoke(() => ProjectExplorerSupport.LoadSegmentTotals(session, capture));
            }
            return true;
        }

        #endregion Edit

        #region Selection

        /// <summary>
        /// Makes the row's segment the current one, keeping the rows selected in the list.
        /// </summary>
        public void SelectSegmentByCaptureLabelValue(CaptureLabelValue captureLabelValue)
        {
            if (captureLabelValue?.SegmentModel == null)
            {
                return;
            }
            SetCurrentSegmentModel(captureLabelValue.SegmentModel);
        }

        public void SelectNextSegment()
        {
            var segmentModels = GetOrderedSegmentModels();
            var next = currentSegmentModel == null
                ? segmentModels.FirstOrDefault()
                : segmentModels.FirstOrDefault(s => s.StartSample > currentSegmentModel.StartSample || (s.StartSample == currentSegmentModel.StartSample && s.SegmentNumber > currentSegmentModel.SegmentNumber));
            if (next == null)
            {
                return;
            }
            CurrentSegmentModel = next;
            ScrollToSegment();
        }

        public void SelectPreviousSegment()
        {
            var segmentModels = GetOrderedSegmentModels();
            var previous = currentSegmentModel == null
                ? segmentModels.LastOrDefault()
                : segmentModels.LastOrDefault(s => s.StartSample < currentSegmentModel.StartSample || (s.StartSample == currentSegmentModel.StartSample && s.SegmentNumber < currentSegmentModel.SegmentNumber));
            if (previous == null)
            {
                return;
            }
            CurrentSegmentModel = previous;
            ScrollToSegment();
        }

        /// <summary>
        /// Selects every listed segment.
        /// </summary>
        internal void SelectAllSegments()
        {
            SelectCaptureLabelValues(CurrentSessionCaptureLabelValues.ToList());
        }

        private List<SegmentModel> GetOrderedSegmentModels()
        {
            return SegmentBoxModels.Select(b => b.SegmentModel).Distinct().OrderBy(s => s.StartSample).ThenBy(s => s.SegmentNumber).ToList();
        }

        private void SetCurrentSegmentModel(SegmentModel segmentModel)
        {
            currentSegmentModel = segmentModel;
            OnPropertyChanged(nameof(CurrentSegmentModel));
            if (isInitialized)
            {
                SegmentStatisticsSupport.UpdateSegmentStatistics(segmentModel);
            }
        }

        /// <summary>
        /// Selects the rows and shows the selection in the bound list.
        /// </summary>
        private void SelectCaptureLabelValues(List<CaptureLabelValue> captureLabelValues)
        {
            SelectedCaptureLabelValues = captureLabelValues;
            if (isInitialized)
            {
                ShowSelectionInList(captureLabelValues);
            }
        }

        /// <summary>
        /// Selects the rows in the list without the list sending the selection back.
        /// </summary>
        private void ShowSelectionInList(List<CaptureLabelValue> captureLabelValues)
        {
            var listView = segmentExplorerControl.ListViewSegmentExplorer;
            var isSuspended = LabelExplorerSupport.Model.IsSegmentSelectedBindingsSuspended;
            LabelExplorerSupport.Model.IsSegmentSelectedBindingsSuspended = true;
            try
            {
                listView.SelectedItems.Clear();
                foreach (var captureLabelValue in captureLabelValues)
                {
                    listView.SelectedItems.Add(captureLabelValue);
                }
            }
            finally
            {
                LabelExplorerSupport.Model.IsSegmentSelectedBindingsSuspended = isSuspended;
            }
        }

        #endregion Selection

        #region Graph

        /// <summary>
        /// Zooms the graph to the current segment with a tenth of its length on each side. Zooming
        /// to the segment already zoomed to zooms out again.
        /// </summary>
        public void ZoomToSegment()
        {
            var segmentModel = CurrentSegmentModel;
            if (segmentModel == null)
            {
                return;
            }

            if (LabelExplorerSupport.Model.LastZoomSegmentModel == segmentModel)
            {
                LabelExplorerSupport.Model.LastZoomSegmentModel = null;
                GraphSupport.Model.XVisibleRange = new DoubleRange(LabelExplorerSupport.Model.TrimSensorStart, LabelExplorerSupport.Model.TrimSensorEnd);
                return;
            }

            LabelExplorerSupport.Model.LastZoomSegmentModel = segmentModel;
            var padding = (int)((segmentModel.EndSample - segmentModel.StartSample) * .1);
            GraphSupport.Model.XVisibleRange = new DoubleRange(segmentModel.StartSample - padding, segmentModel.EndSample + padding);
        }

        /// <summary>
        /// Brings the current segment into view: its first row in the list, and on the graph a zoom
        /// to it when it is not fully visible.
        /// </summary>
        public void ScrollToSegment()
        {
            var segmentModel = CurrentSegmentModel;
            if (segmentModel == null || !isInitialized)
            {
                return;
            }

            ScrollListToSegment(segmentModel);

            var visibleRange = GraphSupport.Model.XVisibleRange;
            if (visibleRange != null && segmentModel.StartSample >= visibleRange.Min && segmentModel.EndSample <= visibleRange.Max)
            {
                return;
            }
            ZoomToSegment();
        }

        /// <summary>
        /// Brings the segment's first row into view in the list.
        /// </summary>
        private void ScrollListToSegment(SegmentModel segmentModel)
        {
            var captureLabelValue = segmentModel.LinkedSegmentBoxModels.FirstOrDefault()?.CaptureLabelValue;
            if (captureLabelValue != null)
            {
                segmentExplorerControl.ListViewSegmentExplorer.ScrollIntoView(captureLabelValue);
            }
        }

        /// <summary>
        /// Shows only the selected segments' boxes on the graph, or all of them again.
        /// </summary>
        internal void ToggleUnselectedSegmentsHidden()
        {
            isUnselectedSegmentsHidden = !isUnselectedSegmentsHidden;
            RemoveSegmentAnnotations();
            AddSegmentAnnotations(SegmentBoxModels);
        }

        private void AddSegmentAnnotations(List<SegmentBoxModel> segmentBoxModels)
        {
            if (!isInitialized)
            {
                return;
            }
            var shownSegmentBoxModels = segmentBoxModels
                .Where(b => IsShownByFilter(b.CaptureLabelValue) && (!isUnselectedSegmentsHidden || b.IsSegmentSelected)).ToList();
            GraphSupport.AddSegmentBoxesToGraph(this, shownSegmentBoxModels);
        }

        private void RemoveSegmentAnnotations(List<SegmentBoxModel> segmentBoxModels = null)
        {
            if (!isInitialized)
            {
                return;
            }
            if (segmentBoxModels == null)
            {
                GraphSupport.ClearSegmentAnnotations(this);
                return;
            }
            GraphSupport.Model.RemoveSegmentFromGraph(segmentBoxModels);
        }

        /// <summary>
        /// Shows the project's segment label transparency on every box.
        /// </summary>
        public void UpdateTransparency()
        {
            foreach (var segmentBoxModel in SegmentBoxModels)
            {
                segmentBoxModel.RefreshTransparency();
            }
        }

        #endregion Graph

        #region List

        /// <summary>
        /// Refreshes the label and value shown for every row.
        /// </summary>
        public void RefreshLabelBinding()
        {
            foreach (var captureLabelValue in CurrentSessionCaptureLabelValues.Where(c => c.SegmentModel != null))
            {
                captureLabelValue.RefreshLabelValueBindings();
            }
        }

        public void RefreshSegmentSortDescriptions()
        {
            if (isInitialized)
            {
                segmentExplorerControl.ListViewSegmentExplorer.Items.Refresh();
            }
        }

        /// <summary>
        /// Groups the list by segment label while the project shows segment groups.
        /// </summary>
        public void RefreshGroupColumn()
        {
            if (!isInitialized)
            {
                return;
            }
            var groupDescriptions = segmentExplorerControl.ListViewSegmentExplorer.Items.GroupDescriptions;
            groupDescriptions.Clear();
            if (MainWindowSupport.Model.ProjectPropertiesModel.ShowSegmentGroups)
            {
                groupDescriptions.Add(new PropertyGroupDescription(nameof(CaptureLabelValue.Name)));
            }
        }

        /// <summary>
        /// Points the filter at the reloaded label values, matched by id.
        /// </summary>
        public void LoadSegmentFilters(List<Label> labels)
        {
            var filteredIds = FilteredLabelValues.Select(v => v.LocalId).ToList();
            FilteredLabelValues = labels.SelectMany(l => l.LabelValues).Where(v => filteredIds.Contains(v.LocalId)).ToList();
        }

        /// <summary>
        /// Applies a changed label value to the filter.
        /// </summary>
        public void RefreshSegmentFilter(LabelValue labelValue)
        {
            var filtered = FilteredLabelValues.FirstOrDefault(v => v.LocalId == labelValue.LocalId);
            if (filtered == null)
            {
                return;
            }
            var labelValues = FilteredLabelValues.ToList();
            labelValues[labelValues.IndexOf(filtered)] = labelValue;
            FilteredLabelValues = labelValues;
        }

        public void RemoveSegmentFilter(Label label)
        {
            FilteredLabelValues = FilteredLabelValues.Where(v => v.Label?.LocalId != label.LocalId).ToList();
        }

        public void RemoveSegmentFilter(LabelValue labelValue)
        {
            FilteredLabelValues = FilteredLabelValues.Where(v => v.LocalId != labelValue.LocalId).ToList();
        }

        private bool IsShownByFilter(object item)
        {
            return !IsFilterEnabled || FilteredLabelValues.Contains((item as CaptureLabelValue)?.LabelValue);
        }

        private void ApplySegmentFilter()
        {
            if (!isInitialized)
            {
                return;
            }
            segmentExplorerControl.ListViewSegmentExplorer.Items.Refresh();
            RemoveSegmentAnnotations();
            AddSegmentAnnotations(SegmentBoxModels);
        }

        #endregion List

        #region Label distribution

        /// <summary>
        /// Runs a segment total refresh in the background, after the one before it.
        /// </summary>
        public void StartLabelDistributionTask(Action action)
        {
            var previousTask = labelDistributionTask ?? Task.CompletedTask;
            labelDistributionTask = previousTask.ContinueWith(t =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    LogManager.Error($"Could not load segment totals: {e.Message}");
                }
            });
        }

        /// <summary>
        /// Blocks until the segment total refreshes have finished.
        /// </summary>
        public void WaitForLabelDistributionTask()
        {
            labelDistributionTask?.Wait();
        }

        #endregion Label distribution
    }
}
