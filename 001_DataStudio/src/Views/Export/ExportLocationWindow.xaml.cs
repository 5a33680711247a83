/*
 * Lets the user choose an export folder and start an export, with all values kept on the shared
 * ExportSupport model. Browse writes the picked folder onto that model, and Export runs the
 * location and session checks before starting the export.
 */
using System.Windows;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace DataStudio.Views.Export
{
    /// <summary>
    /// Interaction logic for ExportLocationWindow.xaml
    /// </summary>
    public partial class ExportLocationWindow : ChildWindowBase
    {
        public ExportLocationWindow()
        {
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            if (ExportSupport.ValidateFileLocation() && ExportSupport.ValidateSession())
            {
                // The window closes before the export is awaited, so the export runs after this
                // dialog is gone.
                Close();
                await ExportSupport.ExportFiles();
            }
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The folder picker opens at the folder currently stored on the model.
            var dlg = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                InitialDirectory = ExportSupport.Model.ExportFolderLocation,
            };

            var result = dlg.ShowDialog();

            // If the user cancels the picker, the stored folder is left unchanged.
            if (result == CommonFileDialogResult.Ok)
                ExportSupport.Model.ExportFolderLocation = dlg.FileName;
        }
    }
}
