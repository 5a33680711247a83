/*
 * Lets the user switch a label between dropdown and text entry, keeping the choice in
 * ProjectPropertiesSupport.ModelEditLabelType. The constructor checks the matching radio button
 * while isLoading is true, so the Checked handlers update the model without counting a user
 * change. On confirm, the label is written back only when a radio was changed by the user. A new
 * label that ends up as a dropdown then goes on to the value editor.
 */
using System.Windows;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using Label = DataStudio.BusinessAccess.Label;

namespace DataStudio.Views.ProjectProperties
{
    public partial class EditLabelTypeWindow
    {
        /// <summary>
        /// Set only by a radio check after construction; it decides whether the confirm button
        /// saves the type.
        /// </summary>
        private bool isChanges;
        private readonly bool isLoading;

        public EditLabelTypeWindow(Label label, bool isNewLabel)
        {
            isLoading = true;
            InitializeComponent();

            ProjectPropertiesSupport.ModelEditLabelType.Label = label;
            ProjectPropertiesSupport.ModelEditLabelType.IsNewLabel = isNewLabel;

            // Checking a radio fires its Checked handler, which sets IsDropdown to the value it
            // already has.
            if (ProjectPropertiesSupport.ModelEditLabelType.IsDropdown)
            {
                RadioDropdown.IsChecked = true;
            }
            else
            {
                RadioText.IsChecked = true;
            }

            isLoading = false;
        }

        private async void OpenMetadataValuesWindow()
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new EditLabelValueWindow(ProjectPropertiesSupport.ModelEditLabelType.Label), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void PositiveButton_Click(object sender, RoutedEventArgs e)
        {
            if (isChanges)
            {
                ProjectPropertiesSupport.ModelEditLabelType.Label.IsDropdown = ProjectPropertiesSupport.ModelEditLabelType.IsDropdown;
                var results = ProjectPropertiesSupport.ModelEditLabelType.Label.Update();
                // When the update fails, an error toast is shown and the window stays open without
                // opening the value editor.
                if (!results.Success)
                {
                    results.PrintErrorToast("Could not update type");
                    return;
                }
            }

            // For example, a new label switched to dropdown is updated, then the value editor
            // opens, then this window closes. A new label left as text entry just closes.
            if (ProjectPropertiesSupport.ModelEditLabelType.IsNewLabel && ProjectPropertiesSupport.ModelEditLabelType.IsDropdown)
            {
                OpenMetadataValuesWindow();
            }

            Close();
        }

        /*
         * Change to dropdown menu
         */

        private void RadioDropdown_Checked(object sender, RoutedEventArgs e)
        {
            ProjectPropertiesSupport.ModelEditLabelType.IsDropdown = true;
            if (!isLoading)
            {
                isChanges = true;
            }
        }

        /*
         * Change to text entry
         */

        private void RadioText_Checked(object sender, RoutedEventArgs e)
        {
            ProjectPropertiesSupport.ModelEditLabelType.IsDropdown = false;

            if (!isLoading)
            {
                isChanges = true;
            }
        }
    }
}
