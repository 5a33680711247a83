/*
 * Edits and saves a transform through the shared ImportTransformSupport model. That model is
 * initialized either from a file path and module type or from an existing transform DTO. Import or
 * Return saves, and the window closes only when the save returns true.
 */
using System.Threading.Tasks;

namespace DataStudio.Views.ProjectExplorer
{
  /// <summary>
  /// Interaction logic for ImportTransformWindow.xaml
  /// </summary>
  public partial class ImportTransformWindow : DataStudio.Common.Utilities.ChildWindowBase
  {
    #region Constructor
    public ImportTransformWindow(string filePath, DataStudio.Common.Utilities.Enumerations.ModuleType moduleType)
    {
      // Initialization happens before InitializeComponent, so the XAML loads against a ready
      // model.
      Support.ImportTransformSupport.Model.Initialize(filePath, moduleType);
      InitializeComponent();
    }

    public ImportTransformWindow(DataAccess.DataTransferObjects.TransformDto transform)
    {
      // This constructor starts from an existing transform instead of a file.
      Support.ImportTransformSupport.Model.Initialize(transform);
      InitializeComponent();
    }
    #endregion

    #region Event Handler
    private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      Close();
    }

    private async void ButtonImport_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      await MakeUpdates();
    }

    private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      // force the data model to update
      System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
      // Sends each keystroke to the model immediately, so the save sees the current text even
      // while the box still has focus.
      var binding = textBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
      binding.UpdateSource();
    }
    #endregion

    #region Helpers
    private async Task MakeUpdates()
    {
      bool saved = await Support.ImportTransformSupport.SaveTransform();
      // A false result keeps the window open so the user can correct the input.
      if (!saved) return;
      Close();
    }
    #endregion

    private async void ChildWindowBase_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      switch (e.Key)
      {
        // Return triggers the same save as the Import button.
        case System.Windows.Input.Key.Return:
          await MakeUpdates();
          break;
        default:
          break;
      }
    }
  }
}
