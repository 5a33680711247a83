/*
 * Prepares the shared ImportPythonModelSupport model with a local file path and lets the user save
 * it as a knowledge pack. The window stays open when saving reports failure.
 */
namespace DataStudio.Views.ProjectExplorer
{
  /// <summary>
  /// Interaction logic for ImportModelWindow.xaml
  /// </summary>
  public partial class ImportModelWindow : DataStudio.Common.Utilities.ChildWindowBase
  {
    #region Constructor
    public ImportModelWindow(string filePath)
    {
      // Resets first so no values from an earlier import carry over before the new path is set.
      Support.ImportPythonModelSupport.Model.Reset();
      Support.ImportPythonModelSupport.Model.LocalFilePath = filePath;
      InitializeComponent();
    }
    #endregion

    #region Event Handler
    private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      Close();
    }

    private void ButtonImport_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      MakeUpdates();
    }

    private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      // force the data model to update
      System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
      // Without this, a TextBox.Text binding would normally update its source only when focus is
      // lost. The model would then miss the latest text if Import were clicked directly.
      var binding = textBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
      binding.UpdateSource();
    }
    #endregion

    #region Helpers
    private async void MakeUpdates()
    {
      // A false result leaves the window open; a true one closes it.
      var result = await Support.ImportPythonModelSupport.SaveKnowledgePack();
      if (!result) return;
      Close();
    }
    #endregion
  }
}
