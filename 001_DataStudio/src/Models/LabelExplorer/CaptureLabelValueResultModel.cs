using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.KnowledgePack;
using DataStudio.Support;
using DataStudio.Views.LabelExplorer;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Models.LabelExplorer
{
    using KnowledgePack = DataStudio.BusinessAccess.KnowledgePack;
    using Capture = DataStudio.BusinessAccess.Capture;
    using Session = DataStudio.BusinessAccess.Session;

    /// <summary>
    /// A set of segments not yet saved, from a model, live capture or a bulk edit, with the rules
    /// checked before they are saved into a session.
    /// </summary>
    public class CaptureLabelValueResultModel : ObservableContent
    {
        private List<CaptureLabelValue> captureLabelValueResults = new List<CaptureLabelValue>();
        private Session selectedSession;
        private string textError;
        private string textTitle;

        public List<CaptureLabelValue> CaptureLabelValueResults
        {
            get => captureLabelValueResults;
            set
            {
                captureLabelValueResults = value ?? new List<CaptureLabelValue>();
                OnPropertyChanged(nameof(CaptureLabelValueResults));
                OnPropertyChanged(nameof(HasSegments));
            }
        }

        /// <summary>
        /// The rows selected in the results list, which the keyboard shortcuts and label updates
        /// act on.
        /// </summary>
        public List<CaptureLabelValue> SelectedCaptureLabelValueResults { get; set; } = new List<CaptureLabelValue>();

        /// <summary>
        /// Stored segments removed from a bulk edit, deleted when the edit is saved.
        /// </summary>
        public List<CaptureLabelValue> CaptureLabelValuesToDelete { get; set; } = new List<CaptureLabelValue>();

        public bool HasDeletedItems { get; set; }

        public bool HasSegments => CaptureLabelValueResults.Count > 0;

        public Session SelectedSession
        {
            get => selectedSession;
            set
            {
                selectedSession = value;
                OnPropertyChanged(nameof(SelectedSession));
            }
        }

        /// <summary>
        /// The session picked in the session window, applied once the window has closed.
        /// </summary>
        public Session ChangeSession { get; set; }

        public KnowledgePack SelectedKnowledgePack { get; set; }

        public ModelRunnerInterface KnowledgePackRunner { get; set; }

        public bool IsCaptureMode { get; set; }

        public bool IsEditResult { get; set; }

        public string TextTitle
        {
            get => textTitle;
            set
            {
                textTitle = value;
                OnPropertyChanged(nameof(TextTitle));
            }
        }

        public string TextError
        {
            get => textError;
            set
            {
                textError = value;
                OnPropertyChanged(nameof(TextError));
                OnPropertyChanged(nameof(IsError));
            }
        }

        public bool IsError => !string.IsNullOrEmpty(TextError);

        /// <summary>
        /// Checks every row: it must lie inside its file, start before it ends and have a label or
        /// a classification name to make one from; a session must be selected. Each row shows its
        /// own error; the overall message is shown only when asked for.
        /// </summary>
        public bool RunBusinessRules(bool isShowError)
        {
            string error = null;
            foreach (var captureLabelValue in CaptureLabelValueResults)
            {
                string labelError = null;
                int? numberSamples = captureLabelValue.Capture?.NumberSamples;
                if (captureLabelValue.CaptureSampleSequenceStart < 0
                    || captureLabelValue.CaptureSampleSequenceStart >= captureLabelValue.CaptureSampleSequenceEnd
                    || (numberSamples > 0 && captureLabelValue.CaptureSampleSequenceEnd >= numberSamples))
                {
                    labelError = "The segment is outside of the file bounds";
                }
                else if (captureLabelValue.LabelValue == null && string.IsNullOrEmpty(captureLabelValue.ClassificationName))
                {
                    labelError = "The segment has no label";
                }
                captureLabelValue.LabelErrorText = labelError;
                error ??= labelError == null ? null : "One or more segments have errors";
            }

            if (SelectedSession == null)
            {
                error = "Select a session";
            }

            if (error == null)
            {
                TextError = null;
                return true;
            }

            if (isShowError)
            {
                TextError = error;
            }
            return false;
        }

        /// <summary>
        /// Rows whose classification is not a project label can get one through the missing label
        /// window. True when rows are still without a label afterwards, which stops the save.
        /// </summary>
        public async Task<bool> CheckMissingProjectLabels()
        {
            var missingLabelValues = GetMissingLabelValues();
            if (missingLabelValues.Count == 0)
            {
                return false;
            }

            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new MissingLabelWindow(missingLabelValues, CaptureLabelValueResults, SelectedKnowledgePack), ChildWindowManager.OverlayFillBehavior.FullWindow);
            RunBusinessRules(false);
            return GetMissingLabelValues().Count > 0;
        }

        private List<string> GetMissingLabelValues()
        {
            return CaptureLabelValueResults.Where(c => c.LabelValue == null).Select(c => c.ClassificationName).Distinct().ToList();
        }

        /// <summary>
        /// The plan's segment limit: the rows replace the session's segments in the given captures,
        /// so only the difference is added.
        /// </summary>
        public bool CheckMaxSegmentsValid(List<Capture> captures)
        {
            var captureIds = captures.Select(c => c.LocalId).ToList();
            int replacedSegments = SelectedSession?.CaptureLabelValues.Count(c => captureIds.Contains(c.Capture.LocalId)) ?? 0;
            int segmentsToAdd = Math.Max(0, CaptureLabelValueResults.Count - replacedSegments);
            return MainWindowSupport.Model.ConnectModel.CheckMaxSegments(segmentsToAdd);
        }

        /// <summary>
        /// Saves the rows into the selected session, replacing its segments in the given captures,
        /// then reloads the session totals and the open file's segments.
        /// </summary>
        public async Task<bool> AddCaptureLabelValueResults(List<Capture> captures)
        {
            var session = SelectedSession;
            var captureLabelValueResults = CaptureLabelValueResults.ToList();
            var labelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;

            var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Saving segments...");
            controller.SetCancelable(false);
            bool isSuccessful;
            try
            {
                isSuccessful = await Task.Run(() => ProjectExplorerSupport.AddCaptureLabelValues(captureLabelValueResults, captures, session, labelValues));
            }
            finally
            {
                await controller.CloseAsync();
            }

            if (!isSuccessful)
            {
                return false;
            }

            LogManager.SuccessToast($"{captureLabelValueResults.Count:N0} segments saved");
            ProjectExplorerSupport.LoadSegmentTotals(session, null);
            var currentCapture = LabelExplorerSupport.Model.CurrentFileInfo;
            if (currentCapture != null && captures.Any(c => c.LocalId == currentCapture.LocalId))
            {
                LabelExplorerSupport.LoadCaptureValuesNoSync(currentCapture);
            }
            return true;
        }

        /// <summary>
        /// Gives the selected rows another label value.
        /// </summary>
        public void UpdateLabel(LabelValue labelValue)
        {
            foreach (var captureLabelValue in SelectedCaptureLabelValueResults)
            {
                captureLabelValue.UpdateLabelValue(labelValue, true);
            }
            CaptureLabelValueResults = CaptureLabelValueResults.ToList();
            RunBusinessRules(false);
        }

        /// <summary>
        /// Points the rows at the project's current label values, matched by id, after the
        /// project labels were edited.
        /// </summary>
        public void RemapLabelValues()
        {
            var segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
            foreach (var captureLabelValue in CaptureLabelValueResults.Where(c => c.LabelValue != null))
            {
                var labelValue = segmentLabelValues.FirstOrDefault(v => v.LocalId == captureLabelValue.LabelValue.LocalId);
                captureLabelValue.Label = labelValue?.Label;
                captureLabelValue.LabelValue = labelValue;
            }
            RunBusinessRules(false);
        }

        /// <summary>
        /// Matches each row's classification name to the project's segment label values; a row
        /// without a match loses its label.
        /// </summary>
        public void ReloadLabelsByClassificationName()
        {
            var segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
            foreach (var captureLabelValue in CaptureLabelValueResults)
            {
                var labelValue = segmentLabelValues.FirstOrDefault(v => v.Value == captureLabelValue.ClassificationName);
                captureLabelValue.Label = labelValue?.Label;
                captureLabelValue.AnnotationColor = labelValue?.AnnotationColor;
                captureLabelValue.LabelValue = labelValue;
            }
        }

        /// <summary>
        /// Keyboard shortcuts of the results windows, acting on the selected rows: Delete removes
        /// them, Ctrl+E relabels, Ctrl+Shift+E edits the location, Ctrl+L, Ctrl+Shift+L and
        /// Ctrl+Alt+L adjust location, length and size.
        /// </summary>
        public async Task KeyEvent(KeyEventArgs e)
        {
            if (Keyboard.FocusedElement is TextBox || SelectedCaptureLabelValueResults.Count == 0)
            {
                return;
            }

            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var modifiers = Keyboard.Modifiers;
            ChildWindow window = null;
            if (key == Key.Delete)
            {
                DeleteSelectedResults();
            }
            else if (key == Key.E && modifiers == ModifierKeys.Control)
            {
                window = new SelectLabelFromResultsWindow(this);
            }
            else if (key == Key.E && modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                window = new EditLocationWindow(SelectedCaptureLabelValueResults.First(), this);
            }
            else if (key == Key.L && modifiers == ModifierKeys.Control)
            {
                window = new AdjustLocationWindow(SelectedCaptureLabelValueResults.ToList(), this);
            }
            else if (key == Key.L && modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                window = new AdjustLengthWindow(SelectedCaptureLabelValueResults.ToList(), this);
            }
            else if (key == Key.L && modifiers == (ModifierKeys.Control | ModifierKeys.Alt))
            {
                window = new AdjustSizeWindow(SelectedCaptureLabelValueResults.ToList(), this);
            }
            else
            {
                return;
            }

            e.Handled = true;
            if (window != null)
            {
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, window, ChildWindowManager.OverlayFillBehavior.FullWindow);
                CaptureLabelValueResults = CaptureLabelValueResults.ToList();
            }
        }

        /// <summary>
        /// Removes the selected rows; stored ones are deleted when a bulk edit is saved.
        /// </summary>
        private void DeleteSelectedResults()
        {
            foreach (var captureLabelValue in SelectedCaptureLabelValueResults)
            {
                if (IsEditResult && captureLabelValue.LocalId.HasValue)
                {
                    CaptureLabelValuesToDelete.Add(captureLabelValue);
                }
            }
            CaptureLabelValueResults = CaptureLabelValueResults.Except(SelectedCaptureLabelValueResults).ToList();
            SelectedCaptureLabelValueResults = new List<CaptureLabelValue>();
            HasDeletedItems = true;
            RunBusinessRules(false);
        }

        /// <summary>
        /// Empties the model when its window closes.
        /// </summary>
        public void Clear()
        {
            CaptureLabelValueResults = new List<CaptureLabelValue>();
            SelectedCaptureLabelValueResults = new List<CaptureLabelValue>();
            CaptureLabelValuesToDelete = new List<CaptureLabelValue>();
            HasDeletedItems = false;
            SelectedSession = null;
            ChangeSession = null;
            SelectedKnowledgePack = null;
            KnowledgePackRunner = null;
            IsCaptureMode = false;
            IsEditResult = false;
            TextError = null;
            TextTitle = null;
        }
    }
}
