/*
 * Lets the user choose which input stream columns are selected in the shared EditParametersSupport
 * model, taking a copy of the ordered input streams on open so Cancel can restore that selection.
 * Done requires at least one checked column and closes only after the parameters save
 * successfully.
 */
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using System.Linq;
using System.Windows;

namespace DataStudio.Views.LabelExplorer
{
    public partial class ColumnSelectInputStreamsWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        private System.Collections.Generic.List<string> originalInputStreams;

        public ColumnSelectInputStreamsWindow()
        {
            // ToList takes a separate list of the stream names as they are when the window opens.
            this.originalInputStreams = EditParametersSupport.Model.OrderedInputStreams.ToList();

            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Uncheck everything, then re-select the original columns.

            foreach (InputStream c in EditParametersSupport.Model.AvailableColumns)
            {
                c.IsSelected = false;
            }

            foreach (string column in originalInputStreams)
            {
                // Each remembered name is matched to the available column whose Text equals it.
                InputStream c = EditParametersSupport.Model.AvailableColumns.FirstOrDefault(a => a.Text == column);
                c.IsSelected = true;
            }

            this.Close();
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            // At least one column must be selected.
            var selectedColumns = EditParametersSupport.Model.AvailableColumns.Where(c => c.IsSelected).Select(s => s.Text).ToList();
            if (selectedColumns.Count() == 0)
            {
                LogManager.ErrorToast("No columns selected");
                return;
            }

            // A failed save leaves the window open with the current checks intact.
            var isSaved = EditParametersSupport.SaveParameters();
            if (!isSaved)
            {
                return;
            }

            this.Close();
        }

    }
}
