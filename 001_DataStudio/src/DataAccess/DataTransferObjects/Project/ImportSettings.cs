/*
 * Records how imported columns are mapped. One setting holds the index column, a list holds one
 * setting per column with its position, original header and mapped header, and SkipLines starts at
 * 0 from the constructor.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DataStudio.Common.Utilities;

#pragma warning disable 1591

namespace DataStudio.DataAccess.DataTransferObjects.Project
{
    /// <summary>
    /// Derives from ObservableContent, but its auto-properties raise no change notice of their own
    /// when they are set.
    /// </summary>
    public class ImportColumnSetting : ObservableContent
    {
        [JsonProperty(PropertyName = "mapped_column_header")]
        public string MappedColumnHeader { get; set; }

        [JsonProperty(PropertyName = "column_index")]
        public int ColumnIndex { get; set; }

        [JsonProperty(PropertyName = "column_header")]
        public string ColumnHeader { get; set; }
    }

    public class ImportSettings
    {
            [JsonProperty(PropertyName = "index_column")]
            public ImportColumnSetting IndexColumnSetting { get; set; }

            [JsonProperty(PropertyName = "column_settings")]
            public List<ImportColumnSetting> ColumnSettings { get; set; }

            [JsonProperty(PropertyName = "skip_lines")]
            public int SkipLines { get; set; }

            public ImportSettings()
            {
                // Newtonsoft.Json runs this constructor before it reads the object, so a
                // skip_lines value in the JSON replaces this 0.
                SkipLines = 0;
            }
        }
}
