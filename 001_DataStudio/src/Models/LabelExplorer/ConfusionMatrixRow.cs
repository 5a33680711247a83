/*
 * Pairs a row header with the cells shown across that row, one ConfusionMatrixCell per column.
 */
using System.Collections.Generic;

namespace DataStudio.Models.LabelExplorer
{
    public class ConfusionMatrixRow
    {
        #region Properties

        public string RowHeader { get; set; }

        public List<ConfusionMatrixCell> RowDetails { get; set; }

        #endregion Properties
    }
}
