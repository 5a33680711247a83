// Stand-in for the Xceed Extended WPF Toolkit, which no registry serves: the swatch a ColorPicker
// offers for one colour.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit.Primitives
{
    internal static class ColorSwatch
    {
        /// <summary>
        /// A square button filled with the item's colour, named in its tool tip, that picks the
        /// item when clicked.
        /// </summary>
        internal static Button Create(ColorItem item, Action<ColorItem> pick)
        {
            var color = item.Color ?? Colors.Transparent;
            var button = new Button
            {
                Width = 20,
                Height = 20,
                Margin = new Thickness(2),
                Background = new SolidColorBrush(color),
                ToolTip = item.Name ?? color.ToString()
            };
            button.Click += (s, e) => pick(item);
            return button;
        }
    }
}
