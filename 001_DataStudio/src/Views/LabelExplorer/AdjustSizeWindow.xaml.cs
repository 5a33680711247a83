/*
 * Serves a child window for resizing segments, loading the shared AdjustSizeSupport state from
 * segment models or from capture label values with their result model before the content is built.
 * Done and Return share MakeUpdates, which closes the window only after RunSegmentAdjustments
 * returns true. Cancel closes with no adjustments run.
 */
using DataStudio.BusinessAccess;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using System.Collections.Generic;
using System.Windows.Input;

namespace DataStudio.Views.LabelExplorer
{
    public partial class AdjustSizeWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        public AdjustSizeWindow(List<SegmentModel> segmentModels)
        {
            AdjustSizeSupport.Initialize(segmentModels);
            InitializeComponent();
        }

        public AdjustSizeWindow(List<CaptureLabelValue> captureLabelValues, CaptureLabelValueResultModel captureLabelValueResultModel)
        {
            AdjustSizeSupport.Initialize(captureLabelValues, captureLabelValueResultModel);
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
            switch (e.Key)
            {
                case Key.Return:
                    MakeUpdates();
                    break;
            }
        }

        private void MakeUpdates()
        {
            bool isFinished = AdjustSizeSupport.Model.RunSegmentAdjustments();
            // A false result from the adjustments returns early, leaving the window open.
            if (!isFinished)
            {
                return;
            }

            this.Close();
        }
    }
}
