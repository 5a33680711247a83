/*
 * Backs a child window for shifting segment location, preparing the shared AdjustLocationSupport
 * state from segment models or from capture label values plus their result model. MakeUpdates,
 * reached from Done or the Return key, applies the model's segment adjustments and keeps the
 * window open when they return false. Cancel just closes.
 */
using DataStudio.BusinessAccess;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using System.Collections.Generic;
using System.Windows.Input;

namespace DataStudio.Views.LabelExplorer
{
    public partial class AdjustLocationWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        public AdjustLocationWindow(List<SegmentModel> segmentModels)
        {
            AdjustLocationSupport.Initialize(segmentModels);
            InitializeComponent();
        }

        public AdjustLocationWindow(List<CaptureLabelValue> captureLabelValues, CaptureLabelValueResultModel captureLabelValueResultModel)
        {
            AdjustLocationSupport.Initialize(captureLabelValues, captureLabelValueResultModel);
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonDone_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MakeUpdates();
        }

        private void ChildWindowBase_KeyUp(object sender, KeyEventArgs e)
        {
            // Return is the only key acted on; any other key released in the window is ignored.
            switch (e.Key)
            {
                case Key.Return:
                    MakeUpdates();
                    break;
            }
        }

        private void MakeUpdates()
        {
            bool isFinished = AdjustLocationSupport.Model.RunSegmentAdjustments();
            if (!isFinished)
            {
                return;
            }

            this.Close();
        }

    }
}
