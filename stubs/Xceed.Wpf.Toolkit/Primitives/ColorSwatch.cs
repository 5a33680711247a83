// Stand-in for the Xceed Extended WPF Toolkit, which no registry serves: the swatch a ColorPicker
// offers for one colour.
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Core.Utilities;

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
            var button = new Button
            {
                Width = 20,
                Height = 20,
                Margin = new Thickness(2),
                Background = ColorUtilities.ToBrush(item.Color),
                ToolTip = item.Name ?? item.Color?.ToString()
            };
            button.Click += (s, e) => pick(item);
            return button;
        }
    }
}
