// Stand-in for SciChart, which no registry serves: data series that hold the values appended to them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// A series of X and Y values that a chart draws.
    /// </summary>
    public interface IDataSeries
    {
        string SeriesName { get; set; }

        object Tag { get; set; }

        IComparable XMin { get; }

        IComparable XMax { get; }

        IComparable YMin { get; }

        IComparable YMax { get; }

        IList YValues { get; }

        void Clear(bool flag);
    }

    /// <summary>
    /// Holds X and Y values in the order they were appended. With a FifoCapacity, only the newest
    /// that many points are kept. The smallest and largest values of an empty series are the
    /// types' defaults.
    /// </summary>
    public abstract class DataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        protected readonly List<TX> xValues = new List<TX>();
        protected readonly List<TY> yValues = new List<TY>();

        public string SeriesName { get; set; }

        public object Tag { get; set; }

        public bool AcceptsUnsortedData { get; set; }

        public int? FifoCapacity { get; set; }

        public IList<TX> XValues => xValues;

        public IList<TY> YValues => yValues;

        IList IDataSeries.YValues => yValues;

        public IComparable XMin => xValues.Count == 0 ? default(TX) : xValues.Min();

        public IComparable XMax => xValues.Count == 0 ? default(TX) : xValues.Max();

        public IComparable YMin => yValues.Count == 0 ? default(TY) : yValues.Min();

        public IComparable YMax => yValues.Count == 0 ? default(TY) : yValues.Max();

        /// <summary>
        /// Removes every value. Callers pass false; what the flag selects is not known from them,
        /// and the values are removed either way.
        /// </summary>
        public void Clear(bool flag)
        {
            xValues.Clear();
            yValues.Clear();
        }
    }

    /// <summary>
    /// A series of (X, Y) points.
    /// </summary>
    public class XyDataSeries<TX, TY> : DataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        public void Append(TX x, TY y)
        {
            Append(new[] { x }, new[] { y });
        }

        /// <summary>
        /// Appends the X and Y values pairwise; both should hold the same number of values. Past
        /// the FifoCapacity, the oldest points are dropped.
        /// </summary>
        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            xValues.AddRange(x);
            yValues.AddRange(y);
            if (FifoCapacity is int capacity && xValues.Count > capacity)
            {
                var overflow = xValues.Count - capacity;
                xValues.RemoveRange(0, overflow);
                yValues.RemoveRange(0, overflow);
            }
        }
    }

    /// <summary>
    /// A heatmap whose cells sit on an even grid: column c starts at xStart + c * xStep, row r at
    /// yStart + r * yStep. The values are indexed [row, column].
    /// </summary>
    public class UniformHeatmapDataSeries<TX, TY, TZ> : Heatmap2DArrayDataSeries.IHeatmapDataSeries
        where TX : IComparable
        where TY : IComparable
        where TZ : IComparable
    {
        private readonly TZ[,] zValues;
        private readonly TX xStart;
        private readonly TX xStep;
        private readonly TY yStart;
        private readonly TY yStep;

        public UniformHeatmapDataSeries(TZ[,] zValues, TX xStart, TX xStep, TY yStart, TY yStep)
        {
            this.zValues = zValues;
            this.xStart = xStart;
            this.xStep = xStep;
            this.yStart = yStart;
            this.yStep = yStep;
        }

        public string SeriesName { get; set; }

        public object Tag { get; set; }

        public IComparable XMin => xStart;

        public IComparable YMin => yStart;

        /// <summary>
        /// The top edge of the last row: yStart + yStep * number of rows.
        /// </summary>
        public IComparable YMax => RowStart(zValues.GetLength(0));

        /// <summary>
        /// The bottom edge of each row.
        /// </summary>
        public IList YValues => Enumerable.Range(0, zValues.GetLength(0)).Select(RowStart).ToList();

        /// <summary>
        /// Sets every cell to the default value.
        /// </summary>
        public void Clear(bool flag)
        {
            Array.Clear(zValues);
        }

        private IComparable RowStart(int row) => (IComparable)Convert.ChangeType(Convert.ToDouble(yStart) + Convert.ToDouble(yStep) * row, typeof(TY));

        /// <summary>
        /// The right edge of the last column: xStart + xStep * number of columns.
        /// </summary>
        public IComparable XMax => (IComparable)Convert.ChangeType(Convert.ToDouble(xStart) + Convert.ToDouble(xStep) * zValues.GetLength(1), typeof(TX));
    }
}

namespace SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries
{
    /// <summary>
    /// A heatmap of values on an X/Y grid.
    /// </summary>
    public interface IHeatmapDataSeries : IDataSeries
    {
    }
}
