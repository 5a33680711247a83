/*
 * Represents one captured label event for display. It keeps the label value, its index and an
 * optional model name, stamps the local time when created, and tracks the graph sample range it
 * covers.
 */
using System;
using DataStudio.BusinessAccess;
using System.Globalization;
using DataStudio.Common.Utilities;
using DataStudio.Support;


namespace DataStudio.Models.Capture
{
    public class LiveEvent : ObservableContent
    {
        public LiveEvent(CaptureLabelValue captureLabelValue, int index, string modelName)
        {
            CaptureLabelValue = captureLabelValue;
            Index = index;
            ModelName = modelName;
            // Formatted once with the current culture's long time pattern, so the text never
            // changes after construction.
            Time = DateTime.Now.ToString(CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern ?? "");
        }

        public int Index { get; }

        public string Time { get; }

        public string ModelName { get; }

        public bool HasModelName => !string.IsNullOrEmpty(ModelName);

        public CaptureLabelValue CaptureLabelValue { get; }

        public int GraphSampleStart
        {
            get => graphSampleStart;
            set
            {
                graphSampleStart = value;
                OnPropertyChanged(nameof(GraphSampleStart));
            }
        }

        private int graphSampleStart;

        public int GraphSampleEnd
        {
            get => graphSampleEnd;
            set
            {
                graphSampleEnd = value;
                OnPropertyChanged(nameof(GraphSampleEnd));
            }
        }

        private int graphSampleEnd;

        /// <summary>
        /// Read from the shared capture model with no change notification of its own.
        /// RefreshLabelOpacity must be called after that value changes so bindings read it again.
        /// </summary>
        public double LabelOpacity => CaptureDataSupport.Model.LabelOpacity;

        public void RefreshLabelOpacity()
        {
            OnPropertyChanged(nameof(LabelOpacity));
        }
    }
}
