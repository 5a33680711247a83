/*
 * Creates a new project from a small dialog. The shared ProjectCreateSupport.Model holds the name
 * and target folder. The name box writes into it on each keystroke, and the folder picker writes
 * the chosen folder into it. The Done button and the Return key both run MakeUpdates, which
 * validates the model, creates the project, closes this window and then opens the created project.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataStudio.Views.Project
{
    public partial class NewProjectWindow : ChildWindowBase
    {
        public NewProjectWindow()
        {
            // The default name goes into the model before InitializeComponent, so the name box
            // shows it as soon as its binding is built.
            ProjectCreateSupport.Model.ProjectName = DataStudio.Properties.Resources.DefaultProjectName;
            InitializeComponent();
        }

        private void ProjectNameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Pushes each keystroke into the model, so validation sees the current text even when
            // Return is pressed while the box still has focus.
            ProjectNameBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the button disabled while creation runs so a second click cannot start another
            // one; the finally block re-enables it even if MakeUpdates throws.
            ButtonOk.IsEnabled = false;
            try
            {
                await MakeUpdates();
            }
            finally
            {
                ButtonOk.IsEnabled = true;
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the picker at the model's current folder. A cancelled dialog leaves the folder
            // unchanged.
            CommonOpenFileDialog dialog = new CommonOpenFileDialog{IsFolderPicker = true, InitialDirectory = ProjectCreateSupport.Model.ProjectDirectoryPath};
            CommonFileDialogResult result = dialog.ShowDialog();

            if (result == CommonFileDialogResult.Ok)
            {
                ProjectCreateSupport.Model.ProjectDirectoryPath = dialog.FileName;
            }
        }

        private async void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Return takes the same validate-create-open path as the Done button.
                    await MakeUpdates();
                    break;
            }
        }

        private async Task MakeUpdates()
        {
            bool isValid = ProjectCreateSupport.RunValidationRules();
            if (!isValid)
            {
                return;
            }

            // A null summary means creation did not happen, so the window stays open.
            ProjectSummary projectSummary = ProjectCreateSupport.CreateProject();

            if (projectSummary == null)
            {
                return;
            }

            // Closes this dialog before opening the project, so the dialog is gone while the
            // project loads.
            Close();
            // Open the new project right away
            await ProjectSelectSupport.OpenProject(projectSummary, true, true);
        }

    }
}
