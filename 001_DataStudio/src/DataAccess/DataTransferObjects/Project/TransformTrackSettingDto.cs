/*
 * Holds the settings of a transform track: the source column, window size and overlap percent, the
 * Db color limits, the heatmap color profile, the time-series color, and the spectrogram y-axis
 * lock and limits. TrackInfoDto refers to one of these through its transform_track_setting key.
 */
using DataStudio.Common.Utilities.Enumerations;
using Newtonsoft.Json;
using System.Windows.Media;

#pragma warning disable 1591

namespace DataStudio.DataAccess.DataTransferObjects.Project
{
    public class TransformTrackSettingDto
    {
        [JsonProperty(PropertyName = "column_name")]
        public string ColumnName { get; set; }

        [JsonProperty(PropertyName = "overlap_percent")]
        public double OverlapPercent { get; set; }

        [JsonProperty(PropertyName = "window_size")]
        public int WindowSize { get; set; }

        [JsonProperty(PropertyName = "db_color_minimum")]
        public double DbColorMinimum { get; set; }

        [JsonProperty(PropertyName = "db_color_maximum")]
        public double DbColorMaximum { get; set; }

        [JsonProperty(PropertyName = "heatmap_color_profile")]
        public HeatmapColorProfile HeatmapColorProfile { get; set; }

        /// <summary>
        /// System.Windows.Media.Color is a struct, so this member never holds null.
        /// </summary>
        [JsonProperty(PropertyName = "time_series_color")]
        public Color TimeSeriesColor { get; set; }

        [JsonProperty(PropertyName = "is_y_axis_locked_spectrogram")]
        public bool IsYAxisLockedSpectrogram { get; set; }

        /// <summary>
        /// A public field, not a property. Newtonsoft.Json still maps it under its JsonProperty
        /// name because it handles attributed fields as well.
        /// </summary>
        [JsonProperty(PropertyName = "y_axis_minimum_spectrogram")]
        public double YAxisMinimumSpectrogram;

        [JsonProperty(PropertyName = "y_axis_maximum_spectrogram")]
        public double YAxisMaximumSpectrogram;
    }
}
