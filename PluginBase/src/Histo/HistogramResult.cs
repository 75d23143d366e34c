/*
 * Wraps a matrix and a list of chosen column indices as an analysis result that is shown as a
 * histogram control. Each entry of colInds points to a main matrix column when it is below
 * ColumnCount. Otherwise, after subtracting ColumnCount, it points to a numeric column. GetName,
 * GetValue, GetValuesInColumn and GetImputedIndsInColumn all resolve indices this way. A virtual
 * points table shows the string and category columns and the chosen columns for each row, and
 * GetRowData builds its rows on demand.
 */
using System;
using System.Collections.Generic;
using BaseLibS.Num;
using BaseLibS.Graph;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusApi.Matrix;

namespace PluginBase.Histo {
	[Serializable]
	public class HistogramResult : IAnalysisResult {
		internal readonly IMatrixData matrixData;
		internal readonly int[] colInds;
		internal readonly VirtualDataTable2 pointsTable;
		internal Color2 selectionFillColor, selectionBorderColor;
		internal string[] names;
		/// <summary>
		/// Both stay -1 until InitPointsTable looks up the two color columns.
		/// </summary>
		internal int fillColorIndex=-1, borderColorIndex=-1;

		public HistogramResult(IMatrixData matrixData, int[] colInds) {
			this.matrixData = matrixData;
			this.colInds = colInds;
			// InitPointsTable has to run before GetRowData is attached and the table is filled,
			// because GetRowData reads names and the color indices that it sets.
			pointsTable = InitPointsTable();
			pointsTable.GetRowData = GetRowData;
			pointsTable.FillPersistentData();
			selectionFillColor = Color2.Red;
			selectionBorderColor = Color2.Orange;
		}

		private VirtualDataTable2 InitPointsTable() {
			VirtualDataTable2 table = new VirtualDataTable2("Table", "", matrixData.RowCount);
			table.AddColumn("Fill color", 60, ColumnType.Color, "", true);
			table.AddColumn("Border color", 60, ColumnType.Color, "", true);
			foreach (string name in matrixData.StringColumnNames) {
				table.AddColumn(name, 70, ColumnType.String, "");
			}
			foreach (string name in matrixData.CategoryColumnNames) {
				table.AddColumn(name, 70, ColumnType.String, "");
			}
			names = GetNames();
			foreach (string name in names) {
				table.AddColumn(name, 70, ColumnType.Numeric, "");
			}
			fillColorIndex = table.GetColumnIndex("Fill color");
			borderColorIndex = table.GetColumnIndex("Border color");
			return table;
		}

		public object[] GetRowData(int rowInd) {
			DataRow2 row = pointsTable.NewRow();
			for (int i = 0; i < matrixData.StringColumnNames.Count; i++) {
				string name = matrixData.StringColumnNames[i];
				row[name] = matrixData.StringColumns[i][rowInd];
			}
			for (int i = 0; i < matrixData.CategoryColumnNames.Count; i++) {
				string name = matrixData.CategoryColumnNames[i];
				// Joins a row's category entries with semicolons, so entries a and b become "a;b".
				row[name] = StringUtils.Concat(";", matrixData.GetCategoryColumnEntryAt(i, rowInd));
			}
			for (int i = 0; i < names.Length; i++) {
				string name = names[i];
				row[name] = GetValue(i, rowInd);
			}
			// Every row gets the same blue fill and light blue border, whatever the selection
			// color fields hold.
			row[fillColorIndex] = Color2.Blue;
			row[borderColorIndex] = Color2.LightBlue;
			return row.ItemArray;
		}

		internal int HistCount {
			get { return colInds.Length; }
		}

		internal string[] GetNames() {
			string[] res = new string[HistCount];
			for (int i = 0; i < res.Length; i++) {
				res[i] = GetName(i);
			}
			return res;
		}

		internal string GetName(int ind) {
			// For example, with ColumnCount 5, a colInds entry of 7 resolves to numeric column 2.
			ind = colInds[ind];
			if (ind < matrixData.ColumnCount) {
				return matrixData.ColumnNames[ind];
			}
			ind -= matrixData.ColumnCount;
			return matrixData.NumericColumnNames[ind];
		}

		internal int[] GetImputedIndsInColumn(int ind) {
			ind = colInds[ind];
			if (ind < matrixData.ColumnCount) {
				List<int> res=new List<int>();
				for (int i = 0; i < matrixData.RowCount; i++) {
					if (matrixData.IsImputed[i, ind]) {
						res.Add(i);
					}
				}
				return res.ToArray();
			}
			// Numeric columns have no imputation flags, so they report no imputed rows.
			return new int[0];
		}

		internal double[] GetValuesInColumn(int colInd) {
			colInd = colInds[colInd];
			if (colInd < matrixData.ColumnCount) {
				// Main matrix values are converted to a double array before being returned.
				return ArrayUtils.ToDoubles(matrixData.Values.GetColumn(colInd));
			}
			colInd -= matrixData.ColumnCount;
			return matrixData.NumericColumns[colInd];
		}

		internal double GetValue(int colInd, int rowInd) {
			colInd = colInds[colInd];
			if (colInd < matrixData.ColumnCount) {
				return matrixData.Values.Get(rowInd, colInd);
			}
			colInd -= matrixData.ColumnCount;
			return matrixData.NumericColumns[colInd][rowInd];
		}

		public object CreateUiElement(Action<string> updateStatusLabel, Action<IData> newMatrix) {
			return new HistogramControl(this, newMatrix);
		}

		public string Heading {
			get { return "Histogram"; }
		}

		/// <summary>
		/// Returns one array of imputed row indices per histogram, in colInds order.
		/// </summary>
		public int[][] GetImputed() {
			int[][] res = new int[HistCount][];
			for (int i = 0; i < res.Length; i++) {
				res[i] = GetImputedIndsInColumn(i);
			}
			return res;
		}
	}
}
