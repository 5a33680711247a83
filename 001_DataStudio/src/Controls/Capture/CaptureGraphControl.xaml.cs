/*
 * Code-behind for a capture graph user control that only loads its XAML layout and holds no state.
 */
using System.Windows.Controls;
using DataStudio.Support;

namespace DataStudio.Controls.Capture
{
    /// <summary>
    /// Interaction logic for CaptureGraphControl.xaml
    /// </summary>
    public partial class CaptureGraphControl : UserControl
    {
        public CaptureGraphControl()
        {
            InitializeComponent();
        }
    }
}
