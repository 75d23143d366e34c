using System.Collections.Generic;
using System.Linq;
using PerseusApi.Matrix;

namespace PerseusPluginLib.Utils
{
    public static partial class PerseusPluginUtils
    {
        /// <summary>
        /// The rows (ascending) whose entry in the category column <paramref name="catCol"/> holds
        /// <paramref name="value"/>.
        /// </summary>
        public static int[] GetIndicesOf(this IMatrixData mdata, string catCol, string value) =>
            GetIndicesOf(mdata, catCol, new[] { value });

        /// <summary>
        /// The rows (ascending) whose entry in the category column <paramref name="catCol"/> holds
        /// one of <paramref name="values"/>.
        /// </summary>
        public static int[] GetIndicesOf(this IMatrixData mdata, string catCol, ICollection<string> values)
        {
            int col = mdata.GetIndexOf(catCol);
            return Enumerable.Range(0, mdata.RowCount)
                .Where(i => mdata.GetCategoryColumnEntryAt(col, i).Any(values.Contains)).ToArray();
        }

        /// <summary>
        /// The index of the category column with that name, or -1.
        /// </summary>
        public static int GetIndexOf(this IMatrixData mdata, string catCol) => mdata.CategoryColumnNames.IndexOf(catCol);
    }
}
