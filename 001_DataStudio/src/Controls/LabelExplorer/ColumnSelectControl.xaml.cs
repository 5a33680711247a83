using DataStudio.Common.Utilities;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DataStudio.Controls.LabelExplorer
{
    public partial class ColumnSelectControl : UserControl
    {
        /// <summary>
        /// Lists the available columns sorted by text, with a header tick box that selects or
        /// clears every column at once.
        /// </summary>
        public ColumnSelectControl()
        {
            InitializeComponent();

            // Only add the default sort when none is set, so building the control again does not
            // stack duplicate sort keys.
            var sorting = ListViewColumnSelect.Items.SortDescriptions.ToList();
            if (sorting.Count == 0)
            {
                ListViewColumnSelect.Items.SortDescriptions.Add(new SortDescription("Text", ListSortDirection.Ascending));
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Called from either full CSV columns page or new "Create Label" (EditModelParametersModel) page

            var parametersModel = (sender as CheckBox).DataContext as EditModelParametersModel;
            // Without that model as the data context, the shared column model is used instead.
            if (parametersModel != null)
            {
                // Clear input stream ordering if any columns are selected
                parametersModel.OrderedInputStreams.Clear();
                // Ticking each column raises its own change, so the item tick boxes follow through
                // their IsSelected binding.
                foreach (var column in parametersModel.AvailableColumns)
                {
                    column.IsSelected = true;
                }
            }
            else
            {
                foreach (var column in ColumnSelectSupport.Model.AvailableColumns)
                {
                    column.IsSelected = true;
                }
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Called from either full CSV columns page or new "Create Label" (EditModelParametersModel) page

            var parametersModel = (sender as CheckBox).DataContext as EditModelParametersModel;
            if (parametersModel != null)
            {
                // Clear input stream ordering if any columns are unselected
                parametersModel.OrderedInputStreams.Clear();
                foreach (var column in parametersModel.AvailableColumns)
                {
                    column.IsSelected = false;
                }
            }
            else
            {
                // Clearing applies to every available column, not only the ones visible in the
                // list.
                foreach (var column in ColumnSelectSupport.Model.AvailableColumns)
                {
                    column.IsSelected = false;
                }
            }
        }
    }
}
