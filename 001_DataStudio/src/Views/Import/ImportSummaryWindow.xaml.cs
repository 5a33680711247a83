using System;
using System.Windows;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using static DataStudio.Support.ImportSupport;

namespace DataStudio.Views.Import
{
    /// <summary>
    /// Interaction logic for ImportSummaryWindow.xaml
    /// </summary>
    public partial class ImportSummaryWindow : ChildWindowBase
    {
        public ImportSummaryWindow() { InitializeComponent(); }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Empties the shared import model so a later import starts without this one's files.
            ImportModel.ClearModel();
            Close();
        }

        private async void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // Disabled during the await so a second click can't start another import; the finally
            // block re-enables it on every path.
            ButtonNext.IsEnabled = false;
            try
            {
                if (ImportModel.FilesToBeUpdated.Count == 0) {
                    LogManager.ErrorToast.Invoke("No files to import");
                    // Returning still runs the finally block but skips Close, leaving the window
                    // open.
                    return;
                }
                await ImportSupport.ImportFiles();
            }
            finally
            {
                ButtonNext.IsEnabled = true;
            }
            // Reached only when ImportFiles completes without throwing.
            Close();
        }
    }
}
