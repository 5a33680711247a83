/*
 * Holds the observable state behind the confusion matrix view: analysis mode, threshold, accuracy,
 * error text, the chosen segment label, and the background calculation task. Setting
 * IsDetailedAnalysis or SelectedSegmentLabel calls StartConfusionMatrixThread. That method cancels
 * and waits for any running task, makes a fresh CancellationTokenSource, and runs
 * ConfusionMatrixSupport.CalculateConfusionMatrix on a new task when a secondary session is
 * selected. The loading and hidden flags are derived from the task state, ThreadStartTime and
 * ErrorMessage. RefreshIsLoading re-raises their notifications.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataStudio.Common.Utilities.Enumerations;

namespace DataStudio.Models.LabelExplorer
{
    public class ConfusionMatrixModel : ObservableContent
    {
        #region Fields

        /// <summary>
        /// Starts in detailed (percentage) mode.
        /// </summary>
        private bool isDetailedAnalysis = true;
        public int threshold = 50;
        private double confusionMatrixAccuracy;
        private string errorMessage;
        private Label selectedSegmentLabel;

        #endregion Fields

        #region Properties

        public string EmptyTag => "N/A";

        public bool IsDetailedAnalysis
        {
            get { return isDetailedAnalysis; }
            set
            {
                // The calculation is restarted before change notifications are raised, and it is
                // restarted on every assignment, even if the value is the same.
                isDetailedAnalysis = value;
                StartConfusionMatrixThread();
                OnPropertyChanged("IsDetailedAnalysis");
                OnPropertyChanged("ThresholdToolTip");
            }
        }

        public ConfusionMatrixMode Mode
        {
            get
            {
                // Detailed analysis maps to PercentageAnalysis. In that mode ConfusionMatrix
                // rescales each label cell to a percentage of its row's support. Anything else
                // maps to SegmentAnalysis.
                if (IsDetailedAnalysis)
                {
                    return ConfusionMatrixMode.PercentageAnalysis;
                }
                else
                {
                    return ConfusionMatrixMode.SegmentAnalysis;
                }
            }
        }

        /// <summary>
        /// Represents the current threshold for the confusion matrix. .
        /// </summary>
        public int Threshold
        {
            get
            {
                return threshold;
            }
            set
            {
                threshold = value;
                OnPropertyChanged("Threshold");
                OnPropertyChanged("ThresholdDecimal");
            }
        }

        /// <summary>
        /// Represents the Accuracy of a particular confusion matrix.
        /// </summary>
        public double ConfusionMatrixAccuracy
        {
            get
            {
                return confusionMatrixAccuracy;
            }
            set
            {
                confusionMatrixAccuracy = value;
                OnPropertyChanged("ConfusionMatrixAccuracy");
            }
        }

        /// <summary>
        /// Converts the percent threshold to a fraction for the calculation, so the default 50
        /// becomes 0.5.
        /// </summary>
        public double ThresholdDecimal => Threshold / 100d;

        public string ThresholdToolTip
        {
            get
            {
                if (IsDetailedAnalysis)
                {
                    return "Threshold: Disabled during weighted analysis";
                }
                else
                {
                    return "Threshold: Minimum required overlap between the primary and predicted labels to accept a prediction";
                }
            }
        }

        /// <summary>
        /// Accepts values from 1 to 100 inclusive. Values outside that range show an error dialog
        /// and return false.
        /// </summary>
        public bool RunValidationRules()
        {
            if (Threshold < 1)
            {
                LogManager.ErrorDialog("Threshold must be greater than 1");
                return false;
            }
            if (Threshold > 100)
            {
                LogManager.ErrorDialog("Threshold must be less than 100");
                return false;
            }
            return true;
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                // One assignment refreshes IsError, ShowLoadingView and IsConfusionMatrixHidden,
                // because all of them depend on this text.
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("IsError");
                OnPropertyChanged("ShowLoadingView");
                OnPropertyChanged("IsConfusionMatrixHidden");
            }
        }

        public bool IsError
        {
            get
            {
                // Any non-empty message counts as an error and hides the matrix through
                // IsConfusionMatrixHidden.
                return !string.IsNullOrEmpty(ErrorMessage);
            }
        }

        public bool IsConfusionMatrixHidden
        {
            get
            {
                return IsError || ShowLoadingView;
            }
        }

        public void ReloadLabelGroups()
        {
            OnPropertyChanged("HasMultipleSegmentLabels");
            OnPropertyChanged("SegmentLabels");

            // An existing selection is kept. Otherwise the first segment label is chosen, or null
            // if the list is empty, and assigning it through the property restarts the
            // calculation.
            if (SelectedSegmentLabel == null)
            {
                SelectedSegmentLabel = SegmentLabels.FirstOrDefault();
            }
        }

        public bool HasMultipleSegmentLabels => MainWindowSupport.Model.ProjectPropertiesModel.HasMultipleSegmentLabels;

        public List<Label> SegmentLabels => MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels;

        public Label SelectedSegmentLabel
        {
            get
            {
                return selectedSegmentLabel;
            }
            set
            {
                // Selecting a label triggers a recalculation before the change is announced.
                selectedSegmentLabel = value;
                StartConfusionMatrixThread();
                OnPropertyChanged("SelectedSegmentLabel");
            }
        }

        public ConfusionMatrix ConfusionMatrix { get; set; }

        public CancellationTokenSource CancellationTokenConfusionMatrix { get; set; }

        public Task TaskCalculateConfusionMatrix { get; set; }

        public void CancelConfusionMatrixThread()
        {
            // Wait blocks the calling thread until the running calculation returns. Only after
            // that is a new source created, so a new task never shares a token with the old one.
            if (TaskCalculateConfusionMatrix?.IsCompleted == false)
            {
                CancellationTokenConfusionMatrix.Cancel();
                TaskCalculateConfusionMatrix.Wait();
            }
            CancellationTokenConfusionMatrix = new CancellationTokenSource();
        }

        public void StartConfusionMatrixThread()
        {
            CancelConfusionMatrixThread();

            // If no secondary session is selected, the old task is still cancelled but nothing new
            // starts, and IsLoadingConfusionMatrix stays false.
            if (LabelExplorerSupport.Model.IsSecondarySessionSelected)
            {
                // The start time is set here only when it is null, so the two-second delay in
                // ShowLoadingView counts from that first start.
                if (ThreadStartTime == null)
                {
                    ThreadStartTime = DateTime.Now;
                }
                // The token is taken before the task starts, so a later cancellation cannot
                // replace the one this task checks.
                var token = CancellationTokenConfusionMatrix.Token;
                TaskCalculateConfusionMatrix = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ConfusionMatrixSupport.CalculateConfusionMatrix(Mode, EmptyTag, ThresholdDecimal, SelectedSegmentLabel, token);
                    }
                    catch (Exception e)
                    {
                        ErrorMessage = "Could not calculate confusion matrix. See event log for details";
                        LogManager.Error.Invoke("Error calculating confusion matrix: " + e.Message);
                        LogManager.ServerLog("LoadConfusionMatrix", e);
                    }
                });
                ConfusionMatrixSupport.CheckConfusionMatrixThreadTimer.Start();
            }
        }

        public DateTime? ThreadStartTime { get; set; }

        public bool ShowLoadingView
        {
            get
            {
                if (ThreadStartTime != null)
                {
                    // Example: a task started 3 seconds ago that is still running shows the
                    // loading view, while one started 1 second ago does not.
                    var timeDiff = DateTime.Now - ThreadStartTime.Value;

                    //We don't want to show the "Loading" bars until an action has been taken at least 2 seconds ago
                    var showCheck = timeDiff.TotalSeconds > 2;
		                    return IsLoadingConfusionMatrix && showCheck;
               }

                return false;
            }
        }

        public bool IsLoadingConfusionMatrix
        {
            get
            {
                // A null task counts as completed, so nothing is loading before the first start.
                var hasCompletedThread = (TaskCalculateConfusionMatrix?.IsCompleted ?? true);
			    return !hasCompletedThread;
            }
        }

        /// <summary>
        /// The loading flags depend on time and task state and raise no notifications on their own,
        /// so this method is called to refresh bindings.
        /// </summary>
        public void RefreshIsLoading()
        {
            OnPropertyChanged("ShowLoadingView");
            OnPropertyChanged("IsConfusionMatrixHidden");
        }

        #endregion Properties
    }
}
