/*
 * Edits the colour of one label value kept in EditLabelValueColorSupport.Model, which is set
 * before InitializeComponent so bindings see it. Done saves through UpdateLabelValueColor and
 * closes. Cancel closes only after a Yes answer, and each colour picker change asks the support
 * class to check for a standard colour.
 */
using System.Windows;
using DataStudio.BusinessAccess;
using DataStudio.Support;

namespace DataStudio.Views.ProjectProperties
{
    public partial class EditLabelValueColorWindow
    {
        public EditLabelValueColorWindow(LabelValue labelValue)
        {
            EditLabelValueColorSupport.Model.LabelValue = labelValue;
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            var message = Properties.Resources.MessageConfirmCancel;

            var messageBoxResult = MessageBox.Show(message, Properties.Resources.TitleConfirmCancel,
                MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            // Answering No keeps the window open with its edits in place.
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                Close();
            }
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            EditLabelValueColorSupport.UpdateLabelValueColor();
            Close();
        }

        private void ColorPicker_CheckForStandardColor(object sender, RoutedEventArgs e)
        {
            EditLabelValueColorSupport.CheckForStandardColor();
        }
    }
}
