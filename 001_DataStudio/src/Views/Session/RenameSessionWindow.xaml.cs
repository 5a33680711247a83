/*
 * Renames a session. The constructor stores the session, then pre-fills the name box with the
 * current name and selects it. The OK button and the Return key both call MakeUpdates. MakeUpdates
 * trims the name, rejects an empty one, closes at once if the name is unchanged, and asks
 * SessionSupport.Model.CheckSessionName for error text. It then sets the new name and calls
 * Update, putting the old name back if the update fails. The wait cursor is cleared in the finally
 * block on every path.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.Support;
using System.Windows;
using System.Windows.Input;

namespace DataStudio.Views.Session
{
    /// <summary>
    /// Interaction logic for RenameSessionWindow.xaml
    /// </summary>
    public partial class RenameSessionWindow : ChildWindowBase
    {
        private BusinessAccess.Session session;

        public RenameSessionWindow(BusinessAccess.Session session)
        {
            this.session = session;
            this.InitializeComponent();
            TextBoxSessionName.Text = session.Name;
            // The whole name is selected so that typing replaces it rather than appending to it.
            TextBoxSessionName.SelectAll();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            MakeUpdates();
        }

        /// <summary>
        /// PreviewKeyDown tunnels down from the window, so Return is caught here even while the
        /// text box has focus; other keys are ignored.
        /// </summary>
        private void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    MakeUpdates();
                    break;
            }
        }

        private void MakeUpdates()
        {
            this.Cursor = Cursors.Wait;

            try
            {
                var newName = TextBoxSessionName.Text.Trim();

                if (string.IsNullOrEmpty(newName))
                {
                    LogManager.ErrorToast("Session name is empty");
                    return;
                }

                var oldName = session.Name;
                // Equals is ordinal and case-sensitive, so changing "Run" to "run" counts as a
                // rename and goes through the name check.
                if (newName.Equals(oldName))
                {
                    // no updates needed
                    this.Close();
                    return;
                }

                // Check if name already used by other session in the project
                var errorResult = SessionSupport.Model.CheckSessionName(newName, session);
                // A null or empty result means the name is accepted; any other text is shown as it
                // is, and the window stays open.
                if (!string.IsNullOrEmpty(errorResult))
                {
                    LogManager.ErrorToast(errorResult);
                    return;
                }

                // Update to temp session obj and database then reset temp obj
                session.Name = newName;
                DataAccessResults updateResults = session.Update();
                if (!updateResults.Success)
                {
                    LogManager.ErrorToast("Could not update session. See log for details.");
                    LogManager.Error(updateResults.ErrorMessage);
                    // Restoring oldName keeps the in-memory session in line with what was stored
                    // before; the window stays open so the user can try again.
                    session.Name = oldName;
                    return;
                }
                // else success, close up
                this.Close();
            }
            finally
            {
                this.Cursor = null;
            }
        }
    }
}
