using System.Collections.ObjectModel;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.Graphing;
using DataStudio.Views.LabelExplorer;

namespace DataStudio.Models.LabelExplorer
{
    /// <summary>
    /// Holds the state for segment statistics
    /// </summary>
    public class SegmentStatisticsModel : ObservableContent
    {
        /// <summary>
        /// Sample range of the segment the statistics are shown for.
        /// </summary>
        public int StartSample { get; set; }

        public int EndSample { get; set; }

        /// <summary>
        /// ObservableCollection so the popup updates as each sensor summary is added.
        /// </summary>
        public ObservableCollection<SensorStatisticSummary> SensorStatisticSummaryList { get; set; } = new ObservableCollection<SensorStatisticSummary>();

        private SegmentModel segmentModel;
        private string textLoadingMessage;
        private bool isRunningCalculation;

        private SegmentStatisticsWindow summaryWindow;

        /// <summary>
        /// Segment model that was clicked on by the user
        /// </summary>
        public SegmentModel SegmentModel
        {
            get => segmentModel;
            set
            {
                segmentModel = value;
                // The dependent properties are raised first so the popup's visibility and caption
                // update together with the new segment.
                OnPropertyChanged(nameof(IsSegmentSelected));
                OnPropertyChanged(nameof(TextLabel));
                OnPropertyChanged(nameof(SegmentModel));
            }
        }

        /// <summary>
        /// Should the popup be viewable
        /// </summary>
        public bool IsSegmentSelected => SegmentModel != null;

        /// <summary>
        /// Loading message when calculating
        /// </summary>
        public string TextLoadingMessage
        {
            get => textLoadingMessage;
            set
            {
                textLoadingMessage = value;
                OnPropertyChanged(nameof(TextLoadingMessage));
            }
        }

        public string TextLabel
        {
            get
            {
                // Null-conditional: with no segment the comparison is false and the singular
                // caption is used.
                if (SegmentModel?.Labels.Count > 1)
                {
                    return "Labels";
                }

                return "Label";
            }
        }

        /// <summary>
        /// True if a calculation is being retrieved
        /// </summary>
        public bool IsRunningCalculation
        {
            get => isRunningCalculation;
            set
            {
                isRunningCalculation = value;
                OnPropertyChanged(nameof(IsRunningCalculation));
                OnPropertyChanged(nameof(ShowLoadingMessage));
            }
        }

        /// <summary>
        /// True when the message is displayed
        /// </summary>
        public bool ShowLoadingMessage => IsRunningCalculation;

        /// <summary>
        /// The Summary window to show calculation
        /// </summary>
        public SegmentStatisticsWindow SummaryWindow
        {
            get => summaryWindow;
            set
            {
                // Open state depends only on whether a window reference is held, so clearing this
                // property marks it closed.
                summaryWindow = value;
                OnPropertyChanged(nameof(IsSummaryWindowOpen));
            }
        }

        /// <summary>
        /// Read-only in effect; the empty setter lets a two-way binding write without changing
        /// state.
        /// </summary>
        public bool IsSummaryWindowOpen
        {
            get => SummaryWindow != null;
            set{}
        }

        /// <summary>
        /// Close the Summary Window
        /// </summary>
        public void CloseSummaryWindow()
        {
            // close the window
            if (SummaryWindow != null)
            {
                // Close does not clear SummaryWindow, so IsSummaryWindowOpen stays true until the
                // property is set to null.
                SummaryWindow.Close();
            }
        }
        /// <summary>
        /// Hide and show summary window
        /// </summary>
        public void HideSummaryWindow(bool isHidden)
        {
            if (SummaryWindow != null)
            {
                if (isHidden)
                {
                    SummaryWindow.Hide();
                }
                else
                {
                    SummaryWindow.Show();
                    // Focus after Show brings the reshown window in front of the main window.
                    SummaryWindow.Focus();
                }
            }
        }
    }
}
