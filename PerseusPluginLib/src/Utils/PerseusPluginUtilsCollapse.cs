using System.Collections.Generic;
using System.Linq;

namespace PerseusPluginLib.Utils
{
    public static partial class PerseusPluginUtils
    {
        /// <summary>
        /// One value per group of row indices: the mean of the group's values.
        /// </summary>
        public static double[] CollapseNumCol(IList<double> values, int[][] groups) =>
            groups.Select(g => g.Average(i => values[i])).ToArray();
    }
}
