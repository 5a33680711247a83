/*
 * Code-behind for the project explorer panel. It binds the capture-file list to a shared,
 * live-sorted collection view. It keeps the shared selection
 * (ProjectExplorerSupport.Model.SelectedCaptureFiles) and each capture's IsSelected flag in step
 * with the list. Its context-menu and button handlers read that selection, run guard checks
 * (subscription, CheckUserStatus, unsaved changes, each file's ServerState) and stop with a toast
 * on the first failure. Otherwise they hand the work to static support classes or open a child
 * window. Two fields carry state between handlers: isLoading mutes selection syncing while files
 * are deleted, and isCollapse holds the expand/collapse toggle.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.LabelExplorer;
using DataStudio.Models.Session;
using DataStudio.Support;
using DataStudio.Views.CaptureConfiguration;
using DataStudio.Views.Export;
using DataStudio.Views.LabelExplorer;
using DataStudio.Views.VideoManagement;
using MahApps.Metro.SimpleChildWindow;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ColumnHeader = DataStudio.Models.LabelExplorer.ColumnHeader;
using Label = DataStudio.BusinessAccess.Label;

namespace DataStudio.Views.ProjectExplorer
{
    using Capture = DataStudio.BusinessAccess.Capture;
    using Session = DataStudio.BusinessAccess.Session;

    public partial class UserControlFileTreeViewer
    {
        #region Private Members

        /// <summary>
        /// Pixel bounds for column widths; HeaderListViewCaptureFile_DragDelta passes both to
        /// ObjectHelper.ListViewWidthHandler on every header-thumb drag step.
        /// </summary>
        private const int MAX_WIDTH = 410;
        private const int MIN_WIDTH = 30;
        /// <summary>
        /// True only while DeleteCaptureMenuItem_Click awaits the deletion. While it is set,
        /// ListViewCaptureFile_SelectionChanged returns at once, so selection events raised as rows
        /// disappear cannot rewrite SelectedCaptureFiles in the middle of the delete.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Names the action the expand/collapse link performs next. It starts true, so the first
        /// click collapses every capture and relabels the link "+ Expand all"; each click then
        /// flips it.
        /// </summary>
        private bool isCollapse = true;

        #endregion Private Members

        #region Events

        public UserControlFileTreeViewer()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Points the shared CollectionViewSource at the model's CaptureFileInfos and binds the
        /// list to that view rather than to the raw collection. Sorting applied to the view, as
        /// SortByColumn does, therefore shows in the list, and live sorting re-sorts rows when
        /// their sort properties change.
        /// </summary>
        private void FileViewerControlLoaded(object sender, RoutedEventArgs e)
        {
            ProjectExplorerSupport.CollectionViewSource.Source = ProjectExplorerSupport.Model.CaptureFileInfos;
            ProjectExplorerSupport.CollectionViewSource.IsLiveSortingRequested = true;
            Binding binding = new Binding
            {
                Source = ProjectExplorerSupport.CollectionViewSource
            };
            BindingOperations.SetBinding(this.ListViewCaptureFiles, ItemsControl.ItemsSourceProperty, binding);

            // Passing true for handledEventsToo lets this control receive DragDelta from the
            // column-header thumbs even after the header has marked the event handled, so widths
            // can be kept within MIN_WIDTH..MAX_WIDTH during a resize.
            ListViewCaptureFiles.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(this.HeaderListViewCaptureFile_DragDelta), true);
        }

        /// <summary>
        /// Reloads the file list through ProjectExplorerSupport; this handler adds no checks of its
        /// own.
        /// </summary>
        private async void RefreshFileListButton_Click(object sender, RoutedEventArgs e)
        {
            await ProjectExplorerSupport.RefreshAllFilesInCaptureList();
        }

        /// <summary>
        /// Deletes the selected captures after a subscription check and a confirmation. Only Yes
        /// deletes; No, Cancel and closing the dialog all fall through to restore the cursor and
        /// leave the files untouched.
        /// </summary>
        private async void DeleteCaptureMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
            {
                LogManager.InfoToast("Must have an active subscription to delete files");
                return;
            }

            this.Cursor = Cursors.Wait;

            string msg = "Are you sure you want to delete the selected files? \n\nThe file and related segment data will be deleted permanently";
            MessageBoxResult messageBoxResult = MessageBox.Show(msg, "Delete capture", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);

            if (messageBoxResult == MessageBoxResult.Yes)
            {
                // Raised before the await so SelectionChanged events fired while rows are removed
                // are skipped. The selection is then set to a new empty list by hand, because the
                // muted handler never updated it.
                isLoading = true;
                await ProjectExplorerSupport.DeleteCaptures(ProjectExplorerSupport.Model.SelectedCaptureFiles);

                ProjectExplorerSupport.Model.RefreshUploadStatus();
                ProjectExplorerSupport.Model.SelectedCaptureFiles = new List<Capture>();
                isLoading = false;
            }

            this.Cursor = null;
        }

        /// <summary>
        /// Compares the selected files. Checks run in order: cloud-only files need a cloud
        /// connection, any Missing file stops everything, and cloud-only files are downloaded
        /// first, stopping if the download reports failure. The "two or more" rule sits in the else
        /// branch, so it is tested only when nothing had to be downloaded. For example, one
        /// cloud-only file with cloud connected is downloaded and then passed on.
        /// </summary>
        private async void MenuItemCompareFiles_Click(object sender, RoutedEventArgs e)
        {
            List<Capture> selectedFilesToDownload = ProjectExplorerSupport.Model.SelectedCaptureFiles.Where(files => files.ServerState == ServerState.CloudOnly).ToList();

            if (selectedFilesToDownload.Count > 0 && !MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                LogManager.InfoToast("One or more of the selected files have not been downloaded to your computer. Enable cloud sync to compare these files");
                return;
            }

            if (ProjectExplorerSupport.Model.SelectedCaptureFiles.Any(files => files.ServerState == ServerState.Missing))
            {
                LogManager.InfoToast("One or more of the selected files could not be found in your project directory. Locate the missing files to compare these files");
                return;
            }

            if (selectedFilesToDownload.Count > 0)
            {
                bool download = await ProjectExplorerSupport.Download(selectedFilesToDownload);
                if (!download)
                {
                    return;
                }
            }
            else if (ProjectExplorerSupport.Model.SelectedCaptureFiles.Count == 1)
            {
                LogManager.InfoToast("Select two or more files to compare");
                return;
            }

            // Unsaved edits in the open file must be resolved first; a false result means the user
            // cancelled, and nothing is compared.
            bool check = await LabelExplorerSupport.CheckForChanges();
            if (!check)
            {
                return;
            }

            await CompareFilesSupport.SetupModel(ProjectExplorerSupport.Model.SelectedCaptureFiles);
        }

        /// <summary>
        /// Builds an auto session from the selected labeled files. A cloud connection is required.
        /// GetLabeledFiles has already toasted when it returns an empty list, so that case exits
        /// silently. The flyout closes before generation, and the parameters window opens only when
        /// GenerateAutoSession returns a session.
        /// </summary>
        private async void MenuItemGenerateAutoSessionFiles_Click(object sender, RoutedEventArgs e)
        {
            bool isCheckOk = await LabelExplorerSupport.CheckForChanges();
            if (!isCheckOk)
            {
                return;
            }

            if (!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                LogManager.InfoToast("Enable cloud sync to generate an auto session");
                return;
            }

            List<Capture> labeledFiles = GetLabeledFiles(ProjectExplorerSupport.Model.SelectedCaptureFiles);
            if (labeledFiles.Count == 0)
            {
                return;
            }

            MainWindowSupport.ToggleFlyout(FlyoutIndexes.ProjectExplorer, false);
            Session session = LabelExplorerSupport.Model.SelectedPrimarySession;
            Session newSession = await SessionSupport.GenerateAutoSession(labeledFiles, session);
            if (newSession != null)
            {
                await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new DataStudio.Views.Session.SessionParametersWindow(newSession, true, false));
            }
        }

        /// <summary>
        /// Opens bulk metadata editing for the selection. The file list and the multi-file flag are
        /// stored on the shared LabelExplorerSupport model before the window is created, so they
        /// are in place when it opens.
        /// </summary>
        private async void MenuItemEditMetadata_Click(object sender, RoutedEventArgs e)
        {
            bool isAuthenticated = LabelExplorerSupport.CheckUserStatus("edit metadata", true);
            if (!isAuthenticated)
            {
                return;
            }

            bool isCheckOk = await LabelExplorerSupport.CheckForChanges();
            if (!isCheckOk)
            {
                return;
            }

            LabelExplorerSupport.Model.IsMultipleMetadataFileList = true;
            LabelExplorerSupport.Model.MultipleMetadataFileList = ProjectExplorerSupport.Model.SelectedCaptureFiles;
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new MetadataLabelSelectWindow());
        }

        /// <summary>
        /// Copies segments from the selected files. A primary session must exist even when the menu
        /// item carries its own session. The session bound to the menu item, when present, takes
        /// precedence over the primary one. CopySegmentsSupport is initialised with an empty
        /// label-value list and the chosen session before the session picker opens.
        /// </summary>
        private async void MenuItemCopySegments_Click(object sender, RoutedEventArgs e)
        {
            bool isCheckOk = await LabelExplorerSupport.CheckForChanges();
            if (!isCheckOk)
            {
                return;
            }

            if (LabelExplorerSupport.Model.SelectedPrimarySession == null)
            {
                LogManager.InfoToast("No session selected");
                return;
            }

            bool isAuthenticated = LabelExplorerSupport.CheckUserStatus("copy segments", true);
            if (!isAuthenticated)
            {
                return;
            }

            List<Capture> captures = ProjectExplorerSupport.Model.SelectedCaptureFiles;

            Session session = (sender as MenuItem)?.DataContext as Session;
            if (session == null)
            {
                session = LabelExplorerSupport.Model.SelectedPrimarySession;
            }

            CopySegmentsSupport.Initialize(new List<CaptureLabelValue>(), captures, session);

            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectSessionWindow(null, WindowOrigin.CopySegments, true, session));
        }

        /// <summary>
        /// Uploads the selected files that exist only locally; files in any other ServerState are
        /// silently left out. Unsaved changes must be resolved first.
        /// </summary>
        private async void UploadMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
            {
                LogManager.InfoToast("Must have an active subscription to upload files to the cloud");
                return;
            }

            bool check = await LabelExplorerSupport.CheckForChanges();
            if (!check)
            {
                return;
            }

            List<Capture> filesToUpload = ProjectExplorerSupport.Model.SelectedCaptureFiles.Where(s => s.ServerState == ServerState.LocalOnly).ToList();

            // A deferred query, evaluated once by Count() and again by the loop. If any local-only
            // file has dropped packets, the whole upload is refused and each offending name is
            // written to the event log.
            var droppedPackets = filesToUpload.Where(c => c.HasDroppedPackets);
            if (droppedPackets.Count() > 0)
            {
                foreach (Capture file in droppedPackets)
                {
                    LogManager.Info("File: '" + file.NameWithExtension + "'");
                }
                LogManager.InfoToast("One or more selected files has dropped packets and cannot be uploaded. See event log for file list");
                return;
            }

            await ProjectExplorerSupport.UploadCaptures(filesToUpload);
            // Runs after the upload finishes so the open file reflects the new server state of the
            // uploaded captures.
            ProjectExplorerSupport.RefreshCurrentFile(filesToUpload);
        }

        /// <summary>
        /// Pressing Enter in the filter box moves keyboard focus to the file list so arrow keys can
        /// move through the filtered rows.
        /// </summary>
        private void CaptureFilterTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ListViewCaptureFiles.Focus();
            }
        }

        /// <summary>
        /// The upload-status timer is stopped before the status window opens.
        /// </summary>
        private async void CheckFileStatusButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ProjectExplorerSupport.StopUploadStatusTimer();
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new CaptureStatusWindow());
        }

        /// <summary>
        /// Rename works on one file only: the first selected capture. An empty selection does
        /// nothing.
        /// </summary>
        private async void RenameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Capture capture = ProjectExplorerSupport.Model.SelectedCaptureFiles.FirstOrDefault();
            if (capture == null)
            {
                return;
            }

            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new RenameCaptureWindow(capture));
        }

        /// <summary>
        /// Uses the capture bound to the clicked menu item rather than the shared selection. When
        /// its local file does not exist on disk, for example a cloud-only or missing capture, the
        /// project's capture directory is opened instead.
        /// </summary>
        private void OpenInExplorerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Capture capture = (sender as MenuItem).DataContext as Capture;
            if (capture == null)
            {
                return;
            }

            if (File.Exists(capture.LocalFilePath))
            {
                FileOperations.OpenInExplorer(capture.LocalFilePath);
            }
            else
            {
                FileOperations.OpenInExplorer(ProjectExplorerSupport.Model.CaptureFileDirectory);
            }
        }

        /// <summary>
        /// Retries failed uploads. Failed files are first removed from the server, and only the
        /// files that call returns as ready are uploaded again. When none come back, no upload is
        /// started.
        /// </summary>
        private async void TryAgainMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            var failedFiles = ProjectExplorerSupport.Model.GetFailedUploadFiles();
            var readyForUpload = await ProjectExplorerSupport.DeleteTryAgainFilesFromServer(failedFiles);
            if (readyForUpload.Count > 0)
            {
                await ProjectExplorerSupport.UploadCaptures(readyForUpload);
            }

            this.Cursor = null;
        }

        /// <summary>
        /// Opens a capture in label mode. The graphing control is disabled and the wait cursor
        /// shown for the whole operation. Every exit, including the early returns inside try,
        /// passes through finally, which undoes both.
        /// </summary>
        private async void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MainWindowSupport.LabelModeWindow.GraphingControl.IsEnabled = false;
            this.Cursor = Cursors.Wait;

            try
            {
                Capture selectedItem = ((ListViewItem)sender).Content as Capture;
                if (selectedItem == null)
                {
                    return;
                }

                Capture current = LabelExplorerSupport.Model.CurrentFileInfo;
                // Files are matched by NameNoExtension; double-clicking the file that is already
                // open does nothing.
                if (current != null && selectedItem.NameNoExtension == current.NameNoExtension)
                {
                    return;
                }

                bool isCheckOk = await LabelExplorerSupport.CheckForChanges();
                if (!isCheckOk)
                {
                    return;
                }

                // Order matters here: pending changes are settled first, then the flyout closes
                // and the app switches to label mode, and only then is the file opened.
                // Credentials are checked after the file has loaded.
                MainWindowSupport.ToggleFlyout(FlyoutIndexes.ProjectExplorer, false);
                await MainWindowSupport.ChangeMode(ApplicationMode.Label);

                await ProjectExplorerSupport.OpenCaptureFile(selectedItem);

                bool haveCredentials = MainWindowSupport.Model.ConnectModel.CheckLogin();
                if (!haveCredentials)
                {
                    await MainWindowSupport.UpdateCredentials();
                }
            }
            catch (Exception ex)
            {
                // Failures are shown to the user and sent to the server log; nothing is rethrown,
                // because an async void handler has no caller to receive it.
                LogManager.ErrorToast("Could not open file. " + ex.Message);
                LogManager.ServerLog("OpenCapture", ex);
            }
            finally
            {
                MainWindowSupport.LabelModeWindow.GraphingControl.IsEnabled = true;

                this.Cursor = null;
            }
        }

        /// <summary>
        /// Copies the list's SelectedItems into the shared model so menu handlers can read the
        /// selection. Skipped entirely while isLoading is set during a delete.
        /// </summary>
        private void ListViewCaptureFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isLoading)
            {
                return;
            }

            List<Capture> selectedFiles = ListViewCaptureFiles.SelectedItems.Cast<Capture>().ToList();
            ProjectExplorerSupport.Model.SelectedCaptureFiles = selectedFiles;

            // Update the state tracked in the application model. This is rather
            // grody, but it's the best place to do the update (vs. onload, for example), 
            // given the virtualization behavior of the grid.
            var join = from modelCapture in ProjectExplorerSupport.Model.CaptureFileInfos
                       join selectedFile in selectedFiles
                       on modelCapture.LocalId equals selectedFile.LocalId into SelectedFilesDefaulted
                       from sf in SelectedFilesDefaulted.DefaultIfEmpty()
                       select new { ModelCapture = modelCapture, IsSelected = sf != null };

            // A left outer join on LocalId, so every capture in CaptureFileInfos gets a flag, not
            // only the selected ones. For example, with captures 1, 2 and 3 and selection {2}, the
            // flags become false, true, false.
            foreach (var item in join)
            {
                item.ModelCapture.IsSelected = item.IsSelected;
            }
        }

        /// <summary>
        /// Downloads the selected files that exist only in the cloud; files in any other state are
        /// left out.
        /// </summary>
        private async void DownloadMenuItem_Click(object sender, RoutedEventArgs e)
        {
            List<Capture> captures = ProjectExplorerSupport.Model.SelectedCaptureFiles.Where(files => files.ServerState == ServerState.CloudOnly).ToList();

            if (captures.Count == 0)
            {
                LogManager.InfoToast("No captures to download");
            }

            await ProjectExplorerSupport.Download(captures);
        }

        /// <summary>
        /// Sorts the file list by the clicked column. Clicks are ignored when the list is empty or
        /// the header has no column, such as the filler header past the last column. The sort key
        /// comes from the first source that applies: a ColumnHeader object (its property name and
        /// metadata label), then the DisplayMemberBinding path, then a key ObjectHelper reads from
        /// the cell template. If none applies, an empty key is passed.
        /// </summary>
        public void HeaderListViewCaptureFile_Click(object sender, RoutedEventArgs e)
        {
            if (ProjectExplorerSupport.Model.CaptureFileInfos.Count == 0)
            {
                return;
            }

            if (!(sender is GridViewColumnHeader column) || column.Column == null)
            {
                return;
            }

            Label metadataLabel = null;
            string sortBy = "";

            if (column.Column.Header is ColumnHeader columnHeader)
            {
                sortBy = columnHeader.PropertyName;
                metadataLabel = columnHeader.MetadataLabel;
            }
            else if (column.Column.DisplayMemberBinding != null)
            {
                sortBy = (column.Column.DisplayMemberBinding as Binding).Path.Path;
            }
            else if (column.Column.CellTemplate != null)
            {
                sortBy = ObjectHelper.ListViewGetSortBy(column);
            }

            ProjectExplorerSupport.SortByColumn(sortBy, column, metadataLabel);
        }

        /// <summary>
        /// Routed from header thumbs through the handler added on load; clamps the resized column
        /// to the MIN_WIDTH..MAX_WIDTH range.
        /// </summary>
        private void HeaderListViewCaptureFile_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ObjectHelper.ListViewWidthHandler(e.OriginalSource as Thumb, MAX_WIDTH, MIN_WIDTH);
        }

        /// <summary>
        /// Returns the selected files that can seed an auto session: not cloud-only and holding at
        /// least one primary-session segment. Labeled cloud-only files are logged as skipped first.
        /// For example, A (local, 5 segments), B (cloud-only, 3) and C (local, 0) log B and return
        /// [A]. The skip warning appears before the session check, so it can show even when the
        /// method then returns empty.
        /// </summary>
        private List<Capture> GetLabeledFiles(List<Capture> captureFileInfos)
        {
            List<Capture> serverOnlyFiles = captureFileInfos.Where(c => c.ServerState == ServerState.CloudOnly && c.NumberOfSegmentsPrimary > 0).ToList();
            if (serverOnlyFiles.Count() > 0)
            {
                LogManager.InfoToast("There are labeled files in your session that have not been uploaded to the cloud. Skipping offline files");

                foreach (Capture file in serverOnlyFiles)
                {
                    LogManager.Info("Skipping - " + file.NameWithExtension);
                }
            }

            Session selectedSession = LabelExplorerSupport.Model.SelectedPrimarySession;
            if (selectedSession == null)
            {
                LogManager.InfoToast("Primary session is not selected");
                return new List<Capture>();
            }

            // This counts NumberOfSegmentsPrimary for each file; when the result is empty, the
            // caller receives the empty list and the toast names the session.
            List<Capture> labeledFiles = captureFileInfos.Where(c => c.ServerState != ServerState.CloudOnly && c.NumberOfSegmentsPrimary > 0).ToList();
            if (labeledFiles.Count == 0)
            {
                LogManager.InfoToast($"No files have been labeled in the session '{selectedSession.Name}'");
            }

            return labeledFiles;
        }

        /// <summary>
        /// Opens the preferences window as a child of the main window.
        /// </summary>
        private async void ButtonPreferences_Click(object sender, RoutedEventArgs e)
        {
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new PreferencesWindow());
        }

        /// <summary>
        /// Toggles a column from the metadata column menu, whose Header holds the ColumnHeader. A
        /// visible column is removed and a hidden one added. The column layout is saved after
        /// either change.
        /// </summary>
        private void MenuItem_MetadataColumn_Click(object sender, RoutedEventArgs e)
        {
            var header = (sender as MenuItem).Header as ColumnHeader;
            if (header == null)
            {
                return;
            }

            if (header.IsHeaderVisible)
            {
                ProjectExplorerSupport.RemoveColumn(header);
            }
            else
            {
                ProjectExplorerSupport.AddColumn(header);
            }

            ProjectExplorerSupport.SaveColumnHeaders();
        }

        /// <summary>
        /// Sets IsExpanded on every capture, including rows scrolled out of view, then swaps the
        /// link text to the opposite action and flips isCollapse.
        /// </summary>
        private void HyperlinkCollapse_Click(object sender, RoutedEventArgs e)
        {
            if (isCollapse)
            {
                HyperlinkCollapse.Inlines.Clear();
                HyperlinkCollapse.Inlines.Add("+ Expand all");
                foreach (var item in ProjectExplorerSupport.Model.CaptureFileInfos)
                {
                    item.IsExpanded = false;
                }
            }
            else
            {
                HyperlinkCollapse.Inlines.Clear();
                HyperlinkCollapse.Inlines.Add("- Collapse all");
                foreach (var item in ProjectExplorerSupport.Model.CaptureFileInfos)
                {
                    item.IsExpanded = true;
                }
            }
            isCollapse = !isCollapse;
        }

        /// <summary>
        /// Copies the UUIDs through ProjectExplorerSupport.
        /// </summary>
        private void MenuItem_CopyUuid_Click(object sender, RoutedEventArgs e)
        {
            ProjectExplorerSupport.CopyUuids();
        }

        /// <summary>
        /// ToList hands the export window a separate list, so later selection changes do not change
        /// which files it exports.
        /// </summary>
        private async void MenuItemExport_Click(object sender, RoutedEventArgs e)
        {
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new ExportFormatWindow(ProjectExplorerSupport.Model.SelectedCaptureFiles.ToList()));
        }

        private async void MenuItem_VideoSearch_Click(object sender, RoutedEventArgs e)
        {
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new VideoSearchWindow());
        }

        /// <summary>
        /// Only selected files whose VideoStatus is Missing are loaded into the missing-videos
        /// window; other selected files are left out.
        /// </summary>
        private async void MenuItem_LocateMissingVideos_Click(object sender, RoutedEventArgs e)
        {
            List<Capture> selectedFiles = ProjectExplorerSupport.Model.SelectedCaptureFiles.Where(c => c.VideoStatus == VideoStatus.Missing).ToList();
            VideoManagementSupport.LoadMissingVideoLinks(selectedFiles);
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new MissingVideosWindow());
        }

        /// <summary>
        /// Loads the video links of all selected files into the removal window before it opens.
        /// </summary>
        private async void MenuItem_RemoveVideos_Click(object sender, RoutedEventArgs e)
        {
            VideoManagementSupport.LoadVideoLinksToRemove(ProjectExplorerSupport.Model.SelectedCaptureFiles);
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new RemoveVideosWindow());
        }

        /// <summary>
        /// Adds video links to the first selected capture only; an empty selection does nothing.
        /// </summary>
        private void MenuItem_AddVideo_Click(object sender, RoutedEventArgs e)
        {
            var file = ProjectExplorerSupport.Model.SelectedCaptureFiles.FirstOrDefault();
            if (file == null)
            {
                return;
            }

            VideoManagementSupport.AddVideoLinks(file);
        }

        /// <summary>
        /// Runs a model over the selected files. The checks stop at the first failure: user status,
        /// the CheckFilesOnline result, unsaved changes, cloud-only files, dropped packets, then
        /// missing files. Each list check logs the offending file names.
        /// </summary>
        private async void MenuItem_AddSegmentKnowledgePack_Click(object sender, RoutedEventArgs e)
        {
            bool isAuthenticated = LabelExplorerSupport.CheckUserStatus("add segments using a model", true);
            if (!isAuthenticated)
            {
                return;
            }

            List<Capture> captures = ProjectExplorerSupport.Model.SelectedCaptureFiles;

            bool isCheckOk = LabelExplorerSupport.CheckFilesOnline(captures);
            if (!isCheckOk)
            {
                return;
            }

            var current = LabelExplorerSupport.Model.CurrentFileInfo;
            // The unsaved-changes prompt appears only when the open file is among the selection,
            // compared by LocalId; edits in other files cannot be affected.
            if (current != null && captures.Select(f => f.LocalId).Contains(current.LocalId))
            {
                isCheckOk = await LabelExplorerSupport.CheckForChanges();
                if (!isCheckOk)
                {
                    return;
                }
            }

            // Despite the variable name, these are cloud-only files, which the model cannot read
            // until they are downloaded.
            List<Capture> filesNotUploaded = captures.Where(c => c.ServerState == ServerState.CloudOnly).ToList();
            if (filesNotUploaded.Count > 0)
            {
                foreach (Capture file in filesNotUploaded)
                {
                    LogManager.Info("File: '" + file.NameWithExtension + "'");
                }
                LogManager.InfoToast("One or more selected files have not been downloaded from the cloud. See event log for file list");
                return;
            }

            var droppedPackets = captures.Where(c => c.HasDroppedPackets);
            if (droppedPackets.Count() > 0)
            {
                foreach (Capture file in droppedPackets)
                {
                    LogManager.Info("File: '" + file.NameWithExtension + "'");
                }
                LogManager.InfoToast("One or more selected files has dropped packets and cannot be used with a model. See event log for file list");
                return;
            }

            var filesNotOnLocalDisk = captures.Where(c => c.ServerState == ServerState.Missing).ToList();
            if (filesNotOnLocalDisk.Count > 0)
            {
                foreach (Capture file in filesNotOnLocalDisk)
                {
                    LogManager.Info("File: '" + file.NameWithExtension + "'");
                }
                LogManager.InfoToast("One or more selected files are missing. See event log for file list");
                return;
            }

            // The helper already falls back to the primary session, so null here means the menu
            // item carried no session and no primary session is selected.
            Session session = GetSessionFromCustomSessionObjectMenu(sender);

            if (session == null)
            {
                // With no session available, the last run's settings are reused when both a model
                // and a session were remembered; otherwise the user starts by picking a session.
                RunModelModel lastRunModelModel = ProjectExplorerSupport.Model.LastRunModelModel;
                if (lastRunModelModel.SelectedKnowledgePack != null && lastRunModelModel.SelectedSession != null)
                {
                    await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new RunModelWindow(lastRunModelModel));
                }
                else
                {
                    await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectSessionWindow(null, WindowOrigin.ProjectExplorerKnowledgePack, true));
                }
            }
            else
            {
                // The chosen session is written into the shared LastRunModelModel, so it is
                // remembered for the next run. The model picker opens only when no model has been
                // remembered yet.
                RunModelModel lastRunModelModel = ProjectExplorerSupport.Model.LastRunModelModel;
                lastRunModelModel.SelectedSession = session;
                if (lastRunModelModel.SelectedKnowledgePack == null)
                {
                    await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectKnowledgePackWindow(null, WindowOrigin.ProjectExplorerKnowledgePack, null));
                }
                else
                {
                    await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new RunModelWindow(lastRunModelModel));
                }
            }
        }

        /// <summary>
        /// Returns the session of the CustomSessionObject bound to the clicked menu item. When the
        /// sender is not a MenuItem or has a different DataContext, it returns the primary session
        /// instead, which may be null.
        /// </summary>
        private Session GetSessionFromCustomSessionObjectMenu(object sender)
        {
            var contextMenu = (sender as MenuItem)?.DataContext as CustomSessionObject;

            if (contextMenu == null)
            {
                return LabelExplorerSupport.Model.SelectedPrimarySession;
            }

            return contextMenu.Session;
        }

        /// <summary>
        /// Shared guard for the clear actions. It returns false when the user check fails, or when
        /// the open file is among the selection and the user cancels the unsaved-changes prompt.
        /// Otherwise it returns true.
        /// </summary>
        private async Task<bool> CheckClearDependencies(string featureName)
        {
            bool isAuthenticated = LabelExplorerSupport.CheckUserStatus(featureName, true);
            if (!isAuthenticated)
            {
                return false;
            }

            var current = LabelExplorerSupport.Model.CurrentFileInfo;
            if (current != null && ProjectExplorerSupport.Model.SelectedCaptureFiles.Select(f => f.LocalId).Contains(current.LocalId))
            {
                bool isCheckOk = await LabelExplorerSupport.CheckForChanges();
                if (!isCheckOk)
                {
                    return false;
                }
            }

            return true;
        }

        private async void MenuItem_ClearMetadata_Click(object sender, RoutedEventArgs e)
        {
            bool isAuthenticated = await CheckClearDependencies("delete metadata");
            if (!isAuthenticated)
            {
                return;
            }

            // N0 formats the count with group separators and no decimals; 1234 becomes "1,234" in
            // an English culture.
            string selected = ProjectExplorerSupport.Model.SelectedCaptureFiles.Count.ToString("N0");
            string msg = $"This will delete all metadata from the {selected} selected file(s).\n\nAre you sure?";

            MessageBoxResult messageBoxResult = MessageBox.Show(msg, "Clear Metadata", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                List<Capture> captures = ProjectExplorerSupport.Model.SelectedCaptureFiles;
                await ProjectExplorerSupport.RemoveMetadata(captures);
            }
        }

        /// <summary>
        /// Deletes the segments of one session from every selected file after confirmation. The
        /// session comes from the menu item's DataContext, or else the primary session; when both
        /// are missing, the action stops with a toast.
        /// </summary>
        private async void MenuItem_ClearSegments_Click(object sender, RoutedEventArgs e)
        {
            bool isAuthenticated = await CheckClearDependencies("delete segments");
            if (!isAuthenticated)
            {
                return;
            }

            Session session = (sender as MenuItem)?.DataContext as Session;
            if (session == null)
            {
                session = LabelExplorerSupport.Model.SelectedPrimarySession;
            }

            if (session == null)
            {
                LogManager.InfoToast($"No session selected");
                return;
            }

            List<Capture> selectedFiles = ProjectExplorerSupport.Model.SelectedCaptureFiles;

            string selected = selectedFiles.Count.ToString("N0");
            string msg = $"This will delete segments from the session '{session.Name}' in {selected} file(s).\n\nAre you sure?";

            MessageBoxResult messageBoxResult = MessageBox.Show(msg, "Clear Segments", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                // The project's segment label values are passed along with the files and the
                // session.
                List<LabelValue> labelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
                await SessionSupport.RemoveSegments(selectedFiles, session, labelValues);
            }
        }

        /// <summary>
        /// Reloads the model list through KnowledgePackSupport.
        /// </summary>
        private void ButtonRefreshKnowledgePack_Click(object sender, RoutedEventArgs e)
        {
            KnowledgePackSupport.RefreshKnowledgePacks();
        }

        /// <summary>
        /// Reloads the transform locations through TransformSupport.
        /// </summary>
        private void ButtonRefreshTransform_Click(object sender, RoutedEventArgs e)
        {
            TransformSupport.RefreshTransformLocations();
        }

        /// <summary>
        /// Runs a session's segmentation algorithm over the selection. Unlike the model action,
        /// this one rejects files that exist only locally, because they must already be in the
        /// cloud. Without a session, a picker opens. An explicit session must have IsAuto set;
        /// otherwise an error dialog is shown.
        /// </summary>
        private async void MenuItem_AddSegmentsSegmenterAlgorithm_Click(object sender, RoutedEventArgs e)
        {
            bool isAuthenticated = LabelExplorerSupport.CheckUserStatus("use a segmentation algorithm", true);
            if (!isAuthenticated)
            {
                return;
            }

            var current = LabelExplorerSupport.Model.CurrentFileInfo;
            if (current != null && ProjectExplorerSupport.Model.SelectedCaptureFiles.Select(f => f.LocalId).Contains(current.LocalId))
            {
                bool isCheckOk = await LabelExplorerSupport.CheckForChanges();
                if (!isCheckOk)
                {
                    return;
                }
            }


            List<Capture> filesNotUploaded = ProjectExplorerSupport.Model.SelectedCaptureFiles.Where(c => c.ServerState == ServerState.LocalOnly).ToList();
            if (filesNotUploaded.Count > 0)
            {
                foreach (Capture file in filesNotUploaded)
                {
                    LogManager.Info("File: '" + file.NameWithExtension + "'");
                }
                LogManager.InfoToast("One or more selected files have not been uploaded to the cloud. See event log for file list");
                return;
            }

            Session session = GetSessionFromCustomSessionObjectMenu(sender);
            if (session == null)
            {
                await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectSessionWindow(null, WindowOrigin.LabelModeSegmenterAlgorithm, true));
            }
            else 
            {
                if (!session.IsAuto)
                {
                    LogManager.ErrorDialog("Auto Session", $"Session '{session.Name}' was not saved with a segmentation algorithm");
                    return;
                }

                var captureList = ProjectExplorerSupport.Model.SelectedCaptureFiles;
                await SessionSupport.RunSegmenterAlgorithm(session, captureList, true);
            }
        }

        /// <summary>
        /// Opens segment editing for the selection in one session, from the menu item or else the
        /// primary one. When GetCaptureLabelValues finds no segments for these files in that
        /// session, a toast is shown and no window opens.
        /// </summary>
        private async void MenuItem_EditSegments_Click(object sender, RoutedEventArgs e)
        {
            bool isAuthenticated = LabelExplorerSupport.CheckUserStatus("edit segments", true);
            if (!isAuthenticated)
            {
                return;
            }

            Session selectedSession = (sender as MenuItem)?.DataContext as Session;
            if (selectedSession == null)
            {
                selectedSession = LabelExplorerSupport.Model.SelectedPrimarySession;
            }

            if (selectedSession == null)
            {
                LogManager.InfoToast($"No session selected");
                return;
            }

            List<Capture> captures = ProjectExplorerSupport.Model.SelectedCaptureFiles;

            var current = LabelExplorerSupport.Model.CurrentFileInfo;
            if (current != null && captures.Select(f => f.LocalId).Contains(current.LocalId))
            {
                bool isCheckOk = await LabelExplorerSupport.CheckForChanges();
                if (!isCheckOk)
                {
                    return;
                }
            }

            List<LabelValue> segmentLabelValues = MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues;
            List<CaptureLabelValue> captureLabelValues = DatabaseSupport.GetCaptureLabelValues(captures, selectedSession, segmentLabelValues);
            if (captureLabelValues.Count == 0)
            {
                LogManager.InfoToast("No segments have been created in the selected files");
                return;
            }

            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new EditSegmentsWindow(selectedSession, captureLabelValues, "Edit Segments"));
        }

        /// <summary>
        /// Passes the selection and both selected sessions to the distribution window; an empty
        /// selection does nothing.
        /// </summary>
        private async void MenuItem_LabelDistribution_Click(object sender, RoutedEventArgs e)
        {
            Session primarySession = LabelExplorerSupport.Model.SelectedPrimarySession;
            Session secondarySession = LabelExplorerSupport.Model.SelectedSecondarySession;
            List<Capture> captureFilesInfo = ProjectExplorerSupport.Model.SelectedCaptureFiles;

            if (captureFilesInfo.Count == 0)
            {
                return;
            }

            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new LabelDistributionWindow(captureFilesInfo, primarySession, secondarySession));
        }

        /// <summary>
        /// Shared precondition for the add-segment tools. It requires a primary session, a true
        /// result from CheckSessionLocked for a location lock, a non-empty selection, a known
        /// non-zero NumberSamples on every file, and a true result from CheckFilesOnline. An empty
        /// selection fails silently; the other failures come with a toast or are reported by the
        /// called check.
        /// </summary>
        private bool CheckValidSetup()
        {
            Session session = LabelExplorerSupport.Model.SelectedPrimarySession;
            if (session == null)
            {
                LogManager.InfoToast("No active session selected");
                return false;
            }

            bool isSessionLocked = SessionSupport.CheckSessionLocked(session, SessionLockType.Location);
            if (!isSessionLocked)
            {
                return false;
            }

            List <Capture> captureList = ProjectExplorerSupport.Model.SelectedCaptureFiles;
            if (captureList.Count == 0)
            {
                return false;
            }

            // NumberSamples is nullable; both null and 0 count as an unknown file length and block
            // the tools.
            if (captureList.Any(c => c.NumberSamples == null || c.NumberSamples == 0))
            {
                LogManager.InfoToast("One or more files do not have a file length. Re-import the file to use the add segment tools.");
                return false;
            }

            bool isCheckOk = LabelExplorerSupport.CheckFilesOnline(captureList);
            if (!isCheckOk)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the location-based label window in its index mode (first argument false).
        /// CheckMaxSegments receives the number of selected files, so the segment limit is checked
        /// before anything opens.
        /// </summary>
        private async void MenuItem_AddSegmentsFromIndexClick(object sender, RoutedEventArgs e)
        {
            bool isAuthenticated = LabelExplorerSupport.CheckUserStatus("add segments", true);
            if (!isAuthenticated)
            {
                return;
            }

            bool isValidSetup = CheckValidSetup();
            if (!isValidSetup)
            {
                return;
            }

            int filesCount = ProjectExplorerSupport.Model.SelectedCaptureFiles.Count;
            bool okToAdd = MainWindowSupport.Model.ConnectModel.CheckMaxSegments(filesCount);
            if (!okToAdd)
            {
                return;
            }

            // A session bound to the clicked menu item wins; otherwise the primary session,
            // already confirmed by CheckValidSetup, is used.
            Session primarySession = (sender as MenuItem)?.DataContext as Session;
            if (primarySession == null)
            {
                primarySession = LabelExplorerSupport.Model.SelectedPrimarySession;
            }

            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectLabelFromLocationWindow(false, primarySession));
        }

        /// <summary>
        /// Same checks as the index variant, with the session resolved before the limit check; the
        /// window opens with true, its file start/end mode.
        /// </summary>
        private async void MenuItem_AddSegmentsFromFileStartEnd(object sender, RoutedEventArgs e)
        {
            bool isAuthenticated = LabelExplorerSupport.CheckUserStatus("add segments", true);
            if (!isAuthenticated)
            {
                return;
            }

            bool isValidSetup = CheckValidSetup();
            if (!isValidSetup)
            {
                return;
            }

            Session primarySession = (sender as MenuItem)?.DataContext as Session;
            if (primarySession == null)
            {
                primarySession = LabelExplorerSupport.Model.SelectedPrimarySession;
            }

            int filesCount = ProjectExplorerSupport.Model.SelectedCaptureFiles.Count;
            bool okToAdd = MainWindowSupport.Model.ConnectModel.CheckMaxSegments(filesCount);
            if (!okToAdd)
            {
                return;
            }

            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectLabelFromLocationWindow(true, primarySession));
        }

        /// <summary>
        /// Shows the capture configuration of the first selected file only; an empty selection does
        /// nothing.
        /// </summary>
        private async void MenuItem_ViewSensorConfigurationDetails_Click(object sender, RoutedEventArgs e)
        {
            Capture capture = ProjectExplorerSupport.Model.SelectedCaptureFiles.FirstOrDefault();
            if (capture == null)
            {
                return;
            }

            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new CaptureConfigurationWindow(capture.CaptureConfiguration));
        }

        /// <summary>
        /// Opens the configuration picker with the project explorer as its origin, after any
        /// unsaved changes are settled.
        /// </summary>
        private async void MenuItem_EditSensorConfiguration_Click(object sender, RoutedEventArgs e)
        {
            bool check = await LabelExplorerSupport.CheckForChanges();
            if (!check)
            {
                return;
            }

            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectCaptureConfigurationWindow(WindowOriginSensorConfiguration.ProjectExplorer));
        }

        /// <summary>
        /// Clears the sensor configuration of all selected files after confirmation by passing null
        /// as the new configuration.
        /// </summary>
        private async void MenuItem_ClearSensorConfiguration_Click(object sender, RoutedEventArgs e)
        {
            bool check = await LabelExplorerSupport.CheckForChanges();
            if (!check)
            {
                return;
            }

            string msg = "Are you sure you want to clear the sensor configuration information in the selected files?";

            MessageBoxResult messageBoxResult = MessageBox.Show(msg, "Clear Sensor Configuration", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                List<Capture> selectedFiles = ProjectExplorerSupport.Model.SelectedCaptureFiles;
                await ProjectExplorerSupport.UpdateCaptureConfiguration(selectedFiles, null);
            }
        }

        #endregion Events

        /// <summary>
        /// Asks LabelExplorerSupport to change the primary session, with the project explorer as
        /// the origin.
        /// </summary>
        private async void ButtonChangePrimarySession_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.ChangePrimarySession(true, WindowOrigin.ProjectExplorer);
        }

        /// <summary>
        /// Opens the context menu attached to the clicked button at the mouse pointer; the menu
        /// items carry the actual import actions.
        /// </summary>
        private void ButtonImport_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuHelper.OpenContextMenu(sender, PlacementMode.MousePoint);
        }

        /// <summary>
        /// Opens the button's own context menu at the pointer, as the import button does.
        /// </summary>
        private void ButtonImportTransform_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuHelper.OpenContextMenu(sender, PlacementMode.MousePoint);
        }

        /// <summary>
        /// Starts an import from DAI through ImportSupport.
        /// </summary>
        private async void MenuItemImportFromDai_Click(object sender, RoutedEventArgs e)
        {
            await ImportSupport.ImportFromDai();
        }

        /// <summary>
        /// The three file-import items differ only in the FileType passed to
        /// ImportSupport.SelectFiles.
        /// </summary>
        private async void MenuItemImportCsvFiles_Click(object sender, RoutedEventArgs e)
        {
            await ImportSupport.SelectFiles(FileType.Csv);
        }

        private async void MenuItemImportWavFiles_Click(object sender, RoutedEventArgs e)
        {
            await ImportSupport.SelectFiles(FileType.Wav);
        }

        private async void MenuItemImportQlsmFiles_Click(object sender, RoutedEventArgs e)
        {
            await ImportSupport.SelectFiles(FileType.Qlsm);
        }

        /// <summary>
        /// Shows this button's context menu at the pointer.
        /// </summary>
        private void ButtonImportModel_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuHelper.OpenContextMenu(sender, PlacementMode.MousePoint);
        }

        /// <summary>
        /// Opens the model import window through its support class.
        /// </summary>
        private void ButtonImportKnowledgePack_Click(object sender, RoutedEventArgs e)
        {
            ImportKnowledgePackSupport.OpenImportKnowledgePackWindow();
        }

        /// <summary>
        /// Opens the Python transform import window.
        /// </summary>
        private void ButtonImportTransformPython_Click(object sender, RoutedEventArgs e)
        {
            ImportTransformSupport.OpenImportTransformWindow();
        }

        /// <summary>
        /// Clears the secondary session through LabelExplorerSupport.
        /// </summary>
        private async void MenuItemUnselectSecondarySession_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.UnselectSecondarySession();
        }

        /// <summary>
        /// Lets the user pick a different secondary session.
        /// </summary>
        private async void MenuItemChangeSecondaySession_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.ChangeSecondarySession(true);
        }

        /// <summary>
        /// Opens the create-session screen.
        /// </summary>
        private async void MenuItemCreateNewSession_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.OpenCreateSessionScreen(true);
        }

        /// <summary>
        /// This menu's context menu opens to its right rather than at the pointer.
        /// </summary>
        private void MenuItemAddNewSessionTab_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuHelper.OpenContextMenu(sender, PlacementMode.Right);
        }

        /// <summary>
        /// This handler and ButtonImportPython_Click open the same import window.
        /// </summary>
        private void ButtonOpenImportModelWindow_Click(object sender, RoutedEventArgs e)
        {
            ImportPythonModelSupport.OpenImportModelWindow();
        }

        private void ButtonImportPython_Click(object sender, RoutedEventArgs e)
        {
            ImportPythonModelSupport.OpenImportModelWindow();
        }

        /// <summary>
        /// Opens the transform import window, the same one ButtonImportTransformPython_Click opens.
        /// </summary>
        private void ButtonOpenImportTransformWindow_Click(object sender, RoutedEventArgs e)
        {
            ImportTransformSupport.OpenImportTransformWindow();
        }
        /// <summary>
        /// Opens the transform plugin picker; the handler returns without waiting for the window to
        /// close.
        /// </summary>
        private void ButtonOpenAddTransformWindow_Click(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectTransformPluginWindow());
        }

        /// <summary>
        /// Renames only the single SelectedItem, and only when it is a Transform; nothing happens
        /// with no selection.
        /// </summary>
        private async void MenuItem_RenameTransform_Click(object sender, RoutedEventArgs e)
        {
            if (ListViewTransforms.SelectedItem is BusinessAccess.Transform transform)
            {
                await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new RenameTransformWindow(transform));
            }
        }

        /// <summary>
        /// Opens the parameter editor for the selected transform, passing false as the second
        /// argument.
        /// </summary>
        private async void MenuItem_EditTransformParameters_Click(object sender, RoutedEventArgs e)
        {
            if (ListViewTransforms.SelectedItem is BusinessAccess.Transform transform)
            {
                await EditParametersSupport.LoadEditParametersWindow(transform, false);
            }
        }

        /// <summary>
        /// Acts on every selected transform at once, unlike rename and edit, which use only
        /// SelectedItem; each selected row is cast to Transform.
        /// </summary>
        private async void MenuItem_DeleteTransforms_Click(object sender, RoutedEventArgs e)
        {
            // DeleteTransforms asks for confirmation itself.
            await TransformSupport.DeleteTransforms(ListViewTransforms.SelectedItems.Cast<BusinessAccess.Transform>().ToList());
        }

        /// <summary>
        /// Renames the selected model when the selected row is a KnowledgePack.
        /// </summary>
        private async void MenuItem_RenameKnowledgePack_Click(object sender, RoutedEventArgs e)
        {
            if (ListViewKnowledgePacks.SelectedItem is BusinessAccess.KnowledgePack knowledgePack)
            {
                await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new RenameKnowledgePackWindow(knowledgePack));
            }
        }

        private async void MenuItem_EditKnowledgePackParameters_Click(object sender, RoutedEventArgs e)
        {
            // Only Python models have parameters to edit; DLL and cloud-only models have none.
            if (ListViewKnowledgePacks.SelectedItem is BusinessAccess.KnowledgePack knowledgePack && knowledgePack.IsPython)
            {
                // The same editor used for transforms, given the model and false.
                await EditParametersSupport.LoadEditParametersWindow(knowledgePack, false);
            }
        }

        /// <summary>
        /// Deletes the selected model only after a Yes in the warning dialog that names it.
        /// </summary>
        private void MenuItem_DeleteKnowledgePack_Click(object sender, RoutedEventArgs e)
        {
            if (ListViewKnowledgePacks.SelectedItem is BusinessAccess.KnowledgePack knowledgePack)
            {
                string msg = "Are you sure you want to delete '" + knowledgePack.Name + "'?";
                if (MessageBox.Show(msg, "Delete model", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    KnowledgePackSupport.DeleteKnowledgePack(knowledgePack);
                }
            }
        }
    }
}
