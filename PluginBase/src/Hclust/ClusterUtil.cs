using System.Collections.Generic;
using System.Linq;
using BaseLibS.Num.Matrix;
using PerseusApi.Matrix;

namespace PluginBase.Hclust
{
    /// <summary>
    /// Reads columns by their combined index: main columns first, then numeric columns.
    /// </summary>
    public static class ClusterUtil
    {
        /// <summary>
        /// The rows × given columns of <paramref name="mdata"/> as floats.
        /// </summary>
        public static MatrixIndexer GetDataMatrix(IMatrixData mdata, int[] cols)
        {
            float[,] values = new float[mdata.RowCount, cols.Length];
            for (int j = 0; j < cols.Length; j++)
            {
                float[] col = GetColumn(mdata, cols[j]);
                for (int i = 0; i < col.Length; i++)
                {
                    values[i, j] = col[i];
                }
            }
            return new FloatMatrixIndexer(values);
        }

        /// <summary>
        /// Index below ColumnCount: that main column; otherwise NumericColumns[ind - ColumnCount].
        /// </summary>
        public static float[] GetColumn(IMatrixData mdata, int ind)
        {
            float[] col = new float[mdata.RowCount];
            for (int i = 0; i < col.Length; i++)
            {
                col[i] = (float)(ind < mdata.ColumnCount ? mdata.Values.Get(i, ind) : mdata.NumericColumns[ind - mdata.ColumnCount][i]);
            }
            return col;
        }

        /// <summary>
        /// The main columns that the items of a column tree (positions in <paramref name="cols"/>)
        /// stand for; numeric columns are left out.
        /// </summary>
        public static int[] ToMainColumns(int[] cols, IEnumerable<int> positions, int columnCount)
        {
            return positions.Select(p => cols[p]).Where(c => c < columnCount).ToArray();
        }

        /// <summary>
        /// The main columns of a column tree in tree order, then the other main columns in their order.
        /// </summary>
        public static int[] GetColumnOrder(int[] cols, int[] itemOrderInv, int columnCount)
        {
            int[] tree = ToMainColumns(cols, itemOrderInv, columnCount);
            return tree.Concat(Enumerable.Range(0, columnCount).Except(tree)).ToArray();
        }
    }
}
