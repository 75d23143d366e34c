/*
 * Widens each float of the list to a double, in a new array.
 */
using System.Collections.Generic;
using System.Linq;

namespace BaseLibS.Num
{
    public static partial class ArrayUtils
    {
        public static double[] ToDoubles(this IList<float> x) => x.Select(v => (double)v).ToArray();
    }
}
