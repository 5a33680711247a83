/*
 * Renames a knowledge pack from a dialog: the text box starts with the current name, and OK or
 * Enter runs RenameKnowledgePack behind a wait cursor. The typed name is checked with
 * KnowledgePackSupport.RunValidationName first. Only if that passes is it assigned and saved with
 * Update, after which a success toast shows and the dialog closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.ProjectExplorer;
using DataStudio.Support;

namespace DataStudio.Views.ProjectExplorer
{
    /// <summary>
    ///     Interaction logic for RenameKnowledgePackWindow.xaml
    /// </summary>
    public partial class RenameKnowledgePackWindow
    {
        private readonly KnowledgePack knowledgePack;

        public RenameKnowledgePackWindow(KnowledgePack knowledgePack)
        {
            this.knowledgePack = knowledgePack;
            InitializeComponent();

            this.TextBoxKnowledgePackName.Text = this.knowledgePack.Name;
            this.TextBoxKnowledgePackName.SelectAll();
        }

        #region event handlers

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        public void RenameKnowledgePack()
        {
            var newNameTemp = this.TextBoxKnowledgePackName.Text;
            var success = KnowledgePackSupport.RunValidationName(this.knowledgePack, this.TextBoxKnowledgePackName.Text);
            // A failed validation leaves the dialog open with the knowledge pack's name unchanged.
            if (!success) return;

            this.knowledgePack.Name = newNameTemp;

            var update = this.knowledgePack.Update();
            // If saving fails, the dialog stays open so the user can retry or cancel.
            if (!update.Success)
            {
                update.PrintErrorToast("Could not rename model");
                return;
            }

            LogManager.SuccessToast("Model updated");
            this.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.MakeUpdates();
        }

        /// <summary>
        /// Enter is caught in the preview phase, so it triggers the rename even while the text box
        /// has focus.
        /// </summary>
        private void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key;
            if (key == Key.Return)
            {
                this.MakeUpdates();
            }
        }

        private void MakeUpdates()
        {
            Cursor = Cursors.Wait;
            this.RenameKnowledgePack();
            Cursor = null;
        }
    }
}
