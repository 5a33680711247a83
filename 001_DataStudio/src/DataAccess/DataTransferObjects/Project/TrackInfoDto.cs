/*
 * Describes one chart track and the columns drawn in it, as kept in a project's track
 * configuration. A track holds display switches, time-series y-axis limits, an optional transform
 * setting and an optional transform GUID, and it owns a list of column entries. The constructor
 * creates that list, so a new track starts with no columns rather than null.
 */
using DataStudio.Common.Utilities.Enumerations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DataStudio.DataAccess.DataTransferObjects.Project
{
    public class TrackInfoDto
    {
        public TrackInfoDto()
        {
            TrackColumns = new List<TrackColumnDto>();
        }

        [JsonProperty(PropertyName = "version")]
        public int Version { get; set; }

        [JsonProperty(PropertyName = "track_type")]
        public TrackType TrackType { get; set; }

        [JsonProperty(PropertyName = "transform_track_setting")]
        public TransformTrackSettingDto TransformTrackSettingDto { get; set; }

        
        /// <summary>
        /// Nullable, so a track with no added transform holds null instead of a GUID.
        /// </summary>
        [JsonProperty(PropertyName = "add_transform_uuid")]
        public Guid? AddTransformUuid { get; set; }

        [JsonProperty(PropertyName = "is_segments_hidden")]
        public bool IsSegmentsHidden { get; set; }

        [JsonProperty(PropertyName = "is_legend_hidden")]
        public bool IsLegendHidden { get; set; }
        
        [JsonProperty(PropertyName = "is_time_series_hidden")]
        public bool IsTimeSeriesHidden { get; set; }
        
        [JsonProperty(PropertyName = "show_x_axis")]
        public bool ShowXAxis { get; set; }

        [JsonProperty(PropertyName = "is_y_axis_locked_time_series")]
        public bool IsYAxisLockedTimeSeries { get; set; }
        
        [JsonProperty(PropertyName = "y_axis_minimum_time_series")]
        public double YAxisMinimumTimeSeries { get; set; }
        
        [JsonProperty(PropertyName = "y_axis_maximum_time_series")]
        public double YAxisMaximumTimeSeries { get; set; }

        /// <summary>
        /// Height and TrackColumns have no JsonProperty names, so their JSON keys are the C# names.
        /// </summary>
        public double Height { get; set; }

        public List<TrackColumnDto> TrackColumns { get; set; }
    }

    /// <summary>
    /// None of its members has a JsonProperty attribute, so each is written under its C# name.
    /// </summary>
    public class TrackColumnDto
    {
        public string ColumnName { get; set; }

        public string ColumnColor { get; set; }
        public int ColumnStrokeThickness { get; set; }
        public LineGraphStyle LineGraphStyle { get; set; }
        public Guid? TransformUuid { get; set; }
    }
}
