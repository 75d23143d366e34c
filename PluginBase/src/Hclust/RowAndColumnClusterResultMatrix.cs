/*
 * Wraps the analysed matrix as a heat-map result. The getters pass through to the stored
 * IMatrixData, with column indices counting main columns first and numeric columns after them, and
 * the base class maps view positions to these indices through the trees. Each of the two export
 * methods clones the matrix, attaches a "Cluster" annotation built from one tree's cluster ids,
 * and reorders rows and columns by the inverse item orders. It then hands the clone to the
 * callback. If a tree has no cluster ids, its export shows a message and creates nothing.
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
    [Serializable]
    public class RowAndColumnClusterResultMatrix : RowAndColumnClusterResult
    {
        /// <summary>
        /// Every getter and both exports read this matrix.
        /// </summary>
        internal readonly IMatrixData mdata;

        /// <summary>
        /// AnalyzeData passes an empty jagged array and an empty dictionary here. rowNodes,
        /// columnNodes and rowDistance stay null for any direction that was not clustered.
        /// </summary>
        public RowAndColumnClusterResultMatrix(HierarchicalClusterNode[] rowNodes, HierarchicalClusterNode[] columnNodes,
            IMatrixData mdata,
            IDistance rowDistance, int[] clusterColInds, int[] viewColInds, int[][] predefinedClusters, 
            Dictionary<string, Color2> colorMap)
            : base(rowNodes, columnNodes, rowDistance, clusterColInds, viewColInds, predefinedClusters, colorMap)
        {
            this.mdata = mdata;
        }

        internal override int RowCount => mdata.RowCount;

        public override float GetMatrixEntry(int rowInd, int colInd)
        {
            // Indices below ColumnCount read the main matrix; indices above it are shifted into
            // NumericColumns.
            if (colInd < mdata.ColumnCount)
            {
                return (float)mdata.Values.Get(rowInd, colInd);
            }
            // For example, with 5 main columns, colInd 6 reads NumericColumns[1][rowInd]; both
            // branches cast the value to float.
            return (float)mdata.NumericColumns[colInd - mdata.ColumnCount][rowInd];
        }

        public override string GetColumnName(int colInd)
        {
            // Uses the same index split as GetMatrixEntry, so a name and an entry fetched with one
            // index describe the same column.
            return colInd < mdata.ColumnCount ? mdata.ColumnNames[colInd] : mdata.NumericColumnNames[colInd - mdata.ColumnCount];
        }


        /// <summary>
        /// This property and the ones below pass straight through to the wrapped matrix.
        /// </summary>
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
            // The base GetMinMaxValue calls this with clusterColInds entries only, so ind follows
            // the combined main-then-numeric numbering.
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

        public override void ExportRowClusters(Action<IData> createNewMatrix)
        {
            // The export works on a clone, so adding the cluster annotation and reordering never
            // change the displayed matrix.
            var newMatrixData = (IMatrixData)mdata.Clone();
            // This check comes after cloning. With no cluster ids the clone is discarded and the
            // callback is not called.
            if (!RowClustering.ClusterIds.Any())
            {
                MessageBox.Show("No row clustering is defined.");
                return;
            }
            var clusterColumn = new string[newMatrixData.RowCount][];
            // Items that are in no cluster keep an empty category entry instead of null.
            for (int i = 0; i < clusterColumn.Length; i++)
            {
                clusterColumn[i] = new string[0];
            }
            foreach (var id in RowClustering.ClusterIds)
            {
                // These indices are used directly as row positions in clusterColumn, whereas the
                // column export first maps its indices through clusterColInds.
                var inds = RowClustering.DataIndicesFromCluster(id);
                foreach (var ind in inds)
                {
                    // If an item is listed under several ids, the last one processed wins.
                    clusterColumn[ind] = new[] {"Cluster "+id};
                }
            }

            newMatrixData.AddCategoryColumn("Cluster", "", clusterColumn);

            // Reordering happens after the annotation is added, so each label moves with its row.
            // Both trees are applied so the export matches the heat-map order.
            if (RowClustering.ItemOrderInv != null)
            {
                // ItemOrderInv is the view-to-model row map that GetRowModelInd uses, so passing
                // it lists the model rows in displayed order. For example, {2, 0, 1} puts model
                // row 2 first.
                newMatrixData.ExtractRows(RowClustering.ItemOrderInv);
            }
            if (ColumnClustering.ItemOrderInv != null)
            {
                // Column tree positions only cover clusterColInds, so GetColumnOrder receives them
                // together with the clone's main column count.
                newMatrixData.ExtractColumns(ClusterUtil.GetColumnOrder(clusterColInds, ColumnClustering.ItemOrderInv, newMatrixData.ColumnCount));
            }
            createNewMatrix(newMatrixData);
        }

        public override void ExportColumnClusters(Action<IData> createNewMatrix)
        {
            var newMatrixData = (IMatrixData)mdata.Clone();
            // An empty column tree ends the export here, and the clone made above is not used.
            if (!ColumnClustering.ClusterIds.Any())
            {
                MessageBox.Show("No column clustering is defined.");
                return;
            }
            var clusterRow = new string[newMatrixData.ColumnCount][];
            // Sized by the main column count only; tree positions are mapped to main columns.
            for (int i = 0; i < clusterRow.Length; i++)
            {
                clusterRow[i] = new string[0];
            }
            foreach (var id in ColumnClustering.ClusterIds)
            {
                // Column tree indices are positions among clusterColInds, the columns the
                // clustering matrix was built from. For that reason they go through ToMainColumns
                // with clusterColInds before they index clusterRow.
                var inds = ClusterUtil.ToMainColumns(clusterColInds, ColumnClustering.DataIndicesFromCluster(id), clusterRow.Length);
                foreach (var ind in inds)
                {
                    // When a column appears under several ids, the last id processed wins, as in
                    // the row export.
                    clusterRow[ind] = new[] { "Cluster " + id };
                }
            }
            // Column clusters are attached as a category row, one entry per main column.
            newMatrixData.AddCategoryRow("Cluster", "", clusterRow);

            // These reordering steps repeat those of the row export and run after the category row
            // is added.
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

        public override string[] GetCategoryRowEntryAt(int row, int col)
        {
            return mdata.GetCategoryRowEntryAt(row, col);
        }
    }
}
