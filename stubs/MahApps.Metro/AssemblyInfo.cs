// Stand-in for MahApps.Metro, which no registry serves: the XAML namespace of its controls, and the
// overlay that the SimpleChildWindow stand-in shares.
using System.Runtime.CompilerServices;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: InternalsVisibleTo("MahApps.Metro.SimpleChildWindow")]
