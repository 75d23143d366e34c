using System.Collections.Generic;
using System.Linq;

namespace BaseLibS.Num
{
    public static partial class ArrayUtils
    {
        public static long Sum(IList<int> x) => x.Sum(v => (long)v);

        public static double[,] ToDoubles(int[,] x)
        {
            double[,] result = new double[x.GetLength(0), x.GetLength(1)];
            for (int i = 0; i < x.GetLength(0); i++)
            {
                for (int j = 0; j < x.GetLength(1); j++)
                {
                    result[i, j] = x[i, j];
                }
            }
            return result;
        }

        /// <summary>
        /// The position of the first element equal to <paramref name="value"/>, or -1.
        /// </summary>
        public static int IndexOf<T>(IList<T> x, T value) => x.IndexOf(value);

        /// <summary>
        /// The last index whose value in the ascending <paramref name="x"/> is at most
        /// <paramref name="value"/>, or -1 if all are larger.
        /// </summary>
        public static int FloorIndex(int[] x, int value)
        {
            int i = x.Length - 1;
            while (i >= 0 && x[i] > value)
            {
                i--;
            }
            return i;
        }
    }
}
