/*
 * Code-behind for a preferences child window that edits the project explorer's columns and its
 * group column. The column checkboxes add or remove columns through ProjectExplorerSupport and
 * save the header set after each change. The group label is held on the project properties model
 * while the window is open, and it is handed to the project explorer only when the window closes.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;

namespace DataStudio.Views.ProjectExplorer
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow : ChildWindowBase
    {
        #region Constructor

        public PreferencesWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        #region Event

        /// <summary>
        /// Shows each enabled header that is hidden, skipping disabled ones, then saves the headers
        /// once after the loop.
        /// </summary>
        private void CheckBox_AllColumns_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var columnHeader in ProjectExplorerSupport.Model.ProjectExplorerColumnHeaders.Where(c => c.IsHeaderEnabled && (c.IsHeaderVisible == false)))
            {
                ProjectExplorerSupport.AddColumn(columnHeader);
            }
            ProjectExplorerSupport.SaveColumnHeaders();
        }

        /// <summary>
        /// Mirror of the checked handler: hides each enabled visible header, then saves once.
        /// </summary>
        private void CheckBox_AllColumns_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var columnHeader in ProjectExplorerSupport.Model.ProjectExplorerColumnHeaders.Where(c => c.IsHeaderEnabled && (c.IsHeaderVisible)))
            {
                ProjectExplorerSupport.RemoveColumn(columnHeader);
            }
            ProjectExplorerSupport.SaveColumnHeaders();
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clearing the selection here does not regroup the explorer yet; the Closing handler
        /// applies it.
        /// </summary>
        private void ButtonClearGroupColumn_Click(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.Model.ProjectPropertiesModel.SelectedGrouplabel = null;
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The window closes first, so the group column is applied before the properties window
            // opens on its Metadata tab.
            Close();
            await MainWindowSupport.Model.ProjectPropertiesModel.OpenProjectPropertiesWindow(Models.ProjectProperties.ProjectPropertiesViewModel.Tab.Metadata, null);
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close, whether from Done or the hyperlink, so this is the single point
            // where the group choice takes effect.
            ProjectExplorerSupport.SetGroupColumnInfo(MainWindowSupport.Model.ProjectPropertiesModel.SelectedGrouplabel);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change expands every capture file entry.
            foreach (var item in ProjectExplorerSupport.Model.CaptureFileInfos)
            {
                item.IsExpanded = true;
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Senders that are not a CheckBox bound to a ColumnHeader are ignored.
            var columnHeader = (sender as CheckBox)?.DataContext as ColumnHeader;
            if (columnHeader == null)
                return;

            // The header's current IsHeaderVisible value decides the action: true adds the column,
            // and false removes it.
            if (columnHeader.IsHeaderVisible)
            {
                ProjectExplorerSupport.AddColumn(columnHeader);
            }
            else
            {
                ProjectExplorerSupport.RemoveColumn(columnHeader);
            }
            ProjectExplorerSupport.SaveColumnHeaders();
        }

        #endregion

        #endregion
    }
}
