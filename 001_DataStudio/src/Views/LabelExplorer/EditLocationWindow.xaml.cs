/*
 * Lets the user edit the location of a segment or a capture label value in a child window. A
 * constructor passes the item to EditLocationSupport before the window is built. Done or the
 * Return key then asks that shared model to apply the adjustments, and the window closes only when
 * they succeed.
 */
using System.Windows;
using System.Windows.Input;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;

namespace DataStudio.Views.LabelExplorer
{
    public partial class EditLocationWindow
    {
        public EditLocationWindow(SegmentModel segmentModel)
        {
            // EditLocationSupport is prepared before InitializeComponent builds the window's
            // controls.
            EditLocationSupport.Initialize(segmentModel);
            InitializeComponent();
        }

        public EditLocationWindow(CaptureLabelValue segmentModel, CaptureLabelValueResultModel captureLabelValueResultModel)
        {
            EditLocationSupport.Initialize(segmentModel, captureLabelValueResultModel);
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MakeUpdates()
        {
            var result = EditLocationSupport.Model.RunSegmentAdjustments();

            // On a false result the window stays open, so the user can change the values and try
            // again.
            if (!result)
            {
                return;
            }
            
            Close();
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            MakeUpdates();
        }

        private void ChildWindowBase_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // On key-up, Return applies the same update as the Done button, and every other
                // key is ignored.
                case Key.Return:
                    MakeUpdates();
                    break;
                default:
                    break;
            }
        }
    }
}
