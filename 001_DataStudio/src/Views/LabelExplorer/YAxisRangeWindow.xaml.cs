/*
 * Edits a fixed Y-axis range for a time series track. The constructor fills the two boxes from the
 * track, and Done parses them, rejects bad input with a toast, then writes the range, locks the
 * axis and saves the track configuration before closing.
 */
using System.Windows;
using DataStudio.Models.Graphing;
using DataStudio.Support;

namespace DataStudio.Views.LabelExplorer
{
    public partial class YAxisRangeWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        private readonly GraphTrackModel model;

        /// <summary>
        /// Starts from the locked range, or from what the axis shows while it is not locked. Done
        /// sets the range and locks the axis to it.
        /// </summary>
        public YAxisRangeWindow(GraphTrackModel model)
        {
            this.model = model;
            InitializeComponent();

            double minimum = model.YAxisMinimumTimeSeries;
            double maximum = model.YAxisMaximumTimeSeries;
            // When CurrentYRange is null, the stored limits are shown even if the axis is
            // unlocked.
            if (!model.IsYAxisLockedTimeSeries && model.CurrentYRange != null)
            {
                minimum = model.CurrentYRange.Min;
                maximum = model.CurrentYRange.Max;
            }
            // ToString and TryParse both use the current culture, so the shown values parse back
            // unchanged.
            TextBoxMinimum.Text = minimum.ToString();
            TextBoxMaximum.Text = maximum.ToString();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            if (!double.TryParse(TextBoxMinimum.Text, out double minimum) || !double.TryParse(TextBoxMaximum.Text, out double maximum))
            {
                LogManager.InfoToast("Minimum and maximum must be numbers");
                return;
            }

            // Equal values are rejected too: a minimum and maximum of 5 and 5 would leave no
            // range.
            if (maximum <= minimum)
            {
                LogManager.InfoToast("Maximum must be greater than minimum");
                return;
            }

            model.YAxisMinimumTimeSeries = minimum;
            model.YAxisMaximumTimeSeries = maximum;
            model.IsYAxisLockedTimeSeries = true;
            // Saved only after the track holds the new range and lock, so the stored configuration
            // includes them.
            GraphSupport.Model.SaveTrackConfiguration();
            Close();
        }
    }
}
