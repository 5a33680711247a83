// Stand-in for SciChart, which no registry serves: chart annotations that hold their position and style, drawing nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SciChart.Charting.Visuals.Annotations
{
    /// <summary>
    /// An annotation on a chart.
    /// </summary>
    public interface IAnnotation
    {
        object DataContext { get; }

        IComparable X2 { get; }
    }

    /// <summary>
    /// The annotations of a chart surface.
    /// </summary>
    public class AnnotationCollection : ObservableCollection<IAnnotation>
    {
    }

    /// <summary>
    /// The panel that holds a surface's annotations.
    /// </summary>
    public class AnnotationSurface : Canvas
    {
    }

    /// <summary>
    /// Holds an annotation's position in data values: X1 to X2 and Y1 to Y2.
    /// </summary>
    public abstract class AnnotationBase : ContentControl, IAnnotation
    {
        public static readonly DependencyProperty X1Property = DependencyProperty.Register(nameof(X1), typeof(IComparable), typeof(AnnotationBase));

        public static readonly DependencyProperty X2Property = DependencyProperty.Register(nameof(X2), typeof(IComparable), typeof(AnnotationBase));

        public static readonly DependencyProperty Y1Property = DependencyProperty.Register(nameof(Y1), typeof(IComparable), typeof(AnnotationBase));

        public static readonly DependencyProperty Y2Property = DependencyProperty.Register(nameof(Y2), typeof(IComparable), typeof(AnnotationBase));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(nameof(IsEditable), typeof(bool), typeof(AnnotationBase));

#pragma warning disable CS0067 // Raised while the user drags an annotation on a drawn chart, which this stand-in does not draw.
        public event EventHandler DragStarted;

        public event EventHandler DragEnded;
#pragma warning restore CS0067

        public IComparable X1
        {
            get => (IComparable)GetValue(X1Property);
            set => SetValue(X1Property, value);
        }

        public IComparable X2
        {
            get => (IComparable)GetValue(X2Property);
            set => SetValue(X2Property, value);
        }

        public IComparable Y1
        {
            get => (IComparable)GetValue(Y1Property);
            set => SetValue(Y1Property, value);
        }

        public IComparable Y2
        {
            get => (IComparable)GetValue(Y2Property);
            set => SetValue(Y2Property, value);
        }

        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }
    }

    /// <summary>
    /// A box from X1, Y1 to X2, Y2, whose resizing grips take ResizingGripsStyle.
    /// </summary>
    public class BoxAnnotation : AnnotationBase
    {
        public static readonly DependencyProperty ResizingGripsStyleProperty = DependencyProperty.Register(nameof(ResizingGripsStyle), typeof(Style), typeof(BoxAnnotation));

        public Style ResizingGripsStyle
        {
            get => (Style)GetValue(ResizingGripsStyleProperty);
            set => SetValue(ResizingGripsStyleProperty, value);
        }
    }

    /// <summary>
    /// A text placed at X1, Y1.
    /// </summary>
    public class TextAnnotation : AnnotationBase
    {
    }

    /// <summary>
    /// An annotation drawn as a line with a Stroke brush and thickness.
    /// </summary>
    public abstract class LineAnnotationBase : AnnotationBase
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(LineAnnotationBase));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(LineAnnotationBase));

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }
    }

    /// <summary>
    /// A vertical line at X1.
    /// </summary>
    public class VerticalLineAnnotation : LineAnnotationBase
    {
    }
}
