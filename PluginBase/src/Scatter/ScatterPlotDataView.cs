/*
 * A side panel of a scatter plot, built with Windows Forms. It fills the X, Y and color combo
 * boxes from the ScatterPlotResult of the owning ScatterPlotControl, and it passes the chosen
 * columns to the ScatterPlotView after ranking or log-transforming them for the axis mode. The
 * Points and Categories tabs write color, symbol type, size and label flags into the shared
 * Result.pointsTable, either for selected points or for points found through category values, and
 * they export selections as new matrices through the control. The Correlations tab shows measures
 * between the X and Y columns, cached per axis pair in the result. The required order is
 * ScatterPlotControl first, then Init, then SetLabelOptions before the label controls react.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms;
using BaseLib.Graphic;
using BaseLib.Query;
using BaseLib.Forms.Table;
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
using Utils.Num.Corr;
using BaseLib.Forms.Table;
using Utils;

namespace PluginBase.Scatter {
    /// <summary>
    /// Point attributes are not stored in the panel. Every edit goes into Result.pointsTable, and
    /// the plot is then told to reread its data and repaint.
    /// </summary>
    public class ScatterPlotDataView : UserControl {
        /// <summary>
        /// Assign through the ScatterPlotControl property rather than this field, because only the
        /// setter also sets ScatterPlotDataPanel. UpdateCorrelationTable and the export and
        /// calculate handlers read XIndex and YIndex through ScatterPlotDataPanel without a null
        /// check.
        /// </summary>
        public ScatterPlotControl scatterPlotControl;
        /// <summary>
        /// This is the dialog that the small button beside the color box opens. The color handler
        /// sets the text of its ColorScale to the label of the chosen color column, and Init resets
        /// the scale to linear.
        /// </summary>
        internal readonly ColorsForm colorsForm = new ColorsForm();
        private IContainer components = null;

        /// <summary>
        /// Once it is set, this always points to UpdateLabels and receives the selected index of
        /// the label-type combo box.
        /// </summary>
        private Action<int> labelTypeChange;

        public ScatterPlotDataView ScatterPlotDataPanel { get; set; }

        /// <summary>
        /// labelEditComboBox.SelectedIndex is set before the handlers are attached, so that first
        /// selection fires no handler. It would return early in any case, because labelTypeChange
        /// is still null.
        /// </summary>
        public ScatterPlotDataView() {
            InitializeComponent();
            // These resource images replace the ones that InitializeComponent loads.
            // showSelectedLabelsButton and colorButton get no image here.
            colorButton.Image = Properties.Resources.colorzc;
            boldButton.Image = Properties.Resources.boldButton_Image;
            pointsSymbolColorButton.Image = Properties.Resources.colorzc;
            pointsSymbolTypeButton.Image = Properties.Resources.type;
            pointsSymbolSizeButton.Image = Properties.Resources.size;
            pointsShowLabelsButton.Image = Properties.Resources.label;
            exportSelectionIndicateButton.Image = Properties.Resources.exportSelection;
            exportSelectionReduceButton.Image = Properties.Resources.exportSelection;
            exportCommonReduceMatrixButton.Image = Properties.Resources.exportSelection;
            categoriesSymbolColorButton.Image = Properties.Resources.colorzc;
            categoriesSymbolTypeButton.Image = Properties.Resources.type;
            categoriesSymbolSizeButton.Image = Properties.Resources.size;
            categoriesShowLabelsButton.Image = Properties.Resources.label;
            multipleColorsButton.Image = Properties.Resources.multipleColors;
            multipleSymbolsButton.Image = Properties.Resources.type;
            calculateButton.Image = Properties.Resources.calculate;
            labelEditComboBox.Items.Add("Complete");
            labelEditComboBox.Items.Add("Up to ';'");
            labelEditComboBox.SelectedIndex = 1;

            // Bind control events with corresponding delegates.
            xBox.SelectedIndexChanged += XBox_OnSelectionChanged;
            yBox.SelectedIndexChanged += YBox_OnSelectionChanged;
            colorBox.SelectedIndexChanged += ColorBox_OnSelectionChanged;
            colorButton.Click += ColorButton_OnClick;
            fontSizeTextBox.TextChanged += FontSizeTextBox_OnTextChanged;
            boldButton.Click += BoldButton_OnClick;
            labelTypeComboBox.SelectedIndexChanged += LabelTypeComboBox_OnSelectionChanged;
            labelEditComboBox.SelectedIndexChanged += LabelEditComboBox_OnSelectionChanged;
            pointsSymbolColorButton.Click += PointsSymbolColorButton_OnClick;
            pointsSymbolSizeButton.Click += PointsSymbolSizeButton_OnClick;
            pointsSymbolTypeButton.Click += PointsSymbolTypeButton_OnClick;
            pointsShowLabelsButton.Click += PointsShowLabelsButton_OnClick;
            exportSelectionIndicateButton.Click += ExportSelectionIndicateButton_OnClick;
            exportSelectionReduceButton.Click += ExportSelectionReduceButton_OnClick;
            exportCommonReduceMatrixButton.Click += ExportCommonReduceButton_OnClick;
            categoriesSymbolColorButton.Click += CategoriesSymbolColorButton_OnClick;
            categoriesSymbolSizeButton.Click += CategoriesSymbolSizeButton_OnClick;
            categoriesSymbolTypeButton.Click += CategoriesSymbolTypeButton_OnClick;
            multipleColorsButton.Click += MultipleColorsButton_OnClick;
            multipleSymbolsButton.Click += MultipleSymbolsButton_OnClick;
            calculateButton.Click += CalculateButton_OnClick;
            categoriesShowLabelsButton.Click += CategoriesShowLabelsButton_OnClick;
            showSelectedLabelsButton.Click += ShowSelectedLabelsButton_OnClick;
        }

        /// <summary>
        /// The index is stored as the name column of the shared labelNameInfo, and the row names it
        /// yields are sent to the plot as point labels. Without matrix data or label info the
        /// method returns silently and the labels stay as they are. The entries of the label-type
        /// combo box must therefore be in the same order as the name columns of labelNameInfo.
        /// </summary>
        internal void UpdateLabels(int index) {
            if (Result?.mdata == null) return;
            if (Result.labelNameInfo == null) return;
            Result.labelNameInfo.NameColumnIndex = index;
            ScatterPlot?.SetLabels(Result.labelNameInfo.GetRowNames());
        }

        public ScatterPlotControl ScatterPlotControl {
            get => scatterPlotControl;
            set {
                scatterPlotControl = value;
                // Setting the control makes this panel its own ScatterPlotDataPanel, which XIndex
                // and YIndex are read through.
                ScatterPlotDataPanel = this;
            }
        }

        public ColorsForm ColorsForm => colorsForm;

        /// <summary>
        /// This is null while no control is set. The font and bold handlers use ?. on it, but most
        /// other handlers dereference it directly.
        /// </summary>
        private ScatterPlotView ScatterPlot => ScatterPlotControl?.scatterPlotView;

        public void Init() {
            // Init must run after ScatterPlotControl and its result have been set, because it
            // reads Result without checking for null.
            foreach (var i in Result.dataColumnNames) {
                xBox.Items.Add(i);
                yBox.Items.Add(i);
            }
            // Exactly five leading entries are reserved here;
            // ColorDataComboBoxSelectedIndexChanged treats indices 0 to 4 as "no colors" and
            // subtracts 5 from anything above, so this array's length and that offset must stay
            // equal.
            var specialColorNames = new[] { "<No colors>", "", "", "", "" };
            // In row mode the points are matrix columns, so the color sources are the expression
            // rows followed by the numeric rows. Otherwise they are the expression columns
            // followed by the numeric columns.
            if (Result.rows) {
                foreach (var s in specialColorNames.Concat(Result.GetExpressionRowNames())
                    .Concat(Result.mdata.NumericRowNames)) colorBox.Items.Add(s);
            } else {
                foreach (var s in specialColorNames.Concat(Result.mdata.ColumnNames)
                    .Concat(Result.mdata.NumericColumnNames)) colorBox.Items.Add(s);
            }
            // Setting SelectedIndex here fires the handlers attached in the constructor. The plot
            // therefore receives its X, Y and color values, and the correlation table is filled,
            // during Init. With no data columns nothing is selected and the plot gets no values.
            if (xBox.Items.Count > 0) {
                xBox.SelectedIndex = 0;
                // Starts with different X and Y columns whenever at least two are available, so
                // the correlation table is not left empty.
                yBox.SelectedIndex = yBox.Items.Count > 1 ? 1 : 0;
                colorBox.SelectedIndex = 0;
            }
            // The table model is assigned after the selection handlers above have already filled
            // Result.correlationsTable.
            correlationsTableView.TableModel = Result.correlationsTable;
            categoriesTableView.TableModel = InitCategoriesTable();
            // The selection handlers of the two tables are attached only here, once their models
            // exist, so the tables do not react before Init.
            categoriesTableView.SelectionChanged += CategoriesTableViewOnSelectionChanged;
            pointsTableView.TableModel = Result.pointsTable;
            pointsTableView.SelectionChanged += PointsTableViewOnSelectionChanged;
            colorsForm.ColorScale.IsLogarithmic = false;
        }

        /// <summary>
        /// ComboBox.SelectedIndex is -1 while nothing is selected, so these can return -1 before
        /// Init has run or when the list is empty.
        /// </summary>
        internal int XIndex => xBox.SelectedIndex;
        internal int YIndex => yBox.SelectedIndex;

        /// <summary>
        /// Multi-valued columns are returned unchanged whatever the axis mode. Ranked modes replace
        /// values with their ranks, and the descending mode reverses that order.
        /// </summary>
        private static Utils.Util.ScatterPlotValues Rank(Utils.Util.ScatterPlotValues x, AxisMode mode) {
            if (x.IsMulti) return x;
            if (mode == AxisMode.Linear) return x;
            if (mode == AxisMode.Logarithmic) return x.Log();
            var r = x.Rank();
            if (mode == AxisMode.RankedDescending) r.Revert();
            return r;
        }

        /// <summary>
        /// The steps run in this order: axis label, transformed values, InitScatterPlotData, then
        /// the correlation table is rebuilt, its model reassigned and the view repainted.
        /// ScatterPlot is not null-checked, so this needs a control with a view.
        /// </summary>
        internal void XDataComboBoxSelectedIndexChanged() {
            var s = xBox.SelectedIndex;
            ScatterPlot.XLabel = Result.GetNumColName(s);
            // The axis mode of the view is applied when the values are assigned, so changing the X
            // column keeps the current linear, log or ranked setting.
            ScatterPlot.XValues = Rank(Result.GetPlotValues(s), scatterPlotControl.scatterPlotView.AxisModeX);
            ScatterPlot.InitScatterPlotData();
            UpdateCorrelationTable();
            correlationsTableView.TableModel = Result.correlationsTable;
            correlationsTableView.Invalidate(true);
        }

        /// <summary>
        /// This follows the same sequence as the X handler but uses yBox and AxisModeY.
        /// </summary>
        internal void YDataComboBoxSelectedIndexChanged() {
            var s = yBox.SelectedIndex;
            ScatterPlot.YLabel = Result.GetNumColName(s);
            ScatterPlot.YValues = Rank(Result.GetPlotValues(s), scatterPlotControl.scatterPlotView.AxisModeY);
            ScatterPlot.InitScatterPlotData();
            UpdateCorrelationTable();
            correlationsTableView.TableModel = Result.correlationsTable;
            correlationsTableView.Invalidate(true);
        }

        private void ColorDataComboBoxSelectedIndexChanged() {
            var s = colorBox.SelectedIndex;
            // Indices 0 to 4 are the 5 special indices "<No colors>", "", "", "", "".
            if (s <= 4) ScatterPlot.ColorValues = null;
            else {
                // Color columns are looked up with the same index space as the X/Y boxes, so after
                // removing the five special entries the remaining index must line up with
                // Result.GetNumColName and Result.GetPlotValues; adding or removing a special entry in
                // Init requires changing the 4 and 5 here. Example: selecting item 7 uses column
                // index 2.
                s -= 5;
                ScatterPlot.ColorLabel = Result.GetNumColName(s);
                ScatterPlot.ColorValues = Result.GetPlotValues(s);
                ColorsForm.ColorScale.Text = ScatterPlot.ColorLabel;
            }
            // A color change only rebuilds the plot data. The correlation table depends on X and Y
            // alone and is left as it is.
            ScatterPlot.InitScatterPlotData();
        }

        private void XBox_OnSelectionChanged(object sender, EventArgs e) {
            XDataComboBoxSelectedIndexChanged();
        }

        private void YBox_OnSelectionChanged(object sender, EventArgs e) {
            YDataComboBoxSelectedIndexChanged();
        }

        private void ColorBox_OnSelectionChanged(object sender, EventArgs e) {
            ColorDataComboBoxSelectedIndexChanged();
        }

        /// <summary>
        /// The dialog is modal and nothing is read back from it here. Its ColorScale is the same
        /// object whose text the color handler sets.
        /// </summary>
        private void ColorButton_OnClick(object sender, EventArgs e) {
            ColorsForm.ShowDialog();
        }

        /// <summary>
        /// This is computed from the button state on each read. BoldButton_OnClick therefore only
        /// has to repaint the plot.
        /// </summary>
        public FontStyle2 LabelFontStyle => boldButton.Checked ? FontStyle2.Bold : FontStyle2.Regular;

        public int LabelFontSize {
            get {
                int i;
                var r = int.TryParse(fontSizeTextBox.Text, out i);
                // Falls back to a size of 8 when the text is not an integer, which is also the
                // designer's default value.
                return r ? i : 8;
            }
        }

        /// <summary>
        /// Index 1 is the item "Up to ';'" that was added in the constructor; changing the order of
        /// the items changes what this returns.
        /// </summary>
        public bool CutLabels => labelEditComboBox.SelectedIndex == 1;

        /// <summary>
        /// The button starts checked, and ShowSelectedLabelsButton_OnClick only repaints, so this
        /// value is read whenever the plot draws.
        /// </summary>
        public bool ShowSelectedLabels => showSelectedLabelsButton.Checked;

        internal void SetLabelOptions(IEnumerable<string> s) {
            // Items are appended to whatever the combo box already holds, and the box is made
            // visible at this point.
            labelTypeComboBox.Visible = true;
            foreach (var i in s) labelTypeComboBox.Items.Add(i);
            // Restores the name column already chosen in labelNameInfo, otherwise uses the first
            // option.
            if (labelTypeComboBox.Items.Count > 0) labelTypeComboBox.SelectedIndex = Result?.labelNameInfo?.NameColumnIndex ?? 0;
            // The delegate is only set once label options exist, so the label combo boxes do
            // nothing before SetLabelOptions has been called.
            labelTypeChange = UpdateLabels;
        }

        /// <summary>
        /// The new size takes effect through LabelFontSize when the plot repaints.
        /// </summary>
        private void FontSizeTextBox_OnTextChanged(object sender, EventArgs e) {
            ScatterPlot?.Invalidate(true);
        }

        private void BoldButton_OnClick(object sender, EventArgs e) {
            ScatterPlot?.Invalidate(true);
        }

        /// <summary>
        /// The selected index becomes the label name column through UpdateLabels, and then the plot
        /// is repainted with the new labels.
        /// </summary>
        private void LabelTypeComboBox_OnSelectionChanged(object sender, EventArgs e) {
            if (labelTypeChange == null) return;
            if (labelTypeComboBox != null) {
                labelTypeChange(labelTypeComboBox.SelectedIndex);
                ScatterPlot.Invalidate(true);
            }
        }

        /// <summary>
        /// The truncation choice itself is read through CutLabels. This handler reapplies the
        /// current label column with the label-type index and repaints, so the labels are rebuilt
        /// under the new setting.
        /// </summary>
        private void LabelEditComboBox_OnSelectionChanged(object sender, EventArgs e) {
            if (labelTypeChange == null) return;
            if (labelTypeComboBox != null) {
                labelTypeChange(labelTypeComboBox.SelectedIndex);
                ScatterPlot.Invalidate(true);
            }
        }

        /// <summary>
        /// Every data access in the panel goes through this property, which is null while no
        /// control is set.
        /// </summary>
        private ScatterPlotResult Result => ScatterPlotControl?.result;

        /// <summary>
        /// The indices from GetSelectedRows are given to the plot as its selection without
        /// conversion. Row indices of the points table and point indices of the plot therefore
        /// share one numbering.
        /// </summary>
        private void PointsTableViewOnSelectionChanged(object sender, EventArgs e) {
            var rows = pointsTableView.GetSelectedRows();
            ScatterPlot.Selection = rows;
            ScatterPlot.Invalidate(true);
        }

        /// <summary>
        /// The method builds one table row per distinct category value, with its occurrence count,
        /// for every category annotation. Example: a category "Group" whose point cells are {A},
        /// {A, B} and {B} is flattened to A, A, B, B, which gives the rows Group/A/2 and Group/B/2.
        /// </summary>
        private DataTable2 InitCategoriesTable() {
            var t = new DataTable2("FileTable", "");
            t.AddColumn("Type", 80, ColumnType.Text);
            t.AddColumn("Name", 250, ColumnType.Text);
            t.AddColumn("Size", 100, ColumnType.Numeric);
            if (Result.rows) { // Categories are row annotations.
                for (var i = 0; i < Result.mdata.CategoryRowCount; i++) {
                    var c = Result.mdata.GetCategoryRowAt(i);
                    // ArrayUtils.Concat joins the value arrays of all points, so a point with two
                    // values counts toward both of them.
                    string[] names = ArrayUtils.UniqueValuesAndCounts(ArrayUtils.Concat(c), out int[] counts);
                    for (var j = 0; j < names.Length; j++) {
                        // Values with a count of zero are left out, so every row in the table
                        // matches at least one point.
                        if (counts[j] < 1) continue;
                        var r = t.NewRow();
                        r["Type"] = Result.mdata.CategoryRowNames[i];
                        r["Name"] = names[j];
                        r["Size"] = counts[j];
                        t.AddRow(r);
                    }
                }
            } else { // Categories are column annotations.
                for (var i = 0; i < Result.mdata.CategoryColumnCount; i++) {
                    var c = Result.mdata.GetCategoryColumnAt(i);
                    string[] names = ArrayUtils.UniqueValuesAndCounts(ArrayUtils.Concat(c), out var counts);
                    for (var j = 0; j < names.Length; j++) {
                        if (counts[j] < 1) continue;
                        var r = t.NewRow();
                        r["Type"] = Result.mdata.CategoryColumnNames[i];
                        r["Name"] = names[j];
                        r["Size"] = counts[j];
                        t.AddRow(r);
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// Selecting rows in the categories table selects all points that carry any of the chosen
        /// values in the points table.
        /// </summary>
        private void CategoriesTableViewOnSelectionChanged(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            pointsTableView.SetSelectedRows(GetPointIndices(rows));
        }

        /// <summary>
        /// With a single selected row the indices come directly from the lookup; with several rows
        /// the values are grouped by category column, so each column is queried once, and the union
        /// is returned as sorted indices without duplicates. Returns an empty array when nothing is
        /// selected.
        /// </summary>
        private int[] GetPointIndices(IList<int> rows) {
            if (rows.Count == 0) return new int[0];
            var t = categoriesTableView.TableModel;
            // With a single row no grouping is needed, and only one category column is searched.
            if (rows.Count == 1) {
                var r = rows[0];
                var categoryName = (string)t.GetEntry(r, t.GetColumnIndex("Type"));
                var value = (string)t.GetEntry(r, t.GetColumnIndex("Name"));
                return GetIndicesOf(categoryName, new[] { value });
            }
            // Example: selecting Group/A, Group/B and Tissue/X gives two lookups, Group with {A,
            // B} and Tissue with {X}. Their union is then sorted.
            var allValueSets = new Dictionary<string, HashSet<string>>();
            foreach (var r in rows) {
                var categoryName = (string)t.GetEntry(r, t.GetColumnIndex("Type"));
                var value = (string)t.GetEntry(r, t.GetColumnIndex("Name"));
                if (!allValueSets.ContainsKey(categoryName)) allValueSets.Add(categoryName, new HashSet<string>());
                allValueSets[categoryName].Add(value);
            }
            var indexHashSet = new HashSet<int>();
            foreach (var categoryName in allValueSets.Keys) {
                var i = GetIndicesOf(categoryName, allValueSets[categoryName]);
                foreach (var index in i) indexHashSet.Add(index);
            }
            int[] a = indexHashSet.ToArray();
            Array.Sort(a);
            return a;
        }

        /// <summary>
        /// The points whose entry in the category holds one of the values: matrix rows by category
        /// column, or in row mode matrix columns by category row.
        /// </summary>
        private int[] GetIndicesOf(string categoryName, ICollection<string> values) {
            // Outside row mode the search over the category column is passed to
            // PerseusPluginUtils.
            if (!Result.rows) return PerseusPluginUtils.GetIndicesOf(Result.mdata, categoryName, values);
            var c = Result.mdata.GetCategoryRowAt(Result.mdata.CategoryRowNames.IndexOf(categoryName));
            // A matrix column matches if any value in its cell is in the set. Example: the cell
            // {A, B} matches the set {B}.
            return Enumerable.Range(0, c.Length).Where(j => c[j].Any(values.Contains)).ToArray();
        }

        /// <summary>
        /// Returns one entry per point row: -1 for points that match no selected category,
        /// otherwise the common group number from HistogramControl.CreateMap. With no rows selected
        /// every entry is -1.
        /// </summary>
        private int[] GetPointGroups(IList<int> rows) {
            // The length comes from the points table, so the array always has one entry per point,
            // including the empty case below.
            int n = Result.pointsTable.RowCount;
            if (rows.Count == 0) return ArrayUtils.FillArray(-1, n);
            var t = categoriesTableView.TableModel;
            int categoryTypeColumnIndex = t.GetColumnIndex("Type");
            int categoryNameColumnIndex = t.GetColumnIndex("Name");
            var allCategoryNames = new string[rows.Count];
            var allValues = new string[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                int row = rows[i];
                allCategoryNames[i] = (string)t.GetEntry(row, categoryTypeColumnIndex);
                allValues[i] = (string)t.GetEntry(row, categoryNameColumnIndex);
            }
            // The selected types and names are passed as two parallel arrays, one entry per
            // selected category row, to the public overload.
            int[] a = GetIndicesOf(Result.mdata, allCategoryNames, allValues);
            return a;
        }

        /// <summary>
        /// Allows the selection of multiple categories which are then represented by
        /// a common int value.
        /// </summary>
        public int[] GetIndicesOf(IMatrixData data, string[] categoryNames, string[] values) {
            // The map is keyed first by category name and then by value, and it yields the group
            // number for each selected value.
            Dictionary<string, Dictionary<string, int>> map = HistogramControl.CreateMap(categoryNames, values);
            int n = Result.pointsTable.RowCount;
            int[] r = ArrayUtils.FillArray(-1, n);
            // When several category columns are selected, later columns overwrite the group
            // numbers written by earlier ones for the same point.
            foreach (string key in map.Keys) {
                // The category is located by name, as a category row in row mode and otherwise as
                // a category column.
                int i = Result.rows ? data.CategoryRowNames.IndexOf(key) : PerseusPluginUtils.GetIndexOf(data, key);
                Dictionary<string, int> d = map[key];
                // In row mode j indexes matrix columns, and otherwise matrix rows. Both are point
                // indices here.
                for (int j = 0; j < n; j++) {
                    string[] categoryEntry = Result.rows ? data.GetCategoryRowEntryAt(i, j) : data.GetCategoryColumnEntryAt(i, j);
                    foreach (string s in categoryEntry) {
                        // Only the first matching value of a multi-valued category cell counts, so
                        // a point that belongs to two selected categories gets the group of
                        // whichever value comes first in its cell.
                        if (!d.ContainsKey(s)) continue;
                        r[j] = d[s];
                        break;
                    }
                }
            }
            return r;
        }

        internal void UpdateCorrelationTable() {
            int index1 = ScatterPlotDataPanel.XIndex;
            int index2 = ScatterPlotDataPanel.YIndex;
            // A column correlated with itself, or a multi-valued column, produces an empty table
            // instead of a list of measures.
            if (index1 == index2) {
                EmptyCorrelationTable();
                return;
            }
            var values1 = Result.GetPlotValues(index1);
            // When no values are returned the method exits without clearing, so the previous table
            // content stays visible.
            if (values1 == null)
                return;
            if (values1.IsMulti) {
                EmptyCorrelationTable();
                return;
            }
            var values2 = Result.GetPlotValues(index2);
            if (values2 == null)
                return;
            if (values2.IsMulti) {
                EmptyCorrelationTable();
                return;
            }
            // Correlations are cached per ordered (X, Y) pair, so swapping the axes gives a
            // separate cache entry and a separate calculation.
            var t = new Tuple<int, int>(index1, index2);
            float[] correlations;
            if (Result.correlationCache.ContainsKey(t))
                correlations = Result.correlationCache[t];
            else {
                IList<double> d1 = values1.SingleValues;
                IList<double> d2 = values2.SingleValues;
                correlations = Calculate(d1, d2);
                // The stored array holds NaN for measures that were not precalculated.
                // CalculateButton_OnClick fills those entries in place later.
                Result.correlationCache.Add(t, correlations);
            }
            // The table is cleared and filled again on every axis change; each row is a value and
            // a name, in the order of CorrelationFormula.allTypes.
            Result.correlationsTable.Clear();
            int n = CorrelationFormula.allTypes.Length;
            for (int j = 0; j < n; j++) {
                CorrelationFormula type = CorrelationFormula.allTypes[j];
                AddRow(Result.correlationsTable, type.Name, correlations[j]);
            }
        }

        /// <summary>
        /// Column 0 holds the value, stored as float, and column 1 the measure name. Measures that
        /// are not yet calculated show as NaN.
        /// </summary>
        private static void AddRow(IDataTable t, string name, double value) {
            DataRow2 r = t.NewRow();
            r[1] = name;
            r[0] = (float)value;
            t.AddRow(r);
        }

        private void EmptyCorrelationTable() {
            Result.correlationsTable.Clear();
        }

        /// <summary>
        /// Example: with four measures and precalcCorrInds {0, 2}, the result is [c0, NaN, c2,
        /// NaN].
        /// </summary>
        private float[] Calculate(IList<double> x, IList<double> y) {
            var correlations = new float[CorrelationFormula.allTypes.Length];
            // x2 and y2 hold the intersected value pairs from CalcIntersect; each formula receives
            // both the full series and the intersected ones.
            CorrelationFormula.CalcIntersect(x, y, out var x2, out var y2);
            for (var j = 0; j < CorrelationFormula.allTypes.Length; j++) {
                var type = CorrelationFormula.allTypes[j];
                // Only measures whose index appears in Result.precalcCorrInds are computed
                // immediately; the others are stored as NaN until the user computes them with the
                // Calculate button. BinarySearch requires precalcCorrInds to be sorted in
                // ascending order.
                if (Array.BinarySearch(Result.precalcCorrInds, j) >= 0)
                    correlations[j] = (float)type.Calculate(x, y, x2, y2, true);
                else
                    correlations[j] = float.NaN;
            }
            return correlations;
        }

        /// <summary>
        /// This lets code outside the panel set the point selection and scroll the points table to
        /// it.
        /// </summary>
        public void SetSelectedRowsAndMove(int[] selection) {
            pointsTableView.SetSelectedRowsAndMove(selection);
        }

        /// <summary>
        /// The chosen color is written into the color column of each selected point. InvalidateData
        /// comes before Invalidate so the plot rereads pointsTable before it repaints. The repaint
        /// also happens when the dialog is cancelled.
        /// </summary>
        private void PointsSymbolColorButton_OnClick(object sender, EventArgs e) {
            int[] rows = pointsTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            var d = new ColorDialog { AllowFullOpen = true };
            if (d.ShowDialog() == DialogResult.OK) {
                var c = GraphUtils.ToColor2(d.Color);
                foreach (int row in rows) Result.pointsTable.SetEntry(row, Result.colorIndex, c);
            }
            pointsTableView.Invalidate(true);
            ScatterPlot.InvalidateData();
            ScatterPlot.Invalidate(true);
        }

        /// <summary>
        /// The index returned by the dialog is stored in the type column of each selected point,
        /// and then the table and plot are refreshed as for colors.
        /// </summary>
        private void PointsSymbolTypeButton_OnClick(object sender, EventArgs e) {
            int[] rows = pointsTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
            } else {
                var f = new SymbolTypeQueryForm();
                if (f.ShowDialog() == DialogResult.OK) {
                    int symbolTypeIndex = f.SymbolTypeIndex;
                    foreach (int row in rows) Result.pointsTable.SetEntry(row, Result.typeIndex, symbolTypeIndex);
                }
                pointsTableView.Invalidate(true);
                ScatterPlot.InvalidateData();
                ScatterPlot.Invalidate(true);
            }
        }

        private void PointsSymbolSizeButton_OnClick(object sender, EventArgs e) {
            int[] rows = pointsTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
                return;
            }
            // Points can be given size 0, while the categories dialog has a minimum of 1.
            var f = new IntQueryForm(4, 0, 100);
            if (f.ShowDialog() == DialogResult.OK) {
                int q = f.Value;
                foreach (int row in rows) Result.pointsTable.SetEntry(row, Result.sizeIndex, q);
            }
            pointsTableView.Invalidate(true);
            ScatterPlot.InvalidateData();
            ScatterPlot.Invalidate(true);
        }

        /// <summary>
        /// The new category has one entry per point and is added as a category row in row mode,
        /// where the points are columns, and as a category column otherwise.
        /// </summary>
        private void ExportSelectionIndicateButton_OnClick(object sender, EventArgs e) {
            // The matrix is cloned so that adding the column or removing rows never changes the
            // data the plot is showing.
            var data = (IMatrixData)Result.mdata.Clone();
            var c = new string[Result.pointsTable.RowCount][];
            for (var i = 0; i < c.Length; i++) c[i] = new string[0];
            // Selected rows are marked "+" and every other row gets an empty category array rather
            // than null.
            for (var i = 0; i < c.Length; i++) if (ScatterPlot.IsSelected(i)) c[i] = new[] { "+" };
            if (Result.rows) data.AddCategoryRow("Selection", "This column indicates which data points were selcted in the scatter plot.", c);
            else data.AddCategoryColumn("Selection", "This column indicates which data points were selcted in the scatter plot.", c);
            // The modified clone is handed to the control, which creates the new matrix from it.
            scatterPlotControl.createNewMatrix(data);
        }

        /// <summary>
        /// Selected point indices are collected in ascending order and then kept as columns in row
        /// mode or as rows otherwise.
        /// </summary>
        private void ExportSelectionReduceButton_OnClick(object sender, EventArgs e) {
            var data = (IMatrixData)Result.mdata.Clone();
            var a = new List<int>();
            for (var i = 0; i < Result.pointsTable.RowCount; i++) if (ScatterPlot.IsSelected(i)) a.Add(i);
            if (Result.rows) data.ExtractColumns(a.ToArray());
            else data.ExtractRows(a.ToArray());
            scatterPlotControl.createNewMatrix(data);
        }

        private void ExportCommonReduceButton_OnClick(object sender, EventArgs e) {
            var data = (IMatrixData)Result.mdata.Clone();
            var a = new List<int>();
            int i = ScatterPlotDataPanel.XIndex;
            int j = ScatterPlotDataPanel.YIndex;
            // If the two axes show the same column or either axis is multi-valued, the button does
            // nothing and no matrix is created.
            if (i == j) return;
            var values1 = Result.GetPlotValues(i);
            if (values1.IsMulti) return;
            var values2 = Result.GetPlotValues(j);
            if (values2.IsMulti) return;
            IList<double> d1 = values1.SingleValues;
            IList<double> d2 = values2.SingleValues;
            // Example: with X = [1, NaN, 3] and Y = [2, 5, ∞], only index 0 is kept. The loop runs
            // over the length of the X values and reads Y at the same positions.
            for (var n = 0; n < d1.Count; n++) {
                // Keeps only rows where both the X value and the Y value are finite, which are the
                // points that can actually be plotted against each other.
                if (double.IsNaN(d1[n]) || double.IsInfinity(d1[n]) || double.IsNaN(d2[n]) || double.IsInfinity(d2[n])) continue;
                a.Add(n);
            }
            if (Result.rows) data.ExtractColumns(a.ToArray());
            else data.ExtractRows(a.ToArray());
            scatterPlotControl.createNewMatrix(data);
        }

        /// <summary>
        /// Every point that matches any selected category value gets the same chosen color.
        /// </summary>
        private void CategoriesSymbolColorButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
            } else {
                var d = new ColorDialog { AllowFullOpen = true };
                if (d.ShowDialog() == DialogResult.OK) {
                    var color = GraphUtils.ToColor2(d.Color);
                    int[] a = GetPointIndices(rows);
                    foreach (int i in a) Result.pointsTable.SetEntry(i, Result.colorIndex, color);
                }
                pointsTableView.Invalidate(true);
                ScatterPlot.InvalidateData();
                ScatterPlot.Invalidate(true);
            }
        }

        /// <summary>
        /// Every matching point gets the same symbol type. MultipleSymbolsButton_OnClick instead
        /// gives a different type to each group.
        /// </summary>
        private void CategoriesSymbolTypeButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
            } else {
                var f = new SymbolTypeQueryForm();
                if (f.ShowDialog() == DialogResult.OK) {
                    int s = f.SymbolTypeIndex;
                    int[] a = GetPointIndices(rows);
                    foreach (var i in a) Result.pointsTable.SetEntry(i, Result.typeIndex, s);
                }
                pointsTableView.Invalidate(true);
                ScatterPlot.InvalidateData();
                ScatterPlot.Invalidate(true);
            }
        }

        /// <summary>
        /// All matching points get one size, and the dialog here has a minimum of 1.
        /// </summary>
        private void CategoriesSymbolSizeButton_OnClick(object sender, EventArgs e) {
            int[] a = categoriesTableView.GetSelectedRows();
            if (a.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
            } else {
                var f = new IntQueryForm(4, 1, 100);
                if (f.ShowDialog() == DialogResult.OK) {
                    int s = f.Value;
                    int[] b = GetPointIndices(a);
                    foreach (int i in b)
                        Result.pointsTable.SetEntry(i, Result.sizeIndex, s);
                }
                pointsTableView.Invalidate(true);
                ScatterPlot.InvalidateData();
                ScatterPlot.Invalidate(true);
            }
        }

        /// <summary>
        /// Each point that falls into one of the selected value groups gets the predefined color
        /// for that group number.
        /// </summary>
        private void MultipleColorsButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
            } else {
                // Unlike GetPointIndices, this returns an array of length pointsTable.RowCount
                // indexed by point, where each value is a group number shared by the selected
                // categories, so different categories get different predefined colors.
                int[] a = GetPointGroups(rows);
                for (int i = 0; i < a.Length; i++) {
                    var x = a[i];
                    if (x < 0) continue;
                    Color2 c = GraphUtil.GetPredefinedColor(x);
                    // The loop index i is the point row, not a category row: GetPointGroups
                    // returns one entry per point, holding the category group number or -1. Points
                    // whose entry is -1 keep their current color.
                    Result.pointsTable.SetEntry(i, Result.colorIndex, c);
                }
                pointsTableView.Invalidate(true);
                ScatterPlot.InvalidateData();
                ScatterPlot.Invalidate(true);
            }
        }

        /// <summary>
        /// The same grouping as multiple colors is used, but the group number selects a symbol type
        /// instead of a color.
        /// </summary>
        private void MultipleSymbolsButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
            } else {
                int[] a = GetPointGroups(rows);
                for (int i = 0; i < a.Length; i++) {
                    var x = a[i];
                    if (x < 0) continue;
                    // The group number wraps around the available symbol types. Example: with 10
                    // symbol names, group 12 gets symbol 2.
                    var m = x % SymbolType.allNames.Length;
                    Result.pointsTable.SetEntry(i, Result.typeIndex, m);
                }
                pointsTableView.Invalidate(true);
                ScatterPlot.InvalidateData();
                ScatterPlot.Invalidate(true);
            }
        }

        /// <summary>
        /// The same guards as in UpdateCorrelationTable apply: identical axes or a multi-valued
        /// column make the click do nothing.
        /// </summary>
        private void CalculateButton_OnClick(object sender, EventArgs e) {
            int[] rows = correlationsTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show("Please select a row.");
                return;
            }
            var j1 = ScatterPlotDataPanel.XIndex;
            var j2 = ScatterPlotDataPanel.YIndex;
            if (j1 == j2) return;
            var values1 = Result.GetPlotValues(j1);
            if (values1.IsMulti) return;
            var values2 = Result.GetPlotValues(j2);
            if (values2.IsMulti) return;
            var t = new Tuple<int, int>(j1, j2);
            // The cached array is updated in place, so values calculated here stay in the cache
            // for this axis pair. This relies on UpdateCorrelationTable having already stored an
            // entry for the current pair when the axes were selected.
            float[] correlations = Result.correlationCache[t];
            IList<double> X = values1.SingleValues;
            IList<double> Y = values2.SingleValues;
            // The intersected pairs are computed once and reused for every selected measure in the
            // loop below.
            CorrelationFormula.CalcIntersect(X, Y, out double[] x, out double[] y);
            foreach (var row in rows) {
                // Only measures still marked NaN, meaning not yet calculated, are computed;
                // selected rows that already hold a value are skipped. Row indices are used as
                // positions in CorrelationFormula.allTypes, so the table order has to follow
                // allTypes.
                if (!float.IsNaN(correlations[row])) continue;
                var c = CorrelationFormula.allTypes[row];
                correlations[row] = (float)c.Calculate(X, Y, x, y, true);
            }
            // Rebuilds the table rows from the cache, which now contains the newly calculated
            // values.
            UpdateCorrelationTable();
            correlationsTableView.Invalidate(true);
        }

        /// <summary>
        /// Example: if the selected points hold "+" and "", not all of them are visible, so all of
        /// them are set to "+".
        /// </summary>
        private void PointsShowLabelsButton_OnClick(object sender, EventArgs e) {
            int[] rows = pointsTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
            } else {
                // Works as a toggle: if every selected point already shows "+", all the labels are
                // cleared; otherwise all of them are set to "+".
                var c = GetAllVisible(rows) ? "" : "+";
                foreach (int row in rows) Result.pointsTable.SetEntry(row, Result.showLabelIndex, c);
                pointsTableView.Invalidate(true);
                ScatterPlot.InvalidateData();
                ScatterPlot.Invalidate(true);
            }
        }

        /// <summary>
        /// The label toggle is applied to all points that match the selected categories. With no
        /// matching points GetAllVisible returns true and nothing is written.
        /// </summary>
        private void CategoriesShowLabelsButton_OnClick(object sender, EventArgs e) {
            int[] rows = categoriesTableView.GetSelectedRows();
            if (rows.Length == 0) {
                MessageBox.Show(Loc.PleaseSelectSomeRows);
            } else {
                int[] a = GetPointIndices(rows);
                var t = GetAllVisible(a) ? "" : "+";
                foreach (int row in a) Result.pointsTable.SetEntry(row, Result.showLabelIndex, t);
                pointsTableView.Invalidate(true);
                ScatterPlot.InvalidateData();
                ScatterPlot.Invalidate(true);
            }
        }

        /// <summary>
        /// An empty sequence returns true, because no entry fails the check.
        /// </summary>
        private bool GetAllVisible(IEnumerable<int> rows) {
            foreach (int r in rows) {
                string c = (string)Result.pointsTable.GetEntry(r, Result.showLabelIndex);
                // Assumes that every entry in the show-label column is a non-null string.
                if (!c.Equals("+")) return false;
            }
            return true;
        }

        /// <summary>
        /// Only a repaint is needed, since the plot reads ShowSelectedLabels when it draws.
        /// </summary>
        private void ShowSelectedLabelsButton_OnClick(object sender, EventArgs e) {
            ScatterPlot.Invalidate(true);
        }

        /// <summary>
        /// The components container is disposed first, and base.Dispose then disposes the child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The layout has four rows: the X box, the Y box, the color box with its button, and a
        /// panel holding the label toolbar above three tabs. The tabs are Points, Categories and
        /// Correlations, each a toolbar over a TableView. This runs first in the constructor, so
        /// every control field exists before images and handlers are attached.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScatterPlotDataView));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.pointsTableView = new BaseLib.Forms.Table.TableView();
            this.toolStrip4 = new System.Windows.Forms.ToolStrip();
            this.pointsSymbolColorButton = new System.Windows.Forms.ToolStripButton();
            this.pointsSymbolTypeButton = new System.Windows.Forms.ToolStripButton();
            this.pointsSymbolSizeButton = new System.Windows.Forms.ToolStripButton();
            this.pointsShowLabelsButton = new System.Windows.Forms.ToolStripButton();
            this.exportSelectionIndicateButton = new System.Windows.Forms.ToolStripButton();
            this.exportSelectionReduceButton = new System.Windows.Forms.ToolStripButton();
            this.exportCommonReduceMatrixButton = new System.Windows.Forms.ToolStripButton();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.categoriesTableView = new BaseLib.Forms.Table.TableView();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.categoriesSymbolColorButton = new System.Windows.Forms.ToolStripButton();
            this.categoriesSymbolTypeButton = new System.Windows.Forms.ToolStripButton();
            this.categoriesSymbolSizeButton = new System.Windows.Forms.ToolStripButton();
            this.categoriesShowLabelsButton = new System.Windows.Forms.ToolStripButton();
            this.multipleColorsButton = new System.Windows.Forms.ToolStripButton();
            this.multipleSymbolsButton = new System.Windows.Forms.ToolStripButton();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.correlationsTableView = new BaseLib.Forms.Table.TableView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.calculateButton = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.labelTypeComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.showSelectedLabelsButton = new System.Windows.Forms.ToolStripButton();
            this.fontSizeTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.boldButton = new System.Windows.Forms.ToolStripButton();
            this.labelEditComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.colorBox = new System.Windows.Forms.ComboBox();
            this.colorButton = new System.Windows.Forms.Button();
            this.xBox = new System.Windows.Forms.ComboBox();
            this.yBox = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.toolStrip4.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.xBox, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.yBox, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(413, 381);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tabControl1);
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 69);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(413, 312);
            this.panel1.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 25);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(413, 287);
            this.tabControl1.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.pointsTableView);
            this.tabPage1.Controls.Add(this.toolStrip4);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(405, 261);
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
            this.pointsTableView.Size = new System.Drawing.Size(399, 230);
            this.pointsTableView.Sortable = true;
            this.pointsTableView.TabIndex = 4;
            this.pointsTableView.TableModel = null;
            this.pointsTableView.VisibleX = 0;
            this.pointsTableView.VisibleY = 0;
            // 
            // toolStrip4
            // 
            this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pointsSymbolColorButton,
            this.pointsSymbolTypeButton,
            this.pointsSymbolSizeButton,
            this.pointsShowLabelsButton,
            this.exportSelectionIndicateButton,
            this.exportSelectionReduceButton,
            this.exportCommonReduceMatrixButton});
            this.toolStrip4.Location = new System.Drawing.Point(3, 3);
            this.toolStrip4.Name = "toolStrip4";
            this.toolStrip4.Size = new System.Drawing.Size(399, 25);
            this.toolStrip4.TabIndex = 0;
            this.toolStrip4.Text = "toolStrip4";
            // 
            // pointsSymbolColorButton
            // 
            this.pointsSymbolColorButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pointsSymbolColorButton.Image = ((System.Drawing.Image)(resources.GetObject("pointsSymbolColorButton.Image")));
            this.pointsSymbolColorButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pointsSymbolColorButton.Name = "pointsSymbolColorButton";
            this.pointsSymbolColorButton.Size = new System.Drawing.Size(23, 22);
            this.pointsSymbolColorButton.ToolTipText = "Symbol color";
            // 
            // pointsSymbolTypeButton
            // 
            this.pointsSymbolTypeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pointsSymbolTypeButton.Image = ((System.Drawing.Image)(resources.GetObject("pointsSymbolTypeButton.Image")));
            this.pointsSymbolTypeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pointsSymbolTypeButton.Name = "pointsSymbolTypeButton";
            this.pointsSymbolTypeButton.Size = new System.Drawing.Size(23, 22);
            this.pointsSymbolTypeButton.ToolTipText = "Symbol type";
            // 
            // pointsSymbolSizeButton
            // 
            this.pointsSymbolSizeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pointsSymbolSizeButton.Image = ((System.Drawing.Image)(resources.GetObject("pointsSymbolSizeButton.Image")));
            this.pointsSymbolSizeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pointsSymbolSizeButton.Name = "pointsSymbolSizeButton";
            this.pointsSymbolSizeButton.Size = new System.Drawing.Size(23, 22);
            this.pointsSymbolSizeButton.ToolTipText = "Symbol size";
            // 
            // pointsShowLabelsButton
            // 
            this.pointsShowLabelsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pointsShowLabelsButton.Image = ((System.Drawing.Image)(resources.GetObject("pointsShowLabelsButton.Image")));
            this.pointsShowLabelsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pointsShowLabelsButton.Name = "pointsShowLabelsButton";
            this.pointsShowLabelsButton.Size = new System.Drawing.Size(23, 22);
            this.pointsShowLabelsButton.ToolTipText = "Show labels";
            // 
            // exportSelectionIndicateButton
            // 
            this.exportSelectionIndicateButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.exportSelectionIndicateButton.Image = ((System.Drawing.Image)(resources.GetObject("exportSelectionIndicateButton.Image")));
            this.exportSelectionIndicateButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exportSelectionIndicateButton.Name = "exportSelectionIndicateButton";
            this.exportSelectionIndicateButton.Size = new System.Drawing.Size(23, 22);
            this.exportSelectionIndicateButton.ToolTipText = "Export selection (indicate in full matrix)";
            // 
            // exportSelectionReduceButton
            // 
            this.exportSelectionReduceButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.exportSelectionReduceButton.Image = ((System.Drawing.Image)(resources.GetObject("exportSelectionReduceButton.Image")));
            this.exportSelectionReduceButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exportSelectionReduceButton.Name = "exportSelectionReduceButton";
            this.exportSelectionReduceButton.Size = new System.Drawing.Size(23, 22);
            this.exportSelectionReduceButton.ToolTipText = "Export selection (reduce matrix)";
            // 
            // exportCommonReduceMatrixButton
            // 
            this.exportCommonReduceMatrixButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.exportCommonReduceMatrixButton.Image = ((System.Drawing.Image)(resources.GetObject("exportCommonReduceMatrixButton.Image")));
            this.exportCommonReduceMatrixButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exportCommonReduceMatrixButton.Name = "exportCommonReduceMatrixButton";
            this.exportCommonReduceMatrixButton.Size = new System.Drawing.Size(23, 22);
            this.exportCommonReduceMatrixButton.Text = "toolStripButton1";
            this.exportCommonReduceMatrixButton.ToolTipText = "Export common (reduce matrix)";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.categoriesTableView);
            this.tabPage2.Controls.Add(this.toolStrip3);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(405, 261);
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
            this.categoriesTableView.Size = new System.Drawing.Size(399, 230);
            this.categoriesTableView.Sortable = true;
            this.categoriesTableView.TabIndex = 4;
            this.categoriesTableView.TableModel = null;
            this.categoriesTableView.VisibleX = 0;
            this.categoriesTableView.VisibleY = 0;
            // 
            // toolStrip3
            // 
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.categoriesSymbolColorButton,
            this.categoriesSymbolTypeButton,
            this.categoriesSymbolSizeButton,
            this.categoriesShowLabelsButton,
            this.multipleColorsButton,
            this.multipleSymbolsButton});
            this.toolStrip3.Location = new System.Drawing.Point(3, 3);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(399, 25);
            this.toolStrip3.TabIndex = 0;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // categoriesSymbolColorButton
            // 
            this.categoriesSymbolColorButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.categoriesSymbolColorButton.Image = ((System.Drawing.Image)(resources.GetObject("categoriesSymbolColorButton.Image")));
            this.categoriesSymbolColorButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.categoriesSymbolColorButton.Name = "categoriesSymbolColorButton";
            this.categoriesSymbolColorButton.Size = new System.Drawing.Size(23, 22);
            this.categoriesSymbolColorButton.ToolTipText = "Symbol color";
            // 
            // categoriesSymbolTypeButton
            // 
            this.categoriesSymbolTypeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.categoriesSymbolTypeButton.Image = ((System.Drawing.Image)(resources.GetObject("categoriesSymbolTypeButton.Image")));
            this.categoriesSymbolTypeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.categoriesSymbolTypeButton.Name = "categoriesSymbolTypeButton";
            this.categoriesSymbolTypeButton.Size = new System.Drawing.Size(23, 22);
            this.categoriesSymbolTypeButton.ToolTipText = "Symbol type";
            // 
            // categoriesSymbolSizeButton
            // 
            this.categoriesSymbolSizeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.categoriesSymbolSizeButton.Image = ((System.Drawing.Image)(resources.GetObject("categoriesSymbolSizeButton.Image")));
            this.categoriesSymbolSizeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.categoriesSymbolSizeButton.Name = "categoriesSymbolSizeButton";
            this.categoriesSymbolSizeButton.Size = new System.Drawing.Size(23, 22);
            this.categoriesSymbolSizeButton.ToolTipText = "Symbol size";
            // 
            // categoriesShowLabelsButton
            // 
            this.categoriesShowLabelsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.categoriesShowLabelsButton.Image = ((System.Drawing.Image)(resources.GetObject("categoriesShowLabelsButton.Image")));
            this.categoriesShowLabelsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.categoriesShowLabelsButton.Name = "categoriesShowLabelsButton";
            this.categoriesShowLabelsButton.Size = new System.Drawing.Size(23, 22);
            this.categoriesShowLabelsButton.ToolTipText = "Show labels";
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
            // multipleSymbolsButton
            // 
            this.multipleSymbolsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.multipleSymbolsButton.Image = ((System.Drawing.Image)(resources.GetObject("multipleSymbolsButton.Image")));
            this.multipleSymbolsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.multipleSymbolsButton.Name = "multipleSymbolsButton";
            this.multipleSymbolsButton.Size = new System.Drawing.Size(23, 22);
            this.multipleSymbolsButton.ToolTipText = "Multiple symbols";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.correlationsTableView);
            this.tabPage3.Controls.Add(this.toolStrip2);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(405, 261);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Correlations";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // correlationsTableView
            // 
            this.correlationsTableView.ColumnHeaderHeight = 26;
            this.correlationsTableView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.correlationsTableView.HasSelectionAgent = false;
            this.correlationsTableView.Location = new System.Drawing.Point(3, 28);
            this.correlationsTableView.Margin = new System.Windows.Forms.Padding(0);
            this.correlationsTableView.MultiSelect = true;
            this.correlationsTableView.Name = "correlationsTableView";
            this.correlationsTableView.RowHeaderWidth = 70;
            this.correlationsTableView.Size = new System.Drawing.Size(399, 230);
            this.correlationsTableView.Sortable = true;
            this.correlationsTableView.TabIndex = 4;
            this.correlationsTableView.TableModel = null;
            this.correlationsTableView.VisibleX = 0;
            this.correlationsTableView.VisibleY = 0;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.calculateButton});
            this.toolStrip2.Location = new System.Drawing.Point(3, 3);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(399, 25);
            this.toolStrip2.TabIndex = 0;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // calculateButton
            // 
            this.calculateButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.calculateButton.Image = ((System.Drawing.Image)(resources.GetObject("calculateButton.Image")));
            this.calculateButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.calculateButton.Name = "calculateButton";
            this.calculateButton.Size = new System.Drawing.Size(23, 22);
            this.calculateButton.ToolTipText = "Calculate selected rows";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelTypeComboBox,
            this.showSelectedLabelsButton,
            this.fontSizeTextBox,
            this.boldButton,
            this.labelEditComboBox});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(413, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // labelTypeComboBox
            // 
            this.labelTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.labelTypeComboBox.Name = "labelTypeComboBox";
            this.labelTypeComboBox.Size = new System.Drawing.Size(100, 25);
            this.labelTypeComboBox.ToolTipText = "Label type";
            // 
            // showSelectedLabelsButton
            // 
            this.showSelectedLabelsButton.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.showSelectedLabelsButton.Checked = true;
            this.showSelectedLabelsButton.CheckOnClick = true;
            this.showSelectedLabelsButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showSelectedLabelsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.showSelectedLabelsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showSelectedLabelsButton.Name = "showSelectedLabelsButton";
            this.showSelectedLabelsButton.Size = new System.Drawing.Size(23, 22);
            this.showSelectedLabelsButton.ToolTipText = "Show selected labels";
            // 
            // fontSizeTextBox
            // 
            this.fontSizeTextBox.Name = "fontSizeTextBox";
            this.fontSizeTextBox.Size = new System.Drawing.Size(20, 25);
            this.fontSizeTextBox.Text = "8";
            this.fontSizeTextBox.ToolTipText = "Font size";
            // 
            // boldButton
            // 
            this.boldButton.CheckOnClick = true;
            this.boldButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.boldButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.boldButton.Name = "boldButton";
            this.boldButton.Size = new System.Drawing.Size(23, 22);
            this.boldButton.ToolTipText = "Bold labels";
            // 
            // labelEditComboBox
            // 
            this.labelEditComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.labelEditComboBox.Name = "labelEditComboBox";
            this.labelEditComboBox.Size = new System.Drawing.Size(75, 25);
            this.labelEditComboBox.ToolTipText = "Truncate labels";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.tableLayoutPanel2.Controls.Add(this.colorBox, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.colorButton, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 46);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(413, 23);
            this.tableLayoutPanel2.TabIndex = 1;
            // 
            // colorBox
            // 
            this.colorBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.colorBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.colorBox.FormattingEnabled = true;
            this.colorBox.Location = new System.Drawing.Point(0, 0);
            this.colorBox.Margin = new System.Windows.Forms.Padding(0);
            this.colorBox.Name = "colorBox";
            this.colorBox.Size = new System.Drawing.Size(390, 21);
            this.colorBox.TabIndex = 0;
            // 
            // colorButton
            // 
            this.colorButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.colorButton.Location = new System.Drawing.Point(390, 0);
            this.colorButton.Margin = new System.Windows.Forms.Padding(0);
            this.colorButton.Name = "colorButton";
            this.colorButton.Size = new System.Drawing.Size(23, 23);
            this.colorButton.TabIndex = 1;
            this.colorButton.UseVisualStyleBackColor = true;
            // 
            // xBox
            // 
            this.xBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.xBox.FormattingEnabled = true;
            this.xBox.Location = new System.Drawing.Point(0, 0);
            this.xBox.Margin = new System.Windows.Forms.Padding(0);
            this.xBox.Name = "xBox";
            this.xBox.Size = new System.Drawing.Size(413, 21);
            this.xBox.TabIndex = 2;
            // 
            // yBox
            // 
            this.yBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.yBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.yBox.FormattingEnabled = true;
            this.yBox.Location = new System.Drawing.Point(0, 23);
            this.yBox.Margin = new System.Windows.Forms.Padding(0);
            this.yBox.Name = "yBox";
            this.yBox.Size = new System.Drawing.Size(413, 21);
            this.yBox.TabIndex = 3;
            // 
            // ScatterPlotDataView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ScatterPlotDataView";
            this.Size = new System.Drawing.Size(413, 381);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.toolStrip4.ResumeLayout(false);
            this.toolStrip4.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private ToolStrip toolStrip1;
        /// <summary>
        /// The item lists of xBox and yBox are filled only by Init, and their selected indices
        /// drive the plot axes and the correlation table.
        /// </summary>
        private ComboBox xBox;
        private ComboBox yBox;
        private ToolStrip toolStrip3;
        private TabPage tabPage3;
        private TableLayoutPanel tableLayoutPanel2;
        private ComboBox colorBox;
        private Button colorButton;
        private ToolStrip toolStrip2;
        private ToolStrip toolStrip4;
        /// <summary>
        /// The row indices of this table are used directly as point indices by the plot selection
        /// and by every point-editing handler.
        /// </summary>
        private TableView pointsTableView;
        private TableView categoriesTableView;
        private TableView correlationsTableView;
        /// <summary>
        /// This box gets its items only from SetLabelOptions, and its selected index is stored as
        /// the label name column.
        /// </summary>
        private ToolStripComboBox labelTypeComboBox;
        private ToolStripButton showSelectedLabelsButton;
        private ToolStripTextBox fontSizeTextBox;
        private ToolStripButton boldButton;
        /// <summary>
        /// The two items of this box are added in the constructor, and their order decides what
        /// CutLabels returns.
        /// </summary>
        private ToolStripComboBox labelEditComboBox;
        private ToolStripButton pointsSymbolColorButton;
        private ToolStripButton pointsSymbolTypeButton;
        private ToolStripButton pointsSymbolSizeButton;
        private ToolStripButton pointsShowLabelsButton;
        private ToolStripButton exportSelectionIndicateButton;
        private ToolStripButton exportSelectionReduceButton;
        private ToolStripButton categoriesSymbolColorButton;
        private ToolStripButton categoriesSymbolTypeButton;
        private ToolStripButton categoriesSymbolSizeButton;
        private ToolStripButton categoriesShowLabelsButton;
        private ToolStripButton multipleColorsButton;
        private ToolStripButton multipleSymbolsButton;
        private ToolStripButton calculateButton;
        private ToolStripButton exportCommonReduceMatrixButton;
        #endregion
    }
}
