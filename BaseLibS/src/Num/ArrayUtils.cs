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

        public static T[] FillArray<T>(T value, int n) => Enumerable.Repeat(value, n).ToArray();

        /// <summary>
        /// The mean; <paramref name="stddev"/> is the sample standard deviation (n-1).
        /// </summary>
        public static double MeanAndStddev(IList<double> x, out double stddev)
        {
            double mean = Mean(x);
            stddev = Math.Sqrt(x.Sum(v => (v - mean) * (v - mean)) / (x.Count - 1));
            return mean;
        }

        /// <summary>
        /// The indices that sort <paramref name="x"/> ascending; equal values keep their order.
        /// </summary>
        public static int[] Order<T>(IList<T> x) where T : IComparable<T> =>
            Enumerable.Range(0, x.Count).OrderBy(i => x[i], Comparer<T>.Default).ToArray();

        /// <summary>
        /// The q-quantile of the numbers that are not NaN, interpolating linearly between order
        /// statistics: 0 gives the minimum, 1 the maximum.
        /// </summary>
        public static double Quantile(IList<double> x, double q)
        {
            double[] s = x.Where(v => !double.IsNaN(v)).OrderBy(v => v).ToArray();
            if (s.Length == 0) return double.NaN;
            double h = (s.Length - 1) * q;
            int lo = (int)Math.Floor(h);
            return lo + 1 < s.Length ? s[lo] + (h - lo) * (s[lo + 1] - s[lo]) : s[s.Length - 1];
        }

        /// <summary>
        /// The first <paramref name="length"/> elements.
        /// </summary>
        public static T[] SubArray<T>(IList<T> array, int length) => array.Take(length).ToArray();

        /// <summary>
        /// The elements from <paramref name="start"/> to <paramref name="end"/>, end excluded.
        /// </summary>
        public static T[] SubArray<T>(IList<T> array, int start, int end) => array.Skip(start).Take(end - start).ToArray();

        public static List<T> SubList<T>(IList<T> list, IList<int> indices) => indices.Select(i => list[i]).ToList();

        public static float[] ToFloats(IList<double> x) => x.Select(v => (float)v).ToArray();

        public static float[,] ToFloats(Matrix.MatrixIndexer x)
        {
            float[,] result = new float[x.RowCount, x.ColumnCount];
            for (int i = 0; i < x.RowCount; i++)
                for (int j = 0; j < x.ColumnCount; j++)
                    result[i, j] = (float)x.Get(i, j);
            return result;
        }
    }
}
