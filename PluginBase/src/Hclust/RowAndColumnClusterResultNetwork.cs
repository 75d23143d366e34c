/*
 * Presents a matrix as a heat-map result whose getters pass through to the stored IMatrixData,
 * numbering main columns first and numeric columns after them. Each export clones that matrix and
 * writes every cluster id of one tree into a "Cluster" category column or row. It then reorders
 * the clone by the row and column trees and passes it to the callback. If there are no cluster
 * ids, a message is shown instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BaseLibS.Api;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Num.Cluster;
using PerseusApi.Generic;
using PerseusApi.Matrix;

namespace PluginBase.Hclust
{
    /// <summary>
    /// Same as the matrix result, except exports label items with the bare cluster id and there is
    /// no predefined clustering or color map.
    /// </summary>
    [Serializable]
    public class RowAndColumnClusterResultNetwork : RowAndColumnClusterResult
    {
        /// <summary>
        /// Every getter and both exports read this matrix.
        /// </summary>
        internal readonly IMatrixData mdata;

        /// <summary>
        /// The base builds RowClustering and ColumnClustering from the two node arrays, either of
        /// which may be null when that direction was not clustered.
        /// </summary>
        public RowAndColumnClusterResultNetwork(HierarchicalClusterNode[] rowNodes, HierarchicalClusterNode[] columnNodes, 
            IMatrixData mdata,
            IDistance rowDistance, int[] clusterColInds, int[] viewColInds): 
            base(rowNodes, columnNodes, rowDistance, clusterColInds, viewColInds, new int[0][], new Dictionary<string, Color2>())
        {
            this.mdata = mdata;
        }

        internal override int RowCount => mdata.RowCount;

        public override float GetMatrixEntry(int rowInd, int colInd)
        {
            if (colInd < mdata.ColumnCount)
            {
                return (float)mdata.Values.Get(rowInd, colInd);
            }
            // For example, with 4 main columns, colInd 4 reads NumericColumns[0][rowInd].
            return (float)mdata.NumericColumns[colInd - mdata.ColumnCount][rowInd];
        }

        public override string GetColumnName(int colInd)
        {
            // Uses the same index split as GetMatrixEntry.
            return colInd < mdata.ColumnCount ? mdata.ColumnNames[colInd] : mdata.NumericColumnNames[colInd - mdata.ColumnCount];
        }

        public override IList<string> StringColumnNames => mdata.StringColumnNames;

        public override List<string[]> StringColumns => mdata.StringColumns;

        public override int CategoryColumnCount => mdata.CategoryColumnCount;

        public override IList<string> CategoryColumnNames => mdata.CategoryColumnNames;

        public override int CategoryRowCount => mdata.CategoryRowCount;

        public override IList<string> CategoryRowNames => mdata.CategoryRowNames;

        public override IList<string> NumericRowNames => mdata.NumericRowNames;

        public override int StringColumnCount => mdata.StringColumnCount;

        public override IList<string> ColumnNames => mdata.ColumnNames;

        public override IList<string> NumericColumnNames => mdata.NumericColumnNames;

        public override int NumericRowCount => mdata.NumericRowCount;

        public override IList<double[]> NumericRows => mdata.NumericRows;

        public override float[] GetColumn(int ind)
        {
            // The base GetMinMaxValue calls this with clusterColInds entries only.
            return ClusterUtil.GetColumn(mdata, ind);
        }

        public override string[][] GetCategoryColumnAt(int i)
        {
            return mdata.GetCategoryColumnAt(i);
        }

        public override string[][] GetCategoryRowAt(int i)
        {
            return mdata.GetCategoryRowAt(i);
        }

        public override string[] GetCategoryColumnEntryAt(int col, int row)
        {
            return mdata.GetCategoryColumnEntryAt(col, row);
        }

        public override string[] GetCategoryRowEntryAt(int row, int col)
        {
            return mdata.GetCategoryRowEntryAt(row, col);
        }

        public override void ExportRowClusters(Action<IData> createNewMatrix)
        {
            var newMatrixData = (IMatrixData) mdata.Clone();
            // With no cluster ids the clone is discarded and the callback is never called.
            if (!RowClustering.ClusterIds.Any())
            {
                MessageBox.Show("No row clustering is defined.");
                return;
            }
            // Holds one entry per row of the clone, and rows outside every cluster keep an empty
            // entry.
            var clusterColumn = new string[newMatrixData.RowCount][];
            for (int i = 0; i < clusterColumn.Length; i++)
            {
                clusterColumn[i] = new string[0];
            }
            foreach (var id in RowClustering.ClusterIds)
            {
                // These indices serve directly as row positions in clusterColumn.
                var inds = RowClustering.DataIndicesFromCluster(id);
                foreach (var ind in inds)
                {
                    // The bare id is used, without the "Cluster " prefix the matrix result adds.
                    clusterColumn[ind] = new[] { id };
                }
            }
            
            newMatrixData.AddCategoryColumn("Cluster", "", clusterColumn);
            
            // The label is added before the rows are reordered so that it stays aligned with its
            // row.
            if (RowClustering.ItemOrderInv != null)
            {
                // ItemOrderInv maps view positions to model rows, as in GetRowModelInd, so the
                // clone takes on the displayed row order.
                newMatrixData.ExtractRows(RowClustering.ItemOrderInv);
            }
            if (ColumnClustering.ItemOrderInv != null)
            {
                // Tree positions refer to clusterColInds only, so GetColumnOrder combines them
                // with the clone's main column count.
                newMatrixData.ExtractColumns(ClusterUtil.GetColumnOrder(clusterColInds, ColumnClustering.ItemOrderInv, newMatrixData.ColumnCount));
            }
            createNewMatrix(newMatrixData);
        }

        public override void ExportColumnClusters(Action<IData> createNewMatrix)
        {
            var newMatrixData = (IMatrixData) mdata.Clone();
            if (!ColumnClustering.ClusterIds.Any())
            {
                MessageBox.Show("No column clustering is defined.");
                return;
            }
            // The array is sized by main columns only, so numeric columns get no cluster entry.
            var clusterRow = new string[newMatrixData.ColumnCount][];
            for (int i = 0; i < clusterRow.Length; i++)
            {
                clusterRow[i] = new string[0];
            }
            foreach (var id in ColumnClustering.ClusterIds)
            {
                // Column tree indices are positions among clusterColInds, the columns the tree was
                // built on, so they are mapped through clusterColInds before they index
                // clusterRow.
                var inds = ClusterUtil.ToMainColumns(clusterColInds, ColumnClustering.DataIndicesFromCluster(id), clusterRow.Length);
                foreach (var ind in inds)
                {
                    // As with rows, the bare id is written with no prefix.
                    clusterRow[ind] = new[] { id };
                }
            }
            // The row is attached with one entry per main column, before any reordering moves the
            // columns.
            newMatrixData.AddCategoryRow("Cluster", "", clusterRow);

            // Rows and columns are both reordered to match the displayed trees.
            if (RowClustering.ItemOrderInv != null)
            {
                newMatrixData.ExtractRows(RowClustering.ItemOrderInv);
            }
            if (ColumnClustering.ItemOrderInv != null)
            {
                newMatrixData.ExtractColumns(ClusterUtil.GetColumnOrder(clusterColInds, ColumnClustering.ItemOrderInv, newMatrixData.ColumnCount));
            }
            createNewMatrix(newMatrixData);
        }
    }
}
