/*
 * Looks up a capture by a UUID typed or pasted into the dialog and opens it in label mode. The
 * text is unquoted and parsed as a Guid, and pending changes are checked before the project's
 * capture list is searched. Each failed check returns early and leaves the dialog open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Views.LabelExplorer
{
    public partial class FindCaptureByUuidWindow : ChildWindowBase
    {
        public FindCaptureByUuidWindow()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void ButtonFind_Click(object sender, RoutedEventArgs e)
        {
            string uri = TextBoxCaptureUuid.Text;
            // Null and empty text stop here; whitespace-only text passes on and then fails the
            // Guid parse.
            if (string.IsNullOrEmpty(uri))
            {
                LogManager.ErrorToast("UUID cannot be empty");
                return;
            }

            // A pasted value wrapped in matching double or single quotes loses one character from
            // each end. A single quote character alone is left as it is and fails parsing.
            if (uri.Length > 1 &&
                ((uri.StartsWith("\"") && uri.EndsWith("\"")) ||
                 (uri.StartsWith("'") && uri.EndsWith("'"))))
            {
                uri = uri.Remove(0, 1);
                uri = uri.Remove(uri.Length - 1, 1);
            }
            // TryParse accepts the usual Guid layouts, so a value with or without braces or
            // hyphens finds the same capture.
            bool guidParse = Guid.TryParse(uri, out Guid captureUuid);
            if (!guidParse)
            {
                LogManager.ErrorToast("UUID is invalid");
                return;
            }

            // A false result ends the search with the dialog still open and nothing opened.
            bool checkChanges = await LabelExplorerSupport.CheckForChanges();
            if (!checkChanges)
            {
                return;
            }

            LogManager.Info($"Searching for capture UUID '{captureUuid}'");
            var model = ProjectExplorerSupport.Model.CaptureFileInfos;
            // Matches on the Uuid value; if two entries shared one UUID, the first in list order
            // would win.
            var captureFileInfo = model.FirstOrDefault(c => c.Uuid == captureUuid);
            if (captureFileInfo == null)
            {
                LogManager.ErrorToast("Could not find capture. Try syncing your project files with the server");
                return;
            }
            else
            {
                LogManager.SuccessToast($"Found capture '{captureFileInfo.NameNoExtension}'");
                Cursor = Cursors.Wait;
                // The mode switch is awaited first, so the open below runs with label mode already
                // set.
                await MainWindowSupport.ChangeMode(Enumerations.ApplicationMode.Label);
                // When the found entry is already the current file, only the mode changes and
                // nothing is reopened.
                if (captureFileInfo != LabelExplorerSupport.Model.CurrentFileInfo)
                {
                    await ProjectExplorerSupport.OpenCaptureFile(captureFileInfo);
                }
                Cursor = null;
            }

            // Reached only after a successful find, so the dialog closes once the capture is
            // shown.
            Close();
        }
    }
}
