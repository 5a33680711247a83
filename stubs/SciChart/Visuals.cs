// Stand-in for SciChart, which no registry serves: chart surfaces, overview and scrollbar that hold their axes, annotations and ranges, drawing nothing.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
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

        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register(nameof(RenderableSeries), typeof(ObservableCollection<IRenderableSeries>), typeof(SciChartSurface),
            new PropertyMetadata(null, OnRenderableSeriesChanged));

        public SciChartSurface()
        {
            // A transparent background makes the surface take mouse input, though it draws nothing.
            Background = Brushes.Transparent;
            Annotations = new AnnotationCollection();
            var declaredSeries = new ObservableCollection<IRenderableSeries>();
            RenderableSeries = declaredSeries;
            // Series and axes declared on the surface in XAML bind against the surface's data
            // context.
            DataContextChanged += (sender, e) =>
            {
                foreach (var element in declaredSeries.Concat<object>(new[] { XAxis, YAxis }).OfType<FrameworkElement>())
                {
                    element.DataContext = e.NewValue;
                }
                FitYAxis();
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
        /// Fills the surface with its transparent background, so that WPF hit-tests it.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        private static void OnRenderableSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (SciChartSurface)d;
            if (e.OldValue is INotifyCollectionChanged oldSeries)
            {
                oldSeries.CollectionChanged -= surface.RenderableSeries_CollectionChanged;
            }
            if (e.NewValue is INotifyCollectionChanged newSeries)
            {
                newSeries.CollectionChanged += surface.RenderableSeries_CollectionChanged;
            }
            surface.FitYAxis();
        }

        private void RenderableSeries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FitYAxis();
        }

        /// <summary>
        /// A Y axis set to AutoRange Always takes the smallest and largest Y values of the
        /// surface's series data. Its own VisibleRange binding stays.
        /// </summary>
        private void FitYAxis()
        {
            var dataSeries = RenderableSeries?.Select(s => s.DataSeries).Where(d => d != null && d.YValues.Count > 0).ToList();
            if (YAxis is AxisBase axis && axis.AutoRange == AutoRange.Always && dataSeries?.Count > 0)
            {
                axis.SetCurrentValue(AxisBase.VisibleRangeProperty, new DoubleRange(dataSeries.Min(d => Convert.ToDouble(d.YMin)), dataSeries.Max(d => Convert.ToDouble(d.YMax))));
            }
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
