// Stand-in for MahApps.Metro.SimpleChildWindow, which no registry serves: shows a child window over
// a window's content and completes when it closes.
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.SimpleChildWindow
{
    public static class ChildWindowManager
    {
        /// <summary>
        /// How much of the window the overlay behind a child window covers.
        /// </summary>
        public enum OverlayFillBehavior
        {
            WindowContent,
            FullWindow
        }

        /// <summary>
        /// Shows the child window over the window, dimming and blocking the rest, and completes
        /// with the result passed to <see cref="ChildWindow.Close"/> once it has closed. The
        /// stand-in's windows keep the system title bar, so either fill behaviour covers the
        /// whole client area.
        /// </summary>
        public static async Task<object> ShowChildWindowAsync(this Window window, ChildWindow dialog,
            OverlayFillBehavior overlayFillBehavior = OverlayFillBehavior.WindowContent)
        {
            var result = new TaskCompletionSource<object>();
            dialog.Result = result;
            var hide = await OverlayHost.ShowAsync(window, dialog, true);
            // A window closed while its owner was still loading is taken away at once.
            if (result.Task.IsCompleted)
                hide();
            else
                dialog.Hide = hide;
            return await result.Task;
        }
    }
}
