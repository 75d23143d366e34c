using System.Collections.Generic;
using System.Linq;
using PerseusApi.Matrix;

namespace PerseusPluginLib.Utils
{
    /// <summary>
    /// Helpers shared by the matrix plug-ins.
    /// </summary>
    public static class PerseusPluginUtils
    {
        /// <summary>
        /// The category columns at the given indices, read by index whatever the column names are.
        /// </summary>
        public static List<string[][]> GetCategoryColumns(IMatrixData mdata, IList<int> inds) =>
            inds.Select(mdata.GetCategoryColumnAt).ToList();

        /// <summary>
        /// One row per group of row indices, holding the distinct terms of the group's rows.
        /// </summary>
        public static string[][] CollapseCatCol(IList<string[]> catCol, int[][] groups) =>
            groups.Select(g => g.SelectMany(i => catCol[i]).Distinct().ToArray()).ToArray();
    }
}
