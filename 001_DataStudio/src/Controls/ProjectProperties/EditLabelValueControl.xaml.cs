/*
 * Code-behind for editing the values of a label. Loaded takes an EditLabelValueModel from
 * DataContext, and every handler works through it, so Loaded must run first. Context-menu handlers
 * rename, recolor or delete the selected value. A button opens a window for adding values once a
 * segment-label check passes. Unloading clears the rename flag on each value of the label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.Models.ProjectProperties;
using DataStudio.Support;
using DataStudio.Views.ProjectProperties;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Controls.ProjectProperties
{
    /// <summary>
    /// Interaction logic for EditLabelValueControl.xaml
    /// </summary>
    public partial class EditLabelValueControl
    {
        /// <summary>
        /// Null until Loaded runs, or if DataContext is not an EditLabelValueModel. The handlers
        /// use it without a null check.
        /// </summary>
        private EditLabelValueModel model;

        public EditLabelValueControl()
        {
            InitializeComponent();
        }

        #region Event Handlers

        private void MenuItemRename_Click(object sender, RoutedEventArgs e)
        {
            // Rename and color editing need a selected value. Delete has no such guard in this
            // control.
            if (model.SelectedLabelValue == null) return;

            model.SelectedLabelValue.IsRename = true;
        }

        private async void MenuItemEditColor_Click(object sender, RoutedEventArgs e)
        {
            if (model.SelectedLabelValue == null) return;

            // Awaited, so the handler resumes only after the child window closes. The overlay
            // covers the whole current main window.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new EditLabelValueColorWindow(model.SelectedLabelValue), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            model.DeleteLabelValue();
        }

        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the box becomes visible. Hiding it changes nothing.
            if ((bool)e.NewValue)
            {
                TextBox box = (TextBox)sender;

                box.Focus();

                // Selecting all of the text lets typing replace the old value in one step.
                box.SelectionStart = 0;
                box.SelectionLength = box.Text.Length;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The TextBox binding uses UpdateSourceTrigger=Explicit, so typed text reaches Rename
            // only here; Return, Tab and Escape all commit, and Escape does not discard the edit.
            if (e.Key == Key.Return || e.Key == Key.Tab || e.Key == Key.Escape)
            {
                ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        private async void ButtonAddEvent_Click(object sender, RoutedEventArgs e)
        {
            bool checkForSegmentLabelErrors = model.CheckForSegmentLabel();
            // Adding stops here when the segment-label check returns false.
            if (!checkForSegmentLabelErrors) return;

            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new AddLabelValueWindow(model.Label), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        #region User Control 

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            model = this.DataContext as EditLabelValueModel;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Resetting IsRename keeps any value from staying in rename mode the next time the
            // control is shown.
            if (model.Label == null) return;

            foreach (BusinessAccess.LabelValue labelValue in model.Label.LabelValues)
            {
                labelValue.IsRename = false;
            }
        }

        #endregion

        #endregion
    }
}
