/*
 * Shows a label's values by storing the label in ProjectPropertiesSupport.ModelEditLabelValue
 * before InitializeComponent; the confirm button only closes the window.
 */
using System.Windows;
using DataStudio.Support;
using Label = DataStudio.BusinessAccess.Label;

namespace DataStudio.Views.ProjectProperties
{
    public partial class EditLabelValueWindow
    {
        public EditLabelValueWindow(Label label)
        {
            ProjectPropertiesSupport.ModelEditLabelValue.Label = label;
            InitializeComponent();
        }

        private void PositiveButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
