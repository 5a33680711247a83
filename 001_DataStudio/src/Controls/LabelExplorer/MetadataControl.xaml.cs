/*
 * Code-behind for the metadata panel: it passes mouse-wheel input from the metadata grid to the
 * surrounding scroller and opens the metadata label selection window as a full-window overlay.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataStudio.Common.Utilities;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using DataStudio.Views.LabelExplorer;
using MahApps.Metro.SimpleChildWindow;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using DataGrid = System.Windows.Controls.DataGrid;
using TextBox = System.Windows.Controls.TextBox;

namespace DataStudio.Controls.LabelExplorer
{
    public partial class MetadataControl
    {
        public MetadataControl()
        {
            InitializeComponent();
        }

        #region Events



        /// <summary>
        ///     Handles the MouseWheel event of the metadata grid to scroll the surrounding scroll viewer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MetaDataGrid_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Sends the wheel offset to MetadataScroller so scrolling over the grid moves the
            // outer scroll viewer.
            ObjectHelper.ScrollViewMousePreviewOffset(MetadataScroller, e);
        }


        #endregion Events

        #region Buttons Click

        private async void SetMetadataButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the multiple-file flag before the window opens, so the selection starts in
            // single-list mode.
            LabelExplorerSupport.Model.IsMultipleMetadataFileList = false;
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new MetadataLabelSelectWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        #endregion Buttons Click
    }
}
