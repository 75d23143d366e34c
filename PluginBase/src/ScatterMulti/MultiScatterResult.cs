/*
 * Builds the data behind a grid of scatter plots from one matrix. It copies every main and numeric
 * column into one float array per column, indexed with the main columns first and then the numeric
 * columns. It adds one row to the plots table per grid cell and records that row in rectToTable.
 * Points, equations and column names come from an inner ScatterPlotResult, and the equation
 * members simply pass through to it. The min/max queries and CalculateCorrelation read the float
 * copies, so later changes to the matrix do not reach them. correlations stays null until
 * CalculateCorrelation gets a non-negative type index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Calc;
using BaseLibS.Table;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PluginBase.Scatter;
using PluginBase.Volcano;
using Utils.Num.Corr;

namespace PluginBase.ScatterMulti
{
    /// <summary>
    /// A grid of scatter plots: grid row i plots column rows[i] (vertical) against grid column j,
    /// column cols[j] (horizontal). Column indices count the main columns, then the numeric
    /// columns. The points and equations tables are those of a column-mode scatter plot of the
    /// matrix.
    /// </summary>
    [Serializable]
    public class MultiScatterResult : IAnalysisResult
    {
        /// <summary>
        /// Inner scatter plot of the same matrix. Its points table, equations table and column
        /// names are what the members below expose.
        /// </summary>
        private readonly ScatterPlotResult plot;
        internal readonly IMatrixData mdata;
        internal readonly int[] rows, cols;
        internal readonly float[][] dataMatrix;
        internal readonly DataTable2 plotsTable;
        internal readonly ITableModel catTable;
        /// <summary>
        /// Maps a grid cell (i, j) to its row in plotsTable. Cells are added row by row, so with 2
        /// grid columns cell (1, 0) maps to table row 2.
        /// </summary>
        internal readonly Dictionary<Tuple<int, int>, int> rectToTable = new Dictionary<Tuple<int, int>, int>();
        internal Dictionary<int, double> dataMin, dataMax;
        internal double totalDataMin, totalDataMax;
        internal int plotSize = 100;

        /// <summary>
        /// The correlation of each plot [i, j] chosen by <see cref="CalculateCorrelation"/>, or null.
        /// </summary>
        internal double[,] correlations;

        public MultiScatterResult(IMatrixData mdata, int[] rows, int[] cols)
        {
            this.mdata = mdata;
            this.rows = rows;
            this.cols = cols;
            plot = new ScatterPlotResult(mdata, false, -1, new int[0]);
            // One array per combined column index: indices below ColumnCount are main columns, and
            // the rest are numeric columns shifted by ColumnCount. With 3 main and 2 numeric
            // columns, index 4 is numeric column 1.
            dataMatrix = new float[mdata.ColumnCount + mdata.NumericColumnCount][];
            for (int c = 0; c < dataMatrix.Length; c++)
            {
                // ToArray runs the query at once, while c still holds this iteration's index. The
                // values are narrowed to float, so numeric-column doubles lose precision.
                dataMatrix[c] = Enumerable.Range(0, mdata.RowCount).Select(r => (float)(c < mdata.ColumnCount
                    ? mdata.Values.Get(r, c) : mdata.NumericColumns[c - mdata.ColumnCount][r])).ToArray();
            }
            catTable = VolcanoPlotControl.InitCategoriesTable(mdata);
            plotsTable = new DataTable2("Plots", "");
            plotsTable.AddColumn("Row index", 60, ColumnType.Integer);
            plotsTable.AddColumn("Column index", 60, ColumnType.Integer);
            plotsTable.AddColumn("Row", 100, ColumnType.Text);
            plotsTable.AddColumn("Column", 100, ColumnType.Text);
            for (int i = 0; i < rows.Length; i++)
            {
                for (int j = 0; j < cols.Length; j++)
                {
                    DataRow2 row = plotsTable.NewRow();
                    // The table shows 1-based positions, while the rectToTable keys stay 0-based.
                    row["Row index"] = i + 1;
                    row["Column index"] = j + 1;
                    row["Row"] = GetRowName(i);
                    row["Column"] = GetColName(j);
                    // RowCount is read before AddRow, so it is the index the new row will get.
                    rectToTable.Add(new Tuple<int, int>(i, j), plotsTable.RowCount);
                    plotsTable.AddRow(row);
                }
            }
        }

        public string Heading => "Multi scatter plot";

        public object CreateUiElement(Action<string> updateStatusLabel, Action<IData> newData) => new MultiScatterControl(this);

        internal VirtualDataTable2 pointsTable => plot.pointsTable;
        internal int colorIndex => plot.colorIndex;
        internal int sizeIndex => plot.sizeIndex;
        internal int showLabelIndex => plot.showLabelIndex;
        internal DataTable2 equationsTable => plot.equationsTable;
        internal int equationNameIndex => plot.equationNameIndex;
        internal int equationColorIndex => plot.equationColorIndex;
        internal int equationWidthIndex => plot.equationWidthIndex;
        internal int equationStyleIndex => plot.equationStyleIndex;
        internal int equationMinXIndex => plot.equationMinXIndex;
        internal int equationMaxXIndex => plot.equationMaxXIndex;
        internal int GetEquationCount() => plot.GetEquationCount();
        internal Function GetEquation(int index) => plot.GetEquation(index);
        internal EquationProperties GetEquationProperties(int index) => plot.GetEquationProperties(index);
        internal void AddEquation() => plot.AddEquation();
        internal void DeleteEquation(int index) => plot.DeleteEquation(index);
        internal void SetEquation(Function function, int index) => plot.SetEquation(function, index);

        /// <summary>
        /// rows and cols hold combined indices, and the name is looked up in the inner plot by that
        /// combined index.
        /// </summary>
        internal string GetRowName(int i) => plot.GetNumColName(rows[i]);
        internal string GetColName(int j) => plot.GetNumColName(cols[j]);

        /// <summary>
        /// col is a combined index; GetNumericalMinMax takes a numeric-column index and adds
        /// ColumnCount to reach the same array.
        /// </summary>
        internal void GetExpressionMinMax(int col, out double min, out double max) => MinMax(dataMatrix[col], out min, out max);

        internal void GetNumericalMinMax(int numCol, out double min, out double max) =>
            MinMax(dataMatrix[mdata.ColumnCount + numCol], out min, out max);

        /// <summary>
        /// The smallest and largest finite value, or NaN when there is none.
        /// </summary>
        private static void MinMax(float[] x, out double min, out double max)
        {
            // NaN and both infinities are dropped, and the rest are widened to double before Min
            // and Max.
            double[] valid = x.Where(v => !float.IsNaN(v) && !float.IsInfinity(v)).Select(v => (double)v).ToArray();
            min = valid.Length == 0 ? double.NaN : valid.Min();
            max = valid.Length == 0 ? double.NaN : valid.Max();
        }

        /// <summary>
        /// Calculates the correlation of the type with that index in CorrelationFormula.allTypes
        /// for every plot; -1 clears them.
        /// </summary>
        internal void CalculateCorrelation(int typeIndex)
        {
            // A negative index means no correlation: the view finds correlations null.
            if (typeIndex < 0)
            {
                correlations = null;
                return;
            }
            // An index past the end of allTypes throws here, before correlations is replaced.
            CorrelationFormula type = CorrelationFormula.allTypes[typeIndex];
            correlations = new double[rows.Length, cols.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                for (int j = 0; j < cols.Length; j++)
                {
                    // x is the grid column's variable (horizontal) and y the grid row's
                    // (vertical), each converted to double again for every cell.
                    double[] x = dataMatrix[cols[j]].Select(v => (double)v).ToArray();
                    double[] y = dataMatrix[rows[i]].Select(v => (double)v).ToArray();
                    // Calculate receives both the full arrays and the x2, y2 arrays that
                    // CalcIntersect produces from them.
                    CorrelationFormula.CalcIntersect(x, y, out double[] x2, out double[] y2);
                    correlations[i, j] = type.Calculate(x, y, x2, y2, true);
                }
            }
        }
    }
}
