// Stand-in for SciChart, which no registry serves: renderable series and point markers that hold their data series and style, drawing nothing.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Numerics;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>
    /// A series as a chart draws it.
    /// </summary>
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }

        Color Stroke { get; }

        int StrokeThickness { get; }

        BasePointMarker GetPointMarker();
    }

    /// <summary>
    /// Holds the data series a chart draws and how: stroke colour and thickness, point marker,
    /// resampling and the Y value the columns or stems start from.
    /// </summary>
    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(nameof(DataSeries), typeof(IDataSeries), typeof(BaseRenderableSeries));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(nameof(Stroke), typeof(Color), typeof(BaseRenderableSeries));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(nameof(StrokeThickness), typeof(int), typeof(BaseRenderableSeries));

        public static readonly DependencyProperty PointMarkerProperty = DependencyProperty.Register(nameof(PointMarker), typeof(BasePointMarker), typeof(BaseRenderableSeries));

        public static readonly DependencyProperty ResamplingModeProperty = DependencyProperty.Register(nameof(ResamplingMode), typeof(ResamplingMode), typeof(BaseRenderableSeries));

        public static readonly DependencyProperty ZeroLineYProperty = DependencyProperty.Register(nameof(ZeroLineY), typeof(double), typeof(BaseRenderableSeries));

        public IDataSeries DataSeries
        {
            get => (IDataSeries)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        public Color Stroke
        {
            get => (Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public int StrokeThickness
        {
            get => (int)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public BasePointMarker PointMarker
        {
            get => (BasePointMarker)GetValue(PointMarkerProperty);
            set => SetValue(PointMarkerProperty, value);
        }

        public ResamplingMode ResamplingMode
        {
            get => (ResamplingMode)GetValue(ResamplingModeProperty);
            set => SetValue(ResamplingModeProperty, value);
        }

        public double ZeroLineY
        {
            get => (double)GetValue(ZeroLineYProperty);
            set => SetValue(ZeroLineYProperty, value);
        }

        public BasePointMarker GetPointMarker()
        {
            return PointMarker;
        }
    }

    /// <summary>
    /// A line through the points.
    /// </summary>
    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>
    /// Markers at the points, without a line.
    /// </summary>
    public class XyScatterRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>
    /// A stem from ZeroLineY to each point.
    /// </summary>
    public class FastImpulseRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>
    /// A heatmap whose cells sit on an even grid.
    /// </summary>
    public class FastUniformHeatmapRenderableSeries : BaseRenderableSeries
    {
        public static readonly DependencyProperty ColorMapProperty = DependencyProperty.Register(nameof(ColorMap), typeof(HeatmapColorPalette), typeof(FastUniformHeatmapRenderableSeries));

        public HeatmapColorPalette ColorMap
        {
            get => (HeatmapColorPalette)GetValue(ColorMapProperty);
            set => SetValue(ColorMapProperty, value);
        }
    }

    /// <summary>
    /// Maps heatmap values onto colours: Minimum onto the first gradient stop, Maximum onto the
    /// last. As a Freezable set on its series, it binds against the series' data context.
    /// </summary>
    public class HeatmapColorPalette : Freezable
    {
        public static readonly DependencyProperty GradientStopsProperty = DependencyProperty.Register(nameof(GradientStops), typeof(ObservableCollection<GradientStop>), typeof(HeatmapColorPalette));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(HeatmapColorPalette));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(HeatmapColorPalette));

        public ObservableCollection<GradientStop> GradientStops
        {
            get => (ObservableCollection<GradientStop>)GetValue(GradientStopsProperty);
            set => SetValue(GradientStopsProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new HeatmapColorPalette();
        }
    }

    /// <summary>
    /// A column from ZeroLineY to each point, filled with Fill.
    /// </summary>
    public class FastColumnRenderableSeries : BaseRenderableSeries
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(FastColumnRenderableSeries));

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    /// <summary>
    /// A marker drawn at each point of a series, sized by Width and Height.
    /// </summary>
    public abstract class BasePointMarker : FrameworkElement
    {
    }

    /// <summary>
    /// An ellipse marker.
    /// </summary>
    public class EllipsePointMarker : BasePointMarker
    {
    }
}
