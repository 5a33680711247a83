// Stand-in for SciChart, which no registry serves: chart surfaces, overview and scrollbar that hold their axes, annotations and ranges, drawing nothing.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// A chart surface.
    /// </summary>
    public interface ISciChartSurface
    {
        void AnimateZoomExtents(TimeSpan duration);
    }

    /// <summary>
    /// Holds a chart's X and Y axes, its series and its annotations.
    /// </summary>
    public class SciChartSurface : Control, ISciChartSurface
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(nameof(XAxis), typeof(IAxis), typeof(SciChartSurface));

        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(nameof(YAxis), typeof(IAxis), typeof(SciChartSurface));

        public static readonly DependencyProperty AnnotationsProperty = DependencyProperty.Register(nameof(Annotations), typeof(AnnotationCollection), typeof(SciChartSurface));

        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register(nameof(RenderableSeries), typeof(ObservableCollection<IRenderableSeries>), typeof(SciChartSurface));

        public SciChartSurface()
        {
            Annotations = new AnnotationCollection();
            var declaredSeries = new ObservableCollection<IRenderableSeries>();
            RenderableSeries = declaredSeries;
            // Series declared on the surface in XAML bind against the surface's data context.
            DataContextChanged += (sender, e) =>
            {
                foreach (var series in declaredSeries.OfType<FrameworkElement>())
                {
                    series.DataContext = e.NewValue;
                }
            };
        }

        public IAxis XAxis
        {
            get => (IAxis)GetValue(XAxisProperty);
            set => SetValue(XAxisProperty, value);
        }

        public IAxis YAxis
        {
            get => (IAxis)GetValue(YAxisProperty);
            set => SetValue(YAxisProperty, value);
        }

        public AnnotationCollection Annotations
        {
            get => (AnnotationCollection)GetValue(AnnotationsProperty);
            set => SetValue(AnnotationsProperty, value);
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get => (ObservableCollection<IRenderableSeries>)GetValue(RenderableSeriesProperty);
            set => SetValue(RenderableSeriesProperty, value);
        }

        /// <summary>
        /// Shows the full extent on each axis that has a visible range limit: its visible range
        /// becomes that limit. The range is set at once; nothing is animated.
        /// </summary>
        public void AnimateZoomExtents(TimeSpan duration)
        {
            foreach (var axis in new[] { XAxis, YAxis })
            {
                if (axis?.VisibleRangeLimit != null)
                {
                    axis.VisibleRange = axis.VisibleRangeLimit;
                }
            }
        }
    }

    /// <summary>
    /// A stock chart surface.
    /// </summary>
    public class SciStockChart : SciChartSurface
    {
    }

    /// <summary>
    /// An overview of the chart surface it is attached to.
    /// </summary>
    public class SciChartOverview : Control
    {
        public static readonly DependencyProperty ParentSurfaceProperty = DependencyProperty.Register(nameof(ParentSurface), typeof(ISciChartSurface), typeof(SciChartOverview));

        public ISciChartSurface ParentSurface
        {
            get => (ISciChartSurface)GetValue(ParentSurfaceProperty);
            set => SetValue(ParentSurfaceProperty, value);
        }
    }

    /// <summary>
    /// Holds the range selected on a scrollbar and raises SelectedRangeChanged when it changes.
    /// </summary>
    public class SciChartScrollbar : Control
    {
        public static readonly DependencyProperty SelectedRangeProperty = DependencyProperty.Register(nameof(SelectedRange), typeof(IRange), typeof(SciChartScrollbar),
            new PropertyMetadata(null, (d, e) => ((SciChartScrollbar)d).SelectedRangeChanged?.Invoke(d, new SelectedRangeChangedEventArgs((IRange)e.NewValue))));

        public event EventHandler<SelectedRangeChangedEventArgs> SelectedRangeChanged;

        public IRange SelectedRange
        {
            get => (IRange)GetValue(SelectedRangeProperty);
            set => SetValue(SelectedRangeProperty, value);
        }
    }
}

namespace SciChart.Charting.Visuals.Events
{
    /// <summary>
    /// Tells the new visible range of an axis.
    /// </summary>
    public class VisibleRangeChangedEventArgs : EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange newVisibleRange)
        {
            NewVisibleRange = newVisibleRange;
        }

        public IRange NewVisibleRange { get; }
    }

    /// <summary>
    /// Tells the new selected range of a scrollbar.
    /// </summary>
    public class SelectedRangeChangedEventArgs : EventArgs
    {
        public SelectedRangeChangedEventArgs(IRange selectedRange)
        {
            SelectedRange = selectedRange;
        }

        public IRange SelectedRange { get; }
    }
}
