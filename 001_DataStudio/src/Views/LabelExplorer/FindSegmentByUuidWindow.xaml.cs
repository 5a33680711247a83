/*
 * Finds a labelled segment by its UUID and navigates to the capture that holds it. Input is
 * unquoted and parsed as a Guid, and pending changes are checked. The label value record is then
 * read from the database and handed to the project explorer, which reports whether navigation
 * happened. On success, the first linked segment box of the current segment supplies the file
 * name, value and sample range for the messages.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Local;
using DataStudio.Support;

namespace DataStudio.Views.LabelExplorer
{
    public partial class FindSegmentByUuidWindow : ChildWindowBase
    {
        public FindSegmentByUuidWindow()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void ButtonFind_Click(object sender, RoutedEventArgs e)
        {
            string uri = TextBoxSegmentUuid.Text;
            if (string.IsNullOrEmpty(uri))
            {
                LogManager.ErrorToast("UUID cannot be empty");
                return;
            }

            // Same unquoting as the capture search: one matching pair of double or single quotes
            // is removed.
            if (uri.Length > 1 &&
                ((uri.StartsWith("\"") && uri.EndsWith("\"")) ||
                 (uri.StartsWith("'") && uri.EndsWith("'"))))
            {
                uri = uri.Remove(0, 1);
                uri = uri.Remove(uri.Length - 1, 1);
            }
            // A second pass drops one more pair of double quotes, so ""abc"" becomes abc. A
            // single-quoted value inside double quotes keeps its single quotes and fails parsing.
            if (uri.Length > 1 && uri.StartsWith("\"") && uri.EndsWith("\""))
            {
                uri = uri.Remove(0, 1);
                uri = uri.Remove(uri.Length - 1, 1);
            }
            bool guidParse = Guid.TryParse(uri, out Guid labelGuid);
            if (!guidParse)
            {
                LogManager.ErrorToast("UUID is invalid");
                return;
            }

            bool checkChanges = await LabelExplorerSupport.CheckForChanges();
            if (!checkChanges)
            {
                return;
            }

            LogManager.Info($"Searching for segment UUID '{labelGuid}'");
            // The wait cursor covers the database read and the navigation, and it is reset on both
            // the found and the not-found paths.
            Cursor = Cursors.Wait;
            // The record looked up by the parsed UUID is passed as is to the navigation call,
            // whose boolean decides which path follows.
            CaptureLabelValueEntity entity = DatabaseSupport.GetCaptureLabelValueEntity(labelGuid);
            bool navigate = await ProjectExplorerSupport.OpenCaptureByCaptureLabelValue(entity);
            if (navigate)
            {
                // Only the first linked segment box is reported. If there is none, no success
                // message appears, but the dialog still closes.
                var found = LabelExplorerSupport.Model.SelectedSessionModel.CurrentSegmentModel.LinkedSegmentBoxModels.FirstOrDefault();
                if (found != null)
                {
                    LogManager.Success($"Segment found in file '{found.CaptureLabelValue.Capture.NameWithExtension}'");
                    LogManager.SuccessToast(
                        $"Found segment '{found.CaptureLabelValue.Value}' " +
                        $"at ({found.CaptureLabelValue.CaptureSampleSequenceStart}, {found.CaptureLabelValue.CaptureSampleSequenceEnd})");
                }
            }
            else
            {
                LogManager.ErrorToast("Could not find segment. Try syncing your project files with the server");
                // The cursor is reset here because this path returns before the shared reset
                // below.
                Cursor = null;
                return;
            }
            Cursor = null;

            // Closes after successful navigation, whether or not a segment box was found for the
            // messages.
            Close();
        }
    }
}
