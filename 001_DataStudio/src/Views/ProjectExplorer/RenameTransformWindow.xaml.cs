/*
 * Renames a business transform. The constructor prefills and selects its current name. OK or
 * Return validates the entered text, sets and persists the new trimmed name, renames the matching
 * graph sensor and closes. Validation failure or a failed update leaves the window open.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace DataStudio.Views.ProjectExplorer
{
  /// <summary>
  /// Interaction logic for RenameTransformWindow.xaml
  /// </summary>
  public partial class RenameTransformWindow : DataStudio.Common.Utilities.ChildWindowBase
  {
    /// <summary>
    /// The transform that is renamed in place.
    /// </summary>
    private BusinessAccess.Transform transform;

    #region Constructor
    public RenameTransformWindow(BusinessAccess.Transform transform)
    {
      this.transform = transform;
      InitializeComponent();
      // Selecting the prefilled name lets typing replace it at once.
      TextBoxTransformName.Text = this.transform.Name;
      TextBoxTransformName.SelectAll();
    }
    #endregion

    #region Event Handler
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    public void Rename()
    {
      string newName = TextBoxTransformName.Text.Trim();
      
      // Nothing is changed when validation fails.
      var isValid = Support.TransformSupport.RunValidationName(transform, TextBoxTransformName.Text);
      if (!isValid) return;

      transform.Name = newName;
      var result = transform.Update();
      // A failed update shows an error toast and keeps the window open.
      if (!result.Success)
      {
        result.PrintErrorToast("Could not rename transform");
        return;
      }

      // Runs only after a successful update, so the graph sensor stays in step with the saved
      // name.
      DataStudio.Support.GraphSupport.RenameTransformSensor(transform);
      DataStudio.Support.LogManager.SuccessToast("Transform updated");
      Close();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
      MakeUpdates();
    }
    #endregion

    private void ChildWindowBase_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      switch(e.Key)
      {
        case System.Windows.Input.Key.Return: MakeUpdates(); break;
        default: break;
      }
    }

    private void MakeUpdates()
    {
      // Rename runs synchronously, so the wait cursor covers all of it. Setting Cursor to null
      // restores the inherited cursor.
      Cursor = Cursors.Wait;
      Rename();
      Cursor = null;
    }
  }
}
