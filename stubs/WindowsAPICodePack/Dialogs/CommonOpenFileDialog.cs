// Stand-in for Microsoft.WindowsAPICodePack, which no registry serves: the open dialog, picking a
// folder or a file through WPF's own dialogs.
using System;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// How a dialog was closed.
    /// </summary>
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    /// <summary>
    /// A dialog that picks a path.
    /// </summary>
    public abstract class CommonFileDialog : IDisposable
    {
        /// <summary>
        /// The folder the dialog opens in.
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// The path picked.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Shows the dialog; Ok means a path was picked into <see cref="FileName"/>.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            var picked = Pick();
            if (picked == null)
                return CommonFileDialogResult.Cancel;
            FileName = picked;
            return CommonFileDialogResult.Ok;
        }

        /// <summary>
        /// Shows the dialog and returns the path picked, or null when cancelled.
        /// </summary>
        private protected abstract string Pick();

        /// <summary>
        /// The WPF dialogs live only while shown, so nothing is held to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Picks an existing folder, or a file.
    /// </summary>
    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }

        private protected override string Pick()
        {
            if (IsFolderPicker)
            {
                var folderDialog = new OpenFolderDialog { InitialDirectory = InitialDirectory };
                return folderDialog.ShowDialog() == true ? folderDialog.FolderName : null;
            }
            var fileDialog = new OpenFileDialog { InitialDirectory = InitialDirectory };
            return fileDialog.ShowDialog() == true ? fileDialog.FileName : null;
        }
    }
}
