// Stand-in for MahApps.Metro, which no registry serves: lays dialogs and flyouts over a window's
// content, as the library's window template does.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MahApps.Metro
{
    /// <summary>
    /// An adorner over a window's content that holds one element, so the element shares the
    /// window's data context and resources while it covers the content.
    /// </summary>
    internal sealed class OverlayHost : Adorner
    {
        private readonly FrameworkElement child;

        private OverlayHost(UIElement adornedElement, FrameworkElement child) : base(adornedElement)
        {
            this.child = child;
            AddVisualChild(child);
        }

        /// <summary>
        /// Shows the element over the window's content once the window is loaded. A modal overlay
        /// dims the content, takes the clicks, focuses the element's first control and keeps Tab
        /// inside; otherwise what the element leaves bare stays usable. The returned action takes
        /// the element away again, frees it to be shown anew, and gives the keyboard focus back to
        /// where it was.
        /// </summary>
        internal static async Task<Action> ShowAsync(Window window, FrameworkElement element, bool modal)
        {
            if (!window.IsLoaded)
            {
                var loaded = new TaskCompletionSource<bool>();
                RoutedEventHandler onLoaded = null;
                onLoaded = (s, e) => { window.Loaded -= onLoaded; loaded.TrySetResult(true); };
                window.Loaded += onLoaded;
                await loaded.Task;
            }

            var focused = Keyboard.FocusedElement;
            var content = (UIElement)window.Content;
            var layer = AdornerLayer.GetAdornerLayer(content);
            FrameworkElement child = element;
            var backdrop = new System.Windows.Controls.Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
            if (modal)
            {
                KeyboardNavigation.SetTabNavigation(backdrop, KeyboardNavigationMode.Cycle);
                backdrop.Children.Add(element);
                child = backdrop;
            }
            var host = new OverlayHost(content, child);
            layer.Add(host);
            if (modal)
                element.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => element.MoveFocus(new TraversalRequest(FocusNavigationDirection.First))));
            return () =>
            {
                if (VisualTreeHelper.GetParent(host) == null)
                    return;
                layer.Remove(host);
                backdrop.Children.Clear();
                if (modal)
                    focused?.Focus();
            };
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => child;

        protected override Size MeasureOverride(Size constraint)
        {
            child.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            child.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
