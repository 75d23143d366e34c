/*
 * Shows a volcano plot of two groups beside a points table and a categories table, and keeps the
 * three in step. Selection moves from the plot to the points table, from the points table to the
 * plot, and from the categories table to the points table through the matrix rows that carry the
 * chosen category values. The style buttons write color, symbol type, size or label flags into the
 * shared result.pointsTable, then invalidate the table and the plot so both redraw from it.
 * Refresh reads s0 and FDR from the toolbar, recomputes the curve and marks column 0 of each point
 * row. Exports either clone the matrix or build a new one from the curve, and pass it to the
 * createNewMatrix callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLib.Graphic;
using BaseLib.Query;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Symbol;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PerseusPluginLib.Utils;
using PluginBase.Histo;
using PluginBase.Properties;
using PluginBase.Scatter;
using Utils;
using Color = System.Drawing.Color;
using DataTable2 = BaseLibS.Table.DataTable2;
using Loc = BaseLibS.Util.Loc;

namespace PluginBase.Volcano {
    public partial class VolcanoPlotControl : UserControl {
        /// <summary>
        /// Holds the matrix, the points table, the curve and the column indices for color, type,
        /// size and label; the handlers below change its pointsTable, s0 and fdr in place.
        /// </summary>
        private readonly VolcanoPlotResult result;
        /// <summary>
        /// Receives every matrix the export buttons build; this control does not keep them.
        /// </summary>
        private readonly Action<IData> createNewMatrix;

        /// <summary>
        /// InitializeComponent has to run first because it creates every control used below; the
        /// image assignments then replace the images it loaded from the resource manager.
        /// </summary>
        public VolcanoPlotControl(VolcanoPlotResult result, Action<IData> createNewMatrix, string firstGroup, string secondGroup) {
            InitializeComponent();
            refreshButton.Image = Resources.relayoutButton_Image;
            exportCurveButton.Image = Resources.exportToMatrixButton;
            pointsSymbolColorButton.Image = Resources.colorzc;
            pointsSymbolTypeButton.Image = Resources.type;
            pointsSymbolSizeButton.Image = Resources.size;
            pointsShowLabelsButton.Image = Resources.label;
            exportSelectionIndicateButton.Image = Resources.exportSelection;
            exportSelectionReduceButton.Image = Resources.exportSelection;
            categoriesSymbolColorButton.Image = Resources.colorzc;
            categoriesSymbolTypeButton.Image = Resources.type;
            categoriesSymbolSizeButton.Image = Resources.size;
            categoriesShowLabelsButton.Image = Resources.label;
            multipleColorsButton.Image = Resources.multipleColors;
            multipleSymbolsButton.Image = Resources.type;
            this.result = result;
            this.createNewMatrix = createNewMatrix;
            // One categories-table row per distinct value of each category column of the matrix;
            // see InitCategoriesTable.
            categoriesTableView.TableModel = InitCategoriesTable(result.matrixData);
            categoriesTableView.SelectionChanged += CategoriesTableViewOnSelectionChanged;
            // The points table is the same object the plot reads styles from, so edits made
            // through this view or the buttons show up in both.
            pointsTableView.TableModel = result.pointsTable;
            pointsTableView.SelectionChanged += PointsTableViewOnSelectionChanged;
            // The event comes from the inner mainView, not from scatterPlot itself.
            scatterPlot.mainView.SelectionChanged += PlotDataSelectionChanged;
            scatterPlot.XLabel = "Difference (" + firstGroup + " - " + secondGroup + ")";
            // Point i on the plot is row i of result.diffs and result.lgPvals, and the handlers
            // treat it as row i of pointsTable and of the matrix.
            scatterPlot.XValues = new Utils.Util.ScatterPlotValues(result.diffs);
            scatterPlot.YLabel = "-Log p";
            scatterPlot.YValues = new Utils.Util.ScatterPlotValues(result.lgPvals);
            // Concatenation with "" formats with the current culture; RefreshButton_OnClick reads
            // these texts back with Parser.Double.
            fdrTextBox.Text = "" + result.fdr;
            s0TextBox.Text = "" + result.s0;
            // Called after XValues and YValues are set, and again in RefreshButton_OnClick after
            // the curve is recomputed.
            scatterPlot.InitScatterPlotData();
            // The plot draws point styles and polygons through these result delegates, which is
            // why the handlers only change pointsTable and then call InvalidateData.
            scatterPlot.GetPointProperties = result.GetPointProperties;
            scatterPlot.GetPolygonProperties = result.GetPolygonProperties;
            scatterPlot.GetPolygonCount = result.GetPolygonCount;
            scatterPlot.GetPolygon = result.GetPolygon;
            // UpdateLabels is the callback run when another name column is picked; the current
            // NameColumnIndex is passed as the starting choice.
            scatterPlot.SetLabelOptions(result.nameColumns, result.nameInfo.NameColumnIndex, UpdateLabels);
            scatterPlot.SetLabels(result.nameInfo.GetRowNames());
            pointsSymbolColorButton.Click += PointsSymbolColorButton_OnClick;
            pointsSymbolSizeButton.Click += PointsSymbolSizeButton_OnClick;
            pointsSymbolTypeButton.Click += PointsSymbolTypeButton_OnClick;
            categoriesSymbolColorButton.Click += CategoriesSymbolColorButton_OnClick;
            categoriesSymbolSizeButton.Click += CategoriesSymbolSizeButton_OnClick;
            categoriesSymbolTypeButton.Click += CategoriesSymbolTypeButton_OnClick;
            exportSelectionIndicateButton.Click += ExportSelectionIndicateButton_OnClick;
            exportSelectionReduceButton.Click += ExportSelectionReduceButton_OnClick;
            pointsShowLabelsButton.Click += PointsShowLabelsButton_OnClick;
            categoriesShowLabelsButton.Click += CategoriesShowLabelsButton_OnClick;
            multipleColorsButton.Click += MultipleColorsButton_OnClick;
            multipleSymbolsButton.Click += MultipleSymbolsButton_OnClick;
            refreshButton.Click += RefreshButton_OnClick;
            exportCurveButton.Click += ExportCurveButton_OnClick;
        }

        /// <summary>
        /// Stores the chosen column index in nameInfo and reloads all labels from it; returns
        /// without change when result, its matrix or its nameInfo is null.
        /// </summary>
        private void UpdateLabels(int index) {
            if (result?.matrixData == null) {
                return;
            }
            if (result?.nameInfo == null) {
                return;
            }
            result.nameInfo.NameColumnIndex = index;
            scatterPlot?.SetLabels(result.nameInfo.GetRowNames());
        }

        /// <summary>
        /// Copies the plot selection into the points table; this works because point indices and
        /// table rows are the same numbers.
        /// </summary>
        private void PlotDataSelectionChanged(object sender, EventArgs e) {
            pointsTableView.SetSelectedRowsAndMove(scatterPlot.Selection);
        }
        
        /// <summary>
        /// Invalidate(true) repaints the plot and its child controls so the new selection shows.
        /// </summary>
        private void PointsTableViewOnSelectionChanged(object sender, EventArgs e) {
            var rows = pointsTableView.GetSelectedRows();
            scatterPlot.Selection = rows;
            scatterPlot.Invalidate(true);
        }

        /// <summary>
        /// Chooses points, not plot entries directly; the plot follows through the points table's
        /// own selection event.
        /// </summary>
        private void CategoriesTableViewOnSelectionChanged(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            pointsTableView.SetSelectedRows(GetPointIndices(rows));
        }

        /// <summary>
        /// Turns selected categories-table rows into matrix row indices. No rows gives an empty
        /// array; one row returns what PerseusPluginUtils.GetIndicesOf gives as is; several rows
        /// are merged in a set and sorted, e.g. {2,5} and {5,7} become [2,5,7].
        /// </summary>
        private int[] GetPointIndices(IList<int> rows) {
            if (rows.Count == 0) {
                return new int[0];
            }
            if (rows.Count == 1) {
                int row = rows[0];
                ITableModel tm = categoriesTableView.TableModel;
                // Columns are found by the header names "Type" and "Name" that InitCategoriesTable
                // creates, so renaming either there breaks this lookup.
                var cat = (string) tm.GetEntry(row, tm.GetColumnIndex("Type"));
                var value = (string) tm.GetEntry(row, tm.GetColumnIndex("Name"));
                return PerseusPluginUtils.GetIndicesOf(result.matrixData, cat, value);
            }
            // The set keeps a point once even when it belongs to several selected categories.
            HashSet<int> s = new HashSet<int>();
            foreach (int row in rows) {
                ITableModel tm = categoriesTableView.TableModel;
                var cat = (string) tm.GetEntry(row, tm.GetColumnIndex("Type"));
                var value = (string) tm.GetEntry(row, tm.GetColumnIndex("Name"));
                int[] indices = PerseusPluginUtils.GetIndicesOf(result.matrixData, cat, value);
                foreach (int index in indices) {
                    s.Add(index);    
                }                
            }
            int[] a = s.ToArray();
            Array.Sort(a);
            return a;
        }

        /// <summary>
        /// Builds a table of Type, Name and Size from every category column of mdata. Nothing here
        /// depends on this control, so it is static.
        /// </summary>
        public static DataTable2 InitCategoriesTable(IMatrixData mdata) {
            var ntable = new DataTable2("FileTable", "");
            ntable.AddColumn("Type", 70, ColumnType.String);
            ntable.AddColumn("Name", 250, ColumnType.String);
            ntable.AddColumn("Size", 40, ColumnType.Integer);
            for (int index = 0; index < mdata.CategoryColumnCount; index++)
            {
                string[][] col = mdata.GetCategoryColumnAt(index);
                int[] count;
                // Concat flattens each row's value array, so a row with several values counts once
                // for each; rows {a}, {a,b} and {} give a with 2 and b with 1.
                string[] values = ArrayUtils.UniqueValuesAndCounts(ArrayUtils.Concat(col), out count);
                for (int i = 0; i < values.Length; i++) {
                    // Values with a count below 1 get no row.
                    if (count[i] < 1)
                    {
                        continue;
                    }
                    DataRow2 nrow = ntable.NewRow();
                    nrow["Type"] = mdata.CategoryColumnNames[index];
                    nrow["Name"] = values[i];
                    nrow["Size"] = count[i];
                    ntable.AddRow(nrow);
                }
            }
            return ntable;
        }

        /// <summary>
        /// Asks for a color and writes it to the color column of each selected points row. The
        /// dialog is only shown when rows are selected; on Cancel nothing is written but both views
        /// are still invalidated.
        /// </summary>
        private void PointsSymbolColorButton_OnClick(object sender, EventArgs e) {
            int[] rows = pointsTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            // AllowFullOpen lets the user define custom colors as well as pick basic ones.
            var colorDialog = new ColorDialog { AllowFullOpen = true };
            DialogResult d = colorDialog.ShowDialog();
            if (d == DialogResult.OK) {
                Color2 c = colorDialog.Color.ToColor2();
                foreach (int row in rows) {
                    result.pointsTable.SetEntry(row, result.colorIndex, c);
                }
            }
            // Both views are invalidated so each redraws from the edited pointsTable.
            pointsTableView.Invalidate(true);
            scatterPlot.InvalidateData();
            scatterPlot.Invalidate(true);
        }

        /// <summary>
        /// Same flow as the color button, but stores the symbol type index chosen in
        /// SymbolTypeQueryForm.
        /// </summary>
        private void PointsSymbolTypeButton_OnClick(object sender, EventArgs e) {
            int[] rows = pointsTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            var queryForm = new SymbolTypeQueryForm();
            DialogResult d = queryForm.ShowDialog();
            if (d == DialogResult.OK) {
                int st = queryForm.SymbolTypeIndex;
                foreach (int row in rows) {
                    result.pointsTable.SetEntry(row, result.typeIndex, st);
                }
            }
            pointsTableView.Invalidate(true);
            scatterPlot.InvalidateData();
            scatterPlot.Invalidate(true);
        }

        /// <summary>
        /// Same flow as the color button for symbol size; the form's second argument is 0 here but
        /// 1 in the categories size handler.
        /// </summary>
        private void PointsSymbolSizeButton_OnClick(object sender, EventArgs e) {
            int[] rows = pointsTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            var queryForm = new IntQueryForm(4, 0, 100);
            DialogResult d = queryForm.ShowDialog();
            if (d == DialogResult.OK) {
                int size = queryForm.Value;
                foreach (int row in rows) {
                    result.pointsTable.SetEntry(row, result.sizeIndex, size);
                }
            }
            pointsTableView.Invalidate(true);
            scatterPlot.InvalidateData();
            scatterPlot.Invalidate(true);
        }

        /// <summary>
        /// Clones the matrix and adds a "Selection" category column holding "+" for each row
        /// selected in the plot. The first loop gives each row an empty array so unselected rows
        /// get an empty value, not null; the shown matrix is left as it was.
        /// </summary>
        private void ExportSelectionIndicateButton_OnClick(object sender, EventArgs e) {
            IMatrixData data = (IMatrixData) result.matrixData.Clone();
            var col = new string[data.RowCount][];
            for (int i = 0; i < col.Length; i++) {
                col[i] = new string[0];
            }
            for (int i = 0; i < col.Length; i++) {
                if (scatterPlot.IsSelected(i)) {
                    col[i] = new[] {"+"};
                }
            }
            data.AddCategoryColumn("Selection",
                "This column indicates which data points were selected in the scatter plot.", col);
            createNewMatrix(data);
        }

        /// <summary>
        /// Clones the matrix and keeps only the rows selected in the plot, in ascending order; with
        /// nothing selected the index array passed to ExtractRows is empty.
        /// </summary>
        private void ExportSelectionReduceButton_OnClick(object sender, EventArgs e) {
            IMatrixData data = (IMatrixData) result.matrixData.Clone();
            var list = new List<int>();
            for (int i = 0; i < data.RowCount; i++) {
                if (scatterPlot.IsSelected(i)) {
                    list.Add(i);
                }
            }
            data.ExtractRows(list.ToArray());
            createNewMatrix(data);
        }

        /// <summary>
        /// Like the points color button, but the rows to change are all points that carry any of
        /// the selected category values, found through GetPointIndices after the dialog returns OK.
        /// </summary>
        private void CategoriesSymbolColorButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            var colorDialog = new ColorDialog { AllowFullOpen = true };
            DialogResult d = colorDialog.ShowDialog();
            if (d == DialogResult.OK) {
                Color2 c = colorDialog.Color.ToColor2();
                int[] sel = GetPointIndices(rows);
                foreach (int row in sel) {
                    result.pointsTable.SetEntry(row, result.colorIndex, c);
                }
            }
            pointsTableView.Invalidate(true);
            scatterPlot.InvalidateData();
            scatterPlot.Invalidate(true);
        }

        /// <summary>
        /// Category version of the symbol type button; the chosen index goes to every point found
        /// by GetPointIndices.
        /// </summary>
        private void CategoriesSymbolTypeButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            var queryForm = new SymbolTypeQueryForm();
            DialogResult d = queryForm.ShowDialog();
            if (d == DialogResult.OK) {
                int st = queryForm.SymbolTypeIndex;
                int[] sel = GetPointIndices(rows);
                foreach (int row in sel) {
                    result.pointsTable.SetEntry(row, result.typeIndex, st);
                }
            }
            pointsTableView.Invalidate(true);
            scatterPlot.InvalidateData();
            scatterPlot.Invalidate(true);
        }

        /// <summary>
        /// Category version of the size button; only the form's second argument differs from the
        /// points version.
        /// </summary>
        private void CategoriesSymbolSizeButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            var queryForm = new IntQueryForm(4, 1, 100);
            DialogResult d = queryForm.ShowDialog();
            if (d == DialogResult.OK) {
                int size = queryForm.Value;
                int[] sel = GetPointIndices(rows);
                foreach (int row in sel) {
                    result.pointsTable.SetEntry(row, result.sizeIndex, size);
                }
            }
            pointsTableView.Invalidate(true);
            scatterPlot.InvalidateData();
            scatterPlot.Invalidate(true);
        }

        /// <summary>
        /// Gives each point the predefined color numbered by its group from GetPointGroups. The
        /// loop index i is the points-table row; points in no selected category have group -1 and
        /// keep their color.
        /// </summary>
        private void MultipleColorsButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            int[] inds = GetPointGroups(rows);
            for (int i = 0; i < inds.Length; i++) {
                int x = inds[i];
                if (x < 0) {
                    continue;
                }
                Color2 c = GraphUtil.GetPredefinedColor(x);
                result.pointsTable.SetEntry(i, result.colorIndex, c);
            }
            pointsTableView.Invalidate(true);
            scatterPlot.InvalidateData();
            scatterPlot.Invalidate(true);
        }

        /// <summary>
        /// Gives each grouped point a symbol type from its group number; points with group -1 keep
        /// their symbol.
        /// </summary>
        private void MultipleSymbolsButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            int[] inds = GetPointGroups(rows);
            for (int i = 0; i < inds.Length; i++) {
                int x = inds[i];
                if (x < 0) {
                    continue;
                }
                // The modulo wraps group numbers onto the symbol list: with 10 names, group 12
                // would get symbol 2.
                int st = x % SymbolType.allNames.Length;
                result.pointsTable.SetEntry(i, result.typeIndex, st);
            }
            pointsTableView.Invalidate(true);
            scatterPlot.InvalidateData();
            scatterPlot.Invalidate(true);
        }
        
        /// <summary>
        /// Returns one group number per points-table row, or -1 for none. With no rows every entry
        /// is -1; otherwise it collects the Type and Name of each selected row into parallel arrays
        /// for GetIndicesOf.
        /// </summary>
        private int[] GetPointGroups(IList<int> rows) {
            int n = result.pointsTable.RowCount;
            if (rows.Count == 0)
            {
                return ArrayUtils.FillArray(-1, n);
            }
            ITableModel tm = categoriesTableView.TableModel;
            int cat = tm.GetColumnIndex("Type");
            int name = tm.GetColumnIndex("Name");
            var cats = new string[rows.Count];
            var values = new string[rows.Count];
            for (int i = 0; i < rows.Count; i++)
            {
                int row = rows[i];
                cats[i] = (string)tm.GetEntry(row, cat);
                values[i] = (string)tm.GetEntry(row, name);
            }
            int[] a = GetIndicesOf(result.matrixData, cats, values);
            return a;
        }

        /// <summary>
        /// Maps each matrix row to the number its category value has in the map from
        /// HistogramControl.CreateMap, or -1. The result has pointsTable.RowCount entries but is
        /// indexed by matrix row j, so the two counts are taken as equal.
        /// </summary>
        public int[] GetIndicesOf(IMatrixData data, string[] categoryNames, string[] values)
        {
            Dictionary<string, Dictionary<string, int>> map = HistogramControl.CreateMap(categoryNames, values);
            int n = result.pointsTable.RowCount;
            var sel = ArrayUtils.FillArray(-1, n);
            foreach (string cat in map.Keys)
            {
                // Finds the matrix category column for this map key by name.
                int i = PerseusPluginUtils.GetIndexOf(data, cat);
                Dictionary<string, int> m = map[cat];
                for (int j = 0; j < data.RowCount; j++)
                {
                    foreach (string value in data.GetCategoryColumnEntryAt(i, j))
                    {
                        // Within one row the first value found in the map wins, through the break
                        // below; a row matched under a later key in the outer loop is overwritten
                        // by that later match.
                        if (!m.ContainsKey(value))
                        {
                            continue;
                        }
                        sel[j] = m[value];
                        break;
                    }
                }
            }
            return sel;
        }

        /// <summary>
        /// Writes the parsed s0 and FDR into result, then runs GetS0Data and CalcCurve with them,
        /// rebuilds the plot data and stores "+" or "" in column 0 of each points row according to
        /// the used flag from CalcCurve.
        /// </summary>
        private void RefreshButton_OnClick(object sender, EventArgs e) {
            result.s0 = Parser.Double(s0TextBox.Text);
            result.fdr = Parser.Double(fdrTextBox.Text);
            S0Data s0 = result.GetS0Data();
            bool[] used;
            result.CalcCurve(out used, s0);
            scatterPlot.InitScatterPlotData();
            for (int i = 0; i < used.Length; i++) {
                result.pointsTable.SetEntry(i, 0, used[i] ? "+" : "");
            }
            // Only the table is invalidated here; the plot was rebuilt by InitScatterPlotData
            // above.
            pointsTableView.Invalidate(true);
        }

        /// <summary>
        /// Builds a new two-column matrix from the curve, with curve[0] as x and curve[1] as y, one
        /// row for each entry of curve[0]; curve[1] is read at the same indices.
        /// </summary>
        private void ExportCurveButton_OnClick(object sender, EventArgs e) {
            IMatrixData data = PerseusFactory.CreateMatrixData();
            var vals = new double[result.curve[0].Length, 2];
            for (int i = 0; i < result.curve[0].Length; i++) {
                vals[i, 0] = result.curve[0][i];
                vals[i, 1] = result.curve[1][i];
            }

            data.Values.Set(vals);
            data.ColumnNames = new List<string>(new[] {"x", "y"});
            data.ColumnDescriptions = new List<string>(new[] {"x", "y"});
            createNewMatrix(data);
        }

        /// <summary>
        /// Toggles labels for the selected points: if every one already has "+", all are cleared;
        /// otherwise all get "+". E.g. "+", "", "+" does not count as all shown, so all three
        /// become "+".
        /// </summary>
        private void PointsShowLabelsButton_OnClick(object sender, EventArgs e) {
            int[] rows = pointsTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            bool allVisible = GetAllVisible(rows);
            var s = allVisible ? "" : "+";
            foreach (int row in rows) {
                result.pointsTable.SetEntry(row, result.showLabelIndex, s);
            }
            pointsTableView.Invalidate(true);
            scatterPlot.InvalidateData();
            scatterPlot.Invalidate(true);
        }

        /// <summary>
        /// Same toggle, applied to every point that carries a selected category value; if that set
        /// is empty the loop changes nothing.
        /// </summary>
        private void CategoriesShowLabelsButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            int[] inds = GetPointIndices(rows);
            bool allVisible = GetAllVisible(inds);
            var s = allVisible ? "" : "+";
            foreach (int row in inds) {
                result.pointsTable.SetEntry(row, result.showLabelIndex, s);
            }
            pointsTableView.Invalidate(true);
            scatterPlot.InvalidateData();
            scatterPlot.Invalidate(true);
        }

        /// <summary>
        /// True only when every given row has "+" in the label column; an empty input gives true.
        /// </summary>
        private bool GetAllVisible(IEnumerable<int> rows) {
            foreach (int selectedRow in rows) {
                var s = (string) result.pointsTable.GetEntry(selectedRow, result.showLabelIndex);
                if (!s.Equals("+")) {
                    return false;
                }
            }
            return true;
        }
    }
}
