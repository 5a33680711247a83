// Stand-in for the Xceed Extended WPF Toolkit, which no registry serves: the brush a colour is
// shown with.
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit.Core.Utilities
{
    internal static class ColorUtilities
    {
        /// <summary>
        /// A brush of the colour; transparent for no colour.
        /// </summary>
        internal static Brush ToBrush(Color? color)
        {
            return color.HasValue ? new SolidColorBrush(color.Value) : Brushes.Transparent;
        }
    }
}
