/*
 * Lets the user pick one segment label before opening a window that adds segments to the selected
 * captures, either from file start and end or from an index. The constructor loads the available
 * labels and points LabelSelectSupport.UpdateLabelsAction at this window. The Done button calls
 * that shared action, so it runs UpdateLabelsAction here. The hyperlink closes this window, opens
 * the segment label tab of the project properties, and hands it a callback that opens a fresh copy
 * of this window with the same settings.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Controls.ProjectProperties;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.ProjectExplorer
{
    using Session = DataStudio.BusinessAccess.Session;
    /// <summary>
    /// Interaction logic for SelectLabelFromLocationWindow.xaml
    /// </summary>
    public partial class SelectLabelFromLocationWindow : ChildWindowBase
    {
        /// <summary>
        /// Chooses the follow-up window: true for AddSegmentsFromFileStartEndWindow, false for
        /// AddSegmentsFromIndexWindow.
        /// </summary>
        private readonly bool isFileStart;
        private readonly Session session;

        public SelectLabelFromLocationWindow(bool isFileStart, Session session)
        {
            this.isFileStart = isFileStart;
            this.session = session;
            LabelSelectSupport.LoadAvailableLabels();
            // Each new instance replaces this shared action, so it targets the most recently
            // constructed window.
            LabelSelectSupport.UpdateLabelsAction = async () => { await this.UpdateLabelsAction(); };
            this.InitializeComponent();
        }

        #region event handler

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        public async Task UpdateLabelsAction()
        {
            // Exactly one label must have a selected value; zero or several show an info toast and
            // stop without opening anything.
            var selectedLabelValues = LabelSelectSupport.Model.AvailableSegmentLabelsList.Where(a => a.SelectedLabelValue != null).ToList();
            if (selectedLabelValues.Count == 0)
            {
                LogManager.InfoToast("Select a label to continue");
                return;
            }
            if (selectedLabelValues.Count > 1)
            {
                LogManager.InfoToast("Only select one label");
                return;
            }

            // Done stays disabled while the follow-up window is shown, and the finally block
            // re-enables it and clears the cursor even if showing it throws.
            ButtonDone.IsEnabled = false;
            Cursor = Cursors.Wait;
            try
            {
                var selectedCaptures = ProjectExplorerSupport.Model.SelectedCaptureFiles;
                var selectedLabelValue = selectedLabelValues.First();
                if (this.isFileStart)
                {
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new AddSegmentsFromFileStartEndWindow(selectedCaptures, this.session, selectedLabelValue.SelectedLabelValue), ChildWindowManager.OverlayFillBehavior.FullWindow);
                }
                else
                {
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new AddSegmentsFromIndexWindow(selectedCaptures, this.session, selectedLabelValue.SelectedLabelValue), ChildWindowManager.OverlayFillBehavior.FullWindow);
                }
                // Reached only after the awaited follow-up window call completes.
                this.Close();
            }
            finally
            {
                ButtonDone.IsEnabled = true;
                Cursor = null;
            }
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            LabelSelectSupport.UpdateLabelsAction();
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            await MainWindowSupport.Model.ProjectPropertiesModel.OpenProjectPropertiesWindow(Models.ProjectProperties.ProjectPropertiesViewModel.Tab.SegmentLabels, async () =>
            {
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SelectLabelFromLocationWindow(this.isFileStart, this.session), ChildWindowManager.OverlayFillBehavior.FullWindow);
            });
        }
    }
}
