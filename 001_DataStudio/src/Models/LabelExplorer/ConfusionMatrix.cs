using DataStudio.Common.Utilities;
using System.Collections.Generic;
using System.Linq;

using DataStudio.Common.Utilities.Enumerations;
using static DataStudio.Support.ConfusionMatrixSupport;
using static DataStudio.Support.LabelExplorerSupport;
using static DataStudio.Support.LogManager;

namespace DataStudio.Models.LabelExplorer
{
    /// <summary>
    /// This class represents an evaluation of a model's predictions and their success with a given label set.
    /// </summary>
    public class ConfusionMatrix : Dictionary<string, Dictionary<string, float>>
    {
        #region Properties

        /// <summary>
        /// The suffix keeps the internal metric keys from colliding with any real label name, so
        /// reserved rows and columns can be told apart from user labels by key alone.
        /// </summary>
        private static string UNIQUE_GUID = "54051d36-b5a6-451f-9603-a6578f786e52";

        public static string HEADER_TOTAL_PREDICTED_DISPLAY = "Total\nSupport";
        /// <summary>
        /// The display text is kept separate from the key; the key carries the suffix and must
        /// never be shown to the user.
        /// </summary>
        public static string HEADER_TOTAL_PREDICTED = $"{HEADER_TOTAL_PREDICTED_DISPLAY}_{UNIQUE_GUID}";

        public static string HEADER_PREDICTED_DISPLAY = "Predicted";
        public static string HEADER_PREDICTED = $"Metric_{HEADER_PREDICTED_DISPLAY}_{UNIQUE_GUID}";

        public static string HEADER_POSITIVE_PREDICTED_DISPLAY = "Positive\nPredicted";
        public static string HEADER_POSITIVE_PREDICTED = $"Metric_{HEADER_POSITIVE_PREDICTED_DISPLAY}_{UNIQUE_GUID}";

        public static string HEADER_SUPPORT_DISPLAY = "Support";
        public static string HEADER_SUPPORT = $"Metric_{HEADER_SUPPORT_DISPLAY}_{UNIQUE_GUID}";

        public static string HEADER_SENSITIVITY_DISPLAY = "Sensitivity";
        public static string HEADER_SENSITIVITY = $"Metric_{HEADER_SENSITIVITY_DISPLAY}_{UNIQUE_GUID}";

        public static string HEADER_ACCURACY_DISPLAY = "Accuracy";
        public static string HEADER_ACCURACY = $"Metric_{HEADER_ACCURACY_DISPLAY}_{UNIQUE_GUID}";

        /// <summary>
        /// Only these two are skipped as columns when collecting label headers; the accuracy value
        /// lives in Metrics, not in the matrix.
        /// </summary>
        public static List<string> ReservedColumnHeaders { get; set; } = new List<string>() { HEADER_SUPPORT, HEADER_SENSITIVITY };
        public static List<string> ReservedRowHeaders { get; set; } = new List<string>() { HEADER_PREDICTED, HEADER_POSITIVE_PREDICTED };

        public Dictionary<string, float> Metrics { get; set; } = new Dictionary<string, float>();

        /// <summary>
        /// Label used for samples with no matching row or column; it is always placed after the
        /// sorted labels rather than sorted among them.
        /// </summary>
        public string EmptyHeaderTag { get; set; } = "nil";

        //PercentageAnalysis or SegmentAnalysis
        private ConfusionMatrixMode? Mode;

        #endregion

        #region Constructors

