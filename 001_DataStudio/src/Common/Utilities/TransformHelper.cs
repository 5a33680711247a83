using System;
using System.Collections.Generic;
using System.Linq;

namespace DataStudio.Common.Utilities
{
    public static class TransformHelper
    {
        /// <summary>
        /// Z-score normalization. The mean and population standard deviation ignore NaN values, but
        /// NaN inputs stay NaN in the output. All-NaN or empty input makes Average throw, and a
        /// constant signal maps to 0.
        /// </summary>
        public static List<Double> NormalizeSignal(IEnumerable<double> values) 
        {
            // normalize the signal 
            var filteredValues = values.Where(value => !Double.IsNaN(value));
            var avg = filteredValues.Average();
            var stdev = Math.Sqrt(filteredValues.Average(v => (v - avg) * (v - avg)));
            var normalizedValues = values.Select(v => (v - avg) / (stdev == 0 ? 1 : stdev)).ToList();
            return normalizedValues;
        }
    }
}
