/*
 * Counts how often each distinct value occurs, by indexing the sorted distinct values, and copies
 * lists into arrays.
 */
using System.Collections.Generic;
using System.Linq;

namespace BaseLibS.Num
{
    public static partial class ArrayUtils
    {
        /// <summary>
        /// The distinct values in ascending order, with how often each occurs.
        /// </summary>
        public static T[] UniqueValuesAndCounts<T>(IList<T> x, out int[] counts)
        {
            T[] uniques = UniqueValues(x);
            // Each unique value maps to its position in uniques, so counts lines up with the
            // result; x = {3, 1, 3} gives uniques {1, 3}, counts {1, 2}.
            Dictionary<T, int> map = InverseMap(uniques);
            counts = new int[uniques.Length];
            foreach (T v in x) counts[map[v]]++;
            return uniques;
        }

        public static double[] ToDoubles(IList<double> x) => x.ToArray();

        public static T[] ToArray<T>(ICollection<T> x) => x.ToArray();
    }
}
