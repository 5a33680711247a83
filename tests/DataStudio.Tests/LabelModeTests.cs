using System.Collections.Generic;
using DataStudio.BusinessAccess;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using Xunit;

namespace DataStudio.Tests
{
    /// <summary>
    /// Label-mode rules on the shared Label Explorer model. The trim range limit and the z-order
    /// moves go through GraphSupport.Model, which needs WPF, so they are not tested here.
    /// </summary>
    [Collection("LabelExplorer")]
    public class LabelModeTests
    {
        /// <summary>
        /// A segment with two labels is two selected rows, yet a key press moves it one step.
        /// </summary>
        [Fact]
        public void KeyboardMoveShiftsASegmentWithTwoLabelsOnce()
        {
            var segmentModel = new SegmentModel(100, 200, 100, 0, 999, null);
            LabelExplorerSupport.Model.SelectedSessionModel.SelectedCaptureLabelValues = new List<CaptureLabelValue>
            {
                new CaptureLabelValue(null, null, null, null) { SegmentModel = segmentModel },
                new CaptureLabelValue(null, null, null, null) { SegmentModel = segmentModel }
            };

            GraphSupport.MoveSegments(10);

            Assert.Equal((110, 210), (segmentModel.StartSample, segmentModel.EndSample));
        }

        /// <summary>
        /// Once the file is closed, choosing a session lists none of its segments.
        /// </summary>
        [Fact]
        public void ClosedFileLeavesNoSegmentsToList()
        {
            var session = new Session();
            LabelExplorerSupport.Model.CurrentFileInfo = new Capture();
            LabelExplorerSupport.Model.CaptureLabelValueList.Add(new CaptureLabelValue(null, session, null, null));

            LabelExplorerSupport.Model.CurrentFileInfo = null;

            Assert.Empty(LabelExplorerSupport.Model.CaptureLabelValueList);
            Assert.Empty(new SegmentExplorerModel { CurrentSession = session }.CurrentSessionCaptureLabelValues);
        }
    }
}
