// Stand-in for the Xceed Extended WPF Toolkit, which no registry serves: the XAML namespace of its
// controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
