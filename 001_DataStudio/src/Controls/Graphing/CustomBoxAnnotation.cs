using System.Windows;
using SciChart.Charting.Visuals.Annotations;

namespace DataStudio.Controls.Graphing
{
    /// <summary>
    /// A marker box drawn over the graph, such as a packet loss gap. It shows through to the graph
    /// below: it takes no mouse input, so segments and zooming under it keep working.
    /// </summary>
    public class CustomBoxAnnotation : BoxAnnotation
    {
        public CustomBoxAnnotation()
        {
            IsHitTestVisible = false;
            BorderThickness = new Thickness(1);
        }
    }
}
