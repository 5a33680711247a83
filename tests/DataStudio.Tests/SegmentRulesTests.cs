using System.Collections.Generic;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using Xunit;

namespace DataStudio.Tests
{
    /// <summary>
    /// Segment rules of the Label Explorer models in a capture of samples 0 to 999. A segment
    /// change on a labelled box marks the open file as changed, which refreshes the window title
    /// (WPF), so the location rules run on segments without boxes.
    /// </summary>
    [Collection("LabelExplorer")]
    public class SegmentRulesTests
    {
        private static SegmentModel Segment(int start, int end, SegmentExplorerModel model = null) => new SegmentModel(start, end, 100, 0, 999, model);

        /// <summary>
        /// The keyboard move of the selected segments keeps their length, also at the file's ends.
        /// </summary>
        [Theory]
        [InlineData(10, 110, 210)]
        [InlineData(-10, 90, 190)]
        [InlineData(850, 899, 999)]
        [InlineData(-150, 0, 100)]
        public void MoveSegmentsKeepsTheLengthInsideTheFile(int samples, int start, int end)
        {
            var segmentModel = Segment(100, 200);
            var captureLabelValue = new CaptureLabelValue(null, null, null, null) { SegmentModel = segmentModel };
            LabelExplorerSupport.Model.SelectedSessionModel.SelectedCaptureLabelValues = new List<CaptureLabelValue> { captureLabelValue };

            GraphSupport.MoveSegments(samples);

            Assert.Equal((start, end), (segmentModel.StartSample, segmentModel.EndSample));
            Assert.Equal((start, end), (captureLabelValue.CaptureSampleSequenceStart, captureLabelValue.CaptureSampleSequenceEnd));
        }

        /// <summary>
        /// A dragged box sets both edges with the length locked at drag start.
        /// </summary>
        [Fact]
        public void DraggedSegmentStopsAtTheFileEndWithItsLength()
        {
            var segmentModel = Segment(100, 200);
            segmentModel.LockedSegmentLength = 100;
            segmentModel.GraphStartLocation = 950.4;
            segmentModel.GraphEndLocation = 1050.4;
            Assert.Equal((899, 999), (segmentModel.StartSample, segmentModel.EndSample));
        }

        /// <summary>
        /// A resize moves only the dragged edge, inside the file; an edge set past the other
        /// pushes it, so at least two samples stay.
        /// </summary>
        [Theory]
        [InlineData(true, -5, 0, 200)]
        [InlineData(true, 250, 250, 251)]
        [InlineData(false, 1200, 100, 999)]
        [InlineData(false, 50, 49, 50)]
        public void ResizedSegmentMovesOneEdge(bool isStart, int location, int start, int end)
        {
            var segmentModel = Segment(100, 200);
            segmentModel.LockedSegmentLength = 100;
            segmentModel.IsEditSize = true;
            if (isStart) segmentModel.GraphStartLocation = location; else segmentModel.GraphEndLocation = location;
            Assert.Equal((start, end, (int?)null), (segmentModel.StartSample, segmentModel.EndSample, segmentModel.LockedSegmentLength));
        }

        /// <summary>
        /// The adjust windows set both edges in resize mode, start first.
        /// </summary>
        [Fact]
        public void AdjustedSegmentTakesBothNewEdges()
        {
            var segmentModel = Segment(100, 200);
            new AdjustLocationModel().UpdateGraphLocations(new List<SegmentAdjustDto> { new SegmentAdjustDto { SegmentModel = segmentModel, NewStartSample = 500, NewEndSample = 600 } });
            Assert.Equal((500, 600, false), (segmentModel.StartSample, segmentModel.EndSample, segmentModel.IsEditSize));
        }

        /// <summary>
        /// Segments of a locked session stay where they are unless the user was asked to unlock.
        /// </summary>
        [Fact]
        public void LockedSessionSegmentDoesNotMove()
        {
            var segmentExplorerModel = new SegmentExplorerModel { CurrentSession = new Session { IsLocked = true } };
            var segmentModel = Segment(100, 200, segmentExplorerModel);
            segmentModel.GraphStartLocation = 300;
            Assert.Equal((100, 200), (segmentModel.StartSample, segmentModel.EndSample));
        }

