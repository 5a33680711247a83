// Stand-in for SciChart, which no registry serves: the list extension the code calls.
using System;
using System.Collections.Generic;

namespace SciChart.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Removes every item of the list that matches the predicate.
        /// </summary>
        public static void RemoveWhere<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                }
            }
        }
    }
}
