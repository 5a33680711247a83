/*
 * Holds the summary statistics of one sensor column and raises change notifications so bound views
 * refresh. Each statistic setter notifies its own property. Mean and StandardDeviation also notify
 * their Text counterparts, which format the value through GetFormattedNumber. ToCsv writes the raw
 * values as one comma-separated row.
 */
using DataStudio.Common.Utilities;
using DataStudio.Properties;
using DataStudio.Support;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using static DataStudio.Support.GraphSupport;

namespace DataStudio.DataAccess.DataTransferObjects
{
    public class SensorStatisticSummary : ObservableContent
    {
        private double mean;
        private double standardDeviation;
        private double min;
        /// <summary>
        /// The quartiles are nullable, unlike the other statistics, so a summary can lack them;
        /// ToCsv then leaves their fields empty.
        /// </summary>
        private double? percentile25;
        private double median;
        private double? percentile75;
        private double max;

        public List<double> YValues { get; set; }
        public SolidColorBrush SensorColor { get; set; }
        public string ColumnName { get; set; }

        public double Mean
        {
            get
            {
                return mean;
            }
            set
            {
                mean = value;
                OnPropertyChanged(nameof(this.Mean));
                // Without this second notification a view bound to TextMean would keep showing the
                // old formatted value; StandardDeviation does the same for its text.
                OnPropertyChanged(nameof(this.TextMean));
            }
        }

        public string TextMean
        {
            get
            {
                return GetFormattedNumber(Mean);
            }
        }

        public double StandardDeviation
        {
            get
            {
                return standardDeviation;
            }
            set
            {
                standardDeviation = value;
                OnPropertyChanged(nameof(this.StandardDeviation));
                OnPropertyChanged(nameof(this.TextStandardDeviation));
            }
        }

        public string TextStandardDeviation
        {
            get
            {
                return GetFormattedNumber(StandardDeviation);
            }
        }

        public double Min
        {
            get
            {
                return min;
            }
            set
            {
                min = value;
                OnPropertyChanged(nameof(this.Min));
            }
        }

        public double? Percentile25
        {
            get
            {
                return percentile25;
            }
            set
            {
                percentile25 = value;
                OnPropertyChanged(nameof(this.Percentile25));
            }
        }

        public double Median
        {
            get
            {
                return median;
            }
            set
            {
                median = value;
                OnPropertyChanged(nameof(this.Median));
            }
        }

        public double? Percentile75
        {
            get
            {
                return percentile75;
            }
            set
            {
                percentile75 = value;
                OnPropertyChanged(nameof(this.Percentile75));
            }
        }

        public double Max
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
                OnPropertyChanged(nameof(this.Max));
            }
        }

        /// <summary>
        /// Returns null for a missing value. Otherwise it formats with the pattern GetStringFormat
        /// picks for that value, except that exactly zero uses N0, so 0 prints as 0 whatever
        /// pattern the helper chose.
        /// </summary>
        public string GetFormattedNumber(double? propertyValue)
        {
            if (!propertyValue.HasValue)
            {
                return null;
            }
            string stringFormat = GetStringFormat(propertyValue.Value);
            // This check runs after GetStringFormat, so it replaces that result rather than
            // skipping the call.
            if (propertyValue.Value == 0)
            {
                stringFormat = "N0";
            }
            return propertyValue?.ToString(stringFormat);
        }

        /// <summary>
        /// Columns are name, mean, standard deviation, min, 25th percentile, median, 75th
        /// percentile and max, all unformatted. A null percentile interpolates as an empty string,
        /// so a row such as Accel_X,1.5,0.2,1,,1.5,,2 still has eight fields.
        /// </summary>
        public string ToCsv()
        {
            return $"{ColumnName},{Mean},{StandardDeviation},{Min},{Percentile25},{Median},{Percentile75},{Max}";
        }
    }
}
