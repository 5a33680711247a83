// Stand-in for the Xceed Extended WPF Toolkit, which no registry serves: a button showing the
// selected colour that drops down the standard and recent colours to pick from.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Xceed.Wpf.Toolkit.Core.Utilities;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Picks a colour from <see cref="StandardColors"/> and <see cref="RecentColors"/>; a picked
    /// colour joins the recent colours.
    /// </summary>
    public class ColorPicker : Control
    {
        /// <summary>
        /// Here a new colour only repaints the swatch; the toolkit also raises a
        /// SelectedColorChanged routed event, which this stub does not define.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ColorPicker)d).ShowSelectedColor()));

        public static readonly DependencyProperty StandardColorsProperty =
            DependencyProperty.Register(nameof(StandardColors), typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));

        public static readonly DependencyProperty RecentColorsProperty =
            DependencyProperty.Register(nameof(RecentColors), typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));

        public static readonly RoutedEvent OpenedEvent =
            EventManager.RegisterRoutedEvent(nameof(Opened), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        public static readonly RoutedEvent ClosedEvent =
            EventManager.RegisterRoutedEvent(nameof(Closed), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        private readonly Grid root = new Grid();
        private readonly Rectangle swatch = new Rectangle { Height = 16, Stroke = Brushes.Gray };
        private readonly Popup popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };
        private readonly StackPanel lists = new StackPanel { Width = 230, Background = SystemColors.WindowBrush };

        public ColorPicker()
        {
            // Both lists start empty in this stub, whereas the toolkit's ColorPicker starts with
            // its standard colours already in StandardColors.
            StandardColors = new ObservableCollection<ColorItem>();
            RecentColors = new ObservableCollection<ColorItem>();
            var button = new Button { Content = swatch, HorizontalContentAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(3) };
            button.Click += (s, e) =>
            {
                // The drop-down here offers only the standard and recent swatches; the toolkit
                // also shows its available colours and can switch to an advanced colour canvas.
                Fill();
                popup.IsOpen = true;
            };
            popup.PlacementTarget = button;
            popup.Child = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = lists };
            popup.Opened += (s, e) => RaiseEvent(new RoutedEventArgs(OpenedEvent, this));
            popup.Closed += (s, e) => RaiseEvent(new RoutedEventArgs(ClosedEvent, this));
            root.Children.Add(button);
            root.Children.Add(popup);
            AddVisualChild(root);
            ShowSelectedColor();
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ObservableCollection<ColorItem> StandardColors
        {
            get { return (ObservableCollection<ColorItem>)GetValue(StandardColorsProperty); }
            set { SetValue(StandardColorsProperty, value); }
        }

        public ObservableCollection<ColorItem> RecentColors
        {
            get { return (ObservableCollection<ColorItem>)GetValue(RecentColorsProperty); }
            set { SetValue(RecentColorsProperty, value); }
        }

        /// <summary>
        /// Raised when the colour list drops down.
        /// </summary>
        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        /// <summary>
        /// Raised when the colour list closes.
        /// </summary>
        public event RoutedEventHandler Closed
        {
            add { AddHandler(ClosedEvent, value); }
            remove { RemoveHandler(ClosedEvent, value); }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => root;

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private void ShowSelectedColor()
        {
            swatch.Fill = ColorUtilities.ToBrush(SelectedColor);
        }

        /// <summary>
        /// Lays out the current standard and recent colours as swatches.
        /// </summary>
        private void Fill()
        {
            lists.Children.Clear();
            foreach (var colors in new[] { StandardColors, RecentColors })
            {
                var panel = new WrapPanel { Margin = new Thickness(4) };
                foreach (var item in colors ?? new ObservableCollection<ColorItem>())
                    panel.Children.Add(ColorSwatch.Create(item, Pick));
                lists.Children.Add(panel);
            }
        }

        private void Pick(ColorItem item)
        {
            popup.IsOpen = false;
            if (RecentColors != null && !RecentColors.Any(c => c.Color == item.Color))
                RecentColors.Add(new ColorItem(item.Color, item.Name));
            SelectedColor = item.Color;
        }
    }
}
