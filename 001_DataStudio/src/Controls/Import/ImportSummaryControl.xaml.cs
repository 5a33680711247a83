/*
 * Code-behind for an import summary view. Beyond standard initialization, its only behavior is a
 * button handler that asks the shared LogManager model to open the event log window.
 */
using DataStudio.Support;
using System.Windows;
using System.Windows.Controls;

namespace DataStudio.Controls.Import
{
    /// <summary>
    /// Interaction logic for ImportSummaryControl.xaml
    /// </summary>
    public partial class ImportSummaryControl : UserControl
    {
        public ImportSummaryControl()
        {
            InitializeComponent();
        }

        private void ButtonViewFiles_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Model.OpenEventLogWindow();
        }
    }
}
