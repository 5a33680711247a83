// Stand-in for MahApps.Metro.SimpleChildWindow, which no registry serves: a child window is a box
// with a title, shown over its owner window's content until it closes.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.SimpleChildWindow.Utils;

namespace MahApps.Metro.SimpleChildWindow
{
    /// <summary>
    /// A titled box shown over a window by <see cref="ChildWindowManager.ShowChildWindowAsync"/>.
    /// </summary>
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(ChildWindow));

        public static readonly RoutedEvent ClosingFinishedEvent =
            EventManager.RegisterRoutedEvent(nameof(ClosingFinished), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChildWindow));

        static ChildWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(typeof(ChildWindow)));
            TemplateProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(ChildWindowChrome.Create()));
            BackgroundProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(SystemColors.WindowBrush));
        }

        public ChildWindow()
        {
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            FocusVisualStyle = null;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Raised by <see cref="Close"/>; setting Cancel keeps the window open.
        /// </summary>
        public event EventHandler<CancelEventArgs> Closing;

        /// <summary>
        /// Raised once the shown window has closed, before its show task completes.
        /// </summary>
        public event RoutedEventHandler ClosingFinished
        {
            add { AddHandler(ClosingFinishedEvent, value); }
            remove { RemoveHandler(ClosingFinishedEvent, value); }
        }

        /// <summary>
        /// Takes the window off its owner while it is shown.
        /// </summary>
        internal Action Hide { get; set; }

        /// <summary>
        /// Completed with the window's result when the shown window closes.
        /// </summary>
        internal TaskCompletionSource<object> Result { get; set; }

        /// <summary>
        /// Closes the window unless a Closing handler cancels, and hands the result to the task
        /// that showed it.
        /// </summary>
        /// <returns>false when a Closing handler cancelled</returns>
        public bool Close(object childWindowResult = null)
        {
            var e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel)
                return false;

            var hide = Hide;
            var result = Result;
            Hide = null;
            Result = null;
            if (hide != null)
            {
                hide();
                RaiseEvent(new RoutedEventArgs(ClosingFinishedEvent, this));
            }
            result?.TrySetResult(childWindowResult);
            return true;
        }
    }
}
