/*
 * Renames a capture from a dialog. The constructor fills the text box with the current name
 * without its extension, and OK or Enter runs RenameFile behind a wait cursor. RenameFile rejects
 * empty, unchanged, duplicate or invalid names. It then saves the new name through Capture.Update,
 * and only when that succeeds does it rename any local file and refresh the main window title.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Views.ProjectExplorer
{
    using Capture = DataStudio.BusinessAccess.Capture;
    /// <summary>
    ///     Interaction logic for RenameCaptureWindow.xaml
    /// </summary>
    public partial class RenameCaptureWindow
    {
        /// <summary>
        /// The capture being renamed; its name and LocalFilePath are changed in place when the
        /// rename goes through.
        /// </summary>
        private readonly Capture file;

        public RenameCaptureWindow(Capture file)
        {
            this.file = file;
            this.InitializeComponent();

            this.CaptureNameTextBox.Text = this.file.NameNoExtension;
            // Selecting all lets the user type a new name straight over the old one.
            this.CaptureNameTextBox.SelectAll();
        }

        #region event handlers

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        public void RenameFile()
        {
            // check name
            var newName = this.CaptureNameTextBox.Text.Trim();
            if (String.IsNullOrEmpty(newName))
            {
                LogManager.ErrorToast("Capture name is empty");
                return;
            }

            // make sure the name and the extension are exactly the same as the old file
            var extension = Path.GetExtension(this.file.NameWithExtension);
            var oldName = this.file.NameNoExtension;
            // If the name is the same as before there is nothing to save, so the dialog just
            // closes; this check is case-sensitive, while the duplicate check below is not.
            if (newName.Equals(oldName))
            {
                this.Close();
                return;
            }

            // make sure capture name is not a duplicate
            var captures = ProjectExplorerSupport.Model.CaptureFileInfos.Where(files => !files.NameNoExtension.Equals(oldName)).ToList();

            // don't forget also need to check CaptureDataSupport.Model.CurrentCapture
            if (CaptureDataSupport.Model.CurrentCapture != null)
            captures.Add(CaptureDataSupport.Model.CurrentCapture);

            // The comparison ignores case, so with an existing "Run1" a new name of "run1" is
            // refused.
            if (captures.Any(files => files.NameNoExtension.Equals(newName, StringComparison.OrdinalIgnoreCase)))
            {
                LogManager.ErrorToast("A capture already exists with this name");
                return;
            }

            // make sure capture name is a valid filename
            var invalidChars = Path.GetInvalidFileNameChars();
            if (newName.IndexOfAny(invalidChars) >= 0)
            {
                LogManager.ErrorToast("Invalid characters in name");
                return;
            }

            #region remote/database updates

            // update database entry with new file name
            this.file.NameWithExtension = newName + extension;
            var update  = this.file.Update();
            // On failure the method returns before the local file is touched, so no file on disk
            // is renamed.
            if (!update.Success)
            {
                update.PrintErrorToast("Could not rename file");
                return;
            }

            #endregion

            #region local updates

            var currentPath = this.file.LocalFilePath;
            // A capture with no local copy is renamed only in the database; a local file keeps the
            // extension of its own path.
            if (File.Exists(currentPath))
            {
                var directory = Path.GetDirectoryName(currentPath);
                var ext = Path.GetExtension(currentPath);
                var newPath = Path.Combine(directory, newName + ext);
                FileOperations.RenameFile(currentPath, newPath);
                this.file.LocalFilePath = newPath;
            }

            MainWindowSupport.Model.RefreshLabelWindowTitle();
            LogManager.SuccessToast("File updated");

            #endregion

            // success
            this.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.MakeUpdates();
        }

        /// <summary>
        /// Enter anywhere in the window, seen in the preview phase before child controls handle it,
        /// acts like the OK button.
        /// </summary>
        private void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key;
            if (key == Key.Return)
            {
                this.MakeUpdates();
            }
        }

        private void MakeUpdates()
        {
            Cursor = Cursors.Wait;
            this.RenameFile();
            Cursor = null;
        }
    }
}
