/*
 * Holds one cell of the confusion matrix grid, named by its row and column header, with a numeric
 * value and an optional SupportTotal, and turns them into a tooltip, display text and brushes.
 * Each property first checks the reserved metric headers declared on ConfusionMatrix and the
 * EmptyTag of ConfusionMatrixSupport.Model, then reads that model's IsDetailedAnalysis to decide
 * how to read CellValue. In detailed mode CellValue is a percentage, so it is divided by 100.
 * Otherwise a SupportTotal above zero turns CellValue into a share of that total. A SupportTotal
 * of zero means the cell holds a plain count.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System;
using System.Windows.Media;

namespace DataStudio.Models.LabelExplorer
{
    public class ConfusionMatrixCell
    {
        #region Constructors

        public ConfusionMatrixCell(string rowHeader, string columnHeader)
        {
            RowHeader = rowHeader;
            ColumnHeader = columnHeader;
        }

        #endregion Constructors

        #region Properties

        public string ColumnHeader { get; set; }

        public string RowHeader { get; set; }

        /// <summary>
        /// True when the actual label (row) and the predicted label (column) match. It picks the
        /// tooltip prefix and the colour family used by CalculateBackground.
        /// </summary>
        public bool IsDiagonal => ColumnHeader == RowHeader;

        /// <summary>
        /// Returns null for every reserved metric row or column. The negated test below also
        /// returns null for zero, negative and NaN values, so those cells get no tooltip.
        /// </summary>
        public string CellValueToolTip
        {
            get
            {
                // Row and Column headers
                if (ConfusionMatrix.ReservedColumnHeaders.Contains(ColumnHeader) || ConfusionMatrix.ReservedRowHeaders.Contains(RowHeader))
                {
                    return null;
                }

                if (!(CellValue > 0))
                {
                    return null;
                }

                var message = "";
                if (IsDiagonal)
                {
                    message = "Positive Classifications: ";
                }
                else
                {
                    message = "Negative Classifications: ";
                }

                // Detailed example: CellValue 40 and SupportTotal 50 give ratio 0.4 and timeRatio
                // 0.4 * 50 / 100 = 0.2, shown as 40.00% and 20.00%. This branch replaces the whole
                // message, including the prefix set above.
                if (ConfusionMatrixSupport.Model.IsDetailedAnalysis)
                {
                    var ratio = CellValue / 100;
                    var timeRatio = ratio * SupportTotal / 100;
                    message = $"{ratio.ToString("P2")} of the classification '{RowHeader}' is predicted as '{ColumnHeader}' ({timeRatio.ToString("P2")} total samples)";
                }
                else
                {
                    // Segment example: CellValue 12 and SupportTotal 48 give "12 (25%)" after the
                    // prefix. "N0" adds group separators for large counts.
                    var value = CellValue.ToString("N0");
                    // In segment mode the ratio is against SupportTotal; a normal matrix leaves it
                    // at zero and shows the count alone.
                    if (SupportTotal > 0)
                    {
                        var ratio = (CellValue / SupportTotal).ToString("P0");
                        message = $"{message}{value} ({ratio})";
                    }
                    else
                    {
                        message = $"{message}{value}";
                    }
                }

                return message;
            }
        }

        public string CellValueFormatted
        {
            get
            {
                // The corner cell where the empty row meets the empty column always shows a dash,
                // whatever its value.
                if (ColumnHeader == ConfusionMatrixSupport.Model.EmptyTag && RowHeader == ConfusionMatrixSupport.Model.EmptyTag)
                {
                    return "-";
                }

                // A zero in an ordinary cell returns "0" at once. A zero in the sensitivity or
                // accuracy column, or in either predicted row, goes on to the percentage
                // formatting below.
                var value = CellValue;

                // Check if it's a floating point number at all
                if (ColumnHeader != ConfusionMatrix.HEADER_SENSITIVITY && RowHeader != ConfusionMatrix.HEADER_POSITIVE_PREDICTED && RowHeader != ConfusionMatrix.HEADER_PREDICTED && ColumnHeader != ConfusionMatrix.HEADER_ACCURACY && value == 0)
                {
                    return value.ToString("N0");
                }

                // Metric values are kept as percentages (AddEvaluationMetrics multiplies by 100),
                // so dividing by 100 gives the fraction that the "P" format expects.
                var ratio = value / 100;

                // Sensitivity, positive-predicted and accuracy are always shown as percentages,
                // while the total and support columns are shown that way only in detailed mode.
                // Example: sensitivity 87.25 gives ratio 0.8725, shown with one decimal as about
                // 87.3%. Exactly zero uses "P0" so it shows no decimal.
                if (ConfusionMatrix.HEADER_SENSITIVITY == ColumnHeader ||
                    ConfusionMatrix.HEADER_POSITIVE_PREDICTED == RowHeader ||
                    ConfusionMatrix.HEADER_ACCURACY == ColumnHeader ||
                    (ConfusionMatrix.HEADER_TOTAL_PREDICTED == ColumnHeader && ConfusionMatrixSupport.Model.IsDetailedAnalysis) ||
                    (ConfusionMatrix.HEADER_SUPPORT == ColumnHeader && ConfusionMatrixSupport.Model.IsDetailedAnalysis))
                {
                    //Want all values up to the tenth decimal place, but 0% is shown as 0%.. so if its <1 only show up to one decimal
                    if (value == 0)
                    {
                        return ratio.ToString("P0");
                    }
                    return ratio.ToString("P1");
                }

                // Detailed-mode ordinary cells: 0.5 gives ratio 0.005, which is below 0.01 and so
                // shown with two decimals. Cells in the Predicted row get one decimal, and all
                // other cells are rounded to a whole percent.
                if (ConfusionMatrixSupport.Model.IsDetailedAnalysis)
                {
                    //Want all values up to the tenth decimal place, but 0% is shown as 0%.. so if its <1 only show up to one decimal
                    if (ratio == 0)
                    {
                        return ratio.ToString("P0");
                    }
                    if (ratio < 0.01)
                    {
                        return ratio.ToString("P2");
                    }
                    if (ConfusionMatrix.HEADER_PREDICTED == RowHeader)
                    {
                        return ratio.ToString("P1");
                    }
                    return ratio.ToString("P0");
                }

                // Want to return whole number if its a whole number, handles both int and float confusion matricies

                var isValueAWholeNumber = value == Math.Floor(value);
                // Counts such as 12 print as "12", and fractional values such as 12.5 print as
                // "12.50". The same path serves both integer and float matrices.
                if (isValueAWholeNumber)
                {
                    //don't show any decimal points if the number is a whole number
                    return value.ToString("N0");
                }

                return value.ToString("N2");
            }
        }

        /// <summary>
        /// A count or a percentage, depending on the mode the matrix was built in.
        /// </summary>
        public float CellValue { get; set; }

        //Used for combined confusion matrix
        public float SupportTotal { get; set; }

        /// <summary>
        /// Reserved metric cells and the empty/empty corner stay transparent, so only label cells
        /// are shaded.
        /// </summary>
        public SolidColorBrush Background
        {
            get
            {
                if (ConfusionMatrix.ReservedColumnHeaders.Contains(ColumnHeader))
                {
                    return SolidColorBrushHelper.Load(Colors.Transparent);
                }
                if (ConfusionMatrix.ReservedRowHeaders.Contains(RowHeader))
                {
                    return SolidColorBrushHelper.Load(Colors.Transparent);
                }

                if (ColumnHeader == ConfusionMatrixSupport.Model.EmptyTag && RowHeader == ConfusionMatrixSupport.Model.EmptyTag)
                {
                    return SolidColorBrushHelper.Load(Colors.Transparent);
                }

                // Example: in segment mode CellValue 30 with SupportTotal 60 gives 0.5. In
                // detailed mode CellValue 30 gives 0.3. The result sets both the shade and the
                // value passed to CalculateBackground.
                if (SupportTotal > 0)
                {
									  var number = 0.0f;
                    if (ConfusionMatrixSupport.Model.IsDetailedAnalysis)
                    {
                        number = CellValue / 100;
                    }
                    else
                    {
                        number = CellValue / SupportTotal;
                    }

                    return CalculateBackground(IsDiagonal, number);
                }

                // This is just a normal confusion matrix

                if (IsDiagonal && CellValue == 0)
                {
                    // Plain count matrix: a diagonal cell with no correct predictions gets a fixed
                    // highlight colour. Every other cell is transparent.
                    return SolidColorBrushHelper.Load("#80add8e6");
                }

                return SolidColorBrushHelper.Load(Colors.Transparent);
            }
        }

        /// <summary>
        /// Diagonal cells take one of two green hex colours and off-diagonal cells one of two red
        /// ones. The darker colour is used from ratio 0.5 up, and the ratio itself is passed on to
        /// SolidColorBrushHelper.Load.
        /// </summary>
        public SolidColorBrush CalculateBackground(bool isDiagonal, float ratio)
        {
          SolidColorBrush color;

          if (isDiagonal)
          {
              if (ratio < 0.5)
              {
                  color = SolidColorBrushHelper.Load("#3dd4a5", ratio);
              }
              else
              {
                  color = SolidColorBrushHelper.Load("#107857", ratio);
              }
          }
          else
          {
              if (ratio < 0.5)
              {
                  color = SolidColorBrushHelper.Load("#e84e41", ratio);
              }
              else
              {
                  color = SolidColorBrushHelper.Load("#d90909", ratio);
              }
          }
          return color;
        }

        /// <summary>
        /// Text turns white only above 0.6, so a ratio of exactly 0.6 still gets black text.
        /// </summary>
        public SolidColorBrush CalculateForeground(float ratio)
        {
          SolidColorBrush color;
          if (ratio > 0.6)
          {
              color = SolidColorBrushHelper.Load(Colors.White);
          }
          else
          {
              color = SolidColorBrushHelper.Load(Colors.Black);
          }

          return color;
        }

        /// <summary>
        /// Metric rows and columns, accuracy and total columns always use black text. The
        /// empty/empty corner and zero cells use the same muted grey hex colour.
        /// </summary>
        public SolidColorBrush TextColor
        {
            get
            {
                if (ConfusionMatrix.ReservedColumnHeaders.Contains(ColumnHeader))
                {
                    return SolidColorBrushHelper.Load(Colors.Black);
                }
                if (ConfusionMatrix.ReservedRowHeaders.Contains(RowHeader))
                {
                    return SolidColorBrushHelper.Load(Colors.Black);
                }

                if (ConfusionMatrix.HEADER_ACCURACY == ColumnHeader)
                {
                    return SolidColorBrushHelper.Load(Colors.Black);
                }

                if (ConfusionMatrix.HEADER_TOTAL_PREDICTED == ColumnHeader)
                {
                    return SolidColorBrushHelper.Load(Colors.Black);
                }

                if (ColumnHeader == ConfusionMatrixSupport.Model.EmptyTag && RowHeader == ConfusionMatrixSupport.Model.EmptyTag)
                {
                    return SolidColorBrushHelper.Load("#b8b8b8");
                }

                // With a SupportTotal, any zero cell is greyed before a ratio is computed. The
                // ratio is worked out the same way as in Background, so text and fill stay paired.
                if (SupportTotal > 0)
                {
                    if (CellValue == 0)
                    {
                        return SolidColorBrushHelper.Load("#b8b8b8");
                    }
									var number = 0.0f;
                    if (ConfusionMatrixSupport.Model.IsDetailedAnalysis)
                    {
                        number = CellValue / 100;
                    }
                    else
                    {
                        number = CellValue / SupportTotal;
                    }

                    return CalculateForeground(number);
                }

                // Plain count matrix: a zero on the diagonal stays black so the highlighted cell
                // is readable, while off-diagonal zeros are greyed.
                if (CellValue == 0)
                {
                    if (IsDiagonal)
                    {
                        return SolidColorBrushHelper.Load(Colors.Black);
                    }
                    else
                    {
                        return SolidColorBrushHelper.Load("#b8b8b8");
                    }
                }

                return SolidColorBrushHelper.Load(Colors.Black);
            }
        }

        #endregion Properties
    }
}
