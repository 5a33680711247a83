/*
 * Offers to continue or cancel an import of the given files. On Next it loads the files as the Dai
 * file type through ImportSupport, then opens the next child window based on flags in the shared
 * ImportModel, and finally closes itself. Sensor-data imports go to column selection when the
 * column schema can be customized, and straight to the import window otherwise. All other imports
 * go to the summary window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.Import
{
    public partial class ImportFormatWindow : ChildWindowBase
    {
        private List<ImportFile> importFiles;

        public ImportFormatWindow(List<ImportFile> importFiles)
        {
            this.importFiles = importFiles;
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor shows while the file list loads on the UI thread. Setting Cursor to
            // null afterwards restores the inherited cursor.
            Cursor = Cursors.Wait;
            ImportSupport.LoadImportFileList(importFiles, Enumerations.FileType.Dai);
            Cursor = null;

            // These flags are read only after LoadImportFileList has run.
            if (ImportSupport.ImportModel.ImportSensorData)
            {
                if (ImportSupport.ImportModel.CanCustomizeColumnSchema)
                {
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ColumnSelectWindow(true), ChildWindowManager.OverlayFillBehavior.WindowContent);
                }
                else
                {
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ImportWindow(), ChildWindowManager.OverlayFillBehavior.WindowContent);
                }
            }
            else
            {
               await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ImportSummaryWindow(), ChildWindowManager.OverlayFillBehavior.WindowContent);
            }
            // Each ShowChildWindowAsync call is awaited, so this window stays open until the next
            // window finishes.
            this.Close();
        }
    }
}
