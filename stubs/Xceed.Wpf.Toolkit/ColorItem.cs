// Stand-in for the Xceed Extended WPF Toolkit, which no registry serves: a named colour offered by
// a ColorPicker.
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A colour with the name shown for it.
    /// </summary>
    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; set; }

        public string Name { get; set; }
    }
}
