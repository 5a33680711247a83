/*
 * Fills five grids with keyboard and mouse shortcut descriptions, one list each for graphing,
 * segments, video, audio and trim mode. Every list is built in the constructor after
 * InitializeComponent, because the grids it assigns to are created there. The step sizes in the
 * video, audio and trim text come from the label explorer settings when a project is open, and
 * from fixed fallbacks otherwise. They are formatted into the strings once, so the text does not
 * change while the window stays open. A wheel handler moves the outer scroll viewer, and the close
 * button dismisses the window.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.Models.Common;
using DataStudio.Support;

namespace DataStudio.Views.Common
{
    /// <summary>
    /// Interaction logic for KeyboardShortcutWindow.xaml
    /// </summary>
    public partial class KeyboardShortcutWindow : ChildWindowBase
    {
        /// <summary>
        /// Group labels stored on each KeyboardShortcut entry through its Group property; declaring
        /// them once keeps the text identical across the entries that share a group.
        /// </summary>
        const string GROUP_GRAPHING = "Graphing";
        const string GROUP_SEGMENTS = "Segments";
        const string GROUP_VIDEO = "Video";
        const string GROUP_AUDIO = "Audio";
        const string GROUP_TRIM = "Trim Mode";

        public KeyboardShortcutWindow()
        {
            InitializeComponent();

            // The left and right arrow rows depend on which toggle, select or move, is active, so
            // the same key appears twice with different meanings.
            var graphShortcuts = new List<KeyboardShortcut>()
            {
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Mouse Scroll", Description = "Zoom in/out of graph"},
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Mouse Scroll + Alt", Description = "Move the zoom window left/right" },
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Double click on graph", Description = "Reset zoom level (zoom out)"},
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Double click on segment", Description = "Magnify segment location"},
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Left click + Drag", Description = "Zoom in to graph" },
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Right click", Description = "Add a segment"},
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Right click + Drag", Description = "Add a segment"},
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Alt + A", Description = "Add a segment to the start/end location of the file"},
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Left Arrow (Select Toggled)", Description = "Select previous segment"},
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Right Arrow (Select Toggled)", Description = "Select next segment"},
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Left Arrow (Move Toggled)", Description = "Move segment left"},
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Right Arrow (Move Toggled)", Description = "Move segment right"},
                new KeyboardShortcut(){ Group = GROUP_GRAPHING, Shortcut = "Ctrl + R", Description = "Reset track heights to fill available space"},
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Ctrl + Alt + F", Description = "Find file by UUID" },
            };

            // Assigning ItemsSource replaces whatever the grid held. A List is not observable, so
            // later changes to this list would not refresh the grid.
            GraphShortcuts.ItemsSource = graphShortcuts;

            // These entries repeat the arrow-key rows from the graphing list, so the same keys are
            // described in both grids.
            var segmentShortcuts = new List<KeyboardShortcut>()
            {
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Left Arrow (Select Toggled)", Description = "Select previous segment" },
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Right Arrow (Select Toggled)", Description = "Select next segment" },
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Left Arrow (Move Toggled)", Description = "Move segment left"},
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Right Arrow (Move Toggled)", Description = "Move segment right"},
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Ctrl + A", Description = "Select all segment labels"},
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Ctrl + E", Description = "Edit selected segment labels"},
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Ctrl + Shift + E", Description = "Edit selected segment location"},
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Delete", Description = "Delete selected segment labels" },
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Ctrl + L", Description = "Adjust the location of selected segments" },
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Ctrl + Shift + L", Description = "Adjust the length of selected segments" },
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Ctrl + Alt + L", Description = "Adjust the size of selected segments" },
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Ctrl + H", Description = "Hide non-selected segment labels" },
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Ctrl + M", Description = "Magnify segment location" },
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Ctrl + F", Description = "Find segment by UUID"},
                new KeyboardShortcut(){ Group = GROUP_SEGMENTS, Shortcut = "Double click segment label", Description = "Magnify segment location"},
            };

            SegmentShortcuts.ItemsSource = segmentShortcuts;

            // Step size shown for the Ctrl variants. With a project open it is read from the label
            // explorer model, otherwise 30 is used. For example, a configured value of 10 with a
            // project open gives "Step forward 10 frames"; with no project the text reads "Step
            // forward 30 frames".
            int videoBackForwardCount = ProjectExplorerSupport.Model.IsProjectOpen ? LabelExplorerSupport.Model.StepForwardLengthVideo : 30;

            // The Alt-only rows keep a fixed one-frame step; only the Ctrl rows use the computed
            // count.
            var videoShortcuts = new List<KeyboardShortcut>()
            {
                new KeyboardShortcut(){ Group = GROUP_VIDEO, Shortcut = "Spacebar", Description = "Pause/Play" },
                new KeyboardShortcut(){ Group = GROUP_VIDEO, Shortcut = "Right Arrow + Alt", Description = "Step forward 1 frame" },
                new KeyboardShortcut(){ Group = GROUP_VIDEO, Shortcut = "Right Arrow + Alt + Ctrl", Description = $"Step forward {videoBackForwardCount} frames (Configured in settings)" },
                new KeyboardShortcut(){ Group = GROUP_VIDEO, Shortcut = "Left Arrow + Alt", Description = "Step backward 1 frame"},
                new KeyboardShortcut(){ Group = GROUP_VIDEO, Shortcut = "Left Arrow + Alt + Ctrl", Description = $"Step backward {videoBackForwardCount} frames (Configured in settings)" },
                new KeyboardShortcut(){ Group = GROUP_VIDEO, Shortcut = "Alt + V", Description = "Add a segment at the current media player location" },
                new KeyboardShortcut(){ Group = GROUP_VIDEO, Shortcut = "Alt + B", Description = "Move media player to selected segment location" },
            };

            VideoShortcuts.ItemsSource = videoShortcuts;

            // Same rule as the video count but in milliseconds, with 1000 as the no-project
            // fallback; the Alt-only rows state a fixed 100 ms.
            int audioBackForwardCount = ProjectExplorerSupport.Model.IsProjectOpen ? LabelExplorerSupport.Model.StepForwardLengthAudio : 1000;

            var audioShortcuts = new List<KeyboardShortcut>()
            {
                new KeyboardShortcut(){ Group = GROUP_AUDIO, Shortcut = "Spacebar", Description = "Pause/Play" },
                new KeyboardShortcut(){ Group = GROUP_AUDIO, Shortcut = "Right Arrow + Alt", Description = "Step forward 100 ms" },
                new KeyboardShortcut(){ Group = GROUP_AUDIO, Shortcut = "Right Arrow + Alt + Ctrl", Description = $"Step forward {audioBackForwardCount} ms (Configured in settings)" },
                new KeyboardShortcut(){ Group = GROUP_AUDIO, Shortcut = "Left Arrow + Alt", Description = "Step backward 100 ms"},
                new KeyboardShortcut(){ Group = GROUP_AUDIO, Shortcut = "Left Arrow + Alt + Ctrl", Description = $"Step backward {audioBackForwardCount} ms (Configured in settings)" },
                new KeyboardShortcut(){ Group = GROUP_AUDIO, Shortcut = "Alt + V", Description = "Add a segment at the current media player location" },
                new KeyboardShortcut(){ Group = GROUP_AUDIO, Shortcut = "Alt + B", Description = "Move media player to selected segment location" },
            };

            AudioShortcuts.ItemsSource = audioShortcuts;

            // Trim steps are counted in samples. 100 is used when no project is open, and the
            // Alt-only rows state a single sample.
            int trimBackForwardCount = ProjectExplorerSupport.Model.IsProjectOpen ? LabelExplorerSupport.Model.StepForwardLengthTrim : 100;

            var trimShortcuts = new List<KeyboardShortcut>()
            {
                new KeyboardShortcut(){ Group = GROUP_TRIM, Shortcut = "I", Description = "Place Trim Start (In)" },
                new KeyboardShortcut(){ Group = GROUP_TRIM, Shortcut = "O", Description = "Place Trim End (Out)" },
                new KeyboardShortcut(){ Group = GROUP_TRIM, Shortcut = "Right Arrow + Alt", Description = "Step forward 1 sample" },
                new KeyboardShortcut(){ Group = GROUP_TRIM, Shortcut = "Right Arrow + Alt + Ctrl", Description = $"Step forward {trimBackForwardCount} samples (Configured in settings)" },
                new KeyboardShortcut(){ Group = GROUP_TRIM, Shortcut = "Left Arrow + Alt", Description = "Step backward 1 sample"},
                new KeyboardShortcut(){ Group = GROUP_TRIM, Shortcut = "Left Arrow + Alt + Ctrl", Description = $"Step backward {trimBackForwardCount} samples (Configured in settings)" }
            };

            TrimModeShortcuts.ItemsSource = trimShortcuts;

        }
        /// <summary>
        /// Passes wheel movement to the outer scroll viewer. Delta is positive when the wheel turns
        /// away from the user, so subtracting it scrolls up. An offset of 300 with a Delta of 120
        /// becomes 180, and a Delta of -120 gives 420.
        /// </summary>
        private void DataGridShortcuts_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewerKeyboardShortcuts.ScrollToVerticalOffset(ScrollViewerKeyboardShortcuts.ContentVerticalOffset - e.Delta);
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
