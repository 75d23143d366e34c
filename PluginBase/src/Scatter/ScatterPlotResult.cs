/*
 * Builds the model behind a scatter plot of an IMatrixData: a virtual points table with one row
 * per plotted item and editable symbol styles, plus separate tables for polygons, equations and
 * correlations. The rows flag sets the orientation. In row mode each matrix column is a point and
 * each expression or numeric row is a series; in column mode each matrix row is a point and each
 * expression, numeric or multi-numeric column is a series. GetNumColName, GetPlotValues and GetCol
 * turn one flat series index into these parts, in the order dataColumnNames lists them. Polygons
 * and equations are each kept as a table row plus a list entry at the same index. The control made
 * by CreateUiElement reads styles back through the Get*Properties methods.
 */
using BaseLibS.Calc;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Num.Matrix;
using BaseLibS.Symbol;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginBase.Scatter {
    [Serializable]
    public class ScatterPlotResult : IAnalysisResult {
        public string Heading { get; }
        /// <summary>
        /// Maps an index pair to a float array; nothing in this class reads or writes it.
        /// </summary>
        internal readonly Dictionary<Tuple<int, int>, float[]> correlationCache = new Dictionary<Tuple<int, int>, float[]>();
        internal readonly IMatrixData mdata;
        internal readonly VirtualDataTable2 pointsTable;
        internal readonly DataTable2 correlationsTable, polygonSummaryTable, equationsTable;

        internal readonly HashSet<string> polygonNames;
        internal readonly List<DataTable2> polygonTables;
        internal readonly List<Function> equations;

        /// <summary>
        /// Column positions cached by the Init* methods through GetColumnIndex, so later reads can
        /// use GetEntry by number instead of looking up column names each time.
        /// </summary>
        internal int colorIndex, typeIndex, sizeIndex, showLabelIndex, polygonNameIndex,
            polygonLineColorIndex, polygonLineWidthIndex, polygonLineStyleIndex, polygonSymbolColorIndex,
            polygonSymbolTypeIndex, polygonSymbolSizeIndex,
            polygonHorizErrIndex, polygonVertErrIndex, polygonErrLineWidthIndex, polygonErrSizeIndex,
            equationNameIndex, equationColorIndex, equationWidthIndex, equationStyleIndex,
            equationMinXIndex, equationMaxXIndex, equationInverseIndex;

        /// <summary>
        /// When true, points are matrix columns and series are expression rows followed by numeric
        /// rows. When false, points are matrix rows and series are columns.
        /// </summary>
        internal readonly bool rows;
        /// <summary>
        /// Index into mdata.StringColumns that supplies expression row names in row mode. A
        /// negative value makes GetExpressionRowName(s) produce generated names such as "Row 1".
        /// </summary>
        internal int rowNameIndex;
        internal int[] precalcCorrInds;
        /// <summary>
        /// Each array maps the j-th source column or row of mdata to its column in pointsTable.
        /// GetRowDataRows and GetRowDataColumns use them when they fill a row, so they must be set
        /// before any row is requested.
        /// </summary>
        internal int[] stringColIndices, catColIndices, numColIndices, exColIndices;
        /// <summary>
        /// Flat list of series names in the same order GetNumColName uses, so position k here names
        /// the series GetPlotValues(k) returns.
        /// </summary>
        internal string[] dataColumnNames;
        internal INameInfo labelNameInfo;
        /// <summary>
        /// Label candidates for the points. Row mode uses "Names" followed by the category row
        /// names; column mode uses the string column names followed by the category column names.
        /// </summary>
        public string[] labelColumNames;

        public ScatterPlotResult(
            IMatrixData mdata, bool rows, int rowNameIndex, int[] precalcCorrInds, string heading = "Scatter plot") {
            this.mdata = mdata;
            this.rowNameIndex = rowNameIndex;
            this.rows = rows;
            this.precalcCorrInds = precalcCorrInds;
            // InitPointsTableRows and InitPointsTableColumns also set colorIndex, typeIndex,
            // sizeIndex, showLabelIndex and the *ColIndices arrays. The row callbacks assigned
            // next depend on these fields.
            pointsTable = rows ? InitPointsTableRows() : InitPointsTableColumns();
            if (rows) {
                pointsTable.GetRowData = GetRowDataRows;
            } else {
                pointsTable.GetRowData = GetRowDataColumns;
            }
            // GetRowData is already assigned when FillPersistentData runs. The four style columns
            // are added with the extra true argument, and GetPointProperties reads point styles
            // back from those columns.
            pointsTable.FillPersistentData();
            polygonSummaryTable = InitPolygonSummaryTable();
            correlationsTable = InitCorrelationsTable();
            polygonNames = new HashSet<string>();
            polygonTables = new List<DataTable2>();
            equationsTable = InitEquationsTable();
            equations = new List<Function>();
            // The order here must match GetNumColName, GetCol and GetPlotValues, which map one flat
            // index onto these parts in the same order. In row mode the expression rows come
            // first, then the numeric rows. In column mode the expression columns come first, then
            // numeric columns, then multi-numeric columns.
            dataColumnNames = rows
                ? ArrayUtils.Concat(GetExpressionRowNames(), mdata.NumericRowNames).ToArray()
                : ArrayUtils.Concat(ArrayUtils.Concat(mdata.ColumnNames, mdata.NumericColumnNames), mdata.MultiNumericColumnNames).ToArray();
            Heading = heading;
            // Labels come from the points' own axis: column names in row mode, row names in column
            // mode.
            labelNameInfo = rows ? (INameInfo)new ColumnNameInfo(mdata) : new RowNameInfo(mdata);
            labelColumNames = rows ? mdata.CategoryRowNames.Prepend("Names").ToArray() : mdata.StringColumnNames
                .Concat(mdata.CategoryColumnNames).ToArray();
            // Picks the first label column whose lower-cased name starts with "gene name", or
            // column 0 when there is none (FindIndex gives -1). For example, with ["Protein IDs",
            // "Gene names"] the result is 1.
            labelNameInfo.NameColumnIndex = Math.Max(0, labelColumNames.ToList().FindIndex(col => col.ToLower().StartsWith("gene name")));
        }

        /// <summary>
        /// Defines the equation list columns and caches their positions. AddEquation fills one row
        /// per equation, and GetEquationProperties reads a row back by these cached positions.
        /// </summary>
        private DataTable2 InitEquationsTable() {
            var table = new DataTable2("Table", "");
            table.AddColumn("Equation", 70, ColumnType.Text, "");
            table.AddColumn("Description", 80, ColumnType.Text, "");
            table.AddColumn("Line color", 70, ColumnType.Color, "");
            table.AddColumn("Line width", 70, ColumnType.Number, "");
            table.AddColumn("Line style", 70, ColumnType.DashStyle, "");
            table.AddColumn("Min. x", 70, ColumnType.Number, "");
            table.AddColumn("Max. x", 70, ColumnType.Number, "");
            table.AddColumn("Inverse function", 90, ColumnType.Boolean, "");
            equationNameIndex = table.GetColumnIndex("Equation");
            equationColorIndex = table.GetColumnIndex("Line color");
            equationWidthIndex = table.GetColumnIndex("Line width");
            equationStyleIndex = table.GetColumnIndex("Line style");
            equationMinXIndex = table.GetColumnIndex("Min. x");
            equationMaxXIndex = table.GetColumnIndex("Max. x");
            equationInverseIndex = table.GetColumnIndex("Inverse function");
            return table;
        }

        /// <summary>
        /// Defines one summary row per polygon. The row holds line, symbol and error bar styles;
        /// the point data live in polygonTables at the same index.
        /// </summary>
        private DataTable2 InitPolygonSummaryTable() {
            var table = new DataTable2("Table", "");
            table.AddColumn("Name", 70, ColumnType.Text, "");
            table.AddColumn("Line color", 50, ColumnType.Color, "");
            table.AddColumn("Line width", 50, ColumnType.Number, "");
            table.AddColumn("Line style", 50, ColumnType.DashStyle, "");
            table.AddColumn("Symbol color", 60, ColumnType.Color, "");
            // Draws the symbol for the stored int code, taken from SymbolType.allSymbols, at size
            // 13, offset (9, 11) inside the cell. The symbol is white on a selected row and black
            // otherwise.
            table.AddColumn("Symbol type", 60, ColumnType.Number, "", (g, selected, o, width, x1, y1) => {
                int i = (int)o;
                var sym = SymbolType.allSymbols[i];
                if (selected) {
                    sym.Draw(13, x1 + 9, y1 + 11, g, Pens2.White, Brushes2.White);
                } else {
                    sym.Draw(13, x1 + 9, y1 + 11, g, Pens2.Black, Brushes2.Black);
                }
            });
            table.AddColumn("Symbol size", 60, ColumnType.Number, "");
            table.AddColumn("Show horiz. errors", 76, ColumnType.Boolean, "");
            table.AddColumn("Show vert. errors", 70, ColumnType.Boolean, "");
            table.AddColumn("Error bar line width", 70, ColumnType.Number, "");
            table.AddColumn("Error bar size", 60, ColumnType.Number, "");
            polygonNameIndex = table.GetColumnIndex("Name");
            polygonLineColorIndex = table.GetColumnIndex("Line color");
            polygonLineWidthIndex = table.GetColumnIndex("Line width");
            polygonLineStyleIndex = table.GetColumnIndex("Line style");
            polygonSymbolColorIndex = table.GetColumnIndex("Symbol color");
            polygonSymbolTypeIndex = table.GetColumnIndex("Symbol type");
            polygonSymbolSizeIndex = table.GetColumnIndex("Symbol size");
            polygonHorizErrIndex = table.GetColumnIndex("Show horiz. errors");
            polygonVertErrIndex = table.GetColumnIndex("Show vert. errors");
            polygonErrLineWidthIndex = table.GetColumnIndex("Error bar line width");
            polygonErrSizeIndex = table.GetColumnIndex("Error bar size");
            return table;
        }

        /// <summary>
        /// Adds the identity equation "x" in black, width 1, style 0. Min. x and Max. x start as
        /// NaN. The table row and the parsed Function are appended together, so row k of
        /// equationsTable and equations[k] describe the same curve.
        /// </summary>
        internal void AddEquation() {
            var row = equationsTable.NewRow();
            row["Equation"] = "x";
            row["Description"] = "";
            row["Line color"] = Color2.Black;
            row["Line width"] = 1;
            row["Line style"] = 0;
            row["Min. x"] = double.NaN;
            row["Max. x"] = double.NaN;
            row["Inverse function"] = false;
            equationsTable.AddRow(row);
            // Parses "x" with "x" as the variable; the parse error output is discarded.
            Function func = Function.CreateFromString("x", "x", out _);
            equations.Add(func);
        }

        /// <summary>
        /// Appends a polygon with default styles (black, width 1, error bars shown, bar size 5) and
        /// a detail table holding its points. Both are appended, so the summary row index equals
        /// the polygonTables index.
        /// </summary>
        internal void AddPolygon(
           double[] x, double[] xErrUp, double[] xErrDown, double[] y, double[] yErrUp, double[] yErrDown,
           string[] labels, string name) {
            var row = polygonSummaryTable.NewRow();
            row["Name"] = name;
            row["Line color"] = Color2.Black;
            row["Line width"] = 1;
            row["Line style"] = 0;
            row["Symbol color"] = Color2.Black;
            row["Symbol type"] = 0;
            row["Symbol size"] = 0;
            row["Show horiz. errors"] = true;
            row["Show vert. errors"] = true;
            row["Error bar line width"] = 1;
            row["Error bar size"] = 5;
            polygonSummaryTable.AddRow(row);
            polygonTables.Add(CreateNewPolygonDetailTable(x, xErrUp, xErrDown, y, yErrUp, yErrDown, labels));
        }

        /// <summary>
        /// Builds one row per entry of x, reading entry i from every list. Each list must therefore
        /// have at least x.Count entries, or indexing throws.
        /// </summary>
        private static DataTable2 CreateNewPolygonDetailTable(IList<double> x, IList<double> xErrUp, IList<double> xErrDown,
            IList<double> y, IList<double> yErrUp, IList<double> yErrDown, IList<String> labels) {
            var table = new DataTable2("Table", "");
            table.AddColumn("x", 70, ColumnType.Number, "");
            table.AddColumn("y", 70, ColumnType.Number, "");
            table.AddColumn("x err up", 70, ColumnType.Number, "");
            table.AddColumn("x err down", 70, ColumnType.Number, "");
            table.AddColumn("y err up", 70, ColumnType.Number, "");
            table.AddColumn("y err down", 70, ColumnType.Number, "");
            table.AddColumn("labels", 70, ColumnType.Text, "");
            for (int i = 0; i < x.Count; i++) {
                var row = table.NewRow();
                row["x"] = x[i];
                row["x err up"] = xErrUp[i];
                row["x err down"] = xErrDown[i];
                row["x"] = x[i];
                row["y"] = y[i];
                row["y err up"] = yErrUp[i];
                row["y err down"] = yErrDown[i];
                row["labels"] = labels[i];
                table.AddRow(row);
            }
            return table;
        }

        private static DataTable2 InitCorrelationsTable() {
            var table = new DataTable2("Table", "");
            table.AddColumn("Value", 80, ColumnType.Number, "");
            table.AddColumn("Type", 210, ColumnType.Text, "");
            return table;
        }

        /// <summary>
        /// Points table for row mode, with one row per matrix column. Its columns are the four
        /// style columns, then "Name", one text column per category row and one number column per
        /// numeric row.
        /// </summary>
        private VirtualDataTable2 InitPointsTableRows() {
            var table = new VirtualDataTable2("Table", "", rows ? mdata.ColumnCount : mdata.RowCount);
            table.AddColumn("Symbol color", 60, ColumnType.Color, "", true);
            table.AddColumn("Symbol type", 60, ColumnType.Number, "", (g, selected, o, width, x1, y1) => {
                int i = (int)o;
                var sym = SymbolType.allSymbols[i];
                if (selected) {
                    sym.Draw(13, x1 + 9, y1 + 11, g, Pens2.White, Brushes2.White);
                } else {
                    sym.Draw(13, x1 + 9, y1 + 11, g, Pens2.Black, Brushes2.Black);
                }
            }, true);
            table.AddColumn("Symbol size", 60, ColumnType.Number, "", true);
            table.AddColumn("Show label", 50, ColumnType.Text, "", true);
            table.AddColumn("Name", 70, ColumnType.Text, "");
            foreach (var name in mdata.CategoryRowNames) {
                table.AddColumn(name, 70, ColumnType.Text, "");
            }
            foreach (var name in mdata.NumericRowNames) {
                table.AddColumn(name, 70, ColumnType.Number, "");
            }
            colorIndex = table.GetColumnIndex("Symbol color");
            typeIndex = table.GetColumnIndex("Symbol type");
            sizeIndex = table.GetColumnIndex("Symbol size");
            showLabelIndex = table.GetColumnIndex("Show label");
            // Row mode has a single string column, the point name taken from mdata.ColumnNames.
            stringColIndices = new[] { table.GetColumnIndex("Name") };
            catColIndices = new int[mdata.CategoryRowCount];
            for (int i = 0; i < catColIndices.Length; i++) {
                catColIndices[i] = table.GetColumnIndex(mdata.CategoryRowNames[i]);
            }
            numColIndices = new int[mdata.NumericRowCount];
            for (int i = 0; i < numColIndices.Length; i++) {
                numColIndices[i] = table.GetColumnIndex(mdata.NumericRowNames[i]);
            }
            return table;
        }

        /// <summary>
        /// Supplies the virtual row for matrix column rowInd in row mode. Styles start as dark
        /// gray, symbol type 1, size 4 and an empty label flag. Multi-valued category entries are
        /// joined with ";", so {"a","b"} becomes "a;b".
        /// </summary>
        public object[] GetRowDataRows(int rowInd) {
            var row = pointsTable.NewRow();
            row["Name"] = mdata.ColumnNames[rowInd];
            row[colorIndex] = Color2.DarkGray;
            row[typeIndex] = 1;
            row[sizeIndex] = 4;
            row[showLabelIndex] = "";
            for (int j = 0; j < mdata.CategoryRowCount; j++) {
                row[catColIndices[j]] = StringUtils.Concat(";", mdata.GetCategoryRowAt(j)[rowInd]);
            }
            for (int j = 0; j < mdata.NumericRowCount; j++) {
                row[numColIndices[j]] = mdata.NumericRows[j][rowInd];
            }
            return row.ItemArray;
        }

        /// <summary>
        /// Points table for column mode, with one row per matrix row. Its columns are the four
        /// style columns, then string, category, numeric and expression columns, each found again
        /// by name to fill the index arrays below.
        /// </summary>
        private VirtualDataTable2 InitPointsTableColumns() {
            var table = new VirtualDataTable2("Table", "", mdata.RowCount);
            table.AddColumn("Symbol color", 60, ColumnType.Color, "", true);
            table.AddColumn("Symbol type", 60, ColumnType.Number, "", (g, selected, o, width, x1, y1) => {
                int i = (int)o;
                var sym = SymbolType.allSymbols[i];
                if (selected) {
                    sym.Draw(13, x1 + 9, y1 + 11, g, Pens2.White, Brushes2.White);
                } else {
                    sym.Draw(13, x1 + 9, y1 + 11, g, Pens2.Black, Brushes2.Black);
                }
            }, true);
            table.AddColumn("Symbol size", 60, ColumnType.Number, "", true);
            table.AddColumn("Show label", 50, ColumnType.Text, "", true);
            foreach (string name in mdata.StringColumnNames) {
                table.AddColumn(name, 70, ColumnType.Text, "");
            }
            foreach (var name in mdata.CategoryColumnNames) {
                table.AddColumn(name, 70, ColumnType.Text, "");
            }
            foreach (string name in mdata.NumericColumnNames) {
                table.AddColumn(name, 70, ColumnType.Number, "");
            }
            foreach (string name in mdata.ColumnNames) {
                table.AddColumn(name, 70, ColumnType.Number, "");
            }
            colorIndex = table.GetColumnIndex("Symbol color");
            typeIndex = table.GetColumnIndex("Symbol type");
            sizeIndex = table.GetColumnIndex("Symbol size");
            showLabelIndex = table.GetColumnIndex("Show label");
            stringColIndices = new int[mdata.StringColumnNames.Count];
            for (int i = 0; i < stringColIndices.Length; i++) {
                stringColIndices[i] = table.GetColumnIndex(mdata.StringColumnNames[i]);
            }
            catColIndices = new int[mdata.CategoryColumnNames.Count];
            for (int i = 0; i < catColIndices.Length; i++) {
                catColIndices[i] = table.GetColumnIndex(mdata.CategoryColumnNames[i]);
            }
            numColIndices = new int[mdata.NumericColumnNames.Count];
            for (int i = 0; i < numColIndices.Length; i++) {
                numColIndices[i] = table.GetColumnIndex(mdata.NumericColumnNames[i]);
            }
            exColIndices = new int[mdata.ColumnNames.Count];
            for (int i = 0; i < exColIndices.Length; i++) {
                exColIndices[i] = table.GetColumnIndex(mdata.ColumnNames[i]);
            }
            return table;
        }

        /// <summary>
        /// Supplies the virtual row for matrix row rowInd in column mode. It copies string cells as
        /// they are, joins category entries with ";", and reads numeric values and expression
        /// values from the same row index.
        /// </summary>
        public object[] GetRowDataColumns(int rowInd) {
            var row = pointsTable.NewRow();
            for (int j = 0; j < mdata.StringColumnCount; j++) {
                row[stringColIndices[j]] = mdata.StringColumns[j][rowInd];
            }
            row[colorIndex] = Color2.DarkGray;
            row[typeIndex] = 1;
            row[sizeIndex] = 4;
            row[showLabelIndex] = "";
            for (int j = 0; j < mdata.CategoryColumnCount; j++) {
                row[catColIndices[j]] = StringUtils.Concat(";", mdata.GetCategoryColumnEntryAt(j, rowInd));
            }
            for (int j = 0; j < mdata.NumericColumnCount; j++) {
                row[numColIndices[j]] = mdata.NumericColumns[j][rowInd];
            }
            MatrixIndexer values = mdata.Values;
            for (int j = 0; j < mdata.ColumnCount; j++) {
                row[exColIndices[j]] = values.Get(rowInd, j);
            }
            return row.ItemArray;
        }

        /// <summary>
        /// Resolves a flat series index by subtracting the size of each part in turn. For example,
        /// in column mode with 3 expression columns and 2 numeric columns, index 4 gives
        /// NumericColumns[1] and index 6 gives MultiNumericColumns[1]. In row mode with 100 rows,
        /// index 102 gives NumericRows[2]. A negative index gives null.
        /// </summary>
        internal Utils.Util.ScatterPlotValues GetPlotValues(int index) {
            if (index < 0) {
                return null;
            }
            if (rows) {
                if (index < mdata.RowCount) {
                    // An expression row is copied across all columns into a new array, since
                    // Values is read cell by cell.
                    var values = new double[mdata.ColumnCount];
                    for (int i = 0; i < values.Length; i++) {
                        values[i] = mdata.Values.Get(index, i);
                    }
                    return new Utils.Util.ScatterPlotValues(values);
                }
                index -= mdata.RowCount;
                return new Utils.Util.ScatterPlotValues(mdata.NumericRows[index]);
            }
            if (index < mdata.ColumnCount) {
                var values = new double[mdata.RowCount];
                for (int i = 0; i < values.Length; i++) {
                    values[i] = mdata.Values.Get(i, index);
                }
                return new Utils.Util.ScatterPlotValues(values);
            }
            index -= mdata.ColumnCount;
            if (index < mdata.NumericColumnCount) {
                return new Utils.Util.ScatterPlotValues(mdata.NumericColumns[index]);
            }
            index -= mdata.NumericColumnCount;
            return new Utils.Util.ScatterPlotValues(mdata.MultiNumericColumns[index]);
        }

        /// <summary>
        /// Same index mapping as GetPlotValues, but returns plain values. In column mode it returns null
        /// for negative indices and for indices past the numeric columns.
        /// </summary>
        internal double[] GetCol(int index) {
            // Negative indices give null, the same as GetPlotValues.
            if (index < 0) {
                return null;
            }
            if (rows) {
                if (index < mdata.RowCount) {
                    var values = new double[mdata.ColumnCount];
                    for (int i = 0; i < values.Length; i++) {
                        values[i] = mdata.Values.Get(index, i);
                    }
                    return values;
                }
                index -= mdata.RowCount;
                // Numeric rows are returned as the array mdata holds, not as a copy.
                return mdata.NumericRows[index];
            }
            if (index < mdata.ColumnCount) {
                var values = new double[mdata.RowCount];
                for (int i = 0; i < values.Length; i++) {
                    values[i] = mdata.Values.Get(i, index);
                }
                return values;
            }
            index -= mdata.ColumnCount;
            return index < mdata.NumericColumnCount ? mdata.NumericColumns[index] : null;
        }

        /// <summary>
        /// Reads the style of polygon index back from its summary row. Each unboxing cast needs the
        /// cell to hold the type AddPolygon wrote: Color2, int or bool. The style index is turned
        /// into a dash style by DashStyles.DashStyleFromIndex.
        /// </summary>
        internal PolygonProperties GetPolygonProperties(int index) {
            var color = (Color2) polygonSummaryTable.GetEntry(index, polygonLineColorIndex);
            int width = (int) polygonSummaryTable.GetEntry(index, polygonLineWidthIndex);
            int style = (int) polygonSummaryTable.GetEntry(index, polygonLineStyleIndex);
            var symbolColor = (Color2) polygonSummaryTable.GetEntry(index, polygonSymbolColorIndex);
            int symbolType = (int) polygonSummaryTable.GetEntry(index, polygonSymbolTypeIndex);
            int symbolSize = (int) polygonSummaryTable.GetEntry(index, polygonSymbolSizeIndex);
            bool horiz = (bool) polygonSummaryTable.GetEntry(index, polygonHorizErrIndex);
            bool vert = (bool) polygonSummaryTable.GetEntry(index, polygonVertErrIndex);
            int errLineWidth = (int) polygonSummaryTable.GetEntry(index, polygonErrLineWidthIndex);
            int errSize = (int) polygonSummaryTable.GetEntry(index, polygonErrSizeIndex);
            return new PolygonProperties(color, width, DashStyles.DashStyleFromIndex(style), symbolColor, symbolSize,
                symbolType, horiz, vert, errLineWidth, errSize);
        }

        /// <summary>
        /// Reads the drawing settings for equation index. Min. x and Max. x are read as double, and
        /// AddEquation sets both to NaN.
        /// </summary>
        internal EquationProperties GetEquationProperties(int index) {
            var color = (Color2) equationsTable.GetEntry(index, equationColorIndex);
            int width = (int) equationsTable.GetEntry(index, equationWidthIndex);
            int style = (int) equationsTable.GetEntry(index, equationStyleIndex);
            double minX = (double) equationsTable.GetEntry(index, equationMinXIndex);
            double maxX = (double) equationsTable.GetEntry(index, equationMaxXIndex);
            bool inverse = (bool) equationsTable.GetEntry(index, equationInverseIndex);
            return new EquationProperties(color, width, DashStyles.DashStyleFromIndex(style), minX, maxX, inverse);
        }

        internal Function GetEquation(int index) {
            return equations[index];
        }

        /// <summary>
        /// Copies the point columns of polygon index into arrays. Positions 0 to 5 follow the
        /// column order of CreateNewPolygonDetailTable (x, y, x err up, x err down, y err up, y err
        /// down). The labels column is not read.
        /// </summary>
        internal PolygonData GetPolygon(int index) {
            ITableModel table = polygonTables[index];
            var x = new double[table.RowCount];
            var xErrUp = new double[table.RowCount];
            var xErrDown = new double[table.RowCount];
            var y = new double[table.RowCount];
            var yErrUp = new double[table.RowCount];
            var yErrDown = new double[table.RowCount];
            for (int i = 0; i < x.Length; i++) {
                x[i] = (double)table.GetEntry(i, 0);
                y[i] = (double) table.GetEntry(i, 1);
                xErrUp[i] = (double) table.GetEntry(i, 2);
                xErrDown[i] = (double) table.GetEntry(i, 3);
                yErrUp[i] = (double) table.GetEntry(i, 4);
                yErrDown[i] = (double) table.GetEntry(i, 5);
            }
            return new PolygonData {x = x, y = y, xErrUp = xErrUp, xErrDown = xErrDown, yErrUp = yErrUp, yErrDown = yErrDown};
        }

        internal int GetPolygonCount() {
            return polygonTables.Count;
        }

        internal int GetEquationCount() {
            return equations.Count;
        }

        internal SymbolProperties GetPointProperties(int index) {
            var color = (Color2) pointsTable.GetEntry(index, colorIndex);
            int type = (int) pointsTable.GetEntry(index, typeIndex);
            int size = (int) pointsTable.GetEntry(index, sizeIndex);
            // A point's label is shown only when its "Show label" cell is exactly "+". The row
            // callbacks start it as "", which means hidden.
            bool showLabel = ((string) pointsTable.GetEntry(index, showLabelIndex)).Equals("+");
            return new SymbolProperties(color, size, type, showLabel);
        }

        public object CreateUiElement(Action<string> updateStatusLabel, Action<IData> newMatrix) {
            // The control is built with this result and the newMatrix callback.
            return new ScatterPlotControl(this, newMatrix);
        }

        public void SetEquation(Function function, int index) {
            // Replaces only the parsed function; the equationsTable row at the same index keeps
            // its cells.
            equations[index] = function;
        }

        /// <summary>
        /// Removes the summary row and the detail table at the same index, so the two stay aligned
        /// for GetPolygonProperties and GetPolygon.
        /// </summary>
        public void DeletePolygon(int index) {
            polygonSummaryTable.RemoveRow(index);
            polygonTables.RemoveAt(index);
        }

        /// <summary>
        /// Removes the table row and the function together, so row k and equations[k] still match
        /// afterwards.
        /// </summary>
        public void DeleteEquation(int index) {
            equationsTable.RemoveRow(index);
            equations.RemoveAt(index);
        }

        /// <summary>
        /// With a negative rowNameIndex this builds 1-based names, for example "Row 1" to "Row 3"
        /// for three rows. Otherwise it returns the chosen string column itself.
        /// </summary>
        internal IList<string> GetExpressionRowNames() {
            if (rowNameIndex < 0) {
                var colNames = new string[mdata.RowCount];
                for (int i = 0; i < colNames.Length; i++) {
                    colNames[i] = "Row " + (i + 1);
                }
                return colNames;
            }
            return mdata.StringColumns[rowNameIndex];
        }

        /// <summary>
        /// Single-name version of GetExpressionRowNames, using the same 1-based numbering and the
        /// same name column.
        /// </summary>
        internal string GetExpressionRowName(int i) {
            if (rowNameIndex < 0) {
                return "Row " + (i + 1);
            }
            return mdata.StringColumns[rowNameIndex][i];
        }

        /// <summary>
        /// Name of the series at flat index i, using the same layout as GetPlotValues. A negative index
        /// gives an empty string.
        /// </summary>
        public string GetNumColName(int i) {
            // Negative indices give an empty name, matching the null that GetPlotValues and GetCol
            // return.
            if (i < 0) {
                return "";
            }
            if (rows) {
                if (i < mdata.RowCount) {
                    return GetExpressionRowName(i);
                }
                i -= mdata.RowCount;
                return mdata.NumericRowNames[i];
            }
            if (i < mdata.ColumnCount) {
                return mdata.ColumnNames[i];
            }
            i -= mdata.ColumnCount;
            if (i < mdata.NumericColumnCount) {
                return mdata.NumericColumnNames[i];
            }
            i -= mdata.NumericColumnCount;
            return mdata.MultiNumericColumnNames[i];
        }
    }
}
