using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.Properties;
using DataStudio.Support;
using Microsoft.Win32;

namespace DataStudio.Views.Import
{
    /// <summary>
    /// Window for importing a knowledge pack
    /// </summary>
    public partial class ImportKnowledgePackWindow : ChildWindowBase
    {
        /// <summary>
        /// Constructor
        /// </summary> 
        public ImportKnowledgePackWindow(string dllLocation)
        {
            // Clears leftovers from an earlier import before the new paths are set; resetting
            // after SetupFilePaths would wipe them.
            ImportKnowledgePackSupport.Model.Reset();
            ImportKnowledgePackSupport.SetupFilePaths(dllLocation);

            InitializeComponent();
        }
        /// <summary>
        /// Asks for confirmation and closes the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            string message = Properties.Resources.MessageConfirmCancel;

            MessageBoxResult result = MessageBox.Show(message, Properties.Resources.TitleConfirmCancel, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

            if (result == MessageBoxResult.Yes)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Saves the knowledge pack and closes the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            MakeUpdates();
        }

        /// <summary>
        /// Opens file dialog allows user set file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDllFilePath_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the model unchanged if the dialog is cancelled.
            OpenFileDialog dialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = Properties.Resources.FilterDllFile
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                //Set Path
                ImportKnowledgePackSupport.Model.LocalFilePath = dialog.FileName;
            }
        }

        /// <summary>
        /// Opens file dialog allows user set file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonModelJsonFilePath_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the model unchanged if the dialog is cancelled.
            OpenFileDialog dialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = Properties.Resources.FilterModelJson
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                //Set Path
                ImportKnowledgePackSupport.Model.ModelJsonFileLocation = dialog.FileName;
            }
        }

        /// <summary>
        /// Resets on every close, including after a successful save, so the shared model never
        /// carries paths into the next opening.
        /// </summary>
        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            ImportKnowledgePackSupport.Model.Reset();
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
        /// Enter and Done both come here; if saving fails the window stays open so the user can
        /// correct the paths.
        /// </summary>
        private void MakeUpdates()
        {
            bool success = ImportKnowledgePackSupport.SaveKnowledgePack();

            if (!success)
            {
                return;
            }

            this.Close();
        }

        /// <summary>
        /// Force textbox to update the model on change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Pushes each keystroke to the model, so pressing Enter saves the text as typed.
            // Assumes the sender is a TextBox with a Text binding, or this throws.
            TextBox textBox = sender as TextBox;
            textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
    }
}
