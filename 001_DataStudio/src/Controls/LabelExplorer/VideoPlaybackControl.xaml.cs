/*
 * Code-behind for the video playback toolbar and its menu. Each handler forwards the user's action
 * to shared objects reached through the static MainWindowSupport: trim and looping go to its
 * MediaDataModel, playback speed goes to the label-mode window's MediaView, and floating or
 * docking goes to that window's ProjectPane. This control keeps no state of its own apart from the
 * check marks on the five speed options. Those check marks are kept in step with the speed it last
 * set.
 */
using DataStudio.Common.Utilities;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DataStudio.Controls.LabelExplorer
{
    /// <summary>
    /// Interaction logic for VideoPlaybackControl.xaml
    /// </summary>
    public partial class VideoPlaybackControl : UserControl
    {
        public VideoPlaybackControl()
        {
            InitializeComponent();
        }

        private void ButtonTrimStart_Click(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.Model.MediaDataModel.PlaceTrimVideoStart();
        }

        private void ButtonTrimEnd_Click(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.Model.MediaDataModel.PlaceTrimVideoEnd();
        }

        private void VideoMenu_Click(object sender, RoutedEventArgs e)
        {
            // The cast assumes this handler is attached to a Button. The menu opens at the mouse
            // pointer rather than under the button.
            ContextMenuHelper.OpenContextMenu((System.Windows.Controls.Button)sender, System.Windows.Controls.Primitives.PlacementMode.MousePoint);
        }

        private void IsLoopingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the shared flag, so the menu item acts as an on/off toggle.
            MainWindowSupport.Model.MediaDataModel.IsLooping = !MainWindowSupport.Model.MediaDataModel.IsLooping;
        }

        private void PlaybackSpeed_0(object sender, RoutedEventArgs e)
        {
            // The five PlaybackSpeed handlers pass indexes 0 to 4, which SetSpeedRatio maps to
            // speeds from 0.25 up to 2.
            SetSpeedRatio(0);
        }

        private void PlaybackSpeed_1(object sender, RoutedEventArgs e)
        {
            SetSpeedRatio(1);
        }

        private void PlaybackSpeed_2(object sender, RoutedEventArgs e)
        {
            SetSpeedRatio(2);
        }

        private void PlaybackSpeed_3(object sender, RoutedEventArgs e)
        {
            SetSpeedRatio(3);
        }

        private void PlaybackSpeed_4(object sender, RoutedEventArgs e)
        {
            SetSpeedRatio(4);
        }

        private void ResetSpeedOptions()
        {
            // All five options are cleared first so that SetSpeedRatio leaves exactly one checked,
            // which makes them behave like a radio group.
            SpeedOption0.IsChecked = false;
            SpeedOption1.IsChecked = false;
            SpeedOption2.IsChecked = false;
            SpeedOption3.IsChecked = false;
            SpeedOption4.IsChecked = false;
        }

        /// <summary>
        /// For example, index 3 checks SpeedOption3 and sets SpeedRatio to 1.5. An index outside 0
        /// to 4 matches no case, so all options stay unchecked and the speed is left unchanged.
        /// </summary>
        private void SetSpeedRatio(int index)
        {
            ResetSpeedOptions();
            switch (index)
            {
                case 0:
                    SpeedOption0.IsChecked = true;
                    MainWindowSupport.LabelModeWindow.MediaView.SpeedRatio = 0.25;
                    break;
                case 1:
                    SpeedOption1.IsChecked = true;
                    MainWindowSupport.LabelModeWindow.MediaView.SpeedRatio = 0.5;
                    break;
                case 2:
                    SpeedOption2.IsChecked = true;
                    MainWindowSupport.LabelModeWindow.MediaView.SpeedRatio = 1;
                    break;
                case 3:
                    SpeedOption3.IsChecked = true;
                    MainWindowSupport.LabelModeWindow.MediaView.SpeedRatio = 1.5;
                    break;
                case 4:
                    SpeedOption4.IsChecked = true;
                    MainWindowSupport.LabelModeWindow.MediaView.SpeedRatio = 2;
                    break;
            }
        }


        private void FloatMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            // Chooses the action from the pane's current state, so repeated clicks alternate
            // between floating and docked.
            if (MainWindowSupport.LabelModeWindow.ProjectPane.IsFloating)
                MainWindowSupport.LabelModeWindow.ProjectPane.Dock();
            else
                MainWindowSupport.LabelModeWindow.ProjectPane.Float();
        }


        private void ButtonTrimVideo_Click(object sender, RoutedEventArgs e)
        {
            MainWindowSupport.Model.MediaDataModel.SaveTrimVideoValues();
        }

        private async void KeyboardShortcutsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var child = new Views.Common.KeyboardShortcutWindow();
            // The child window covers the whole current window, and the handler awaits it until it
            // is closed.
            await MahApps.Metro.SimpleChildWindow.ChildWindowManager
                                        .ShowChildWindowAsync(MainWindowSupport.CurrentWindow, child, ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void MenuItemOpenInExplorer_Click(object sender, RoutedEventArgs e)
        {
            // The model comes from the clicked item's DataContext, not from
            // MainWindowSupport.Model.
            var mediaDataModel = (sender as System.Windows.Controls.MenuItem).DataContext as MediaDataModel;
            FileOperations.OpenInExplorer(mediaDataModel.CurrentMediaSourcePath);
        }
    }
}
