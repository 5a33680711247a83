/*
 * Shows the update dialog bound to the shared connection model and, when asked, runs the version
 * check off the UI thread. With runCheck set, the constructor resets the update flags and starts a
 * background thread. That thread checks for the latest version when signed in, or sets a sign-in
 * message when not. Yes downloads the newest version and shows an error toast if that throws. No
 * closes the dialog and also drops the connection when the update is forced. The link opens the
 * model's release notes.
 */
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Threading;
using System.Windows;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Views.Common
{
    /// <summary>
    /// Interaction logic for CheckUpdateWindow.xaml
    /// </summary>
    public partial class CheckUpdateWindow : ChildWindowBase
    {
        public CheckUpdateWindow(bool runCheck = false)
        {
            InitializeComponent();

            this.DataContext = MainWindowSupport.Model.ConnectModel;

            // The flags are cleared before the thread starts, so values left by an earlier check
            // are not shown while this one runs.
            if (runCheck)
            {
                MainWindowSupport.Model.ConnectModel.IsUpdate = false;
                MainWindowSupport.Model.ConnectModel.ForceUpdate = false;

                Thread t = new Thread(
               () =>
               {
                   Thread.CurrentThread.IsBackground = true;

                   if (MainWindowSupport.Model.ConnectModel.Connected)
                   {
                       MainWindowSupport.Model.ConnectModel.CheckLatestVersion(checkingForUpdate: true);
                   }
                   else
                   {
                       MainWindowSupport.Model.ConnectModel.UpdateMessage = "Sign in to check for updates";
                   }
               });

                t.Start();
            }
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindowSupport.Model.ConnectModel.ForceUpdate)
            {
                MainWindowSupport.Model.ConnectModel.CloseConnection();
            }

            Close();
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindowSupport.Model.ConnectModel.DownloadLatestVersion();
            }
            catch (Exception)
            {
                LogManager.ErrorToast("Could not download latest version. Visit https://www.vendor.example/download/ to find latest installer file");
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            HyperLinkHelper.OpenHyperlink(MainWindowSupport.Model.ConnectModel.ReleaseNotes);
        }
    }
}
