/*
 * Code-behind for a child window that copies a session under a new name and then reopens the
 * session picker. The constructor puts the source session on CopySegmentsSupport.Model and
 * pre-fills a name meant to differ from the project's existing session names. The OK button and
 * the Enter key run MakeUpdates, which awaits CopySession and closes the window only on success.
 * On closing, unless the window came from ApplyLabelsFromSession, a SelectSessionWindow opens with
 * the copy selected after success, or the source session otherwise.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Support;
using DataStudio.Views.LabelExplorer;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.ProjectExplorer
{
    public partial class SessionCopyWindow
    {
        /// <summary>
        /// Set by MakeUpdates and read by the Closing handler to choose the session to preselect.
        /// It stays false when the window is cancelled.
        /// </summary>
        private bool isSuccessful;

        public SessionCopyWindow(BusinessAccess.Session sessionToCopy)
        {
            CopySegmentsSupport.Model.SessionToCopyFrom = sessionToCopy;
            InitializeComponent();
            var projectSessions = SessionSupport.Model.ProjectSessions.Select(c => c.Name).ToList();
            // Offers the source name plus " Copy" together with the existing session names, so
            // FindUniqueName can avoid a name clash.
            TextBoxSessionName.Text = ObjectHelper.FindUniqueName(sessionToCopy.Name + " Copy", projectSessions, UniqueNameType.None);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void OkButton_Click(object sender, RoutedEventArgs e)
        {
            await MakeUpdates();
        }

        private async void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key;
            // Enter is ignored while MakeUpdates has the OK button disabled, so a second press
            // during a copy starts nothing.
            if (key == Key.Enter && OkButton.IsEnabled)
            {
                await MakeUpdates();
            }
        }

        public async Task MakeUpdates()
        {
            Cursor = Cursors.Wait;
            // The finally block restores the cursor and the button whether the copy fails, throws
            // or succeeds.
            OkButton.IsEnabled = false;
            try
            {
                isSuccessful = await CopySegmentsSupport.CopySession(TextBoxSessionName.Text.Trim());
                if (!isSuccessful)
                {
                    return;
                }

                // Closing raises the Closing handler, which reads the isSuccessful value already
                // set above.
                Close();
            }
            finally
            {
                Cursor = null;
                OkButton.IsEnabled = true;
            }
        }

        private async void ChildWindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var sessionSelectModel = SessionSelectSupport.Model;
            if (sessionSelectModel.WindowOrigin == WindowOrigin.ApplyLabelsFromSession)
            {
                return;
            }

            var sessionToSelect = CopySegmentsSupport.Model.SessionToCopyFrom; // default
            if (isSuccessful)
            {
                // The copied session is used only after a successful copy.
                sessionToSelect = CopySegmentsSupport.Model.SessionToCopyTo;
            }
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new SelectSessionWindow(sessionToSelect, sessionSelectModel.WindowOrigin, sessionSelectModel.ShowTotalSegments));
        }

    }
}
