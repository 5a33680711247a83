/*
 * Last step of import column setup. The constructor turns spaces and hyphens in each rename value
 * into underscores, and Done applies the column settings. When this is a new import, Done then
 * opens the import window.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using System.Windows;


namespace DataStudio.Views.Import
{
    /// <summary>
    /// Interaction logic for ColumnRenameWindow.xaml
    /// </summary>
    public partial class ColumnRenameWindow : ChildWindowBase
    {
        bool isNewWindow;
        public ColumnRenameWindow(bool isNewWindow)
        {
            this.isNewWindow = isNewWindow;

            // This runs before InitializeComponent so that bound controls start with the changed
            // names. For example, "Order Date-2" becomes "Order_Date_2".
            foreach (DataStudio.Models.Import.FileColumn col in ImportSupport.ImportModel.FileColumnsNoIndex)
            {
                col.RenameColumn = col.RenameColumn.Replace(" ", "_");
                col.RenameColumn = col.RenameColumn.Replace("-", "_");
            }

            this.InitializeComponent();

        }


        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            bool updatedOk = ImportSupport.SetupImportColumnSettings();

            // If the settings fail to apply, the window stays open and the import window is not
            // shown.
            if (!updatedOk) { return; }

            if (isNewWindow)
            {
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ImportWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }

            this.Close();
        }
    }
}
