// Stand-in for ToastNotifications, which no registry serves: one shown toast.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ToastNotifications.Core
{
    /// <summary>
    /// A toast with its message, closed after its lifetime, by its close button or by
    /// <see cref="Close"/>.
    /// </summary>
    public class NotificationBase
    {
        private readonly DispatcherTimer timer;
        private readonly Action<NotificationBase> remove;

        internal NotificationBase(string message, Color color, MessageOptions options, TimeSpan lifetime, Action<NotificationBase> remove)
        {
            this.remove = remove;
            var panel = new DockPanel();
            if (options.ShowCloseButton)
            {
                var closeButton = new Button { Content = "\u00D7", Foreground = Brushes.White, Background = Brushes.Transparent, BorderThickness = new Thickness(0), VerticalAlignment = VerticalAlignment.Top };
                closeButton.Click += (s, e) => Close();
                DockPanel.SetDock(closeButton, Dock.Right);
                panel.Children.Add(closeButton);
            }
            panel.Children.Add(new TextBlock { Text = message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
            Element = new Border { Background = new SolidColorBrush(color), CornerRadius = new CornerRadius(3), Padding = new Thickness(10), Margin = new Thickness(0, 4, 0, 0), Width = 300, Child = panel };
            Element.MouseLeftButtonUp += (s, e) => options.NotificationClickAction?.Invoke(this);

            timer = new DispatcherTimer { Interval = lifetime };
            timer.Tick += (s, e) => Close();
            if (options.FreezeOnMouseEnter)
            {
                Element.MouseEnter += (s, e) => timer.Stop();
                Element.MouseLeave += (s, e) => timer.Start();
            }
            timer.Start();
        }

        internal Border Element { get; }

        /// <summary>
        /// Takes the toast away.
        /// </summary>
        public void Close()
        {
            timer.Stop();
            remove(this);
        }
    }
}
