/*
 * Sets up a dialog by handing the results, the totals flag, the disabled session and the optional
 * bulk-update model to ApplyLabelsFromSessionSupport before the XAML loads. Cancel and Done both
 * act through SessionSelectSupport. Done awaits that model's MakeUpdates and closes the window
 * only when it reports success.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;

namespace DataStudio.Views.LabelExplorer {
    using Session = DataStudio.BusinessAccess.Session;
    ///<inheritdoc/>
    public partial class ApplyLabelsFromSessionWindow {
        ///<inheritdoc/>
        public ApplyLabelsFromSessionWindow(List<CaptureLabelValue> captureLabelValues, bool showTotalSegments, Session disabledSession, CaptureLabelValueResultModel bulkUpdateModel = null) {
            // The support state is filled in before InitializeComponent builds the window's
            // content.
            ApplyLabelsFromSessionSupport.Initialize(captureLabelValues, this, showTotalSegments, disabledSession, bulkUpdateModel);
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e) {
            SessionSelectSupport.CloseWindow(true);
        }

        private async void ButtonDone_Click(object sender, RoutedEventArgs e) {
            ButtonDone.IsEnabled = false;
            Cursor = Cursors.Wait;
            try {
                bool result = await SessionSelectSupport.Model.MakeUpdates();
                if(!result) {
                    // On false the window stays open, and the finally block still restores the
                    // button and cursor.
                    return;
                }

                SessionSelectSupport.CloseWindow(true);
            } finally {
                // This runs on every exit, including the early return and exceptions, so the Done
                // button is never left disabled.
                ButtonDone.IsEnabled = true;
                Cursor = null;
            }
        }

    }
}
