using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DataStudio.Common.Utilities
{
    public static class DataGridHelper
    {
        /// <summary>
        /// Adds to found every element of type T under parent in the visual tree whose name, or
        /// whose type's name, is childName. The search does not go inside an element it adds.
        /// </summary>
        public static void FindChildGroup<T>(DependencyObject parent, string childName, ref List<T> found) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match && ((child as FrameworkElement)?.Name == childName || child.GetType().Name == childName))
                {
                    found.Add(match);
                }
                else
                {
                    FindChildGroup(child, childName, ref found);
                }
            }
        }
    }
}
