// Stand-in for MahApps.Metro, which no registry serves: a MetroWindow is a plain Window that lays
// its flyouts over its content.
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A Window with a layer of flyouts over its content.
    /// </summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty FlyoutsProperty =
            DependencyProperty.Register(nameof(Flyouts), typeof(FlyoutsControl), typeof(MetroWindow));

        public MetroWindow()
        {
            // The flyouts go over the content once the window's visual tree exists.
            Loaded += (s, e) =>
            {
                if (Flyouts != null && VisualTreeHelper.GetParent(Flyouts) == null)
                    _ = OverlayHost.ShowAsync(this, Flyouts, false);
            };
        }

        /// <summary>
        /// The flyouts shown over the window's content.
        /// </summary>
        public FlyoutsControl Flyouts
        {
            get { return (FlyoutsControl)GetValue(FlyoutsProperty); }
            set { SetValue(FlyoutsProperty, value); }
        }
    }
}