        public ConfusionMatrix(string emptyTag, ConfusionMatrixMode mode)
        {
            EmptyHeaderTag = emptyTag;
            Mode = mode;
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method returns a list of column headers based on the values of the confusion matrix and then sort the list alphabetical
        /// </summary>
        /// <returns></returns>
        private (List<string> ColumnHeaders, bool HasAddedEmptyRow, bool HasAddedEmptyColumn) MergeHeaders()
        {
            // Rows and columns share one label list so the matrix stays square and the diagonal
            // lines up.
            var columnHeaders = new List<string>();

            var hasAddedEmptyColumn = false;
            var hasAddedEmptyRow = false;

            foreach (var row in Keys)
            {
                if (row == EmptyHeaderTag)
                {
                    hasAddedEmptyRow = true;
                }
                else if (!columnHeaders.Contains(row) && !ReservedRowHeaders.Contains(row))
                {
                    columnHeaders.Add(row);
                }

                if (!ReservedRowHeaders.Contains(row))
                {
                    // Reserved rows are skipped because their columns are per-label totals, not
                    // real predictions.
                    foreach (var col in this[row].Keys)
                    {
                        if (col == EmptyHeaderTag)
                        {
                            hasAddedEmptyColumn = true;
                        }
                        else if (!columnHeaders.Contains(col) && !ReservedColumnHeaders.Contains(col))
                        {
                            columnHeaders.Add(col);
                        }
                    }
                }
            }

            //Sort the column headers
            columnHeaders.Sort();

            return (columnHeaders, hasAddedEmptyRow, hasAddedEmptyColumn);
        }

        /// <summary>
        /// This method gets all the column headers of the confusion matrix and then sorts them alphabetically
        /// It adds the EmptyTags at the very end if there was an; holes in a row, or instances where a label was not covered by a column
        /// </summary>
        /// <returns></returns>
        public List<string> GetColumnHeaders()
        {
            var columnHeaders = MergeHeaders();

            var sortedColumnHeaders = new List<string>(columnHeaders.ColumnHeaders);

            bool hasAddedEmptyColumn = columnHeaders.HasAddedEmptyColumn;
            if (hasAddedEmptyColumn)
            {
                sortedColumnHeaders.Add(EmptyHeaderTag);
            }
            return sortedColumnHeaders;
        }

        /// <summary>
        /// This method gets all the row headers of the confusion matrix and then sorts them alphabetically
        /// It then adds the NIL header at the very end if there was an empty row.
        /// </summary>
        /// <returns></returns>
        public List<string> GetRowHeaders()
        {
            var rowHeaders = MergeHeaders();

            //Build a new sortedRowHeaders list so that we don't modify the actual headers list
            var sortedRowHeaders = new List<string>(rowHeaders.ColumnHeaders);

            bool hasAddedEmptyRow = rowHeaders.HasAddedEmptyRow;
            if (hasAddedEmptyRow)
            {
                sortedRowHeaders.Add(EmptyHeaderTag);
            }
            return sortedRowHeaders;
        }

        /// <summary>
        /// This method removes the Predicted and Positive Predicted rows and the Support and Sensitivity columns of the confusion matrix
        /// There are columns and rows on the confusion matrix that are used to transforming the data
        /// </summary>
        public void RemoveEvaluationMetrics()
        {
            Remove(HEADER_PREDICTED);
            Remove(HEADER_POSITIVE_PREDICTED);
            // Every row is visited, so a metric column is dropped even from rows that never had
            // it.
            foreach (var row in this)
            {
                // In percentage mode the cells are turned back into counts from the row's support.
                if (Mode is ConfusionMatrixMode.PercentageAnalysis && row.Value.TryGetValue(HEADER_SUPPORT, out var support))
                {
                    foreach (var col in row.Value.ToList())
                    {
                        if (col.Key != HEADER_SUPPORT && col.Key != HEADER_SENSITIVITY)
                        {
                            row.Value[col.Key] = col.Value * support / 100;
                        }
                    }
                }
                row.Value.Remove(HEADER_SUPPORT);
                row.Value.Remove(HEADER_SENSITIVITY);
            }

            // Clearing Metrics keeps a stale accuracy from outliving the matrix it was computed
            // for.
            Metrics.Clear();
        }

        /// <summary>
        /// This method adds the Predicted and Positive Predicted rows and the Support and Sensitivity columns, and calculates the accuracy
        /// There are columns and rows on the confusion matrix that are used to transforming the data
        /// </summary>
        public void AddEvaluationMetrics()
        {
            // A cancelled background run leaves the matrix as it is, without its metric rows and
            // columns.
            if (IsThreadCancelled)
            {
                return;
            }

            // Old metrics must go first, or the totals below would count the previous Support
            // column as if it were a label.
            RemoveEvaluationMetrics();

            //Remove NaN values and rows left empty
            foreach (KeyValuePair<string, Dictionary<string, float>> row in this.ToList())
            {
                foreach (KeyValuePair<string, float> col in row.Value.ToList())
                {
                    if (!float.IsNaN(col.Value))
                    {
                        continue;
                    }

                    row.Value.Remove(col.Key);
                }

                // A row whose cells were all NaN is dropped so it does not show up as a
                // zero-support label.
                var count = row.Value.Count();
                if (count == 0)
                {
                    Remove(row.Key);
                }
            }

            //Add Predicted row
            this[HEADER_PREDICTED] = new Dictionary<string, float>();
            foreach (KeyValuePair<string, Dictionary<string, float>> row in this)
            {
                if (IsThreadCancelled)
                {
                    return;
                }

                if (!row.Key.Equals(HEADER_PREDICTED))
                {
                    // Every row label gets a Predicted entry even with no predictions, so Positive
                    // Predicted has a value for every label.
                    if (!this[HEADER_PREDICTED].ContainsKey(row.Key))
                    {
                        this[HEADER_PREDICTED][row.Key] = 0;
                    }

                    // Column totals; e.g. rows A:{A:8,B:2} and B:{A:1,B:9} give Predicted A=9,
                    // B=11.
                    foreach (KeyValuePair<string, float> col in row.Value)
                    {
                        if (!this[HEADER_PREDICTED].ContainsKey(col.Key))
                        {
                            this[HEADER_PREDICTED][col.Key] = 0;
                        }
                        this[HEADER_PREDICTED][col.Key] += col.Value;
                    }
                }
            }

            // Add Positive Predicted
            this[HEADER_POSITIVE_PREDICTED] = new Dictionary<string, float>();
            foreach (KeyValuePair<string, float> col in this[HEADER_PREDICTED])
            {
                this[HEADER_POSITIVE_PREDICTED][col.Key] = 0;
                if (this.ContainsKey(col.Key) && this[col.Key].ContainsKey(col.Key))
                {
                    // Diagonal over column total as a percentage; with the example above, A gives
                    // 100*8/9 ≈ 88.9.
                    this[HEADER_POSITIVE_PREDICTED][col.Key] = 100 * this[col.Key][col.Key] / col.Value;
                }
            }

            //Add Support column
            foreach (KeyValuePair<string, Dictionary<string, float>> row in this)
            {
                // The Predicted row also gets a Support entry, its grand total, which the accuracy
                // step below uses as the denominator.
                if (!row.Key.Equals(HEADER_POSITIVE_PREDICTED))
                {
                    var count = 0f;
                    foreach (KeyValuePair<string, float> col in row.Value)
                    {
                        count += col.Value;
                    }
                    this[row.Key][HEADER_SUPPORT] = count;
                }
            }

            //Add Sensitivity column
            foreach (KeyValuePair<string, Dictionary<string, float>> row in this)
            {
                if (!row.Key.Equals(HEADER_POSITIVE_PREDICTED))
                {
                    //ensure it exists, otherwise add it
                    this[row.Key][HEADER_SENSITIVITY] = 0;
                    if (row.Value.ContainsKey(row.Key))
                    {
                        // Row diagonal over row total; e.g. A:{A:8,B:2} gives 100*8/10 = 80.
                        this[row.Key][HEADER_SENSITIVITY] = 100 * this[row.Key][row.Key] / this[row.Key][HEADER_SUPPORT];
                    }
                }
            }

            //Set accuracy
            Metrics[HEADER_ACCURACY] = 0;
            // A zero grand total leaves accuracy at 0 instead of dividing by zero.
            if (this[HEADER_PREDICTED][HEADER_SUPPORT] != 0)
            {
                var totalDiagonalSum = 0f;
                var emptyTagSum = 0f;
                foreach (var row in this)
                {
                    // Skip empty row and column
                    if (row.Value.ContainsKey(row.Key) && row.Key != EmptyHeaderTag)
                    {
                        totalDiagonalSum += row.Value[row.Key];
                    }

                    if (row.Key == EmptyHeaderTag)
                    {
                        // The empty-tag row's support is subtracted below, so unlabelled samples
                        // do not lower accuracy.
                        emptyTagSum = this[EmptyHeaderTag][HEADER_SUPPORT];
                    }
                }

                // e.g. diagonal 17, grand total 20, empty row 0 gives 85; with an empty row of 4,
                // 100*17/16 = 106.25.
                Metrics[HEADER_ACCURACY] = 100 * totalDiagonalSum / (this[HEADER_PREDICTED][HEADER_SUPPORT] - emptyTagSum);
            }

            // In percentage mode each cell becomes a share of its row's support; Support and
            // Sensitivity keep their raw values.
            if (Mode is ConfusionMatrixMode.PercentageAnalysis)
            {
                foreach (KeyValuePair<string, Dictionary<string, float>> row in this)
                {
                    if (!row.Key.Equals(HEADER_POSITIVE_PREDICTED) && !row.Key.Equals(HEADER_PREDICTED))
                    {
                        foreach (var col in row.Value.ToList())
                        {
                            if (col.Key != HEADER_SUPPORT && !col.Key.Equals(HEADER_SENSITIVITY))
                            {
                                this[row.Key][col.Key] = 100 * this[row.Key][col.Key] / this[row.Key][HEADER_SUPPORT];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method removes a column from the confusion matrix
        /// </summary>
        /// <param name="colName">Name of the column to remove</param>
        public void RemoveColumn(string colName)
        {
            foreach (var row in this)
            {
                row.Value.Remove(colName);
            }

            // Metrics are rebuilt after each structural change because every total depends on the
            // remaining cells.
            AddEvaluationMetrics();
        }

        /// <summary>
        /// This method removes a row from the confusion matrix
        /// </summary>
        /// <param name="rowName">Name of the row to remove</param>
        public void RemoveRow(string rowName)
        {
            Remove(rowName);

            AddEvaluationMetrics();
        }

        /// <summary>
        /// This method is a combination of CombineLabelColumns and CombineLabelRows. It combines all rows and columns in the same way.
        /// </summary>
        /// <param name="labelsToCombine">List of row names and column names to combine</param>
        /// <param name="newLabel">Name of the new combined row and column</param>
        public void CombineLabels(List<string> labelsToCombine, string newLabel)
        {
            // Rows are merged before columns; each call rebuilds the metrics, so they are computed
            // twice.
            CombineLabelRows(labelsToCombine, newLabel);
            CombineLabelColumns(labelsToCombine, newLabel);
        }

        /// <summary>
        /// This method combines all labels in the labelsToCombine list to a new single label, newLabel. This updates all rows within the confusion matrix.
        /// </summary>
        /// <param name="labelsToCombine">List of row names to combine</param>
        /// <param name="newLabel">Name of the new combined row</param>
        public void CombineLabelColumns(List<string> labelsToCombine, string newLabel)
        {
            RemoveEvaluationMetrics();

            // The new label is added to the caller's list, so that list is changed, and an
            // existing cell named newLabel is folded into the sum instead of being overwritten.
            labelsToCombine.Add(newLabel);

            foreach (var row in this)
            {
                var newValue = 0f;

                foreach (var label in labelsToCombine)
                {
                    if (row.Value.ContainsKey(label))
                    {
                        newValue += row.Value[label];
                        row.Value.Remove(label);
                    }
                }

                // A combined cell with a sum of 0 is left out, the same as a missing cell.
                if (newValue > 0)
                {
                    row.Value[newLabel] = newValue;
                }
            }

            AddEvaluationMetrics();
        }

        /// <summary>
        /// This method combines all labels in the labelsToCombine list to a new single label, newLabel. This updates all columns within the confusion matrix.
        /// </summary>
        /// <param name="labelsToCombine">List of column names to combine</param>
        /// <param name="newLabel">Name of the new combined column</param>
        public void CombineLabelRows(List<string> labelsToCombine, string newLabel)
        {
            RemoveEvaluationMetrics();

            var newRow = new Dictionary<string, float>();

            // Including newLabel lets an existing row of that name be merged in rather than
            // replaced.
            labelsToCombine.Add(newLabel);

            foreach (var label in labelsToCombine)
            {
                if (ContainsKey(label))
                {
                    foreach (KeyValuePair<string, float> col in this[label])
                    {
                        DictionaryOperations.UpdateValueByKey(newRow, col.Key, col.Value);
                    }

                    Remove(label);
                }
            }

            // If none of the labels existed as rows, no empty combined row is created.
            if (newRow.Keys.Count > 0)
            {
                this[newLabel] = newRow;
            }

            AddEvaluationMetrics();
        }

        /// <summary>
        /// This method takes a different confusion matrix as a parameter, confusionMaterixToCombine, and adds all its values into the confusion matrix "this" calls the method
        ///  Note that the first row, and second column, Support and Sensitivity will not be combined, they must be rebuilt
        /// </summary>
        /// <param name="confusionMatrixToCombine">The confusion matrix to combine into this confusion matrix</param>
        public void MergeConfusionMatrix(ConfusionMatrix confusionMatrixToCombine)
        {
            RemoveEvaluationMetrics();

            // Both matrices must be free of metrics before adding, or Support and Sensitivity
            // would be summed as if they were labels.
            confusionMatrixToCombine.RemoveEvaluationMetrics();

            //Add determinations
            //For each row in OriginalConfusionMatrix
            foreach (KeyValuePair<string, Dictionary<string, float>> row in confusionMatrixToCombine)
            {
                //Ensure our confusion matrix contains this label. If not, add it
                if (!ContainsKey(row.Key))
                {
                    this[row.Key] = new Dictionary<string, float>();
                }

                // For each column in OriginalConfusionMatrix's row, add them into this confusion matrix
                foreach (KeyValuePair<string, float> col in row.Value)
                {
                    //Update old value for that layer and add new values
                    DictionaryOperations.UpdateValueByKey(this[row.Key], col.Key, col.Value);
                }
            }

            // The other matrix is handed back with its metrics restored, since it was altered
            // above.
            confusionMatrixToCombine.AddEvaluationMetrics();

            AddEvaluationMetrics();
        }

        #endregion
    }
}
