/*
 * Code-behind for the session tab strip. The tab buttons set the shared
 * IsSecondarySessionTabSelected flag, while the hyperlinks and menu items hand selecting, closing
 * and creating sessions to LabelExplorerSupport. Both session pickers pass the current
 * IsCaptureMode value as their launch flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Controls.Common
{
    public partial class SessionTabControl : UserControl
    {
        public SessionTabControl()
        {
            InitializeComponent();
        }

        private void ButtonPrimarySession_Click(object sender, RoutedEventArgs e)
        {
            LabelExplorerSupport.Model.IsSecondarySessionTabSelected = false;
        }

        private void ButtonSecondarySession_Click(object sender, RoutedEventArgs e)
        {
            LabelExplorerSupport.Model.IsSecondarySessionTabSelected = true;
        }

        #region Session Tabs

        private async void Hyperlink_SelectPrimarySession_Click(object sender, RoutedEventArgs e)
        {
            bool launchCaptureMode = MainWindowSupport.Model.IsCaptureMode;
            // Unlike the bottom bar, which passes ProjectExplorer and always passes true, this
            // call uses the Graph origin and the current mode.
            await LabelExplorerSupport.ChangePrimarySession(launchCaptureMode, DataStudio.Common.Utilities.Enumerations.WindowOrigin.Graph);
        }

        private async void Hyperlink_SelectSecondarySession_Click(object sender, RoutedEventArgs e)
        {
            bool launchCaptureMode = MainWindowSupport.Model.IsCaptureMode;
            await LabelExplorerSupport.ChangeSecondarySession(launchCaptureMode);
        }

        private void ButtonAddSession_Click(object sender, RoutedEventArgs e)
        {
            // The add-session button opens its own context menu to its right.
            ContextMenuHelper.OpenContextMenu(sender, PlacementMode.Right);
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // This is the same close action as MenuItemCloseSecondarySession_Click, and it also
            // marks the event as handled.
            await LabelExplorerSupport.UnselectSecondarySession();
            e.Handled = true;
        }

        private async void MenuItemCloseSecondarySession_Click(object sender, RoutedEventArgs e)
        {
            await LabelExplorerSupport.UnselectSecondarySession();
        }

        private async void MenuItemCreateNewSession_Click(object sender, RoutedEventArgs e)
        {
            // True is passed to the create-session screen here.
            await LabelExplorerSupport.OpenCreateSessionScreen(true);
        }
        #endregion Session Tabs
    }
}
