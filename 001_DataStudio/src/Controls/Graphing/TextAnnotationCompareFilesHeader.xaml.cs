/*
 * Provides a capture's header label in the compare-files chart. A left click opens its context
 * menu. The "open in file" item switches the application to Label mode, opens the capture unless
 * the label explorer already shows it, and then closes the compare window.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common;
using DataStudio.Common.Utilities;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using SciChart.Core.Extensions;
using System;
using System.Windows;
using System.Windows.Media.TextFormatting;

namespace DataStudio.Controls.Graphing
{
    using Capture = DataStudio.BusinessAccess.Capture;
    /// <summary>
    /// Interaction logic for TextAnnotationCompareFilesHeader.xaml
    /// </summary>
    public partial class TextAnnotationCompareFilesHeader
    {
        public TextAnnotationCompareFilesHeader(DataStudio.BusinessAccess.Capture capture)
        {
            // The bound data is the capture itself, which the menu handler reads back.
            this.DataContext = capture;
            InitializeComponent();
        }

        private async void MenuItemOpenInFile_Click(object sender, RoutedEventArgs e)
        {
            // The mode change is awaited before the current-file check, so the open runs in Label
            // mode.
            await MainWindowSupport.ChangeMode(DataStudio.Common.Utilities.Enumerations.ApplicationMode.Label);
            var captureFile = this.DataContext as Capture;
            // If this capture is already the label explorer's current file, no open is attempted
            // and success is reported directly.
            if (LabelExplorerSupport.Model.CurrentFileInfo != captureFile)
            {
                LogManager.Info("Opening file '" + captureFile.NameWithExtension + "'...");
                var wasFileOpened = await ProjectExplorerSupport.OpenCaptureFile(captureFile);
                if (wasFileOpened)
                {
                    LogManager.SuccessToast("Opened file '" + captureFile.NameWithExtension + "'");
                }
            }
            else
            {
                LogManager.SuccessToast("Opened file '" + captureFile.NameWithExtension + "'");
            }
            // The compare window closes on every path, including a failed open, which shows no
            // toast.
            CompareFilesSupport.Model.Window.Close();
        }

        private void TextAnnotation_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A left press opens the context menu, placed on this annotation.
            var tc = sender as TextAnnotationCompareFilesHeader;
            if (tc != null)
            {
                tc.ContextMenu.PlacementTarget = tc;
                tc.ContextMenu.IsOpen = true;
            }
        }
    }
}
