/*
 * Holds the outcome of one biclustering run: the input matrix, the row and column index lists of
 * each bicluster, and the annealing settings that produced them. Readers work in view positions
 * and translate them to matrix positions through optional order arrays; while those arrays are
 * null, the view index is the model index. Column indices past the main value columns are read
 * from the matrix's numeric columns. The status and progress callbacks are not serialized, so they
 * are null after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BaseLib.Forms;
using BaseLibS.Api;
using BaseLibS.Num;
using NumPluginBase.Distance;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PluginBase.Hclust;
using Label = System.Windows.Forms.Label;
namespace PluginBase.Biclust {
	[Serializable]
	public class BiclusterResult : IAnalysisResult {
		internal readonly IMatrixData mdata;
		internal readonly IDistance rowDistance;
		internal int cellBorderLineWidth;
		internal int rowColorBarWidth = 15, rowTreeLineWidth = 2, columnTreeLineWidth = 2, columnColorBarHeight = 15;
		/// <summary>
		/// Row and column orders and their inverses are not set by the constructor, so they start
		/// null and mean "original order".
		/// </summary>
		internal int[] rowItemOrder;
		internal int[] rowItemOrderInv;
		internal int[] columnItemOrder;
		internal int[] columnItemOrderInv;
		internal Dictionary<int, Color> rowCluster2Color = new Dictionary<int, Color>();
		internal Dictionary<int, Color> columnCluster2Color = new Dictionary<int, Color>();
		internal Color invalidColor = Color.Gray, cellBorderColor = Color.Black, unselectedColor = Color.Black;
		/// <summary>
		/// One index array per bicluster, rows[k] and columns[k] describing bicluster k; when the
		/// run is interactive, these start empty.
		/// </summary>
		internal int[][] rows, columns;
		internal bool interactive;
		internal int nclusters;
		internal BiclusterType type;
		internal double tstart;
		internal double currentT;
		internal int nsweeps;
		internal double coolingFactor;
		internal int coolingSteps;
		internal NotCoveredPenalty penalty;
		internal double notCoveredFactor;
		/// <summary>
		/// Column groups in the order built by the analysis; null in complete-rows mode.
		/// </summary>
		internal int[][] colGroups;
		[NonSerialized] internal Action<string> status;
		[NonSerialized] internal Action<int> progress;
		public BiclusterResult(int[][] rows, int[][] columns, IMatrixData mdata, bool interactive, int nclusters, BiclusterType type, double tstart, int nsweeps, double coolingFactor, int coolingSteps, NotCoveredPenalty penalty, double notCoveredFactor, int[][] colGroups, Action<string> status, Action<int> progress) {
			this.mdata = mdata;
			rowDistance = new EuclideanDistance();
			this.rows = rows;
			this.columns = columns;
			this.interactive = interactive;
			this.nclusters = nclusters;
			this.type = type;
			this.tstart = tstart;
			this.nsweeps = nsweeps;
			this.coolingFactor = coolingFactor;
			this.coolingSteps = coolingSteps;
			this.notCoveredFactor = notCoveredFactor;
			this.colGroups = colGroups;
			this.status = status;
			this.progress = progress;
			this.penalty = penalty;
		}
		public object CreateUiElement(Action<string> updateStatusLabel, Action<IData> newMatrix) {
			return new Control();
		}
		public string Heading {
			get {
				return "Clustering";
			}
		}
		internal int ColumnCount {
			get {
				return mdata.ColumnCount;
			}
		}
		internal int RowCount {
			get {
				return mdata.RowCount;
			}
		}
		/// <summary>
		/// Scans only the main value columns. NaN entries fail both comparisons and are skipped.
		/// With no columns, min stays double.MaxValue and max double.MinValue.
		/// </summary>
		internal void GetMinMaxValue(out double min, out double max) {
			min = double.MaxValue;
			max = double.MinValue;
			for (int i = 0; i < mdata.ColumnCount; i++) {
				float[] row = ClusterUtil.GetColumn(mdata, i);
				foreach (float d in row) {
					if (d > max) {
						max = d;
					}
					if (d < min) {
						min = d;
					}
				}
			}
		}
		/// <summary>
		/// Returns -1 outside [0, ColumnCount). The inverse array is read only when columnItemOrder
		/// is non-null, so both must be set together. Example: with columnItemOrderInv = {2,0,1},
		/// view column 0 maps to model column 2.
		/// </summary>
		internal int GetColumnModelInd(int colIndView) {
			if (colIndView < 0 || colIndView >= mdata.ColumnCount) {
				return -1;
			}
			return columnItemOrder == null ? colIndView : columnItemOrderInv[colIndView];
		}
		/// <summary>
		/// Unlike the column version, an index is returned unchecked when no row order is set;
		/// bounds are tested only against the inverse order array.
		/// </summary>
		internal int GetRowModelInd(int rowIndView) {
			if (rowItemOrder == null) {
				return rowIndView;
			}
			if (rowIndView < 0 || rowIndView >= rowItemOrderInv.Length) {
				return -1;
			}
			return rowItemOrderInv[rowIndView];
		}
		/// <summary>
		/// Example: with 5 main columns, colInd 6 reads numeric column 1 at rowInd.
		/// </summary>
		public float GetMatrixEntry(int rowInd, int colInd) {
			return colInd < mdata.ColumnCount ? (float)mdata.Values.Get(rowInd, colInd) : (float)mdata.NumericColumns[colInd - mdata.ColumnCount][rowInd];
		}
		public string[] GetColumnNames() {
			var ar = new string[ColumnCount];
			for (var i = 0; i < ColumnCount; i++) {
				var j = GetColumnModelInd(i);
				ar[i] = GetColumnName(j);
			}
			return ar;
		}
		private string GetColumnName(int colInd) {
			return colInd < mdata.ColumnCount ? mdata.ColumnNames[colInd] : mdata.NumericColumnNames[colInd - mdata.ColumnCount];
		}
		/// <summary>
		/// The row index is a model index, while the columns follow the current view order.
		/// </summary>
		public float[] GetExpressionRow(int row) {
			var l = new float[ColumnCount];
			for (var i = 0; i < l.Length; i++) {
				var j = GetColumnModelInd(i);
				l[i] = GetMatrixEntry(row, j);
			}
			return l;
		}
	}
}
