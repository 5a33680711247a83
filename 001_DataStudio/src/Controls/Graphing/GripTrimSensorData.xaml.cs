/*
 * Defines a SciChart box annotation whose appearance and behaviour come from its XAML markup,
 * loaded through InitializeComponent.
 */
using System;
using SciChart.Charting.Visuals.Annotations;

namespace DataStudio.Controls.Graphing
{
    public partial class GripTrimSensorData : BoxAnnotation
    {
        public GripTrimSensorData()
        {
            InitializeComponent();
        }
        private void BoxAnnotation_DragStarted(object sender, EventArgs e)
        {
        }

        private void BoxAnnotation_DragEnded(object sender, EventArgs e)
        {
        }

    }
}
