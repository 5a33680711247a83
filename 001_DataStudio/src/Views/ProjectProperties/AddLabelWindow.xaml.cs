/*
 * Creates a new label through the shared ProjectPropertiesSupport.ModelAddLabel model. On confirm,
 * by button or by the Return key, AddNewLabel creates the record. If that succeeds, the window
 * opens a follow-up child window and closes itself: the type editor for a metadata label,
 * otherwise the value editor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using Label = DataStudio.BusinessAccess.Label;

namespace DataStudio.Views.ProjectProperties
{
    public partial class AddLabelWindow
    {
        public AddLabelWindow(Label label)
        {
            // The label is placed in the shared model before InitializeComponent, so the XAML
            // bindings see it when they are created.
            ProjectPropertiesSupport.ModelAddLabel.Label = label;
            InitializeComponent();
        }

        private void NegativeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the metadata window.
        /// </summary>
        private async void OpenMetadataValuesWindow()
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new EditLabelValueWindow(ProjectPropertiesSupport.ModelAddLabel.Label), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        /// <summary>
        /// Opens the metadata editor window.
        /// </summary>
        private async void OpenMetadataEditorWindow()
        {
            // Passes true for isNewLabel, so choosing dropdown there goes on to the value editor.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new EditLabelTypeWindow(ProjectPropertiesSupport.ModelAddLabel.Label, true), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        /// <summary>
        /// If AddNewLabel fails, the window stays open so the input can be corrected. The follow-up
        /// window is started without awaiting, so Close runs while that window is still being
        /// shown.
        /// </summary>
        private void MakeChanges()
        {
            // Create record
            var success = ProjectPropertiesSupport.ModelAddLabel.AddNewLabel();
            if (success)
            {
                if (ProjectPropertiesSupport.ModelAddLabel.Label.IsMetadata)
                {
                    OpenMetadataEditorWindow();
                }
                else
                {
                    OpenMetadataValuesWindow();
                }

                Close();
            }
        }

        private void PositiveButton_Click(object sender, RoutedEventArgs e)
        {
            MakeChanges();
        }

        private void InputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
            // The text box binding is pushed to the model first, because a TextBox binding
            // normally updates on lost focus and the typed text would otherwise not reach
            // AddNewLabel.
            MakeChanges();
        }
    }
}
