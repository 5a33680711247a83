// Stand-in for SciChart, which no registry serves: the value ranges and the resampling setting charts use.
using System;
using System.Collections.Generic;

namespace SciChart.Data.Model
{
    /// <summary>
    /// A range of values from Min to Max.
    /// </summary>
    public interface IRange
    {
        IComparable Min { get; }

        IComparable Max { get; }
    }

    /// <summary>
    /// A range of values of one type. Ranges with the same Min and Max are equal. It has a
    /// parameterless constructor and settable bounds, so it also reads back from JSON.
    /// </summary>
    public class Range<T> : IRange where T : IComparable
    {
        public Range()
        {
        }

        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }

        public T Max { get; set; }

        IComparable IRange.Min => Min;

        IComparable IRange.Max => Max;

        public override bool Equals(object obj)
        {
            return obj is Range<T> other && EqualityComparer<T>.Default.Equals(Min, other.Min) && EqualityComparer<T>.Default.Equals(Max, other.Max);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Min, Max);
        }
    }

    /// <summary>
    /// A range of doubles, such as an axis's visible range.
    /// </summary>
    public class DoubleRange : Range<double>
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double min, double max) : base(min, max)
        {
        }
    }

    /// <summary>
    /// A range of indexes.
    /// </summary>
    public class IndexRange : Range<int>
    {
        public IndexRange(int min, int max) : base(min, max)
        {
        }
    }
}

namespace SciChart.Data.Numerics
{
    /// <summary>
    /// How a series is thinned out before it is drawn.
    /// </summary>
    public enum ResamplingMode
    {
        MinMax
    }
}
