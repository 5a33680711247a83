/*
 * Opens the context menu of the WPF element passed as an event sender, placed relative to that
 * element (at the mouse pointer by default); any other sender is ignored.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace DataStudio.Common.Utilities
{
    public static class ContextMenuHelper
    {
        public static void OpenContextMenu(object sender, PlacementMode placementMode = PlacementMode.MousePoint)
        {
            if (sender is FrameworkElement fe)
            {
                fe.ContextMenu.PlacementTarget = fe;
                fe.ContextMenu.Placement = placementMode;
                fe.ContextMenu.IsOpen = true;
            }
        }
    }
}
