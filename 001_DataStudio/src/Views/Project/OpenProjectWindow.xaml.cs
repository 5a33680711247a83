/*
 * Lists projects and runs project actions against the shared ProjectSelectSupport.Model. Each
 * selection change copies the ListView's selected rows into Model.SelectedProjects. Open, rename
 * and upload use the first entry of that list; delete and copy-UUID use the whole list. Column
 * headers sort through ObjectHelper, which keeps the last sorted header and adorner in fields, and
 * the name box filters the list's default collection view. Closing the window clears the shared
 * selection. Several actions show another child window on the main window and close this one once
 * it returns.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using DataStudio.Views.Common;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace DataStudio.Views.Project
{
    /// <summary>
    /// Interaction logic for OpenProjectWindow.xaml
    /// </summary>
    public partial class OpenProjectWindow : ChildWindowBase
    {
        //range the column within the header is allowed to be reduced or stretched to
        private const int MAX_WIDTH = 800;
        private const int MIN_WIDTH = 35;
        /// <summary>
        /// These hold the header and adorner from the previous sort click.
        /// ListViewSortColumnHandler gets them by ref and can replace them, so they live as fields
        /// that survive between clicks.
        /// </summary>
        private GridViewColumnHeader lastSortColumn;
        private SortAdorner lastSortAdorner;

        public OpenProjectWindow(bool isOpenProject)
        {
            // Set before InitializeComponent so bindings on the model see the mode from the start;
            // it also decides whether a double-click opens a project.
            ProjectSelectSupport.Model.IsOpenProject = isOpenProject;
            InitializeComponent();
            // Registered with handledEventsToo set to true so column-resize drags reach the width
            // handler even after the header thumb marks DragDelta as handled.
            ListViewProjects.AddHandler(
                Thumb.DragDeltaEvent,
                new DragDeltaEventHandler(HeaderListView_DragDelta),
                true
            );

            // Adds the default sort, newest last access first, only when no sort descriptions
            // exist yet. The list copy is used only to count them.
            List<System.ComponentModel.SortDescription> sortDescriptions = ListViewProjects.Items.SortDescriptions.ToList();
            if (sortDescriptions.Count == 0)
            {
                ListViewProjects.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription(
                        nameof(ProjectSummary.LastAccessDateLocal),
                        ListSortDirection.Descending
                    )
                );
            }
        }

        //Handle header column width
        private void HeaderListView_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // OriginalSource is cast with as, so a source that is not a Thumb reaches the helper
            // as null.
            ObjectHelper.ListViewWidthHandler(e.OriginalSource as Thumb, MAX_WIDTH, MIN_WIDTH);
        }

        private void GridViewColumnHeader_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ObjectHelper.ListViewSortColumnHandler(
                ListViewProjects,
                sender as GridViewColumnHeader,
                ref lastSortColumn,
                ref lastSortAdorner
            );
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async Task OpenProject()
        {
            // Needs at least one selected project, because First throws on an empty list. If the
            // load reports failure, the window stays open.
            ProjectSelectSupport.Model.SelectedProjectSummary = ProjectSelectSupport.Model.SelectedProjects.First();
            if (!await ProjectSelectSupport.OpenProjectFromFile())
            {
                return;
            }
            // Close the window once the project data is finally open
            Close();
        }

        private async void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            await OpenProject();
        }

        private void MenuItem_ChangeDefaultProjectDirectory_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new CommonOpenFileDialog { IsFolderPicker = true, InitialDirectory = ProjectSelectSupport.Model.Directory })
            {
                var result = dialog.ShowDialog();
                if (result == CommonFileDialogResult.Ok)
                {
                    ProjectSelectSupport.Model.Directory = dialog.FileName;
                    // Shows a wait cursor during the refresh; setting Cursor to null returns to
                    // the inherited cursor.
                    Cursor = Cursors.Wait;
                    ProjectSelectSupport.RefreshProjectsNoController();
                    Cursor = null;
                }
            }
        }

        /// <summary>
        /// Closes this window after the file-selection window returns, whatever the user chose
        /// there.
        /// </summary>
        private async void MenuItem_SearchForDsProjectFile_Click(object sender, RoutedEventArgs e)
        {
            // Open window on the main screen to allow the user to select a DataStudio project file anywhere on their PC.
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectProjectFileWindow(false));

            // Close this window.
            Close();
        }

        private void MenuItem_Refresh_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            ProjectSelectSupport.RefreshProjectsNoController();
            Cursor = null;
        }

        private void ListViewProjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Builds a new list on each change, then RefreshSelection lets state derived from the
            // selection update.
            ProjectSelectSupport.Model.SelectedProjects = ListViewProjects.SelectedItems.Cast<ProjectSummary>().ToList();
            ProjectSelectSupport.Model.RefreshSelection();
        }

        private async void MenuItem_Rename_Click(object sender, RoutedEventArgs e)
        {
            // When offline, the user must confirm; any answer other than Yes cancels the rename.
            if (!MainWindowSupport.Model.ConnectModel.Connected)
            {
                var message = "You are not currently signed in to the cloud. It is recommended to be signed in when renaming a project to prevent name conflicts.\n\n Are you sure you want to continue?";
                var result = MessageBox.Show(message, "Rename", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }
            }
            var projectViewModel = ProjectSelectSupport.Model.SelectedProjects.First();
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new RenameProjectWindow(projectViewModel));
        }

        private async void MenuItem_Upload_Click(object sender, RoutedEventArgs e)
        {
            if (!MainWindowSupport.Model.ConnectModel.Connected)
            {
                LogManager.InfoToast.Invoke("Sign in to upload a project");
                return;
            }

            // Each step from here returns early on failure and leaves the window open. The name to
            // validate is the local file name without its extension, trimmed. For example, "Alpha
            // .proj" is checked as "Alpha".
            if (!await LabelExplorerSupport.IsReloadProjectReady("upload a project"))
            {
                return;
            }

            var projectSummary = ProjectSelectSupport.Model.SelectedProjects.First();
            ProjectImportSupport.Model.ProjectSummary = projectSummary;

            var requestedProjectName = System.IO.Path.GetFileNameWithoutExtension(projectSummary.LocalProjectPath).Trim();
            var validationMessage = ProjectSelectSupport.RunProjectNameValidationRules(requestedProjectName, null);
            if (!string.IsNullOrEmpty(validationMessage))
            {
                LogManager.ErrorToast.Invoke(validationMessage);
                return;
            }

            if (!await ProjectExplorerSupport.UploadProjectToCloud(projectSummary.LocalProjectPath))
            {
                return;
            }
            // After a successful upload, the summary is reloaded from the connection's selected
            // project before opening it.
            projectSummary.LoadBasic(MainWindowSupport.Model.ConnectModel.SelectedProject);
            // Need to open the project in order for it count as synced
            if (!await ProjectSelectSupport.OpenProject(projectSummary, true, false))
            {
                return;
            }
            // Close the window once the data is perfectly synced
            Close();
        }

        private async void MenuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Deletion gets the full selection, unlike rename and upload, which take only the
            // first entry.
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new DeleteProjectWindow(ProjectSelectSupport.Model.SelectedProjects));
        }

        private void MenuItem_CopyUuid_Click(object sender, RoutedEventArgs e)
        {
            ProjectSelectSupport.CopyUuids();
        }

        private void MenuItem_OpenInExplorer_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext is the project row; any other context does nothing. If
            // the project has no local path, the default project folder opens instead.
            ProjectSummary projectSummary = (sender as MenuItem).DataContext as ProjectSummary;
            if (projectSummary == null) { return; }

            if (String.IsNullOrEmpty(projectSummary.ProjectSummaryDto.LocalProjectPath))
            {
                FileOperations.OpenInExplorer(ProjectSelectSupport.Model.Directory);
            }
            else
            {
                FileOperations.OpenInExplorer(projectSummary.ProjectSummaryDto.LocalProjectPath);
            }
        }

        private void ButtonOverflow_Click(object sender, RoutedEventArgs e)
        {
            // Opens the overflow button's context menu at the mouse position.
            ContextMenuHelper.OpenContextMenu(sender, PlacementMode.MousePoint);
        }

        private void ProjectNameFilterTextbox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The model must get the text first, because the filter check below reads
            // ProjectNameFilter from the model.
            this.ProjectNameFilterTextbox
                .GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)
                .UpdateSource();

            if (this.ListViewProjects?.ItemsSource == null)
            {
                return;
            }

            // The default view is the one the ListView shows, so setting its Filter changes the
            // visible rows. A null filter shows every row when the text is empty.
            var sourceView = (System.Windows.Data.CollectionView)CollectionViewSource.GetDefaultView(this.ListViewProjects.ItemsSource);

            if (sourceView != null)
            {
                if (string.IsNullOrEmpty(ProjectSelectSupport.Model.ProjectNameFilter))
                {
                    sourceView.Filter = null;
                }
                else
                {
                    sourceView.Filter = ProjectNameFilter;
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring match: the filter "alp" keeps "Alpha Set" because both
        /// strings are lowercased first. It expects every item to be a ProjectSummary with a
        /// non-null Name.
        /// </summary>
        public bool ProjectNameFilter(object projectSummaryObject)
        {
            var projectSummary = projectSummaryObject as ProjectSummary;
            return projectSummary.Name.ToLower()
                .Contains(ProjectSelectSupport.Model.ProjectNameFilter.ToLower());
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Clears the shared selection so a later window using the same model does not start
            // with stale picks.
            ProjectSelectSupport.Model.SelectedProjectSummary = null;
            ProjectSelectSupport.Model.SelectedProjects = new List<ProjectSummary>();
            ProjectSelectSupport.Model.RefreshSelection();
        }

        private async void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click opens a project only when the window was created in open mode.
            if (ProjectSelectSupport.Model.IsOpenProject)
            {
                await OpenProject();
            }
        }

        private async void MenuItem_Open_Click(object sender, RoutedEventArgs e)
        {
            await OpenProject();
        }

        private async void Hyperlink_Login_Click(object sender, RoutedEventArgs e)
        {
            // Closes this window once the sign-in window returns.
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SignInWindow(null));
            Close();
        }

        private async void Hyperlink_CreateProject_Click(object sender, RoutedEventArgs e)
        {
            // Closes this window once project creation returns; the new project window opens the
            // project itself.
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(
                new NewProjectWindow()
            );
            Close();
        }
    }
}
