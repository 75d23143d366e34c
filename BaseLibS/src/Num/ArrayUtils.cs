using System;
using System.Collections.Generic;
using System.Linq;

namespace BaseLibS.Num
{
    public static partial class ArrayUtils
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

        public static T[] SubArray<T>(this IList<T> array, IList<int> indices) => indices.Select(i => array[i]).ToArray();

        /// <summary>
        /// The indices that sort x ascending; ties keep their order and NaN goes last.
        /// </summary>
        public static int[] Order<T>(this IList<T> x) where T : IComparable<T> =>
            Enumerable.Range(0, x.Count).OrderBy(i => IsNaN(x[i])).ThenBy(i => x[i]).ToArray();

        private static bool IsNaN<T>(T v) => v is double d && double.IsNaN(d) || v is float f && float.IsNaN(f);

        /// <summary>
        /// Reverses x in place.
        /// </summary>
        public static void Revert<T>(this IList<T> x)
        {
            for (int i = 0, j = x.Count - 1; i < j; i++, j--)
            {
                T t = x[i];
                x[i] = x[j];
                x[j] = t;
            }
        }

        public static List<T> SubList<T>(this IList<T> list, IList<int> indices) => indices.Select(i => list[i]).ToList();

        /// <summary>
        /// The arrays joined one after the other.
        /// </summary>
        public static T[] Concat<T>(this IList<T[]> arrays) => arrays.SelectMany(a => a).ToArray();

        /// <summary>
        /// The distinct values, sorted.
        /// </summary>
        public static T[] UniqueValues<T>(this IList<T> x) => x.Distinct().OrderBy(v => v).ToArray();

        /// <summary>
        /// The largest value that is not NaN; NaN if there is none.
        /// </summary>
        public static double Max(IList<double> x) => x.Where(v => !double.IsNaN(v)).DefaultIfEmpty(double.NaN).Max();

        public static int Max(IList<int> x) => x.Max();

        public static float Median(IList<float> x) => (float)Median(x.Select(v => (double)v).ToArray());

        /// <summary>
        /// x without the elements equal to value.
        /// </summary>
        public static T[] Remove<T>(T[] x, T value) => x.Where(v => !Equals(v, value)).ToArray();

        /// <summary>
        /// Maps each element to its index.
        /// </summary>
        public static Dictionary<T, int> InverseMap<T>(IList<T> x)
        {
            Dictionary<T, int> map = new Dictionary<T, int>();
            for (int i = 0; i < x.Count; i++) map[x[i]] = i;
            return map;
        }

        public static float[] ToFloats(this IList<double> x) => x.Select(v => (float)v).ToArray();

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

        public static float[,] ToFloats(Matrix.MatrixIndexer x)
        {
            float[,] result = new float[x.RowCount, x.ColumnCount];
            for (int i = 0; i < x.RowCount; i++)
                for (int j = 0; j < x.ColumnCount; j++)
                    result[i, j] = (float)x.Get(i, j);
            return result;
        }

        /// <summary>
        /// The distinct values in the order they first occur.
        /// </summary>
        public static T[] UniqueValuesPreserveOrder<T>(this IList<T> array) => array.Distinct().ToArray();
    }
}
