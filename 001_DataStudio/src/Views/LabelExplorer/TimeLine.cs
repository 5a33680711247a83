/*
 * Builds the trim bar's tick lines once for a given width, then adds them to or removes them from
 * a canvas; the same Line objects are used both times, so removal takes out exactly the ticks that
 * were added.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DataStudio.Views.LabelExplorer
{
    /// <summary>
    /// Tick lines of the video trim bar: one tick for every percent of the video across the given
    /// width, with a taller tick every ten percent.
    /// </summary>
    public class TimeLine
    {
        private const int TICK_COUNT = 100;
        private const double MINOR_TICK_HEIGHT = 6;
        private const double MAJOR_TICK_HEIGHT = 14;

        private readonly List<Line> tickLines = new List<Line>();

        public TimeLine(double width)
        {
            // The loop includes TICK_COUNT, giving 101 ticks so both ends get one; with width 500,
            // tick 37 sits at x = 500 * 37 / 100 = 185.
            for (int i = 0; i <= TICK_COUNT; i++)
            {
                double x = width * i / TICK_COUNT;
                // Ticks 0, 10, ..., 100 are 14 tall and the rest are 6; hit testing is off, so
                // mouse input passes through to what lies beneath.
                tickLines.Add(new Line
                {
                    X1 = x,
                    X2 = x,
                    Y1 = 0,
                    Y2 = i % 10 == 0 ? MAJOR_TICK_HEIGHT : MINOR_TICK_HEIGHT,
                    Stroke = Brushes.Gray,
                    StrokeThickness = 1,
                    IsHitTestVisible = false
                });
            }
        }

        public void AddContentsToCanvas(Canvas canvas)
        {
            foreach (Line tickLine in tickLines)
            {
                canvas.Children.Add(tickLine);
            }
        }

        /// <summary>
        /// Removes only these tick lines and leaves other canvas children in place.
        /// </summary>
        public void RemoveTickLines(Canvas canvas)
        {
            foreach (Line tickLine in tickLines)
            {
                canvas.Children.Remove(tickLine);
            }
        }
    }
}
