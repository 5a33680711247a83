/*
 * Defines a SciChart vertical line annotation whose appearance and bindings come from its XAML
 * markup, loaded by InitializeComponent.
 */
using System;
using SciChart.Charting.Visuals.Annotations;

namespace DataStudio.Controls.Graphing
{
    public partial class TimeMarkerTrimSensorData : VerticalLineAnnotation
    {
        public TimeMarkerTrimSensorData()
        {
            InitializeComponent();
        }

        private void VerticalLineAnnotation_DragStarted(object sender, EventArgs e)
        {
        }

        private void VerticalLineAnnotation_DragEnded(object sender, EventArgs e)
        {
        }
    }
}
