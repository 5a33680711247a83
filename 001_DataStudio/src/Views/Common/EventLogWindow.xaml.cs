/*
 * A plain window that only builds its XAML content; no data context or handlers are set in code.
 */
using MahApps.Metro.Controls;
using System.Windows.Controls;
using DataStudio.Support;

namespace DataStudio.Views.Common
{
    /// <summary>
    /// Interaction logic for EventLogWindow.xaml
    /// </summary>
    public partial class EventLogWindow : MetroWindow
    {
        public EventLogWindow()
        {
            InitializeComponent();
        }
    }
}
