using System;
using System.Collections.Generic;
using System.Linq;
using PerseusApi.Matrix;

namespace PerseusPluginLib.Utils
{
    /// <summary>
    /// Helpers shared by the matrix plug-ins.
    /// </summary>
    public static partial class PerseusPluginUtils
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

        /// <summary>
        /// Per row {"+"} when its p-value is below <paramref name="threshold"/>, else no category.
        /// </summary>
        public static string[][] CalcPvalueSignificance(IList<double> pvals, double threshold) =>
            pvals.Select(p => p < threshold ? new[] { "+" } : new string[0]).ToArray();

        /// <summary>
        /// Benjamini-Hochberg q-values aligned with <paramref name="pvals"/>: q of the k-th smallest
        /// of the m p-values is the smallest p_(j) m / j over j ≥ k, at most 1. NaN p-values get NaN
        /// and do not count in m. Rows with q below <paramref name="threshold"/> get {"+"}.
        /// </summary>
        public static string[][] CalcBenjaminiHochbergFdr(IList<double> pvals, double threshold, out double[] fdrs)
        {
            int[] order = Enumerable.Range(0, pvals.Count).Where(i => !double.IsNaN(pvals[i])).OrderBy(i => pvals[i]).ToArray();
            int m = order.Length;
            fdrs = Enumerable.Repeat(double.NaN, pvals.Count).ToArray();
            double min = 1;
            for (int k = m - 1; k >= 0; k--)
            {
                min = Math.Min(min, pvals[order[k]] * m / (k + 1));
                fdrs[order[k]] = min;
            }
            return CalcPvalueSignificance(fdrs, threshold);
        }

        /// <summary>
        /// Per group name, the main columns whose entry in <paramref name="groupingRow"/> contains it.
        /// </summary>
        public static int[][] GetMainColIndices(IList<string[]> groupingRow, IList<string> groupNames) =>
            groupNames.Select(g => Enumerable.Range(0, groupingRow.Count).Where(i => groupingRow[i].Contains(g)).ToArray())
                .ToArray();
    }
}
