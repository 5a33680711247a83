/*
 * Collects a password and an optional proxy password, signs in through LoginSupport, then checks
 * for updates. SignIn runs from the Connect button and from the Return key, and it saves the user
 * settings before logging in. It runs the optional callback and closes the window only when the
 * shared connection model reports a connection. Escape and Cancel close without signing in. The
 * settings button opens the network settings tab and re-initializes LoginSupport when those
 * settings are saved.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Windows;
using System.Windows.Input;

namespace DataStudio.Views.Common
{
    /// <summary>
    /// Interaction logic for SignInWindow.xaml
    /// </summary>
    public partial class SignInWindow : ChildWindowBase
    {
        private Action actionOnSignIn;

        public SignInWindow(Action acionOnSignIn = null)
        {
            actionOnSignIn = acionOnSignIn;

            // LoginSupport is initialized before InitializeComponent, so its model exists when the
            // XAML elements are created.
            LoginSupport.Initialize();      

            InitializeComponent();
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            SignIn();
        }

        /// <summary>
        /// Sign in to the cloud service and check for update
        /// </summary>
        public void SignIn()
        {
            Cursor = Cursors.Wait;
            try
            {
                // An empty password leaves the window open with no login attempt; the finally
                // block still restores the cursor.
                if (String.IsNullOrEmpty(Pass.Password))
                {
                    return;
                }

                LoginSupport.Model.SaveUserSettings();

                LoginSupport.Login(Pass.Password, ProxyPass.Password);

                // A failed login keeps the window open so the user can retry.
                if (MainWindowSupport.Model.ConnectModel.Connected)
                {
                    MainWindowSupport.Model.ConnectModel.CheckLatestVersion();

                    if (actionOnSignIn != null)
                    {
                        actionOnSignIn.Invoke();
                    }

                    Close();
                }
            }
            finally
            {
                Cursor = null;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ConnectionWindow_OnKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    SignIn();
                    break;
                case Key.Escape:
                    Close();
                    break;
            }
        }

        private async void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            Action actionOnSave = () => LoginSupport.Initialize();
            // A null project is passed, and actionOnSave re-runs LoginSupport.Initialize after a
            // save.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SettingsWindow(null, DataStudio.Common.Utilities.Enumerations.SettingsWindowTab.Network, actionOnSave), ChildWindowManager.OverlayFillBehavior.WindowContent);
        }

        private void Hyperlink_ForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            HyperLinkHelper.OpenHyperlink("https://cloud.vendor.example/accounts/password/reset/");
        }

        private void Hyperlink_GetStarted_Click(object sender, RoutedEventArgs e)
        {
            HyperLinkHelper.OpenHyperlink("https://www.vendor.example/plans/community-edition/");
        }
    }
}