        /// <summary>
        /// Segments are numbered by start; selecting a segment selects the boxes of all its
        /// labels, and next/previous step through the segments in that order.
        /// </summary>
        [Fact]
        public void SegmentSelectionFollowsTheGraphOrder()
        {
            var segmentExplorerModel = new SegmentExplorerModel();
            var boxes = new[] { (500, 600), (100, 200), (100, 200) }.Select(r =>
            {
                var captureLabelValue = new CaptureLabelValue(null, null, null, null) { CaptureSampleSequenceStart = r.Item1, CaptureSampleSequenceEnd = r.Item2 };
                return new SegmentBoxModel(null, captureLabelValue);
            }).ToList();
            var later = Segment(500, 600, segmentExplorerModel);
            var first = Segment(100, 200, segmentExplorerModel);
            for (int i = 0; i < boxes.Count; i++)
            {
                boxes[i].SegmentModel = i == 0 ? later : first;
                boxes[i].CaptureLabelValue.SegmentModel = boxes[i].SegmentModel;
                boxes[i].SegmentModel.LinkedSegmentBoxModels.Add(boxes[i]);
            }
            segmentExplorerModel.LoadSegmentModels(boxes);
            Assert.Equal((1, 2), (first.SegmentNumber, later.SegmentNumber));

            segmentExplorerModel.SelectNextSegment();
            Assert.Same(first, segmentExplorerModel.CurrentSegmentModel);
            Assert.Equal(new[] { false, true, true }, boxes.Select(b => b.IsSegmentSelected));
            Assert.True(segmentExplorerModel.IsSingleSegmentModelSelected);

            segmentExplorerModel.SelectNextSegment();
            Assert.Same(later, segmentExplorerModel.CurrentSegmentModel);
            Assert.Equal(new[] { true, false, false }, boxes.Select(b => b.IsSegmentSelected));

            segmentExplorerModel.SelectPreviousSegment();
            segmentExplorerModel.SelectedCaptureLabelValues = new List<CaptureLabelValue> { boxes[0].CaptureLabelValue, boxes[1].CaptureLabelValue };
            Assert.Same(first, segmentExplorerModel.CurrentSegmentModel);
            Assert.False(segmentExplorerModel.IsSingleSegmentModelSelected);
        }

        /// <summary>
        /// Segments from a model or a bulk edit are saved only inside their file, with a label
        /// and into a session.
        /// </summary>
        [Theory]
        [InlineData(-1, 10, "Walking", true, "The segment is outside of the file bounds")]
        [InlineData(10, 10, "Walking", true, "The segment is outside of the file bounds")]
        [InlineData(10, 1000, "Walking", true, "The segment is outside of the file bounds")]
        [InlineData(10, 999, null, true, "The segment has no label")]
        [InlineData(10, 999, "Walking", false, null)]
        [InlineData(10, 999, "Walking", true, null)]
        public void ResultSegmentBusinessRules(int start, int end, string classificationName, bool hasSession, string rowError)
        {
            var captureLabelValue = new CaptureLabelValue(new Capture { NumberSamples = 1000 }, null, null, null)
            {
                CaptureSampleSequenceStart = start, CaptureSampleSequenceEnd = end, ClassificationName = classificationName
            };
            var resultModel = new CaptureLabelValueResultModel
            {
                CaptureLabelValueResults = new List<CaptureLabelValue> { captureLabelValue },
                SelectedSession = hasSession ? new Session() : null
            };

            Assert.Equal(rowError == null && hasSession, resultModel.RunBusinessRules(true));
            Assert.Equal(rowError, captureLabelValue.LabelErrorText);
            Assert.Equal(!hasSession ? "Select a session" : rowError == null ? null : "One or more segments have errors", resultModel.TextError);
        }
    }
}
