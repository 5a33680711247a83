/*
 * Hosts the project properties tabs. All of its state lives in the shared
 * MainWindowSupport.Model.ProjectPropertiesModel: the tab index, the selected segment and metadata
 * labels, and the label list. Selecting any tab clears both label selections. The commands for the
 * selected label either open a full-window child overlay (add, edit values, change type) or delete
 * the label after a Yes confirmation. Renaming is driven by each label's IsRename flag. Closing
 * resets that flag on every label and then runs the optional callback passed to the constructor.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using static DataStudio.Support.ProjectPropertiesSupport;
using MahApps.Metro.SimpleChildWindow;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Label = DataStudio.BusinessAccess.Label;

namespace DataStudio.Views.ProjectProperties
{
    /// <summary>
    /// Interaction logic for ProjectPropertiesWindow.xaml
    /// </summary>
    public partial class ProjectPropertiesWindow : ChildWindowBase
    {
        /// <summary>
        /// This is the optional callback that runs from the Closing handler; when it is null,
        /// nothing extra happens on close.
        /// </summary>
        private Action onCloseAction;

        public ProjectPropertiesWindow(int index = 0, Action onCloseAction = null)
        {
            InitializeComponent();
            // The tab index is written to the shared model rather than to a control on this
            // window; the default of 0 opens the first tab.
            MainWindowSupport.Model.ProjectPropertiesModel.ProjectPropertyTabIndex = index;
            // ReloadLabelGroups comes from the statically imported ProjectPropertiesSupport and
            // runs before the window is shown, so the tabs list current label groups.
            ReloadLabelGroups();
            this.onCloseAction = onCloseAction;
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SegmentsTabItem_Selected(object sender, RoutedEventArgs e)
        {
            // Both selections are cleared whichever tab is picked, so a label chosen on one tab is
            // not carried over. The other two tab handlers do the same reset.
            MainWindowSupport.Model.ProjectPropertiesModel.SelectedSegmentLabel = null;
            MainWindowSupport.Model.ProjectPropertiesModel.SelectedMetadataLabel = null;
        }

        private void MetaDataTabItem_Selected(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.Model.ProjectPropertiesModel.SelectedSegmentLabel = null;
            MainWindowSupport.Model.ProjectPropertiesModel.SelectedMetadataLabel = null;
        }

        private void AdvancedTabItem_Selected(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.Model.ProjectPropertiesModel.SelectedSegmentLabel = null;
            MainWindowSupport.Model.ProjectPropertiesModel.SelectedMetadataLabel = null;
        }

        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when the box becomes visible, which is when a rename starts. It focuses
            // the box and selects the whole name so that typing replaces it.
            if ((bool)e.NewValue)
            {
                var tb = (TextBox)sender;
                tb.Focus();
                tb.SelectionStart = 0;
                tb.SelectionLength = tb.Text.Length;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The Rename binding is Explicit, so the edited name reaches the label only on Return,
            // Tab or Escape. Escape commits as well.
            if (e.Key == Key.Return || e.Key == Key.Tab || e.Key == Key.Escape)
            {
                ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        private async void ButtonAddSegmentLabel_Click(object sender, RoutedEventArgs e)
        {
            // Segment and metadata labels are created the same way except for IsMetadata: false
            // here, true in the metadata handler. Both start with IsDropdown set to true.
            Label label = new Label { IsMetadata = false, IsDropdown = true };
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new AddLabelWindow(label), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void ButtonAddMetadataLabel_Click(object sender, RoutedEventArgs e)
        {
            Label label = new Label { IsMetadata = true, IsDropdown = true };
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new AddLabelWindow(label), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void SegmentGroup_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Requires a segment label to be selected. A double-click on a label that is being
            // renamed is ignored, so the click stays in the rename box instead of opening the
            // value editor.
            if (MainWindowSupport.Model.ProjectPropertiesModel.SelectedSegmentLabel.IsRename)
            {
                return;
            }

            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new EditLabelValueWindow(MainWindowSupport.Model.ProjectPropertiesModel.SelectedSegmentLabel), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void RenameSegmentLabel_Click(object sender, RoutedEventArgs e)
        {
            // Setting the flag puts the label into its rename state. The name is committed through
            // TextBox_KeyDown, and the flag is cleared for all labels on closing.
            MainWindowSupport.Model.ProjectPropertiesModel.SelectedSegmentLabel.IsRename = true;
        }

        private async void EditSegmentLabelClick(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new EditLabelValueWindow(MainWindowSupport.Model.ProjectPropertiesModel.SelectedSegmentLabel), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void DeleteSegmentLabel_Click(object sender, RoutedEventArgs e)
        {
            var model = MainWindowSupport.Model.ProjectPropertiesModel;
            var message = "Are you sure you want to delete " + model.SelectedSegmentLabel.Name + "?\n\nDeleting a segment event group will permanently delete all segments in your project that use any events in the group.";
            // The dialog offers Yes, No and Cancel, but only Yes deletes; No and Cancel both leave
            // the label as it is.
            var result = System.Windows.MessageBox.Show(message, "Delete confirmation", System.Windows.MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                ProjectPropertiesSupport.DeleteSegmentLabel(model.SelectedSegmentLabel);
            }
        }

        private async void MetadataGroup_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (MainWindowSupport.Model.ProjectPropertiesModel.SelectedMetadataLabel.IsRename)
            {
                return;
            }

            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new EditLabelValueWindow(MainWindowSupport.Model.ProjectPropertiesModel.SelectedMetadataLabel), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void RenameMetadataLabel_Click(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.Model.ProjectPropertiesModel.SelectedMetadataLabel.IsRename = true;
        }

        private async void EditMetadataLabel_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new EditLabelValueWindow(MainWindowSupport.Model.ProjectPropertiesModel.SelectedMetadataLabel), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void ChangeMetadataType_Click(object sender, RoutedEventArgs e)
        {
            // The same selected metadata label is passed to EditLabelTypeWindow along with a false
            // flag.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new EditLabelTypeWindow(MainWindowSupport.Model.ProjectPropertiesModel.SelectedMetadataLabel, false), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void DeleteMetadataLabel_Click(object sender, RoutedEventArgs e)
        {
            var model = MainWindowSupport.Model.ProjectPropertiesModel;
            var message = "Are you sure you want to delete " + model.SelectedMetadataLabel.Name + "?\n\nDeleting a metadata property will permanently delete the property from all files in your project.";
            var result = System.Windows.MessageBox.Show(message, "Delete confirmation", System.Windows.MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                // This is the same ProjectPropertiesSupport method family as the segment delete,
                // reached here through the static import.
                DeleteMetadataLabel(model.SelectedMetadataLabel);
            }
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Clears IsRename on every label in the shared model, so no label is left in its
            // rename state after the window closes.
            foreach (var label in MainWindowSupport.Model.ProjectPropertiesModel.Labels)
            {
                label.IsRename = false;
            }

            // The callback runs after the rename flags are reset, so it sees every label out of
            // rename mode.
            if (onCloseAction != null)
            {
                onCloseAction();
            }
        }
    }
}
