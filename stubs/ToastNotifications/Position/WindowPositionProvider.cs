// Stand-in for ToastNotifications, which no registry serves: places the toasts in a corner of a
// window.
using System.Windows;
using System.Windows.Media;

namespace ToastNotifications.Position
{
    /// <summary>
    /// The corner of the window the toasts gather in.
    /// </summary>
    public enum Corner
    {
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft
    }

    /// <summary>
    /// Places the toasts in a corner of the parent window's client area, kept off its edges by the
    /// offsets; without a shown parent, in that corner of the screen's work area.
    /// </summary>
    public class WindowPositionProvider
    {
        private readonly Corner corner;
        private readonly double offsetX;
        private readonly double offsetY;

        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
            ParentWindow = parentWindow;
            this.corner = corner;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
        }

        internal Window ParentWindow { get; }

        /// <summary>
        /// The screen position, in device-independent units, of the top left of toasts of the
        /// given size.
        /// </summary>
        internal Point GetPosition(Size size)
        {
            var area = SystemParameters.WorkArea;
            var source = ParentWindow == null ? null : PresentationSource.FromVisual(ParentWindow);
            if (source != null && VisualTreeHelper.GetChildrenCount(ParentWindow) > 0)
            {
                var client = (UIElement)VisualTreeHelper.GetChild(ParentWindow, 0);
                var topLeft = source.CompositionTarget.TransformFromDevice.Transform(client.PointToScreen(new Point()));
                area = new Rect(topLeft, client.RenderSize);
            }
            var left = corner == Corner.TopLeft || corner == Corner.BottomLeft;
            var top = corner == Corner.TopLeft || corner == Corner.TopRight;
            return new Point(left ? area.Left + offsetX : area.Right - size.Width - offsetX,
                top ? area.Top + offsetY : area.Bottom - size.Height - offsetY);
        }
    }
}
