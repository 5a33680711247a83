/*
 * While this vertical line annotation is dragged, video playback is paused and the media model is
 * marked as dragging a slider. When the drag ends, the mark is cleared, the plot time line is
 * updated, and playback restarts only if it was playing beforehand.
 */
using System;
using SciChart.Charting.Visuals.Annotations;
using DataStudio.Support;
using DataStudio.Common.Utilities;

namespace DataStudio.Controls.Graphing
{
    public partial class TimeMarkerVideo : VerticalLineAnnotation
    {
        /// <summary>
        /// Holds whether video was playing when the drag began.
        /// </summary>
        bool wasVideoPlaying = false;
        public TimeMarkerVideo()
        {
            InitializeComponent();
        }

        private void VerticalLineAnnotation_DragStarted(object sender, EventArgs e)
        {
            MainWindowSupport.Model.MediaDataModel.IsDraggingSlider = true;
            wasVideoPlaying = MainWindowSupport.Model.MediaDataModel.PlayingVideo;
            MainWindowSupport.Model.MediaDataModel.PlayingVideo = false;
        }

        private void VerticalLineAnnotation_DragEnded(object sender, EventArgs e)
        {
            MainWindowSupport.Model.MediaDataModel.IsDraggingSlider = false;
            // The time line is updated before playback resumes.
            GraphSupport.UpdatePlotTimeLine(Enumerations.VideoTimeStatus.Update);
            if (wasVideoPlaying)
            {
                MainWindowSupport.Model.MediaDataModel.PlayingVideo = true;
            }
        }
    }
}
