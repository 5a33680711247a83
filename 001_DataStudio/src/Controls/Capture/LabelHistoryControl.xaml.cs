/*
 * Code-behind for a label history user control that only loads its XAML layout and adds no logic
 * or state.
 */
using System.Windows.Controls;
using DataStudio.Support;
using static DataStudio.Support.CaptureDataSupport;

namespace DataStudio.Controls.Capture
{
    /// <summary>
    /// Interaction logic for LabelHistoryControl.xaml
    /// </summary>
    public partial class LabelHistoryControl : UserControl
    {
        public LabelHistoryControl()
        {
            InitializeComponent();
        }
    }
}
