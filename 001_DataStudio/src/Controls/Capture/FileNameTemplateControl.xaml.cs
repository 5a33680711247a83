/*
 * Code-behind for a capture control with three handlers. One button opens the project properties
 * window on its metadata tab. Another button opens a file name template child window for the
 * current project's settings. Any edit to the text box clears the shared capture model's
 * NeedsFileName flag.
 */
using System.Windows;
using System.Windows.Controls;
using DataStudio.Properties;
using DataStudio.Models.ProjectProperties;
using DataStudio.Support;
using static DataStudio.Support.MainWindowSupport;
using static DataStudio.Support.CaptureDataSupport;
using MahApps.Metro.SimpleChildWindow;
using DataStudio.Views.Capture;

namespace DataStudio.Controls.Capture
{
    /// <summary>
    /// Interaction logic for FileNameTemplateControl.xaml
    /// </summary>
    public partial class FileNameTemplateControl : UserControl
    {
        public FileNameTemplateControl()
        {
            InitializeComponent();
        }

        private async void OpenMetadataLabelConfigButton_Click(object sender, RoutedEventArgs e)
        {
            await MainWindowSupport.Model.ProjectPropertiesModel.OpenProjectPropertiesWindow(ProjectPropertiesViewModel.Tab.Metadata);
        }

        private async void ButtonFileTemplateSettings_Click(object sender, RoutedEventArgs e)
        {
            // These two calls run before Settings is read below, so the child window gets the
            // settings as saved here.
            CaptureDataSupport.SetLastUsedLabels();
            SettingsSupport.SaveProjectSettings();

            var settingsDto = ProjectExplorerSupport.Model.CurrentProject.Settings;

            var childWindow = new FileNameTemplateWindow(settingsDto);
            // Because this call is awaited, the handler resumes only after the full-window overlay
            // child window closes.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, childWindow, ChildWindowManager.OverlayFillBehavior.FullWindow);

        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            //The file name has been modified, this should reset for a new file
            CaptureDataSupport.Model.NeedsFileName = false;
        }
    }
}
