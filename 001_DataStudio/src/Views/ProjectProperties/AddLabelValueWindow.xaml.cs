/*
 * Adds a new value to the label passed to the constructor, through the shared ModelAddLabelValue
 * model, which is seeded with that label before any input arrives. The Done button and the Return
 * key both lead to MakeChanges. MakeChanges trims the input and closes without adding anything if
 * the input is blank. If the add fails, or if "create another" is set, the window stays open.
 * Color picker events are handed to EditLabelValueColorSupport.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using static DataStudio.Support.ProjectPropertiesSupport;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Label = DataStudio.BusinessAccess.Label;

namespace DataStudio.Views.ProjectProperties
{
    /// <summary>
    /// Interaction logic for AddLabelValueWindow.xaml
    /// </summary>
    public partial class AddLabelValueWindow : ChildWindowBase
    {
        public AddLabelValueWindow(Label label)
        {
            InitializeComponent();
            // The model is seeded with the label here, so that later AddLabelValue calls apply to
            // this label.
            ModelAddLabelValue.InitializeModel(label);
        }

        private void NegativeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MakeChanges()
        {
            // The null-conditional turns a missing Input into null, which the next check treats
            // the same as empty text.
            var input = ModelAddLabelValue.Input?.Trim();
            // Blank input is not an error: "   " trims to "", and the window just closes without
            // adding a value.
            if (string.IsNullOrEmpty(input))
            {
                Close();
                return;
            }

            bool isSuccess = ModelAddLabelValue.AddLabelValue(input);
            // A failed add returns without closing, so the user can correct the value; nothing is
            // reported from this method.
            if (!isSuccess)
            {
                return;
            }

            // Create another label
            if (ModelAddLabelValue.IsCreateAnother)
            {
                return;
            }

            Close();
        }

        private void PositiveButton_Click(object sender, RoutedEventArgs e)
        {
            MakeChanges();
        }

        private void InputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The binding is pushed by hand so Input holds the current text before MakeChanges
            // reads it. Other keys pass through untouched.
            if (e.Key == Key.Return)
            {
                ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
                MakeChanges();
            }
        }

        private void ColorPicker_CheckForStandardColor(object sender, RoutedEventArgs e)
        {
            // The color check is delegated entirely to EditLabelValueColorSupport; this window
            // keeps no color state of its own.
            EditLabelValueColorSupport.CheckForStandardColor();
        }
    }
}
