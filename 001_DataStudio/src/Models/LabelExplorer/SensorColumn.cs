using System.Windows.Media;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.Project;

namespace DataStudio.Models.LabelExplorer
{
    /// <summary>
    /// A sensor column offered for selection, with the way it is drawn in a track.
    /// </summary>
    public class SensorColumn : ObservableContent
    {
        private bool isSelected;

        public string Text { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public SolidColorBrush SensorColor { get; set; }

        public LineGraphStyle LineGraphStyle { get; set; }

        public int StrokeThickness { get; set; }

        public TrackType TrackType { get; set; }

        /// <summary>
        /// The column as it is saved in the track configuration.
        /// </summary>
        public TrackColumnDto ToTrackColumnDto()
        {
            return new TrackColumnDto
            {
                ColumnName = Text,
                ColumnColor = SensorColor?.Color.ToString(),
                ColumnStrokeThickness = StrokeThickness,
                LineGraphStyle = LineGraphStyle
            };
        }
    }
}
