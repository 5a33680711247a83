/*
 * Holds the text for a column selection and the sensor columns that can be chosen.
 */
using DataStudio.Common.Utilities;
using System.Collections.Generic;

namespace DataStudio.Models.LabelExplorer
{
    public class ColumnSelectModel : ObservableContent
    {
        public string TextSelectColumns { get; set; }
        public List<SensorColumn> AvailableColumns { get; set; } = new List<SensorColumn>();
    }
}
