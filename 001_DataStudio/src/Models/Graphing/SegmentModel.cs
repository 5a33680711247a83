using System;
using System.Collections.Generic;
using System.Linq;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;

namespace DataStudio.Models.Graphing
{
    /// <summary>
    /// One segment on the graph: a sample range that one or more labels share. The range always
    /// stays inside the capture's samples, SequenceStart to SequenceEnd, and keeps at least two
    /// samples. A move sets both edges in turn with the length locked, which keeps the length at
    /// the capture's ends; resizing (IsEditSize) pushes the other edge when one passes it.
    /// </summary>
    public class SegmentModel : ObservableContent
    {
        private int startSample;
        private int endSample;
        private int segmentNumber;
        private bool isEditSize;

        /// <param name="startSample">first sample of the segment</param>
        /// <param name="endSample">last sample of the segment</param>
        /// <param name="sampleRate">sample rate of the capture, 0 when unknown</param>
        /// <param name="sequenceStart">first sample of the capture the segment may use</param>
        /// <param name="sequenceEnd">last sample of the capture the segment may use</param>
        /// <param name="model">the segment list the segment belongs to</param>
        public SegmentModel(int startSample, int endSample, int sampleRate, int sequenceStart, int sequenceEnd, SegmentExplorerModel model)
        {
            this.startSample = startSample;
            this.endSample = endSample;
            SampleRate = sampleRate;
            SequenceStart = sequenceStart;
            SequenceEnd = sequenceEnd;
            SegmentExplorerModel = model;
        }

        public SegmentExplorerModel SegmentExplorerModel { get; set; }

        public int SampleRate { get; set; }

        public int SequenceStart { get; set; }

        public int SequenceEnd { get; set; }

        public List<SegmentBoxModel> LinkedSegmentBoxModels { get; } = new List<SegmentBoxModel>();

        public int SegmentNumber
        {
            get => segmentNumber;
            set
            {
                segmentNumber = value;
                OnPropertyChanged(nameof(SegmentNumber));
            }
        }

        public int StartSample => startSample;

        public int EndSample => endSample;

        /// <summary>
        /// Number of samples; both ends count, so 100 to 199 is 100 samples.
        /// </summary>
        public int Length => endSample + 1 - startSample;

        /// <summary>
        /// The label values of the segment, one per labelled box.
        /// </summary>
        public List<string> Labels => LinkedSegmentBoxModels.Select(s => s.CaptureLabelValue?.Value).Where(v => v != null).ToList();

        /// <summary>
        /// Set while a resize grip is dragged: a location change then moves only that edge. A
        /// resize drops the locked length, so a later move keeps the new length.
        /// </summary>
        public bool IsEditSize
        {
            get => isEditSize;
            set
            {
                isEditSize = value;
                if (value)
                {
                    LockedSegmentLength = null;
                }
            }
        }

        /// <summary>
        /// Length kept while the segment is moved, set when a move starts.
        /// </summary>
        public int? LockedSegmentLength { get; set; }

        /// <summary>
        /// Set by a click on the segment, so the first change of a locked session's segment asks
        /// the user to unlock the session; without it the change is refused quietly.
        /// </summary>
        public bool ShowAutoSegmentMessage { get; set; }

        /// <summary>
        /// Graph position of the start (the box's X1). Values from the graph are rounded to whole
        /// samples.
        /// </summary>
        public IComparable GraphStartLocation
        {
            get => startSample;
            set
            {
                if (!IsEditAllowed())
                {
                    OnPropertyChanged(nameof(GraphStartLocation));
                    return;
                }

                int location = (int)Math.Round(Convert.ToDouble(value));
                if (IsEditSize)
                {
                    // An edge set past the other one pushes it, so the two edges can be set in
                    // either order.
                    int start = Math.Max(SequenceStart, Math.Min(location, SequenceEnd - 1));
                    SetLocation(start, Math.Max(endSample, start + 1));
                }
                else
                {
                    int length = LockedSegmentLength ?? endSample - startSample;
                    int start = Math.Max(SequenceStart, Math.Min(location, SequenceEnd - length));
                    SetLocation(start, endSample);
                }
            }
        }

        /// <summary>
        /// Graph position of the end (the box's X2).
        /// </summary>
        public IComparable GraphEndLocation
        {
            get => endSample;
            set
            {
                if (!IsEditAllowed())
                {
                    OnPropertyChanged(nameof(GraphEndLocation));
                    return;
                }

                int location = (int)Math.Round(Convert.ToDouble(value));
                if (IsEditSize)
                {
                    int end = Math.Min(SequenceEnd, Math.Max(location, SequenceStart + 1));
                    SetLocation(Math.Min(startSample, end - 1), end);
                }
                else
                {
                    int length = LockedSegmentLength ?? endSample - startSample;
                    int end = Math.Min(SequenceEnd, Math.Max(location, SequenceStart + length));
                    SetLocation(startSample, end);
                }
            }
        }

        private void SetLocation(int start, int end)
        {
            bool isChanged = start != startSample || end != endSample;
            startSample = start;
            endSample = end;
            if (isChanged)
            {
                ResetFileStatus();
                foreach (var segmentBoxModel in LinkedSegmentBoxModels)
                {
                    segmentBoxModel.CaptureLabelValue.CaptureSampleSequenceStart = start;
                    segmentBoxModel.CaptureLabelValue.CaptureSampleSequenceEnd = end;
                }
            }

            // Both edges are raised even when a value was clamped, so the box snaps back to the
            // allowed range.
            OnPropertyChanged(nameof(GraphStartLocation));
            OnPropertyChanged(nameof(GraphEndLocation));
            OnPropertyChanged(nameof(StartSample));
            OnPropertyChanged(nameof(EndSample));
            OnPropertyChanged(nameof(Length));
        }

        /// <summary>
        /// Segments of a locked session keep their location unless the user unlocks the session.
        /// </summary>
        private bool IsEditAllowed()
        {
            if (SegmentExplorerModel?.CurrentSession?.IsLocked != true)
            {
                return true;
            }
            return ShowAutoSegmentMessage && AskUnlockSession();
        }

        private bool AskUnlockSession()
        {
            ShowAutoSegmentMessage = false;
            return SessionSupport.CheckSessionLocked(SegmentExplorerModel.CurrentSession, SessionLockType.Location);
        }

        /// <summary>
        /// Marks the segment's labels as changed in the open file, so the next save writes them.
        /// Labels already marked for deletion stay so.
        /// </summary>
        public void ResetFileStatus()
        {
            foreach (var segmentBoxModel in LinkedSegmentBoxModels)
            {
                if (segmentBoxModel.CaptureLabelValue.SaveStatus != SaveStatus.DeleteCheck)
                {
                    segmentBoxModel.CaptureLabelValue.SaveStatus = SaveStatus.UpdateCheck;
                }
            }
        }

        /// <summary>
        /// Selects or unselects every box of the segment.
        /// </summary>
        public void SelectSegmentBoxModels(bool isSelected)
        {
            foreach (var segmentBoxModel in LinkedSegmentBoxModels)
            {
                segmentBoxModel.IsSegmentSelected = isSelected;
            }
        }

        public void RefreshLabelBindings()
        {
            OnPropertyChanged(nameof(Labels));
        }
    }
}
