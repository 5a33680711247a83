using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.Session;
using DataStudio.Properties;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using DataStudio.Views.Import;

namespace DataStudio.Views.Session
{
    /// <summary>
    /// Window for editing the parameters of a session
    /// </summary>
    public partial class SessionParametersWindow : ChildWindowBase
    {
        private bool isSecondarySession;
        private bool isNewSession;

        /// <summary>
        /// Constructor
        /// </summary>
        public SessionParametersWindow(BusinessAccess.Session session, bool isNewSession = false, bool isSecondarySession = false)
        {
            this.isNewSession = isNewSession;
            this.isSecondarySession = isSecondarySession;
            SessionSupport.InitializeSessionParametersModels(session);
            InitializeComponent();
        }

        /// <summary>
        /// Saves session parameters to the database
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            MakeUpdates();
        }

        /// <summary>
        /// Cancels window and closes
        /// user could have made changes to the pre processing (crop) so reset this before closing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            string message = Properties.Resources.MessageConfirmCancel;

            MessageBoxResult result = MessageBox.Show(message, Properties.Resources.TitleConfirmCancel, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            else
            {
                if (!isNewSession)
                {
                    // Assigning each property to itself runs its setter again, which parses the
                    // stored JSON anew and so drops the unsaved step and input edits.
                    SessionSupport.Model.SelectedEditSession.Parameters = SessionSupport.Model.SelectedEditSession.Parameters;
                    SessionSupport.Model.SelectedEditSession.Preprocess = SessionSupport.Model.SelectedEditSession.Preprocess;
                }
            }
            this.Close();
        }

        /// <summary>
        /// The stream comes from the button's DataContext, so this only works for buttons inside a
        /// templated item bound to a StreamModel.
        /// </summary>
        private void ButtonAddMagnitudeTransform_Click(object sender, RoutedEventArgs e)
        {
            StreamModel model = (sender as Button).DataContext as StreamModel;
            SessionSupport.LoadPreProcessTransformWindow(model);
        }

        private async void ButtonAdd_InputContractValueList(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            InputContractParameterModel inputContractParameterModel = button.DataContext as InputContractParameterModel;
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new AddInputContractValueListWindow(inputContractParameterModel), ChildWindowManager.OverlayFillBehavior.WindowContent);
        }

        private void MenuItem_DeleteInputContractValueClick(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = sender as MenuItem;

            ContextMenu ctx = mnuItem.Parent as ContextMenu;
            ListViewItem item = ctx.PlacementTarget as ListViewItem;
            // Walks from the context menu back to its ListView so the selection can be read; the
            // menu's sender carries no list of its own.
            var listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;

            InputContractParameterModel inputContractParameterModel = listView.DataContext as InputContractParameterModel;
            // Removes every selected value, not only the item that was right-clicked. Matching is
            // by string value, so duplicate entries that are selected all go.
            var itemsToRemove = listView.SelectedItems.Cast<string>().ToList();
            var old = inputContractParameterModel.InputContractValueList.ToList();
            old.RemoveAll(c => itemsToRemove.Contains(c));
            // Assigns a new list instead of editing in place, so the property setter runs and
            // bound views refresh.
            inputContractParameterModel.InputContractValueList = old;
        }

        /// <summary>
        /// When the child ListView has focus and is scrolled with the mouse wheel, all subsequent mouse wheel scrolling goes to that panel
        /// Scroll the main screen when the mouse wheel is used inside the ListView
        /// </summary>
        private void ListView_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // e.Delta is positive when scrolling up, so subtracting it moves the offset toward the
            // top. A typical notch of 120 moves the view 120 units.
            InputContractScrollView.ScrollToVerticalOffset(InputContractScrollView.ContentVerticalOffset - e.Delta);
        }

        /// <summary>
        /// Handle key strokes on the child window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    MakeUpdates();
                    break;
            }
        }

        /// <summary>
        /// Unlike the add dialog, this stays open when SaveSession fails, so the user can correct
        /// the parameters.
        /// </summary>
        public void MakeUpdates()
        {
            BusinessAccess.Session editSession = SessionSupport.Model.SelectedEditSession;
            bool success = SessionSupport.SaveSession(editSession, isNewSession, isSecondarySession);
            if (success)
            {
                this.Close();
            }
        }

        private void ButtonUnlockSession_Click(object sender, RoutedEventArgs e)
        {
            BusinessAccess.Session session = SessionSupport.Model.SelectedEditSession;
            string s_msg = "Auto-sessions are locked to retain session parameters and segment locations that are generated " +
                "by the segmenter algorithm.\n\n" +
                "You can unlock the session to make manual adjustments, " +
                "but this may cause unintended effects on accuracy if you use the segmenter algorithm in a model.\n\n" +
                "Are you sure you want to unlock this session?";
            bool result = LogManager.InfoDialogResponse("Unlock Session", s_msg);

            if (!result)
            {
                return;
            }

            // Persists the unlock before reloading, so the reload picks up the unlocked state and
            // the parameter fields become editable.
            session.IsLocked = false;
            session.Update();

            // Rebuilds the parameter models from the unlocked session instead of editing the
            // existing ones.
            SessionSupport.InitializeSessionParametersModels(session);
        }
    }
}
