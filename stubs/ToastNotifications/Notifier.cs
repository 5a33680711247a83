// Stand-in for ToastNotifications, which no registry serves: shows message toasts in a small
// window at a corner of the parent window.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications
{
    /// <summary>
    /// Where the toasts go, how long they stay, and the dispatcher they are shown on.
    /// </summary>
    public class NotifierConfiguration
    {
        public WindowPositionProvider PositionProvider { get; set; }

        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }

        public Dispatcher Dispatcher { get; set; } = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
    }

    /// <summary>
    /// Shows toasts, from any thread, stacked in a borderless window that its position provider
    /// places; the window hides while no toast is shown.
    /// </summary>
    public class Notifier : IDisposable
    {
        private readonly NotifierConfiguration configuration = new NotifierConfiguration();
        private readonly List<NotificationBase> shown = new List<NotificationBase>();
        private readonly StackPanel toasts = new StackPanel();
        private Window window;
        private bool disposed;

        public Notifier(Action<NotifierConfiguration> configureAction)
        {
            configureAction(configuration);
        }

        internal void Show(string message, Color color, MessageOptions options)
        {
            configuration.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (disposed)
                    return;
                var supervisor = configuration.LifetimeSupervisor;
                while (shown.Count > 0 && shown.Count >= supervisor.MaximumCount)
                    shown[0].Close();
                var toast = new NotificationBase(message, color, options ?? new MessageOptions(), supervisor.NotificationLifetime, Remove);
                shown.Add(toast);
                toasts.Children.Add(toast.Element);
                OpenWindow();
                Place(this, EventArgs.Empty);
            }));
        }

        public void Dispose()
        {
            configuration.Dispatcher.Invoke(() =>
            {
                disposed = true;
                var parent = configuration.PositionProvider.ParentWindow;
                if (parent != null)
                {
                    parent.LocationChanged -= Place;
                    parent.SizeChanged -= Place;
                }
                window?.Close();
            });
        }

        private void OpenWindow()
        {
            if (window == null)
            {
                window = new Window
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = Brushes.Transparent,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    Content = toasts
                };
                var parent = configuration.PositionProvider.ParentWindow;
                if (parent != null && parent.IsLoaded)
                    window.Owner = parent;
                else
                    window.Topmost = true;
                if (parent != null)
                {
                    parent.LocationChanged -= Place;
                    parent.SizeChanged -= Place;
                    parent.LocationChanged += Place;
                    parent.SizeChanged += Place;
                }
                window.SizeChanged += Place;
                // The window closes with its owner; the next toast opens a new one.
                window.Closed += (s, e) =>
                {
                    window.Content = null;
                    window = null;
                };
            }
            window.Show();
        }

        private void Remove(NotificationBase toast)
        {
            shown.Remove(toast);
            toasts.Children.Remove(toast.Element);
            if (shown.Count == 0)
                window?.Hide();
        }

        private void Place(object sender, EventArgs e)
        {
            if (window == null)
                return;
            var position = configuration.PositionProvider.GetPosition(new Size(window.ActualWidth, window.ActualHeight));
            window.Left = position.X;
            window.Top = position.Y;
        }
    }
}
