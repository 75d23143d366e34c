/*
 * Abstract clustering result that stores row and column trees and maps heat-map view positions to
 * model indices. The constructor wraps each node array in a ClusterResult: the row one carries
 * predefined clusters and colors, the column one gets empty ones. In the view, clustered columns
 * come first, in tree order when a column tree exists, followed by display-only columns in their
 * given order. Rows follow the row tree order, or identity when there is none. Subclasses supply
 * data access, and GetColumnNames and GetExpressionRow build view-ordered output from
 * GetColumnModelInd.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BaseLibS.Api;
using BaseLibS.Graph;
using BaseLibS.Num.Cluster;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using BaseLibS.Num;
using BaseLibS.Num.Matrix;
using System.Runtime.CompilerServices;

namespace PluginBase.Hclust
{
    [Serializable]
    public abstract class RowAndColumnClusterResult : IAnalysisResult
    {

        public string Heading => "Clustering";
        public ClusterResult RowClustering { get; }
        public ClusterResult ColumnClustering { get; }

        internal int cellBorderLineWidth;
        internal Color2 invalidColor = Color2.Gray;
        internal Color2 cellBorderColor = Color2.Black;
        internal Color2 unselectedColor = Color2.Black;
        internal IDistance rowDistance;

        /// <summary>
        /// Model indices of clustered columns; they occupy view positions 0..Length-1.
        /// </summary>
        internal int[] clusterColInds;
        /// <summary>
        /// Model indices of display-only columns, placed after the clustered ones and never
        /// reordered.
        /// </summary>
        internal int[] viewColInds;

        protected RowAndColumnClusterResult(HierarchicalClusterNode[] rowNodes, HierarchicalClusterNode[] columnNodes,
            IDistance rowDistance, int[] clusterColInds, int[] viewColInds, int[][] predefinedClustering,
            Dictionary<string, Color2> colorMap)
        {
            RowClustering = new ClusterResult(rowNodes, predefinedClustering, colorMap);
            ColumnClustering = new ClusterResult(columnNodes, new int[0][], new Dictionary<string, Color2>());
            this.clusterColInds = clusterColInds;
            this.viewColInds = viewColInds;
            this.rowDistance = rowDistance;
        }

        internal int ColumnCount => clusterColInds.Length + viewColInds.Length;

        public object CreateUiElement(Action<string> updateStatusLabel, Action<IData> newMatrix)
        {
            return new ClusterControl(this, newMatrix) { UpdateStatusLabel = updateStatusLabel };
        }

        internal abstract int RowCount { get; }

        public abstract IList<string> StringColumnNames { get; }

        public abstract List<string[]> StringColumns { get; }

        public abstract int CategoryColumnCount { get; }

        public abstract IList<string> CategoryColumnNames { get; }

        public abstract int CategoryRowCount { get; }

        public abstract IList<string> CategoryRowNames { get; }

        public abstract IList<string> NumericRowNames { get; }

        public abstract int StringColumnCount { get; }

        public abstract IList<string> ColumnNames { get; }

        public abstract IList<string> NumericColumnNames { get; }

        public abstract int NumericRowCount { get; }

        public abstract IList<double[]> NumericRows { get; }

        public abstract float[] GetColumn(int ind);

        public abstract float GetMatrixEntry(int rowInd, int colInd);

        public abstract string GetColumnName(int colInd);

        public abstract string[][] GetCategoryColumnAt(int i);

        public abstract string[][] GetCategoryRowAt(int i);

        public abstract string[] GetCategoryColumnEntryAt(int col, int row);

        public abstract void ExportRowClusters(Action<IData> createNewMatrix);
        public abstract void ExportColumnClusters(Action<IData> createNewMatrix);

        /// <summary>
        /// Scans only clustered columns. With no clustered columns it returns (double.MaxValue,
        /// double.MinValue), so min exceeds max. NaN entries fail both comparisons and are skipped.
        /// </summary>
        internal (double min, double max) GetMinMaxValue()
        {
            var min = double.MaxValue;
            var max = double.MinValue;
            foreach (var ind in clusterColInds)
            {
                var col = GetColumn(ind);
                foreach (var v in col)
                {
                    if (v > max)
                    {
                        max = v;
                    }
                    if (v < min)
                    {
                        min = v;
                    }
                }
            }
            return (min, max);
        }

        /// <summary>
        /// Example: with 3 clustered columns and viewColInds = [7, 9], view 4 gives ind 1 and
        /// returns 9. View 1 returns clusterColInds[ItemOrderInv[1]] when a column tree exists.
        /// Negative or too-large positions return -1.
        /// </summary>
        internal int GetColumnModelInd(int colIndView)
        {
            if (colIndView >= clusterColInds.Length)
            {
                var ind = colIndView - clusterColInds.Length;
                if (ind < 0 || ind >= viewColInds.Length)
                {
                    return -1;
                }
                return viewColInds[ind];
            }
            if (colIndView < 0 || colIndView >= clusterColInds.Length)
            {
                return -1;
            }
            return ColumnClustering.ItemOrder == null ? clusterColInds[colIndView] : clusterColInds[ColumnClustering.ItemOrderInv[colIndView]];
        }

        /// <summary>
        /// Without a row tree the mapping is identity and unchecked; with one, positions outside
        /// ItemOrderInv return -1.
        /// </summary>
        internal int GetRowModelInd(int rowIndView)
        {
            if (RowClustering.ItemOrder == null)
            {
                return rowIndView;
            }
            if (rowIndView < 0 || rowIndView >= RowClustering.ItemOrderInv.Length)
            {
                return -1;
            }
            return RowClustering.ItemOrderInv[rowIndView];
        }

        /// <summary>
        /// i stays below ColumnCount, so the bounds checks in GetColumnModelInd never return -1
        /// here.
        /// </summary>
        public string[] GetColumnNames()
        {
            var colNames = new string[ColumnCount];
            for (int i = 0; i < ColumnCount; i++)
            {
                var modelInd = GetColumnModelInd(i);
                colNames[i] = GetColumnName(modelInd);
            }
            return colNames;
        }

        /// <summary>
        /// Only columns are mapped to view order; the row index is passed to GetMatrixEntry as
        /// given, without GetRowModelInd.
        /// </summary>
        public float[] GetExpressionRow(int row)
        {
            var rowEntries = new float[ColumnCount];
            for(int i = 0; i < rowEntries.Length; i++)
            {
                var modelInd = GetColumnModelInd(i);
                var value = GetMatrixEntry(row, modelInd);
                rowEntries[i] = value;
            }
            return rowEntries;
        }

        public abstract string[] GetCategoryRowEntryAt(int row, int col);
    }
}
