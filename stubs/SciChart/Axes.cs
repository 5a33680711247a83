// Stand-in for SciChart, which no registry serves: chart axes that hold their ranges and label settings, drawing nothing.
using System;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// When an axis fits its visible range to the data.
    /// </summary>
    public enum AutoRange
    {
        Always,
        Never
    }

    /// <summary>
    /// An axis of a chart surface.
    /// </summary>
    public interface IAxis
    {
        bool DrawLabels { get; set; }

        Style TickLabelStyle { get; set; }

        IRange VisibleRange { get; set; }

        IRange VisibleRangeLimit { get; set; }

        double GetCoordinate(IComparable value);

        void Zoom(IComparable from, IComparable to, TimeSpan duration);
    }

    /// <summary>
    /// Holds an axis's visible range, its limit and its label settings, and raises
    /// VisibleRangeChanged when the visible range changes. The stand-in draws nothing, so it has no
    /// pixels: its coordinates are the data values themselves.
    /// </summary>
    public abstract class AxisBase : Control, IAxis
    {
        public static readonly DependencyProperty DrawLabelsProperty = DependencyProperty.Register(nameof(DrawLabels), typeof(bool), typeof(AxisBase), new PropertyMetadata(true));

        public static readonly DependencyProperty TickLabelStyleProperty = DependencyProperty.Register(nameof(TickLabelStyle), typeof(Style), typeof(AxisBase));

        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(nameof(VisibleRange), typeof(IRange), typeof(AxisBase),
            new PropertyMetadata(null, (d, e) => ((AxisBase)d).VisibleRangeChanged?.Invoke(d, new VisibleRangeChangedEventArgs((IRange)e.NewValue))));

        public static readonly DependencyProperty VisibleRangeLimitProperty = DependencyProperty.Register(nameof(VisibleRangeLimit), typeof(IRange), typeof(AxisBase));

        public static readonly DependencyProperty AutoRangeProperty = DependencyProperty.Register(nameof(AutoRange), typeof(AutoRange), typeof(AxisBase), new PropertyMetadata(AutoRange.Never));

        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        public bool DrawLabels
        {
            get => (bool)GetValue(DrawLabelsProperty);
            set => SetValue(DrawLabelsProperty, value);
        }

        public Style TickLabelStyle
        {
            get => (Style)GetValue(TickLabelStyleProperty);
            set => SetValue(TickLabelStyleProperty, value);
        }

        public IRange VisibleRange
        {
            get => (IRange)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }

        public IRange VisibleRangeLimit
        {
            get => (IRange)GetValue(VisibleRangeLimitProperty);
            set => SetValue(VisibleRangeLimitProperty, value);
        }

        /// <summary>
        /// Always: the surface fits a Y axis to its series data when they are set or change.
        /// </summary>
        public AutoRange AutoRange
        {
            get => (AutoRange)GetValue(AutoRangeProperty);
            set => SetValue(AutoRangeProperty, value);
        }

        /// <summary>
        /// The coordinate of a data value, which here is the value itself.
        /// </summary>
        public double GetCoordinate(IComparable value)
        {
            return Convert.ToDouble(value);
        }

        /// <summary>
        /// Shows the range between two coordinates. The range is set at once; nothing is animated.
        /// </summary>
        public void Zoom(IComparable from, IComparable to, TimeSpan duration)
        {
            VisibleRange = new DoubleRange(Convert.ToDouble(from), Convert.ToDouble(to));
        }
    }

    /// <summary>
    /// An axis of numbers.
    /// </summary>
    public class NumericAxis : AxisBase
    {
    }

    /// <summary>
    /// What an axis tooltip shows: the data value under the cursor.
    /// </summary>
    public class AxisInfo
    {
        public IComparable DataValue { get; set; }
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    /// <summary>
    /// A tick label of an axis.
    /// </summary>
    public class DefaultTickLabel : ContentControl
    {
    }
}
