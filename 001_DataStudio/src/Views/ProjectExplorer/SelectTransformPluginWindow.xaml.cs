/*
 * Lists built-in transform plugins for selection. A double-click on a row or the Select button
 * opens the import window for TransformPluginSupport.Model.SelectedBuiltInTransform and closes
 * this one. Column sorting and resizing are handed to ObjectHelper helpers.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.Models.ProjectExplorer;
using DataStudio.Support;

namespace DataStudio.Views.ProjectExplorer
{
    /// <summary>
    ///     Interaction logic for SelectTransformPluginWindow.xaml
    /// </summary>
    public partial class SelectTransformPluginWindow
    {
        /// <summary>
        /// Column width limits passed to ObjectHelper.ListViewWidthHandler whenever a column header
        /// edge is dragged.
        /// </summary>
        private const int MAX_WIDTH = 800;
        private const int MIN_WIDTH = 35;
        /// <summary>
        /// The last sorted header and its adorner are passed by ref so the sort helper can carry
        /// them from one header click to the next.
        /// </summary>
        private GridViewColumnHeader lastSortColumn;
        private SortAdorner lastSortAdorner;

        public SelectTransformPluginWindow()
        {
            InitializeComponent();
            // handledEventsToo is true, so the thumb drag still reaches this handler after the
            // column header has marked it handled.
            ListViewTransformPlugins.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HeaderListView_DragDelta), true); 
            var sorted = ListViewTransformPlugins.Items.SortDescriptions.ToList();
            // The default order, Developer then Name, is applied only if no sort descriptions are
            // already set on the items.
            if (sorted.Count == 0)
            {
                ListViewTransformPlugins.Items.SortDescriptions.Add(new SortDescription(nameof(BuiltInTransformModel.Developer), ListSortDirection.Ascending));
                ListViewTransformPlugins.Items.SortDescriptions.Add(new SortDescription(nameof(BuiltInTransformModel.Name), ListSortDirection.Ascending));
            }
        }

        #region event handler

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            ObjectHelper.ListViewSortColumnHandler(this.ListViewTransformPlugins, sender as GridViewColumnHeader, ref this.lastSortColumn, ref this.lastSortAdorner);
        }

        private void HeaderListView_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ObjectHelper.ListViewWidthHandler(e.OriginalSource as Thumb, MAX_WIDTH, MIN_WIDTH);
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ImportTransformSupport.OpenImportTransformWindow(TransformPluginSupport.Model.SelectedBuiltInTransform);
            this.Close();
        }

        private void ButtonSelect_Click(object sender, RoutedEventArgs e)
        {
            ImportTransformSupport.OpenImportTransformWindow(TransformPluginSupport.Model.SelectedBuiltInTransform);
            this.Close();
        }

        #endregion
    }
}
