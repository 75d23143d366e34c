using System.Collections.Generic;
using System.Linq;

namespace BaseLibS.Num
{
    public static partial class ArrayUtils
    {
        public static int Min(IList<int> x) => x.Min();

        public static T[] Concat<T>(IList<T> a, T b) => a.Concat(new[] { b }).ToArray();

        /// <summary>
        /// 0, ..., n-1 without the members of the set, ascending.
        /// </summary>
        public static int[] Complement(ICollection<int> set, int n) => ConsecutiveInts(n).Where(i => !set.Contains(i)).ToArray();
    }
}
