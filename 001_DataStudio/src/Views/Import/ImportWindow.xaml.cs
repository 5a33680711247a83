/*
 * Collects import settings, then moves on to choosing a capture configuration, with state held on
 * the shared ImportSupport model. Next runs the validation rules, then saves the settings, and
 * stops at the first failure with this window still open. Only after both succeed does it show the
 * configuration window marked as an Import origin, and this window closes once that one is
 * dismissed. Cancel clears the model so nothing entered here is kept.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataStudio.Common;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Support;
using DataStudio.Views.CaptureConfiguration;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.Import
{
    /// <summary>
    /// Interaction logic for ImportWindow.xaml
    /// </summary>
    public partial class ImportWindow : ChildWindowBase
    {
        public ImportWindow()
        {
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            ImportSupport.ImportModel.ClearModel();
            Close();
        }

        private async void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // A failed check returns early, so the user can correct the input without re-entering
            // the rest.
            if (!ImportSupport.RunValidationRules())
                return;

            if (!ImportSupport.SaveImportSettings())
                return;

            // Awaiting the child window keeps this window open until the configuration selection
            // finishes.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, 
                new SelectCaptureConfigurationWindow(WindowOriginSensorConfiguration.Import),
                ChildWindowManager.OverlayFillBehavior.FullWindow);

            Close();
        }

        private async void ButtonSetupProjectSchema_Click(object sender, RoutedEventArgs e)
        {
            // The column selection window is opened with false as its only argument.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, 
                new ColumnSelectWindow(false),
                ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void ButtonEventLog_Click(object sender, RoutedEventArgs e)
        {
            DataStudio.Support.LogManager.Model.OpenEventLogWindow();
        }
    }
}
