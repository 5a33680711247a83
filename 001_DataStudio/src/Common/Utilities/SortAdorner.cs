using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DataStudio.Common.Utilities
{
    /// <summary>
    /// Arrow drawn on a list column header to show the column the list is sorted by and in which
    /// direction.
    /// </summary>
    public class SortAdorner : Adorner
    {
        private static readonly Geometry ascendingGeometry = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
        private static readonly Geometry descendingGeometry = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public SortAdorner(UIElement element, ListSortDirection direction) : base(element)
        {
            Direction = direction;
        }

        public ListSortDirection Direction { get; private set; }

        /// <summary>
        /// The arrow sits at the right edge of the header, centred vertically; headers narrower
        /// than 20 pixels get none.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (AdornedElement.RenderSize.Width < 20)
            {
                return;
            }

            var transform = new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2);
            drawingContext.PushTransform(transform);
            drawingContext.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? ascendingGeometry : descendingGeometry);
            drawingContext.Pop();
        }
    }
}
