/*
 * Asks for a folder to search, then loads videos that match the selected capture files and opens
 * LinkVideosWindow over the main window so they can be linked. The search folder is stored on the
 * shared model, so a folder chosen earlier is reused. The folder is filled from the project's
 * video directory only when it is null or empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace DataStudio.Views.VideoManagement
{
    public partial class VideoSearchWindow : ChildWindowBase
    {
        #region Constructor(s), Destructors, etc.

        public VideoSearchWindow()
        {
            InitializeComponent();

            if (string.IsNullOrEmpty(VideoManagementSupport.Model.VideoSearchDirectory))
            {
                VideoManagementSupport.Model.VideoSearchDirectory = ProjectExplorerSupport.Model.VideoDirectory;
            }
        }

        #endregion

        #region ListView Interaction

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The folder picker opens at the current search folder. Cancelling the dialog leaves
            // that folder unchanged.
            var openFileDialog = new CommonOpenFileDialog { IsFolderPicker = true, InitialDirectory = VideoManagementSupport.Model.VideoSearchDirectory };
            var result = openFileDialog.ShowDialog();
            if (result == CommonFileDialogResult.Ok)
            {
                VideoManagementSupport.Model.VideoSearchDirectory = openFileDialog.FileName;
            }
        }

        private async void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            // Matches must be loaded before LinkVideosWindow is created, because that window only
            // reads the shared list. This window closes only after the await on the link window
            // completes.
            await VideoManagementSupport.LoadMatchingVideoLinks(ProjectExplorerSupport.Model.SelectedCaptureFiles);
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new LinkVideosWindow());
            Close();
        }

        #endregion

    } // End Class

} // End Namespace
