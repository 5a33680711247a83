// Stand-in for MahApps.Metro.SimpleChildWindow, which no registry serves: the frame a child window
// is drawn in.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.SimpleChildWindow.Utils
{
    /// <summary>
    /// Builds the child window's template: a bordered box with the title above the content.
    /// </summary>
    internal static class ChildWindowChrome
    {
        internal static ControlTemplate Create()
        {
            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetValue(DockPanel.DockProperty, Dock.Top);
            title.SetValue(TextBlock.TextProperty, new TemplateBindingExtension(ChildWindow.TitleProperty));
            title.SetValue(TextBlock.FontSizeProperty, 16.0);
            title.SetValue(FrameworkElement.MarginProperty, new Thickness(10, 10, 10, 0));
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(title);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.AppendChild(panel);
            return new ControlTemplate(typeof(ChildWindow)) { VisualTree = border };
        }
    }
}
