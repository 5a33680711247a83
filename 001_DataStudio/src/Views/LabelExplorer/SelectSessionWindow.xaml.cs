/*
 * A dialog for choosing a session. The constructor passes the session, origin, window and options
 * to SessionSelectSupport before the XAML loads, and both Cancel and Done close through that
 * support. Done awaits the model's MakeUpdates and closes only on true. The hyperlink opens the
 * create-session screen.
 */
using System.Windows;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Views.LabelExplorer {
    using Session = DataStudio.BusinessAccess.Session;
    ///<inheritdoc cref="SelectSessionWindow"/>
    public partial class SelectSessionWindow {
        ///<inheritdoc cref="ChildWindowManager"/>
        public SelectSessionWindow(Session session, Enumerations.WindowOrigin windowOrigin, bool showTotalSegments = true, Session disabledSession = null)
             : base() {
            // When not given, showTotalSegments defaults to true and disabledSession to null.
            SessionSelectSupport.Initialize(session, windowOrigin, this, showTotalSegments, disabledSession);
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e) {
            SessionSelectSupport.CloseWindow(true);
        }

        private async void ButtonDone_Click(object sender, RoutedEventArgs e) {
            ButtonDone.IsEnabled = false;
            Cursor = Cursors.Wait;
            try {
                bool result = await SessionSelectSupport.Model.MakeUpdates();
                // On false the window stays open, and the finally block re-enables Done and resets
                // the cursor.
                if(!result) {
                    return;
                }

                SessionSelectSupport.CloseWindow(true);
            } finally {
                ButtonDone.IsEnabled = true;
                Cursor = null;
            }
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e) {
            await LabelExplorerSupport.OpenCreateSessionScreen(false);
        }

    }
}
