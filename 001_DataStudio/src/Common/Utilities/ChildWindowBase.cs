using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Common.Utilities
{
    /// <summary>
    /// Base of the application's dialogs. While one is shown it is listed in the main window
    /// model's open child windows, which turns the main window's keyboard shortcuts off.
    /// </summary>
    public class ChildWindowBase : ChildWindow
    {
        public ChildWindowBase()
        {
            Loaded += (sender, e) =>
            {
                if (!MainWindowSupport.Model.OpenChildWindows.Contains(this))
                {
                    MainWindowSupport.Model.OpenChildWindows.Add(this);
                }
                ProjectExplorerSupport.CheckChildWindowState();
            };
            Unloaded += (sender, e) =>
            {
                MainWindowSupport.Model.OpenChildWindows.Remove(this);
                ProjectExplorerSupport.CheckChildWindowState();
            };
        }
    }
}
