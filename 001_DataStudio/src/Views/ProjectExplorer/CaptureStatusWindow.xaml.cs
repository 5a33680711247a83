/*
 * Shows capture and upload status in a child window. Loading it refreshes the connection model's
 * grid list. The refresh button updates capture state and upload status, then rebuilds the grid
 * list. Closing it starts the upload status timer.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System.Windows;

namespace DataStudio.Views.ProjectExplorer
{
    /// <summary>
    /// Interaction logic for CaptureStatusWindow.xaml
    /// </summary>
    public partial class CaptureStatusWindow : ChildWindowBase
    {
        public CaptureStatusWindow()
        {
            InitializeComponent();
        }

        private void ChildWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, including when the close is cancelled elsewhere, because the
            // event arguments are never checked.
            ProjectExplorerSupport.StartUploadStatusTimer();
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.Model.ConnectModel.RefreshListForGridView();
        }


        private void RefreshStatusButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.Model.ConnectModel.RefreshCaptureState();
            ProjectExplorerSupport.Model.RefreshUploadStatus();
            // Rebuilds the grid list only after both status refreshes have run.
            MainWindowSupport.Model.ConnectModel.RefreshListForGridView();
        }
    }
}
