/*
 * Drives a child window for adjusting segment length, setting up the shared AdjustLengthSupport
 * state from either segment models or capture label values with their result model. Done and the
 * Return key both call MakeUpdates, which runs the model's segment adjustments and closes only
 * when they report finished. Cancel closes without running them.
 */
using DataStudio.BusinessAccess;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using System.Collections.Generic;
using System.Windows.Input;

namespace DataStudio.Views.LabelExplorer
{
    public partial class AdjustLengthWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        public AdjustLengthWindow(List<SegmentModel> segmentModels)
        {
            // Initialization runs before InitializeComponent, so the support model is already set
            // up when the window content is built.
            AdjustLengthSupport.Initialize(segmentModels);
            InitializeComponent();
        }

        public AdjustLengthWindow(List<CaptureLabelValue> captureLabelValues, CaptureLabelValueResultModel captureLabelValueResultModel)
        {
            AdjustLengthSupport.Initialize(captureLabelValues, captureLabelValueResultModel);
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void MakeUpdates()
        {
            bool isFinished = AdjustLengthSupport.Model.RunSegmentAdjustments();
            if (!isFinished)
            {
                return;
            }

            this.Close();
        }

        private void ButtonDone_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MakeUpdates();
        }

        private void ChildWindowBase_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    MakeUpdates();
                    break;
            }
        }
    }
}
