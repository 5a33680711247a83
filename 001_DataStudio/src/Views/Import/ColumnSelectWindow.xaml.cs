/*
 * Column selection step of import setup. The constructor may pre-select all columns. The header
 * checkbox selects or clears every column at once. Map Columns needs a non-empty RenameColumns
 * list before it opens the rename window, passing along whether this is a new import. Closing
 * clears the shared error text.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using System.ComponentModel;
using System.Windows;

namespace DataStudio.Views.Import
{
    /// <summary>
    /// Interaction logic for ColumnSelectWindow.xaml
    /// </summary>
    public partial class ColumnSelectWindow : ChildWindowBase
    {
        bool isNewWindow;
        public ColumnSelectWindow(bool isNewWindow)
        {
            this.isNewWindow = isNewWindow;

            // Columns are pre-selected only for a new import with no saved project column
            // settings. Otherwise the existing IsSelected values are kept.
            if (isNewWindow && Support.ImportSupport.ImportModel.ProjectImportColumnSettings.Count == 0)
            {
                foreach (DataStudio.Models.Import.FileColumn col in Support.ImportSupport.ImportModel.FileColumnsNoIndex)
                {
                    col.IsSelected = true;
                }
            }

            this.InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void ButtonMapColumns_Click(object sender, RoutedEventArgs e)
        {
            // The check reads RenameColumns, not the IsSelected flags. An empty list sets the
            // shared error text and leaves this window open.
            if (DataStudio.Support.ImportSupport.ImportModel.RenameColumns.Count == 0)
            {
                ImportSupport.ImportModel.SetupSchemaErrorText = "Must selected at least one column";
                return;
            }

            // isNewWindow is passed on so that the rename window can decide whether to continue to
            // the import window after Done.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ColumnRenameWindow(isNewWindow), ChildWindowManager.OverlayFillBehavior.FullWindow);
            this.Close();
        }

        /// <summary>
        /// Checking the header box sets every column in FileColumnsNoIndex, overriding any choices
        /// made one column at a time; unchecking clears them all the same way.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var col in DataStudio.Support.ImportSupport.ImportModel.FileColumnsNoIndex)
            {
                col.IsSelected = true;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var col in DataStudio.Support.ImportSupport.ImportModel.FileColumnsNoIndex)
            {
                col.IsSelected = false;
            }
        }

        private void ChildWindow_Closing(object sender, CancelEventArgs e)
        {
            // This runs on every close, whether from Cancel or after Map Columns. The error
            // message therefore does not stay in the shared model for the next time it is shown.
            ImportSupport.ImportModel.SetupSchemaErrorText = "";
        }
    }
}
