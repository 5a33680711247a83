/*
 * Defines a SciChart box annotation whose look is defined wholly by its XAML markup.
 */
using SciChart.Charting.Visuals.Annotations;

namespace DataStudio.Controls.Graphing
{
    public partial class BoxAnnotationLiveLabel : BoxAnnotation
    {
        public BoxAnnotationLiveLabel()
        {
            InitializeComponent();
        }
    }
}
