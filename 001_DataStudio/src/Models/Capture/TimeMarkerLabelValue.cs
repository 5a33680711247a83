/*
 * Wraps a LabelValue as a start/stop time marker and exposes the text, icon, width and color the
 * UI binds to. Starting one marker disables every other marker in
 * CaptureDataSupport.Model.TimeMarkerLabelValues that is not started. Stopping re-enables all of
 * them. ResetStatus returns a marker to idle without touching the others.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System.Windows;
using System.Windows.Media;

namespace DataStudio.Models.Capture
{
    public class TimeMarkerLabelValue : ObservableContent
    {
        public TimeMarkerLabelValue(LabelValue labelValue)
        {
            LabelValue = labelValue;
        }

        /// <summary>
        /// A null LabelValue or Label yields just ": ". A label named Walk gives "Walk: ".
        /// </summary>
        public string LabelGroupText => LabelValue?.Label?.Name + ": ";

        public bool HasMultipleSegmentGroups => MainWindowSupport.Model.ProjectPropertiesModel.HasMultipleSegmentLabels;

        public LabelValue LabelValue { get; set; }

        public bool IsMarkerStarted
        {
            get => isMarkerStarted;
            set
            {
                // Stored before the loop, so this marker, if it is in the shared list, reads as
                // started and stays enabled.
                isMarkerStarted = value;

                if (isMarkerStarted) // disable all other important ui elements
                {

                    foreach (var timeMarkerLabelValue in CaptureDataSupport.Model.TimeMarkerLabelValues)
                    {
                        if (timeMarkerLabelValue.IsMarkerStarted == false)
                        {
                            timeMarkerLabelValue.IsEnabled = false;
                        }
                    }
                }
                else // enable all other important ui elements
                {
                    foreach (var timeMarkerLabelValue in CaptureDataSupport.Model.TimeMarkerLabelValues)
                    {
                        timeMarkerLabelValue.IsEnabled = true;
                    }
                }

                OnPropertyChanged(nameof(IsMarkerStarted));
                OnPropertyChanged(nameof(StartEndMarkerVisual));
                OnPropertyChanged(nameof(StartEndMarkerWidth));
                OnPropertyChanged(nameof(StartEndMarkerFontColor));
            }
        }

        /// <summary>
        /// Writes the backing fields directly, bypassing the IsMarkerStarted setter, so the other
        /// markers keep their enabled state.
        /// </summary>
        public void ResetStatus()
        {
            isMarkerStarted = false;
            isEnabled = true;
            LiveLabelTimerText = null;
            OnPropertyChanged(nameof(IsMarkerStarted));
            OnPropertyChanged(nameof(StartEndMarkerVisual));
            OnPropertyChanged(nameof(StartEndMarkerWidth));
            OnPropertyChanged(nameof(StartEndMarkerFontColor));
            OnPropertyChanged(nameof(IsEnabled));
        }

        bool isEnabled = true;
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(StartEndMarkerFontColor));
            }
        }

        public int StartEndMarkerWidth => IsMarkerStarted ? 12 : 10;

        /// <summary>
        /// Disabled markers are drawn in gray. The IsEnabled setter raises this property so the
        /// color follows.
        /// </summary>
        public SolidColorBrush StartEndMarkerFontColor => IsEnabled ? SolidColorBrushHelper.Load(Colors.Black) : SolidColorBrushHelper.Load(Colors.Gray);

        /// <summary>
        /// Icons come from application resources. FindResource throws if a key is missing, and a
        /// resource that is not a Visual gives null.
        /// </summary>
        public Visual StartEndMarkerVisual => IsMarkerStarted
            ? Application.Current.FindResource("appbar_check") as Visual
            : Application.Current.FindResource("appbar_add") as Visual;

        bool isMarkerStarted;
        
        public string LiveLabelTimerText
        {
            get => liveLabelTimerText;
            set
            {
                liveLabelTimerText = value;
                OnPropertyChanged(nameof(LiveLabelTimerText));
                OnPropertyChanged(nameof(ShowLiveLabelTimer));
            }
        }

        /// <summary>
        /// Raised by the LiveLabelTimerText setter; a null or empty text hides the timer.
        /// </summary>
        public bool ShowLiveLabelTimer => !string.IsNullOrEmpty(LiveLabelTimerText);

        string liveLabelTimerText;
    }
}
