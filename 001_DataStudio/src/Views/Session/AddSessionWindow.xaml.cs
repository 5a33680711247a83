/*
 * Lets the user name a new session and choose manual or auto mode. The Next button and the Enter
 * key both run MakeUpdates. A manual session is saved directly through SessionSupport with Custom
 * set to true. An auto session is handed to SessionParametersWindow with Custom set to false, and
 * that window does the saving. The name, descriptor text and error text all live in the shared
 * SessionSupport.Model, which the radio handlers and the Closing handler write to.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Properties;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.Session
{
    /// <summary>
    /// Window for adding a new session
    /// </summary>
    public partial class AddSessionWindow : ChildWindowBase
    {
        private bool isSecondarySession;

        /// <summary>
        /// Constructor
        /// </summary>
        public AddSessionWindow(bool isSecondarySession)
        {
            this.isSecondarySession = isSecondarySession;
            InitializeComponent();
        }

        /// <summary>
        /// Closes the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ChildWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clears the shared name so the next add-session window does not start with this one's
            // text.
            SessionSupport.Model.NewSessionName = "";
        }

        private void SegmenterNameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

            // Pushes each keystroke to the model at once, so an Enter press read in PreviewKeyDown
            // sees the current name.
            SegmenterNameTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
        }

        private async void AddSegmenterNextButton_Click(object sender, RoutedEventArgs e)
        {
            await MakeUpdates();
        }

        private void RadioManual_Checked(object sender, RoutedEventArgs e)
        {
            SessionSupport.Model.SessionDescriptor = "Manual:\nCreate event labels by right-clicking on the graph. Segments can be edited by adjusting the location manually on the graph";
            SessionSupport.Model.AddSessionError = "";
        }

        private void RadioAuto_Checked(object sender, RoutedEventArgs e)
        {
            SessionSupport.Model.SessionDescriptor = "Auto:\nUse an algorithm to detect events. Segments can only be edited by adjusting parameters in the algorithm";
            // When a cloud project is connected, any existing error text is left as it is.
            if (!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                SessionSupport.Model.AddSessionError = "Sign in to add an auto session";
            }
        }

        /// <summary>
        /// Handle key strokes on the child window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    await MakeUpdates();
                    break;
            }
        }

        public async Task MakeUpdates()
        {
           // The name is trimmed, so "  Walk " is saved as "Walk".
           BusinessAccess.Session session = new BusinessAccess.Session
            {
                Name = SessionSupport.Model.NewSessionName.Trim(),
            };

            // If neither radio button is checked, nothing is saved and the window just closes.
            if (RadioManual.IsChecked.Value)
            {
                session.Custom = true;
                bool success = SessionSupport.SaveSession(session, true, isSecondarySession);
                if (!success)
                {
                    // Returning on a failed save keeps this window open so the user can change the
                    // input.
                    return;
                }
            }

            else if (RadioAuto.IsChecked.Value)
            {
                session.Custom = false;
                // Awaited, so this window closes only after the parameters window has closed. That
                // window is told the session is new and passed the secondary flag.
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SessionParametersWindow(session, true, isSecondarySession), ChildWindowManager.OverlayFillBehavior.WindowContent);
            }

            this.Close();
        }

    }
}
