using System;
using System.Collections.Generic;
using System.Linq;

namespace BaseLibS.Num
{
    public static class ArrayUtils
    {
        /// <summary>
        /// 0, 1, ..., n-1.
        /// </summary>
        public static int[] ConsecutiveInts(int n) => ConsecutiveInts(0, n);

        /// <summary>
        /// from, from+1, ..., to-1.
        /// </summary>
        public static int[] ConsecutiveInts(int from, int to) => Enumerable.Range(from, Math.Max(0, to - from)).ToArray();

        public static T[] Concat<T>(IList<T> a, IList<T> b) => a.Concat(b).ToArray();

        public static double Mean(IList<double> x) => x.Count == 0 ? double.NaN : x.Sum() / x.Count;

        /// <summary>
        /// The middle value; the mean of the two middle values for an even count.
        /// </summary>
        public static double Median(IList<double> x)
        {
            if (x.Count == 0) return double.NaN;
            double[] s = x.OrderBy(v => v).ToArray();
            int n = s.Length;
            return n % 2 == 1 ? s[n / 2] : (s[n / 2 - 1] + s[n / 2]) / 2;
        }

        public static T[] SubArray<T>(IList<T> array, IList<int> indices) => indices.Select(i => array[i]).ToArray();

        /// <summary>
        /// The arrays one after another.
        /// </summary>
        public static T[] Concat<T>(this IList<T[]> arrays) => arrays.SelectMany(a => a).ToArray();

        /// <summary>
        /// The distinct values, sorted ascending.
        /// </summary>
        public static T[] UniqueValues<T>(this IList<T> array) => array.Distinct().OrderBy(x => x, Comparer<T>.Default).ToArray();

        /// <summary>
        /// The distinct values in the order they first occur.
        /// </summary>
        public static T[] UniqueValuesPreserveOrder<T>(this IList<T> array) => array.Distinct().ToArray();

        /// <summary>
        /// The indices that sort the values ascending; equal values keep their order.
        /// </summary>
        public static int[] Order<T>(this IList<T> array) where T : IComparable<T> =>
            Enumerable.Range(0, array.Count).OrderBy(i => array[i], Comparer<T>.Create((a, b) => a.CompareTo(b))).ToArray();
    }
}
