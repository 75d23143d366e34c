/*
 * Hosts a histogram panel beside two table views, a points table and a category summary. One
 * HistogramResult drives all three, and the control shares it with the panel. Selection flows one
 * way: picking category rows selects the matching rows of the points table, and that table's
 * selection handler hands the indices to the panel and redraws it. Colour buttons write Color2
 * values into the fill and border columns of result.pointsTable, then have the panel rebuild its
 * bins and selected bins before repainting. Toolbar actions change the panel's plot size, column
 * count, scaling and range, and the export action turns the panel's bin counts into a new matrix
 * passed to the newMatrix callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Base;
using BaseLib.Forms.Scroll;
using BaseLib.Forms.Table;
using BaseLib.Graphic;
using BaseLib.Query;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using Color = System.Drawing.Color;
using Math = System.Math;

namespace PluginBase.Histo {
    public class HistogramControl : UserControl {
        /// <summary>
        /// Scrolling host for histogramPanel. Every handler redraws the plot by invalidating this
        /// control together with its children, never the inner panel alone.
        /// </summary>
        private readonly SimpleScrollableControl histogramPanelControl;
        private readonly HistogramPanel histogramPanel;
        /// <summary>
        /// Holds the histogram data, the point colour columns and the selection colours. It is
        /// internal, so it is visible across the assembly, and every colour handler here writes
        /// into its pointsTable.
        /// </summary>
        internal readonly HistogramResult result;
        /// <summary>
        /// Receives the matrix built by the export button, once per export, and each call gets a
        /// newly cloned matrix.
        /// </summary>
        private readonly Action<IData> newMatrix;

        /// <summary>
        /// Order matters here. result is stored before InitTable runs, because InitTable reads
        /// result.matrixData, and the panel gets its back-reference before Init(result). The
        /// SelectedIndexChanged handler is attached last, so setting SelectedIndex to 0 earlier
        /// does not trigger a bin refill.
        /// </summary>
        public HistogramControl(HistogramResult result, Action<IData> newMatrix) {
            InitializeComponent();
            // These replace the images that InitializeComponent loaded.
            propertiesButton.Image = Properties.Resources.propertiesButton_Image;
            logarithmicButton.Image = Properties.Resources.logButton_Image;
            numberOfColumnsButton.Image = Properties.Resources.columnCountButton;
            fitWidthButton.Image = Properties.Resources.fitWidthButton;
            fitHeightButton.Image = Properties.Resources.fitHeightButton;
            exportMatrixButton.Image = Properties.Resources.exportToMatrixButton;
            exportImageButton.Image = Properties.Resources.pdf_icon_small;
            fillColorButton.Image = Properties.Resources.colorzc;
            borderColorButton.Image = Properties.Resources.colorzc;
            changeFillColorCategoriesButton.Image = Properties.Resources.colorzc;
            changeBorderColorCategoriesButton.Image = Properties.Resources.colorzc;
            multipleColorsButton.Image = Properties.Resources.multipleColors;
            // The order of these two items is what ShowImputation relies on.
            imputationComboBox.Items.Add("Selection from table");
            imputationComboBox.Items.Add("Selection from imputation");
            imputationComboBox.SelectedIndex = 0;
            // Dock Fill makes this control take up all of leftPanel, so the location and size
            // given here are only initial values that layout replaces.
            histogramPanelControl = new SimpleScrollableControl {
                Location = new System.Drawing.Point(0, 25),
                Name = "histogramPanel",
                Size = new System.Drawing.Size(474, 716),
                TabIndex = 1, Dock = DockStyle.Fill,
                VisibleX = 0, VisibleY = 0
            };
            // Only the scroll host is added to leftPanel. The panel is attached as the host's
            // Client.
            histogramPanel = new HistogramPanel();
            histogramPanelControl.Client = histogramPanel;
            leftPanel.Controls.Add(histogramPanelControl);
            this.newMatrix = newMatrix;
            this.result = result;
            // The points table view edits result.pointsTable directly, so colour changes made here
            // are seen by the panel.
            pointsTableView.TableModel = result.pointsTable;
            pointsTableView.SelectionChanged += PointsTableViewOnSelectionChanged;
            // The category table is a computed summary, not a view of result, and it is built
            // once, here.
            categoriesTableView.TableModel = InitTable();
            categoriesTableView.SelectionChanged += CategoriesTableSelectionChanged;
            histogramPanel.HistogramControl = this;
            // HistogramControl is assigned first, so the back-reference is already in place while
            // Init runs.
            histogramPanel.Init(result);
            // The two selection colour buttons show the result's stored colours in place of the
            // red and orange set in the designer.
            selectionFillColorButton.BackColor = result.selectionFillColor.ToColor();
            selectionBorderColorButton.BackColor = result.selectionBorderColor.ToColor();
            propertiesButton.Click += PropertiesButton_OnClick;
            logarithmicButton.Click += LogarithmicButton_OnClick;
            numberOfColumnsButton.Click += NumberOfColumnsButton_OnClick;
            fitWidthButton.Click += FitWidthButton_OnClick;
            fitHeightButton.Click += FitHeightButton_OnClick;
            exportMatrixButton.Click += ExportMatrixButton_OnClick;
            exportImageButton.Click += ExportImageButton_OnClick;
            fillColorButton.Click += FillColorButton_OnClick;
            selectionFillColorButton.Click += SelectionFillColorButton_OnClick;
            selectionBorderColorButton.Click += SelectionBorderColorButton_OnClick;
            borderColorButton.Click += BorderColorButton_OnClick;
            changeFillColorCategoriesButton.Click += ChangeFillColorCategoriesButton_OnClick;
            changeBorderColorCategoriesButton.Click += ChangeBorderColorCategoriesButton_OnClick;
            multipleColorsButton.Click += MultipleColorsButton_OnClick;
            imputationComboBox.SelectedIndexChanged += ImputationComboBox_OnSelectionChanged;
        }

        /// <summary>
        /// Selected rows are points-table indices, and the panel uses them directly as its
        /// selection.
        /// </summary>
        private void PointsTableViewOnSelectionChanged(object sender, EventArgs e) {
            int[] rows = pointsTableView.GetSelectedRows();
            histogramPanel.Selection = rows;
            // Repaints the plot through the host once the new selection has been handed to the
            // panel.
            histogramPanelControl.Invalidate(true);
        }

        /// <summary>
        /// Read straight from the toggle button. CheckOnClick flips the checked state on each click
        /// before the Click handler runs, so LogarithmicButton_OnClick already sees the new value.
        /// </summary>
        public bool Logarithmic => logarithmicButton.Checked;

        /// <summary>
        /// Selecting categories selects the matching points in the points table.
        /// </summary>
        private void CategoriesTableSelectionChanged(object sender, EventArgs eventArgs) {
            int[] rows = categoriesTableView.GetSelectedRows();
            // Only the points view is updated by this handler. The panel is not touched directly
            // here.
            pointsTableView.SetSelectedRows(GetPointIndices(rows));
        }

        /// <summary>
        /// Turns selected category rows into sorted, distinct point indices. An empty selection
        /// gives an empty array, which clears the point selection.
        /// </summary>
        private int[] GetPointIndices(IList<int> rows) {
            if (rows.Count == 0)
                return new int[0];
            ITableModel model = categoriesTableView.TableModel;
            // A single category needs no merging, so the matrix lookup for that one type and name
            // is returned as it comes.
            if (rows.Count == 1) {
                int row = rows[0];
                // Columns are found by header name, so the Type and Name columns created in
                // InitTable must keep those names.
                string type = (string) model.GetEntry(row, model.GetColumnIndex("Type"));
                string name = (string) model.GetEntry(row, model.GetColumnIndex("Name"));
                return result.matrixData.GetIndicesOf(type, name);
            }
            // Names are grouped by category type, so each category column is queried once however
            // many of its values are selected.
            var map = new Dictionary<string, HashSet<string>>();
            foreach (int i in rows) {
                string type = (string) model.GetEntry(i, model.GetColumnIndex("Type"));
                string name = (string) model.GetEntry(i, model.GetColumnIndex("Name"));
                if (!map.ContainsKey(type))
                    map.Add(type, new HashSet<string>());
                map[type].Add(name);
            }
            // A point can match several selected categories, and the set keeps it only once.
            var hashSet = new HashSet<int>();
            foreach (string type in map.Keys) {
                // The set overload looks up all selected values of one category column in a single
                // call.
                int[] indicesOf = result.matrixData.GetIndicesOf(type, map[type]);
                foreach (int index in indicesOf)
                    hashSet.Add(index);
            }
            // The hash set has no useful order, so the indices are copied out and then sorted
            // ascending.
            int[] inds = ArrayUtils.ToArray(hashSet);
            Array.Sort(inds);
            return inds;
        }

        /// <summary>
        /// Builds one row per (category column, distinct value), with Size being the number of
        /// points carrying that value. All values of a multi-valued entry are counted through
        /// Concat.
        /// </summary>
        private DataTable2 InitTable() {
            // Each category column of the matrix contributes its own block of rows, in column
            // order.
            var dt = new DataTable2("FileTable", "");
            dt.AddColumn("Type", 70, ColumnType.String);
            dt.AddColumn("Name", 250, ColumnType.String);
            dt.AddColumn("Size", 40, ColumnType.Int);
            for (int i = 0; i < result.matrixData.CategoryColumnCount; i++) {
                var annotCol = result.matrixData.GetCategoryColumnAt(i);
                int[] counts;
                // Concat flattens the per-row value arrays of the column. Example: entries [a],
                // [a, b] and [] flatten to a, a, b, giving a with count 2 and b with count 1.
                string[] uniques = ArrayUtils.UniqueValuesAndCounts(ArrayUtils.Concat(annotCol), out counts);
                for (int j = 0; j < uniques.Length; j++) {
                    // Zero counts are skipped, so every listed category stands for at least one
                    // point.
                    if (counts[j] < 1)
                        continue;
                    DataRow2 row = dt.NewRow();
                    // Type holds the category column name and Name holds the value.
                    // GetPointIndices, GetPointGroups and the category colour handlers read these
                    // two cells back by header.
                    row["Type"] = result.matrixData.CategoryColumnNames[i];
                    row["Name"] = uniques[j];
                    row["Size"] = counts[j];
                    dt.AddRow(row);
                }
            }
            return dt;
        }

        /// <summary>
        /// Maps each point to the position of its category within the selected rows, for the
        /// multiple colours button. Example: with selected category rows 5 and 2, a point matching
        /// the row-2 category gets 1, and a point matching neither gets -1.
        /// </summary>
        private int[] GetPointGroups(IList<int> rows) {
            // The answer is sized to the points table, so it lines up with the rows the colour
            // loop writes.
            int n = result.pointsTable.RowCount;
            // With nothing selected, every point maps to -1, so no point is recoloured.
            if (rows.Count == 0)
                return ArrayUtils.FillArray(-1, n);
            ITableModel m = categoriesTableView.TableModel;
            int typeInd = m.GetColumnIndex("Type");
            int nameInd = m.GetColumnIndex("Name");
            // types[i] and names[i] come from the same selected row, so position i in these arrays
            // is the number CreateMap stores and each matching point receives.
            string[] types = new string[rows.Count];
            string[] names = new string[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                int ind = rows[i];
                types[i] = (string)m.GetEntry(ind, typeInd);
                names[i] = (string)m.GetEntry(ind, nameInd);
            }
            int[] inds = GetIndicesOf(result.matrixData, types, names);
            return inds;
        }

        /// <summary>
        /// Returns one entry per row of the points table: the position of the matching (category,
        /// value) pair in the input, or -1 if none matches. This assumes matrix row j and
        /// points-table row j are the same point.
        /// </summary>
        private int[] GetIndicesOf(IMatrixData data, string[] categoryNames, string[] values) {
            Dictionary<string, Dictionary<string, int>> map = CreateMap(categoryNames, values);
            int n = result.pointsTable.RowCount;
            // Every point starts at -1 and keeps it unless one of its category values is in the
            // map.
            int[] positions = ArrayUtils.FillArray(-1, n);
            foreach (string categoryName in map.Keys) {
                // GetIndexOf turns the category column name back into the column index that
                // GetCategoryColumnEntryAt needs.
                int ind = data.GetIndexOf(categoryName);
                var submap = map[categoryName];
                // Within one row, the first of its values that is in the submap wins. A category
                // processed later in the key loop can still overwrite the entry that an earlier
                // category wrote.
                for (int j = 0; j < data.RowCount; j++)
                    foreach (string cv in data.GetCategoryColumnEntryAt(ind, j))
                        if (submap.ContainsKey(cv)) {
                            positions[j] = submap[cv];
                            break;
                        }
            }
            return positions;
        }

        /// <summary>
        /// Builds category column name -&gt; (value -&gt; position in the input lists). When a
        /// (category, value) pair repeats, the first position is kept. Example: names ["A","A","B"]
        /// with values ["x","x","y"] give {A: {x: 0}, B: {y: 2}}. The stored number is the index
        /// into the whole input, not a count within one category.
        /// </summary>
        public static Dictionary<string, Dictionary<string, int>> CreateMap(IList<string> categoryNames,
            IList<string> values) {
            // This local map is separate from the instance field of the same name, because the
            // method is static and touches no instance state.
            var result = new Dictionary<string, Dictionary<string, int>>();
            for (int i = 0; i < categoryNames.Count; i++) {
                if (!result.ContainsKey(categoryNames[i]))
                    result.Add(categoryNames[i], new Dictionary<string, int>());
                if (!result[categoryNames[i]].ContainsKey(values[i]))
                    result[categoryNames[i]].Add(values[i], i);
            }
            return result;
        }

        /// <summary>
        /// Groups points by their (fill, border) colour pair. The returned pairs and rowInds are
        /// reordered together by group size, so cols[i] still describes rowInds[i]. Grouping
        /// depends on Color2 equality.
        /// </summary>
        public Tuple<Color2, Color2>[] GetAllColors(out int[][] rowInds) {
            // The colour pair is the key, so points with equal fill and border share one list,
            // kept in points-table row order.
            var colorMap = new Dictionary<Tuple<Color2, Color2>, List<int>>();
            for (int i = 0; i < result.pointsTable.RowCount; i++) {
                var fillColor = (Color2) result.pointsTable.GetEntry(i, result.fillColorIndex);
                var borderColor = (Color2) result.pointsTable.GetEntry(i, result.borderColorIndex);
                var keyVal = new Tuple<Color2, Color2>(fillColor, borderColor);
                if (!colorMap.ContainsKey(keyVal))
                    colorMap.Add(keyVal, new List<int>());
                colorMap[keyVal].Add(i);
            }
            // Each key is paired with its own list in the same pass, so cols[i] and rowInds[i] are
            // aligned before reordering.
            Tuple<Color2, Color2>[] cols = colorMap.Keys.ToArray();
            rowInds = new int[cols.Length][];
            for (int i = 0; i < rowInds.Length; i++)
                rowInds[i] = colorMap[cols[i]].ToArray();
            int[] lens = new int[cols.Length];
            for (int i = 0; i < lens.Length; i++)
                lens[i] = rowInds[i].Length;
            // The same ord is applied to both arrays, so the pairing survives. Example: groups of
            // 3, 1 and 2 points are rearranged by size, and each colour pair stays beside its own
            // row list.
            int[] ord = ArrayUtils.Order(lens);
            cols = ArrayUtils.SubArray(cols, ord);
            rowInds = ArrayUtils.SubArray(rowInds, ord);
            return cols;
        }

        /// <summary>
        /// Index 1 is the second item added in the constructor, so this depends on the order of
        /// those two Add calls.
        /// </summary>
        internal bool ShowImputation => imputationComboBox.SelectedIndex == 1;

        /// <summary>
        /// The dialog is seeded with the panel's current plot size, range and bin count, so
        /// accepting it unchanged reapplies the same values.
        /// </summary>
        private void PropertiesButton_OnClick(object sender, EventArgs e) {
            var d = new HistogramPropertiesForm(histogramPanel.PlotWidth, histogramPanel.PlotHeight, histogramPanel.minVal, histogramPanel.maxVal, histogramPanel.nbins);
            if (d.ShowDialog() == DialogResult.OK) {
                histogramPanel.PlotWidth = d.HistogramWidth;
                histogramPanel.PlotHeight = d.HistogramHeight;
                double start = d.Min;
                double end = d.Max;
                // The plot size is applied even when the range is rejected. Bin count, min and max
                // are only applied together, when neither bound is NaN.
                if (!double.IsNaN(start) && !double.IsNaN(end)) {
                    histogramPanel.nbins = d.Nbins;
                    histogramPanel.minVal = start;
                    histogramPanel.maxVal = end;
                    histogramPanel.FillSelectedBins();
                    histogramPanel.ResetMinMax();
                    histogramPanelControl.Invalidate(true);
                }
            }
            // The form is disposed whether or not it was accepted.
            d.Dispose();
        }

        private void LogarithmicButton_OnClick(object sender, EventArgs e) {
            // Nothing is stored on toggling, because the state lives only in
            // logarithmicButton.Checked and is exposed through Logarithmic. This handler resets
            // the panel's min and max and repaints.
            histogramPanel.ResetMinMax();
            histogramPanelControl.Invalidate(true);
        }

        private void NumberOfColumnsButton_OnClick(object sender, EventArgs e) {
            // Only values from 1 to the number of histograms are offered. The redraw below also
            // runs when the dialog is cancelled.
            var iqf = new IntQueryForm(histogramPanel.ColumnCount, 1, result.HistCount);
            if (iqf.ShowDialog() == DialogResult.OK)
                histogramPanel.ColumnCount = iqf.Value;
            histogramPanelControl.Invalidate(true);
        }

        private void FitWidthButton_OnClick(object sender, EventArgs e) {
            // The control width, less 24, is shared between the columns, and 36 is taken off each
            // plot. Example: width 800 with 2 columns gives floor(776 / 2) - 36 = 352.
            histogramPanel.PlotWidth =
                (int) Math.Floor((histogramPanelControl.Width - 24) / (double) histogramPanel.ColumnCount) - 36;
            histogramPanelControl.Invalidate(true);
        }

        private void FitHeightButton_OnClick(object sender, EventArgs e) {
            // This is the same arithmetic as fit width, but over the panel's row count. Example:
            // height 500 with 2 rows gives floor(476 / 2) - 36 = 202.
            histogramPanel.PlotHeight = (int) Math.Floor((histogramPanelControl.Height - 24) / (double) histogramPanel.RowCount) - 36;
            histogramPanelControl.Invalidate(true);
        }

        private void ExportMatrixButton_OnClick(object sender, EventArgs e) {
            // The clone gives a matrix of the same type to fill. Its column name and description
            // lists are then replaced, so only the columns built below are named.
            IMatrixData m = (IMatrixData)result.matrixData.Clone();
            m.Clear();
            m.ColumnNames = new List<string>();
            m.ColumnDescriptions = new List<string>();
            m.NumericColumnNames = new List<string> { "x" };
            m.NumericColumnDescriptions = new List<string> { "x" };
            // One fillings grid is read per histogram. The code below reads fillings[0], so at
            // least one histogram is expected.
            int n = result.colInds.Length;
            int[][,] fillings = new int[n][,];
            for (int i = 0; i < n; i++)
                fillings[i] = histogramPanel.GetFillings(i);
            // The shape is taken from the first histogram, so every GetFillings result must have
            // the same dimensions.
            int rows = fillings[0].GetLength(0);
            int cols = fillings[0].GetLength(1);
            // x[i] is the panel's x value for bin i, indexed along the second dimension of the
            // fillings grid.
            double[] x = new double[cols];
            for (int i = 0; i < cols; i++)
                x[i] = histogramPanel.GetXValue(i);
            // The exported matrix has one row per bin and one column per (fillings row, histogram)
            // pair, with the histogram index varying fastest. Example: 2 histograms A and B with 3
            // rows each give the columns A_0, B_0, A_1, B_1, A_2, B_2.
            double[,] mat = new double[cols, n * rows];
            int ind = 0;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < n; j++) {
                    // Each name joins the histogram name from result.GetName with the fillings
                    // row. It goes into both the name and description lists, so both grow in step
                    // with the column count.
                    string name = result.GetName(j) + "_" + i;
                    m.ColumnNames.Add(name);
                    m.ColumnDescriptions.Add(name);
                    for (int k = 0; k < cols; k++)
                        mat[k, ind] = fillings[j][i, k];
                    ind++;
                }
            // Values are set only after every column name is in place, so the name count matches
            // the n * rows value columns.
            m.Values.Set(mat);
            // The single numeric column "x" holds each bin's x value, in the same row order as the
            // counts.
            m.NumericColumns.Add(x);
            // The callback takes the finished matrix, and this control keeps no reference to it.
            newMatrix(m);
        }

        private void ExportImageButton_OnClick(object sender, EventArgs e) {
            // Hands the scroll host, not the inner panel, to Printing.PrintFullSize with the title
            // Histogram.
            Printing.PrintFullSize(histogramPanelControl, "Histogram");
        }

        private void FillColorButton_OnClick(object sender, EventArgs e) {
            // Rows come from the points view, so only the individually selected points are
            // recoloured.
            int[] rows = pointsTableView.GetSelectedRows();
            // Colours are written to selected points-table rows, and nothing happens without a
            // selection.
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            var diag = new ColorDialog { AllowFullOpen = true };
            if (diag.ShowDialog() == DialogResult.OK) {
                // The WinForms colour is converted to Color2, the type stored in the colour
                // columns and compared in GetAllColors.
                Color2 col = diag.Color.ToColor2();
                foreach (int ind in rows)
                    result.pointsTable.SetEntry(ind, result.fillColorIndex, col);
            }
            // The bins are refilled and the view redrawn even when the dialog was cancelled. Bin
            // contents are rebuilt before the selected bins that depend on the new colours.
            pointsTableView.Invalidate(true);
            histogramPanel.FillBins();
            histogramPanel.FillSelectedBins();
            histogramPanelControl.Invalidate(true);
        }

        private void BorderColorButton_OnClick(object sender, EventArgs e) {
            // Mirrors the fill colour handler but writes to borderColorIndex, followed by the same
            // refill and repaint order.
            int[] rows = pointsTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            var diag = new ColorDialog { AllowFullOpen = true };
            if (diag.ShowDialog() == DialogResult.OK) {
                Color2 col = diag.Color.ToColor2();
                foreach (int ind in rows)
                    result.pointsTable.SetEntry(ind, result.borderColorIndex, col);
            }
            pointsTableView.Invalidate(true);
            histogramPanel.FillBins();
            histogramPanel.FillSelectedBins();
            histogramPanelControl.Invalidate(true);
        }

        private void SelectionFillColorButton_OnClick(object sender, EventArgs e) {
            var diag = new ColorDialog {
                Color = result.selectionFillColor.ToColor(),
                AllowFullOpen = true
            };
            // The dialog result is ignored. A cancelled ColorDialog leaves Color at its preset
            // value, so the stored selection colour stays the same.
            diag.ShowDialog();
            result.selectionFillColor = diag.Color.ToColor2();
            // The button background follows the stored colour, as the constructor set it up.
            selectionFillColorButton.BackColor = diag.Color;
            diag.Dispose();
            histogramPanelControl.Invalidate(true);
        }

        /// <summary>
        /// Same flow as the selection fill colour, applied to the border. The preset colour
        /// survives a cancel, and the button background follows it.
        /// </summary>
        private void SelectionBorderColorButton_OnClick(object sender, EventArgs e) {
            var diag = new ColorDialog {
                Color = result.selectionBorderColor.ToColor(),
                AllowFullOpen = true
            };
            diag.ShowDialog();
            result.selectionBorderColor = diag.Color.ToColor2();
            selectionBorderColorButton.BackColor = diag.Color;
            diag.Dispose();
            histogramPanelControl.Invalidate(true);
        }

        private void ChangeFillColorCategoriesButton_OnClick(object sender, EventArgs e) {
            // Category rows rather than point rows decide which points change. This is the
            // category-tab counterpart of FillColorButton_OnClick.
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            var diag = new ColorDialog { AllowFullOpen = true };
            if (diag.ShowDialog() == DialogResult.OK) {
                Color2 col = diag.Color.ToColor2();
                // Point indices are resolved only after a colour was chosen, through the same
                // union as the category selection.
                int[] pointIndices = GetPointIndices(rows);
                foreach (int ind in pointIndices)
                    result.pointsTable.SetEntry(ind, result.fillColorIndex, col);
            }
            pointsTableView.Invalidate(true);
            histogramPanel.FillBins();
            histogramPanel.FillSelectedBins();
            histogramPanelControl.Invalidate(true);
        }

        private void ChangeBorderColorCategoriesButton_OnClick(object sender, EventArgs e) {
            // Border counterpart of ChangeFillColorCategoriesButton_OnClick. Points are resolved
            // through GetPointIndices only after a colour is chosen.
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            var diag = new ColorDialog { AllowFullOpen = true };
            if (diag.ShowDialog() == DialogResult.OK) {
                Color2 col = diag.Color.ToColor2();
                int[] pointIndices = GetPointIndices(rows);
                foreach (int ind in pointIndices)
                    result.pointsTable.SetEntry(ind, result.borderColorIndex, col);
            }
            pointsTableView.Invalidate(true);
            histogramPanel.FillBins();
            histogramPanel.FillSelectedBins();
            histogramPanelControl.Invalidate(true);
        }

        private void MultipleColorsButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            // Each entry is the position, within the current selection, of the category row the
            // point matched. So the i-th selected category gets predefined colour i, and points
            // with -1 keep their current colours.
            int[] ind = GetPointGroups(rows);
            for (int i = 0; i < ind.Length; i++) {
                if (ind[i] < 0)
                    continue;
                // The predefined colour index is the category's position in the selection.
                // Example: selecting three categories gives predefined colours 0, 1 and 2.
                Color2 col = GraphUtil.GetPredefinedColor(ind[i]);
                // Index i is both a points-table row and a matrix row, as GetIndicesOf assumes.
                result.pointsTable.SetEntry(i, result.fillColorIndex, col);
                // Fill and border get the same colour, so each group is drawn in one solid colour.
                result.pointsTable.SetEntry(i, result.borderColorIndex, col);
            }
            pointsTableView.Invalidate(true);
            histogramPanel.FillBins();
            histogramPanel.FillSelectedBins();
            histogramPanelControl.Invalidate(true);
        }

        private void ImputationComboBox_OnSelectionChanged(object sender, EventArgs e) {
            // Guards against a selection change arriving before the panel has been created.
            if (histogramPanel == null)
                return;
            // Only the selected bins are refilled, and the full bins built by FillBins are left as
            // they are.
            histogramPanel.FillSelectedBins();
            histogramPanelControl.Invalidate(true);
        }

        /** Required method for Designer support - do not modify
         * the contents of this method with the code editor. */
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(HistogramControl));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.leftPanel = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.propertiesButton = new System.Windows.Forms.ToolStripButton();
            this.logarithmicButton = new System.Windows.Forms.ToolStripButton();
            this.numberOfColumnsButton = new System.Windows.Forms.ToolStripButton();
            this.fitWidthButton = new System.Windows.Forms.ToolStripButton();
            this.fitHeightButton = new System.Windows.Forms.ToolStripButton();
            this.exportMatrixButton = new System.Windows.Forms.ToolStripButton();
            this.exportImageButton = new System.Windows.Forms.ToolStripButton();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.pointsTableView = new BaseLib.Forms.Table.TableView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.fillColorButton = new System.Windows.Forms.ToolStripButton();
            this.borderColorButton = new System.Windows.Forms.ToolStripButton();
            this.selectionFillColorButton = new System.Windows.Forms.ToolStripButton();
            this.selectionBorderColorButton = new System.Windows.Forms.ToolStripButton();
            this.imputationComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.categoriesTableView = new BaseLib.Forms.Table.TableView();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.changeFillColorCategoriesButton = new System.Windows.Forms.ToolStripButton();
            this.changeBorderColorCategoriesButton = new System.Windows.Forms.ToolStripButton();
            this.multipleColorsButton = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.leftPanel);
            this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
            this.splitContainer1.Size = new System.Drawing.Size(646, 371);
            this.splitContainer1.SplitterDistance = 382;
            this.splitContainer1.TabIndex = 0;
            // 
            // leftPanel
            // 
            this.leftPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.leftPanel.Location = new System.Drawing.Point(0, 25);
            this.leftPanel.Margin = new System.Windows.Forms.Padding(0);
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.Size = new System.Drawing.Size(382, 346);
            this.leftPanel.TabIndex = 1;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.propertiesButton,
            this.logarithmicButton,
            this.numberOfColumnsButton,
            this.fitWidthButton,
            this.fitHeightButton,
            this.exportMatrixButton,
            this.exportImageButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(382, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // propertiesButton
            // 
            this.propertiesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.propertiesButton.Image = ((System.Drawing.Image)(resources.GetObject("propertiesButton.Image")));
            this.propertiesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.propertiesButton.Name = "propertiesButton";
            this.propertiesButton.Size = new System.Drawing.Size(23, 22);
            this.propertiesButton.ToolTipText = "Properties";
            // 
            // logarithmicButton
            // 
            this.logarithmicButton.CheckOnClick = true;
            this.logarithmicButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.logarithmicButton.Image = ((System.Drawing.Image)(resources.GetObject("logarithmicButton.Image")));
            this.logarithmicButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.logarithmicButton.Name = "logarithmicButton";
            this.logarithmicButton.Size = new System.Drawing.Size(23, 22);
            this.logarithmicButton.ToolTipText = "Logarithmic";
            // 
            // numberOfColumnsButton
            // 
            this.numberOfColumnsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.numberOfColumnsButton.Image = ((System.Drawing.Image)(resources.GetObject("numberOfColumnsButton.Image")));
            this.numberOfColumnsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.numberOfColumnsButton.Name = "numberOfColumnsButton";
            this.numberOfColumnsButton.Size = new System.Drawing.Size(23, 22);
            this.numberOfColumnsButton.ToolTipText = "Number of columns";
            // 
            // fitWidthButton
            // 
            this.fitWidthButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fitWidthButton.Image = ((System.Drawing.Image)(resources.GetObject("fitWidthButton.Image")));
            this.fitWidthButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.fitWidthButton.Name = "fitWidthButton";
            this.fitWidthButton.Size = new System.Drawing.Size(23, 22);
            this.fitWidthButton.ToolTipText = "Fit width";
            // 
            // fitHeightButton
            // 
            this.fitHeightButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fitHeightButton.Image = ((System.Drawing.Image)(resources.GetObject("fitHeightButton.Image")));
            this.fitHeightButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.fitHeightButton.Name = "fitHeightButton";
            this.fitHeightButton.Size = new System.Drawing.Size(23, 22);
            this.fitHeightButton.ToolTipText = "Fit height";
            // 
            // exportMatrixButton
            // 
            this.exportMatrixButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.exportMatrixButton.Image = ((System.Drawing.Image)(resources.GetObject("exportMatrixButton.Image")));
            this.exportMatrixButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exportMatrixButton.Name = "exportMatrixButton";
            this.exportMatrixButton.Size = new System.Drawing.Size(23, 22);
            this.exportMatrixButton.ToolTipText = "Export to matrix";
            // 
            // exportImageButton
            // 
            this.exportImageButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.exportImageButton.Image = ((System.Drawing.Image)(resources.GetObject("exportImageButton.Image")));
            this.exportImageButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exportImageButton.Name = "exportImageButton";
            this.exportImageButton.Size = new System.Drawing.Size(23, 22);
            this.exportImageButton.ToolTipText = "Export image";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(260, 371);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.pointsTableView);
            this.tabPage1.Controls.Add(this.toolStrip2);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(252, 345);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Points";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // pointsTableView
            // 
            this.pointsTableView.ColumnHeaderHeight = 26;
            this.pointsTableView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pointsTableView.HasSelectionAgent = false;
            this.pointsTableView.Location = new System.Drawing.Point(3, 28);
            this.pointsTableView.Margin = new System.Windows.Forms.Padding(0);
            this.pointsTableView.MultiSelect = true;
            this.pointsTableView.Name = "pointsTableView";
            this.pointsTableView.RowHeaderWidth = 70;
            this.pointsTableView.Size = new System.Drawing.Size(246, 314);
            this.pointsTableView.Sortable = true;
            this.pointsTableView.TabIndex = 4;
            this.pointsTableView.TableModel = null;
            this.pointsTableView.VisibleX = 0;
            this.pointsTableView.VisibleY = 0;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fillColorButton,
            this.borderColorButton,
            this.selectionFillColorButton,
            this.selectionBorderColorButton,
            this.imputationComboBox});
            this.toolStrip2.Location = new System.Drawing.Point(3, 3);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(246, 25);
            this.toolStrip2.TabIndex = 0;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // fillColorButton
            // 
            this.fillColorButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fillColorButton.Image = ((System.Drawing.Image)(resources.GetObject("fillColorButton.Image")));
            this.fillColorButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.fillColorButton.Name = "fillColorButton";
            this.fillColorButton.Size = new System.Drawing.Size(23, 22);
            this.fillColorButton.ToolTipText = "Fill color";
            // 
            // borderColorButton
            // 
            this.borderColorButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.borderColorButton.Image = ((System.Drawing.Image)(resources.GetObject("borderColorButton.Image")));
            this.borderColorButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.borderColorButton.Name = "borderColorButton";
            this.borderColorButton.Size = new System.Drawing.Size(23, 22);
            this.borderColorButton.ToolTipText = "Border color";
            // 
            // selectionFillColorButton
            // 
            this.selectionFillColorButton.BackColor = System.Drawing.Color.Red;
            this.selectionFillColorButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.selectionFillColorButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectionFillColorButton.Name = "selectionFillColorButton";
            this.selectionFillColorButton.Size = new System.Drawing.Size(23, 22);
            this.selectionFillColorButton.ToolTipText = "Selection fill color";
            // 
            // selectionBorderColorButton
            // 
            this.selectionBorderColorButton.BackColor = System.Drawing.Color.Orange;
            this.selectionBorderColorButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.selectionBorderColorButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectionBorderColorButton.Name = "selectionBorderColorButton";
            this.selectionBorderColorButton.Size = new System.Drawing.Size(23, 22);
            this.selectionBorderColorButton.ToolTipText = "Selection border color";
            // 
            // imputationComboBox
            // 
            this.imputationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.imputationComboBox.Name = "imputationComboBox";
            this.imputationComboBox.Size = new System.Drawing.Size(121, 25);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.categoriesTableView);
            this.tabPage2.Controls.Add(this.toolStrip3);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(252, 345);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Categories";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // categoriesTableView
            // 
            this.categoriesTableView.ColumnHeaderHeight = 26;
            this.categoriesTableView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.categoriesTableView.HasSelectionAgent = false;
            this.categoriesTableView.Location = new System.Drawing.Point(3, 28);
            this.categoriesTableView.Margin = new System.Windows.Forms.Padding(0);
            this.categoriesTableView.MultiSelect = true;
            this.categoriesTableView.Name = "categoriesTableView";
            this.categoriesTableView.RowHeaderWidth = 70;
            this.categoriesTableView.Size = new System.Drawing.Size(246, 314);
            this.categoriesTableView.Sortable = true;
            this.categoriesTableView.TabIndex = 4;
            this.categoriesTableView.TableModel = null;
            this.categoriesTableView.VisibleX = 0;
            this.categoriesTableView.VisibleY = 0;
            // 
            // toolStrip3
            // 
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.changeFillColorCategoriesButton,
            this.changeBorderColorCategoriesButton,
            this.multipleColorsButton});
            this.toolStrip3.Location = new System.Drawing.Point(3, 3);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(246, 25);
            this.toolStrip3.TabIndex = 0;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // changeFillColorCategoriesButton
            // 
            this.changeFillColorCategoriesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.changeFillColorCategoriesButton.Image = ((System.Drawing.Image)(resources.GetObject("changeFillColorCategoriesButton.Image")));
            this.changeFillColorCategoriesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.changeFillColorCategoriesButton.Name = "changeFillColorCategoriesButton";
            this.changeFillColorCategoriesButton.Size = new System.Drawing.Size(23, 22);
            this.changeFillColorCategoriesButton.ToolTipText = "Fill color";
            // 
            // changeBorderColorCategoriesButton
            // 
            this.changeBorderColorCategoriesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.changeBorderColorCategoriesButton.Image = ((System.Drawing.Image)(resources.GetObject("changeBorderColorCategoriesButton.Image")));
            this.changeBorderColorCategoriesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.changeBorderColorCategoriesButton.Name = "changeBorderColorCategoriesButton";
            this.changeBorderColorCategoriesButton.Size = new System.Drawing.Size(23, 22);
            this.changeBorderColorCategoriesButton.ToolTipText = "Border color";
            // 
            // multipleColorsButton
            // 
            this.multipleColorsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.multipleColorsButton.Image = ((System.Drawing.Image)(resources.GetObject("multipleColorsButton.Image")));
            this.multipleColorsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.multipleColorsButton.Name = "multipleColorsButton";
            this.multipleColorsButton.Size = new System.Drawing.Size(23, 22);
            this.multipleColorsButton.ToolTipText = "Multiple colors";
            // 
            // HistogramControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "HistogramControl";
            this.Size = new System.Drawing.Size(646, 371);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Disposes the designer container when managed resources are being released. The base
        /// class then disposes the child controls, the table views and toolbars included.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Control variables

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.Panel leftPanel;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.ToolStrip toolStrip3;
        /// <summary>
        /// Its model is result.pointsTable, so its row indices serve as point indices for the panel
        /// selection and the colour handlers.
        /// </summary>
        private TableView pointsTableView;
        /// <summary>
        /// Its model is the InitTable summary, with Type, Name and Size columns.
        /// </summary>
        private TableView categoriesTableView;
        private System.Windows.Forms.ToolStripButton propertiesButton;
        private System.Windows.Forms.ToolStripButton logarithmicButton;
        private System.Windows.Forms.ToolStripButton numberOfColumnsButton;
        private System.Windows.Forms.ToolStripButton fitWidthButton;
        private System.Windows.Forms.ToolStripButton fitHeightButton;
        private System.Windows.Forms.ToolStripButton exportMatrixButton;
        private System.Windows.Forms.ToolStripButton exportImageButton;
        private System.Windows.Forms.ToolStripButton fillColorButton;
        private System.Windows.Forms.ToolStripButton borderColorButton;
        private System.Windows.Forms.ToolStripButton selectionFillColorButton;
        private System.Windows.Forms.ToolStripButton selectionBorderColorButton;
        /// <summary>
        /// Holds the two items added in the constructor, and ShowImputation reads its selected
        /// index.
        /// </summary>
        private System.Windows.Forms.ToolStripComboBox imputationComboBox;
        private System.Windows.Forms.ToolStripButton changeFillColorCategoriesButton;
        private System.Windows.Forms.ToolStripButton changeBorderColorCategoriesButton;
        private System.Windows.Forms.ToolStripButton multipleColorsButton;
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion
    }
}
