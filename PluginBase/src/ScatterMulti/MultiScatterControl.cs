/*
 * Builds a scatter-plot matrix view over a MultiScatterResult: a scrollable grid of small plots
 * with one numeric axis per grid row and per grid column, tabbed tables for points, categories,
 * plots and lines, and one enlarged scatter plot under the tabs. The constructor's order matters:
 * the host panel and grid are created first, per-column data ranges are then computed into the
 * result, and only after that are the axis limits set from them. Selections pass between the
 * points table, the enlarged plot and the grid, and selecting exactly one row of the plots table
 * loads that column pair into the enlarged plot. Toolbar handlers edit the result's points and
 * equations tables in place and then invalidate the views that read colors, sizes, labels and
 * lines from that same result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms;
using BaseLib.Forms.Base;
using BaseLib.Forms.Scroll;
using BaseLib.Forms.Table;
using BaseLib.Graphic;
using BaseLib.Query;
using BaseLibS.Calc;
using BaseLibS.Graph;
using BaseLibS.Graph.Axis;
using BaseLibS.Num;
using BaseLibS.Symbol;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusPluginLib.Utils;
using PluginBase.Scatter;
using Utils.Util;
using Color2 = BaseLibS.Graph.Color2;
using DashStyle2 = BaseLibS.Graph.DashStyle2;
using IGraphics = BaseLibS.Graph.IGraphics;

namespace PluginBase.ScatterMulti
{
	public partial class MultiScatterControl : UserControl
	{
		/// <summary>
		/// One axis view per grid row and per grid column, indexed by position in result.rows and
		/// result.cols; CreateAxis builds them and SetRanges sets their limits.
		/// </summary>
		internal NumericAxisView[] rowAxis, colAxis;
		/// <summary>
		/// Pixels reserved for the left row-header strip and the bottom column-footer strip that
		/// hold the axes; it is added when sizing the grid and subtracted when fitting it to the
		/// panel.
		/// </summary>
		internal const int axisSize = 36;
		/// <summary>
		/// Scroll container around the grid; its client is multiScatterPanel.
		/// </summary>
		private CompoundScrollableControl multiScatterPanelControl;
		private MultiScatterPanel multiScatterPanel;
		/// <summary>
		/// Supplies the label text for each data row; UpdateLabels changes the column it reads
		/// names from.
		/// </summary>
		internal readonly RowNameInfo rowNameInfo;
		internal readonly MultiScatterResult result;
		/// <summary>
		/// White panel filling leftPanel that hosts the grid container; its width and height drive
		/// the fit-width and fit-height calculations.
		/// </summary>
		private readonly Panel panel1;

		public MultiScatterControl(MultiScatterResult result)
		{
			InitializeComponent();
			this.result = result;
			// Replaces the images the designer loaded with ones from the project resources.
			fitWidthButton.Image = Properties.Resources.fitWidthButton;
			fitHeightButton.Image = Properties.Resources.fitHeightButton;
			zoomInButton.Image = Properties.Resources.zoomInButton;
			zoomOutButton.Image = Properties.Resources.zoomOutButton;
			equalRangesButton.Image = Properties.Resources.equal;
			exportImageButton.Image = Properties.Resources.pdf_icon_small;
			changeColorPointsButton.Image = Properties.Resources.colorzc;
			changeSizePointsButton.Image = Properties.Resources.size;
			pointsShowLabelsButton.Image = Properties.Resources.label;
			changeColorCategoriesButton.Image = Properties.Resources.colorzc;
			categoriesShowLabelsButton.Image = Properties.Resources.label;
			changeSizeCategoriesButton.Image = Properties.Resources.size;
			multipleColorsButton.Image = Properties.Resources.multipleColors;
			newEquationButton.Image = Properties.Resources.newEquationButton;
			deleteEquationButton.Image = Properties.Resources.deleteButton;
			equationPropertiesButton.Image = Properties.Resources.propertiesButton_Image;
			// Must exist before InitMultiScatterPanel, which adds the grid container to it.
			panel1 = new Panel
			                {
			                	BackColor = Color.White, 
			                	Dock = DockStyle.Fill, 
			                	Location = new Point(0, 25), 
			                	Name = "panel1", 
			                	Size = new Size(508, 722), 
			                	TabIndex = 2
			                };
			leftPanel.Controls.Add(panel1);
			rowNameInfo = new RowNameInfo(result.mdata);
			InitMultiScatterPanel();
			// Each column index is passed once even if it is both a row and a column of the grid,
			// because CalcDataRanges uses Dictionary.Add, which throws on a repeated key; these
			// ranges must be filled before SetRanges reads them.
			CalcDataRanges(ArrayUtils.UniqueValues(ArrayUtils.Concat(result.rows, result.cols)));
			SetRanges();
			plotsTableView.TableModel = result.plotsTable;
			plotsTableView.SelectionChanged += PlotsTableViewOnSelectionChanged;
			pointsTableView.TableModel = result.pointsTable;
			pointsTableView.SelectionChanged += PointsTableViewOnSelectionChanged;
			categoriesTableView.TableModel = result.catTable;
			categoriesTableView.SelectionChanged += CategoriesTableViewOnSelectionChanged;
			// Labels start empty; SelectPlot fills them once exactly one plot is selected.
			scatterPlot1.mainView.XLabel = "";
			scatterPlot1.mainView.YLabel = "";
			scatterPlot1.mainView.SelectionChanged += PlotDataSelectionChanged;
			scatterPlot1.mainView.InitScatterPlotData();
			// The enlarged plot asks this control for each point's color, size and label flag, so
			// edits to the points table appear there after invalidation.
			scatterPlot1.mainView.GetPointProperties = GetSymbolProperties;
			scatterPlot1.mainView.SetLabels(rowNameInfo.GetRowNames());
			// Label choices are the string columns followed by the category columns, starting at
			// index 0; UpdateLabels receives the chosen index.
			scatterPlot1.SetLabelOptions(
				ArrayUtils.Concat(result.mdata.StringColumnNames, result.mdata.CategoryColumnNames), 
				0, UpdateLabels);
			scatterPlot1.SelectionColor = Color2.DarkOrange;
			// The enlarged plot and the grid draw equation lines through the same method.
			scatterPlot1.mainView.DrawFunctions = DrawFunctions;
			multiScatterPanel.drawFunctions = DrawFunctions;
			// Entry 0 is "<None>", so the formulas start at combo index 1 and DrawCorrelationIndex
			// subtracts one.
			correlationComboBox.Items.Add("<None>");
			foreach (var c in Utils.Num.Corr.CorrelationFormula.allNames)
				correlationComboBox.Items.Add(c);
			// Set before the handler is attached, so the initial choice does not trigger a
			// correlation calculation.
			correlationComboBox.SelectedIndex = 0;
			correlationComboBox.SelectedIndexChanged += CorrelationComboBoxSelectedIndexChanged;
			equationsTableView.TableModel = result.equationsTable;
			// Deleting and editing an equation act on one selected row only.
			equationsTableView.MultiSelect = false;
			// A selection color picked in the enlarged plot is copied to the grid, whose selection
			// plots are rebuilt and repainted.
			scatterPlot1.SelectionColorChanged = color =>
			{
				multiScatterPanel.selectionPointColor = color;
				multiScatterPanel.InvalidateSelectionPlots();
				multiScatterPanelControl.Invalidate(true);
			};
			fitWidthButton.Click += FitWidthButton_OnClick;
			fitHeightButton.Click += FitHeightButton_OnClick;
			zoomInButton.Click += ZoomInButton_OnClick;
			zoomOutButton.Click += ZoomOutButton_OnClick;
			equalRangesButton.Click += EqualRangesButton_OnClick;
			exportImageButton.Click += ExportImageButton_OnClick;
			changeColorPointsButton.Click += ChangeColorPointsButton_OnClick;
			changeSizePointsButton.Click += ChangeSizePointsButton_OnClick;
			changeColorCategoriesButton.Click += ChangeColorCategoriesButton_OnClick;
			changeSizeCategoriesButton.Click += ChangeSizeCategoriesButton_OnClick;
			newEquationButton.Click += NewEquationButton_OnClick;
			deleteEquationButton.Click += DeleteEquationButton_OnClick;
			multipleColorsButton.Click += MultipleColorsButton_OnClick;
			equationPropertiesButton.Click += EquationPropertiesButton_OnClick;
			pointsShowLabelsButton.Click += PointsShowLabelsButton_OnClick;
			categoriesShowLabelsButton.Click += CategoriesShowLabelsButton_OnClick;
		}

		/// <summary>
		/// Draws each equation of the result as a line, using the coordinate converters supplied by
		/// the calling view (grid cell or enlarged plot). Without properties the line defaults to 1
		/// pixel, black and dash style 0.
		/// </summary>
		private void DrawFunctions(IGraphics g, int width, int height, 
			Func<double, int, int> modelToViewX,  Func<double, int, int> modelToViewY,
			Func<int, int, double> viewToModelX, Func<int, int, double> viewToModelY)
		{
			for (int i = 0; i < result.GetEquationCount(); i++)
			{
				var f = result.GetEquation(i);
				var equationProperties = result.GetEquationProperties(i);
				int lineWidth = 1;
				Color2 lineColor = Color2.Black;
				DashStyle2 lineDashStyle = 0;
				if (equationProperties != null)
				{
					lineWidth = equationProperties.LineWidth;
					lineColor = equationProperties.LineColor;
					lineDashStyle = equationProperties.LineDashStyle;
				}
				// A width of 0 hides the equation.
				if (lineWidth == 0)
					continue;
				// Inverse equations go through DrawFunctionInverse, which gets the view-to-model Y
				// converter; the normal path gets the X converter.
				var inverse = equationProperties.Inverse;
				if (inverse)
					DrawUtil.DrawFunctionInverse(f, g, width, height, lineColor,
						lineWidth, lineDashStyle, equationProperties.MinX, equationProperties.MaxX,
						modelToViewX, modelToViewY, viewToModelY);
				else
					DrawUtil.DrawFunction(f, g, width, height, lineColor,
						lineWidth, lineDashStyle, equationProperties.MinX, equationProperties.MaxX,
						modelToViewX, modelToViewY, viewToModelX);
			}
		}

		/// <summary>
		/// ind is a data column index (the dictionary key), not a grid position. With Equal ranges
		/// checked every axis shares the overall minimum; otherwise the column's own minimum from
		/// CalcDataRanges is used.
		/// </summary>
		internal double GetPlotMin(int ind)
		{
			return EqualRanges ? result.totalDataMin : result.dataMin[ind];
		}

		internal double GetPlotMax(int ind)
		{
			return EqualRanges ? result.totalDataMax : result.dataMax[ind];
		}

		/// <summary>
		/// CheckOnClick makes each click on the button toggle this state.
		/// </summary>
		private bool EqualRanges => equalRangesButton.Checked;

		/// <summary>
		/// Recomputes correlations in the result for the chosen formula, or -1 for none, and
		/// repaints the grid.
		/// </summary>
		private void CorrelationComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			result.CalculateCorrelation(DrawCorrelationIndex);
			panel1.Invalidate(true);
		}

		/// <summary>
		/// Example: combo index 0 ("&lt;None&gt;") gives -1; index 1 gives 0, the first name in
		/// CorrelationFormula.allNames.
		/// </summary>
		internal int DrawCorrelationIndex => correlationComboBox.SelectedIndex - 1;

		public bool ShowCorrelation => DrawCorrelationIndex >= 0;

		/// <summary>
		/// Called by the label-option selector with an index into the string-then-category column
		/// list; stores it in rowNameInfo and pushes the new names to the enlarged plot, doing
		/// nothing if there is no result or matrix data.
		/// </summary>
		private void UpdateLabels(int index)
		{
			if (result?.mdata == null)
				return;
			rowNameInfo.NameColumnIndex = index;
			scatterPlot1?.mainView.SetLabels(rowNameInfo.GetRowNames());
		}

		/// <summary>
		/// A selection made in the enlarged plot is mirrored to the points table, which scrolls to
		/// it, and to the grid, whose selection plots are rebuilt.
		/// </summary>
		private void PlotDataSelectionChanged(object sender, EventArgs e)
		{
			pointsTableView.SetSelectedRowsAndMove(scatterPlot1.mainView.Selection);
			SetSelection(scatterPlot1.mainView.Selection);
			multiScatterPanel.InvalidateSelectionPlots();
			panel1.Invalidate(true);
		}

		/// <summary>
		/// Grid symbols take color and size from the points table and never carry a label.
		/// </summary>
		internal SymbolProperties GetGridSymbolProperties(int index)
		{
			var color = (Color2)result.pointsTable.GetEntry(index, result.colorIndex);
			var size = (int)result.pointsTable.GetEntry(index, result.sizeIndex);
			return new SymbolProperties(color, size, SymbolType.FilledCircle, false);
		}

		/// <summary>
		/// A label shows only when the point's label cell holds exactly "+", the value the
		/// show-labels buttons write. The casts expect the cells to hold Color2, int and string.
		/// </summary>
		internal SymbolProperties GetSymbolProperties(int index)
		{
			var color = (Color2)result.pointsTable.GetEntry(index, result.colorIndex);
			var showLabel = ((string)result.pointsTable.GetEntry(index, result.showLabelIndex)).Equals("+");
			return new SymbolProperties(color, (int)result.pointsTable.GetEntry(index, result.sizeIndex), SymbolType.FilledCircle, showLabel);
		}

		/// <summary>
		/// Counterpart of PlotDataSelectionChanged: the points table selection is pushed into the
		/// enlarged plot and the grid.
		/// </summary>
		private void PointsTableViewOnSelectionChanged(object sender, EventArgs e)
		{
			var sel = pointsTableView.GetSelectedRows();
			scatterPlot1.mainView.Selection = sel;
			scatterPlot1.mainView.Invalidate(true);
			SetSelection(sel);
			multiScatterPanel.InvalidateSelectionPlots();
			panel1.Invalidate(true);
		}

		/// <summary>
		/// The plots table decides what the enlarged plot shows, through SelectPlot.
		/// </summary>
		private void PlotsTableViewOnSelectionChanged(object sender, EventArgs e)
		{
			scatterPlot1.mainView.Invalidate(true);
			SelectPlot();
		}

		/// <summary>
		/// Selected categories are turned into the indices of their member points, which become the
		/// points table selection.
		/// </summary>
		private void CategoriesTableViewOnSelectionChanged(object sender, EventArgs e)
		{
			var rows = categoriesTableView.GetSelectedRows();
			pointsTableView.SetSelectedRows(GetPointIndices(rows));
		}

		private void SetSelection(int[] indices)
		{
			multiScatterPanel.Selection = indices;
		}

		/// <summary>
		/// Resets every row and column axis so that both its total and zoom limits span its
		/// column's data range, which discards any zoom. Runs at construction and on each Equal
		/// ranges click.
		/// </summary>
		private void SetRanges()
		{
			var rowIndices = result.rows;
			for (int i = 0; i < rowIndices.Length; i++)
			{
				var axis = rowAxis[i];
				var ind = rowIndices[i];
				axis.TotalMin = GetPlotMin(ind);
				axis.ZoomMin = GetPlotMin(ind);
				axis.TotalMax = GetPlotMax(ind);
				axis.ZoomMax = GetPlotMax(ind);
			}
			var colIndices = result.cols;
			for (int i = 0; i < colIndices.Length; i++)
			{
				var axis = colAxis[i];
				var ind = colIndices[i];
				axis.TotalMin = GetPlotMin(ind);
				axis.ZoomMin = GetPlotMin(ind);
				axis.TotalMax = GetPlotMax(ind);
				axis.ZoomMax = GetPlotMax(ind);
			}
		}

		/// <summary>
		/// Fills result.dataMin and dataMax keyed by column index and tracks the overall extremes.
		/// Indices below mdata.ColumnCount are expression columns; larger ones address numerical
		/// columns after subtracting ColumnCount, so with 10 expression columns index 12 reads
		/// numerical column 2. With no indices the totals stay at double.MaxValue and
		/// double.MinValue.
		/// </summary>
		private void CalcDataRanges(IEnumerable<int> inds)
		{
			result.dataMin = new Dictionary<int, double>();
			result.dataMax = new Dictionary<int, double>();
			result.totalDataMin = double.MaxValue;
			result.totalDataMax = double.MinValue;
			foreach (var i in inds)
			{
				double min, max;
				if (i < result.mdata.ColumnCount)
					result.GetExpressionMinMax(i, out min, out max);
				else
					result.GetNumericalMinMax(i - result.mdata.ColumnCount, out min, out max);
				if (min < result.totalDataMin)
					result.totalDataMin = min;
				if (max > result.totalDataMax)
					result.totalDataMax = max;
				result.dataMin.Add(i, min);
				result.dataMax.Add(i, max);
			}
		}

		/// <summary>
		/// Builds the grid: a scroll container with a 36-pixel left header and bottom footer, no
		/// top header and no right footer, whose client panel keeps references to the result and
		/// this control. Layout is suspended while one axis per row and column is created. Example:
		/// plotSize 100 with 3 columns and 2 rows gives 36 + 300 by 36 + 200, i.e. 336 by 236
		/// pixels.
		/// </summary>
		private void InitMultiScatterPanel()
		{
			var rowCount = result.rows.Length;
			var colCount = result.cols.Length;
			rowAxis = new NumericAxisView[rowCount];
			colAxis = new NumericAxisView[colCount];
			multiScatterPanelControl = new CompoundScrollableControl
			                           	{
			                           		ColumnFooterHeight = axisSize, 
			                           		RowHeaderWidth = axisSize, 
			                           		RowFooterWidth = 0
			                           	};
			multiScatterPanel = new MultiScatterPanel
			                    	{
			                    		Result = result, MultiScatterControl = this
			                    	};
			multiScatterPanelControl.Client = multiScatterPanel;
			multiScatterPanelControl.ColumnHeaderHeight = 0;
			multiScatterPanelControl.SuspendLayout();
			panel1.Controls.Add(multiScatterPanelControl);
			multiScatterPanelControl.BackColor = Color.White;
			multiScatterPanelControl.Dock = DockStyle.Fill;
			for (int i = 0; i < rowCount; i++)
			{
				var axis = CreateAxis(i, false);
				rowAxis[i] = axis;
			}
			for (int i = 0; i < colCount; i++)
			{
				var axis = CreateAxis(i, true);
				colAxis[i] = axis;
			}
			multiScatterPanelControl.Location = new Point(3, 3);
			multiScatterPanelControl.Name = "tablePanel";
			multiScatterPanelControl.Size = new Size(axisSize + colCount * result.plotSize,
				axisSize + rowCount * result.plotSize);
			multiScatterPanelControl.TabIndex = 1;
			multiScatterPanelControl.ResumeLayout(false);
		}

		/// <summary>
		/// Maps a grid cell to its plots-table row through result.rectToTable and reports whether
		/// that row is selected; the indexer throws if the pair has no entry.
		/// </summary>
		internal bool IsSelected(int row, int col)
		{
			var plotIndex = result.rectToTable[new Tuple<int, int>(row, col)];
			return plotsTableView.ModelRowIsSelected(plotIndex);
		}

		/// <summary>
		/// Column axes sit along the bottom and row axes on the left, the row axes with Reverse
		/// set; the axis text is the column or row name.
		/// </summary>
		private NumericAxisView CreateAxis(int i, bool col)
		{
			var numAxis = new NumericAxisView
			              	{
			              		BackColor = Color2.White,
			              		ForeColor = Color2.Black,
			              		Text = col ? result.GetColName(i) : result.GetRowName(i),
			              		Positioning = col
			              		              	? AxisPositioning.Bottom
			              		              	: AxisPositioning.Left,
			              		Reverse = !col
			              	};
			return numAxis;
		}

		/// <summary>
		/// Zero or several selected plots clear the enlarged plot's labels and values. The table's
		/// "Row index" and "Column index" are 1-based, so one is subtracted before indexing
		/// result.rows and result.cols, whose entries pick the dataMatrix columns. Example: Row
		/// index 2 and Column index 1 plot column rows[1] on Y against cols[0] on X.
		/// </summary>
		internal void SelectPlot()
		{
			panel1.Invalidate(true);
			var sel = plotsTableView.GetSelectedRows();
			if (sel.Length != 1)
			{
				scatterPlot1.mainView.YLabel = "";
				scatterPlot1.mainView.XLabel = "";
				scatterPlot1.mainView.YValues = null;
				scatterPlot1.mainView.XValues = null;
				scatterPlot1.mainView.InitScatterPlotData();
				return;
			}
			var selectedRow = sel[0];
			var row = result.plotsTable.GetRow(selectedRow);
			var rowIndex = (int)row["Row index"] - 1;
			var columnIndex = (int)row["Column index"] - 1;
			scatterPlot1.mainView.YLabel = result.GetRowName(rowIndex);
			scatterPlot1.mainView.XLabel = result.GetColName(columnIndex);
			scatterPlot1.mainView.YValues = new ScatterPlotValues(
				result.dataMatrix[result.rows[rowIndex]].ToDoubles());
			scatterPlot1.mainView.XValues = new ScatterPlotValues(
				result.dataMatrix[result.cols[columnIndex]].ToDoubles());
			scatterPlot1.mainView.InitScatterPlotData();
		}

		/// <summary>
		/// Applied after result.plotSize changes: cached plots are dropped and the container is
		/// resized with the same formula as in InitMultiScatterPanel.
		/// </summary>
		private void SetSize()
		{
			multiScatterPanel.InvalidatePlots();
			multiScatterPanelControl.SuspendLayout();
			multiScatterPanelControl.Size = new Size(axisSize + result.cols.Length * result.plotSize,
				axisSize + result.rows.Length * result.plotSize);
			multiScatterPanelControl.ResumeLayout();
		}

		/// <summary>
		/// Reads the "Type" and "Name" cells of each category row and asks mdata for the matching
		/// data rows. A single row returns that lookup directly; several are merged in a set, so a
		/// point in two categories appears once, and sorted ascending. No rows gives an empty
		/// array.
		/// </summary>
		private int[] GetPointIndices(IList<int> rows)
		{
			if (rows.Count == 0)
				return new int[0];
			if (rows.Count == 1)
			{
				var r = rows[0];
				var t = categoriesTableView.TableModel;
				string type = (string) t.GetEntry(r, t.GetColumnIndex("Type"));
				string name = (string) t.GetEntry(r, t.GetColumnIndex("Name"));
				return result.mdata.GetIndicesOf(type, name);
			}
			var hash = new HashSet<int>();
			foreach (var r in rows)
			{
				var t = categoriesTableView.TableModel;
				string type = (string)t.GetEntry(r, t.GetColumnIndex("Type"));
				string name = (string)t.GetEntry(r, t.GetColumnIndex("Name"));
				var inds = result.mdata.GetIndicesOf(type, name);
				foreach (var i in inds) hash.Add(i);
			}
			var ret = hash.ToArray();
			Array.Sort(ret);
			return ret;
		}

		/// <summary>
		/// Returns one index array per selected category instead of a merged set, for per-category
		/// coloring.
		/// </summary>
		private int[][] GetPointIndicesPerCategory(IList<int> rows)
		{
			if (rows.Count == 0)
				return new int[0][];
			var t = categoriesTableView.TableModel;
			if (rows.Count == 1)
			{
				var r = rows[0];
				string type = (string)t.GetEntry(r, t.GetColumnIndex("Type"));
				string name = (string)t.GetEntry(r, t.GetColumnIndex("Name"));
				return new[] { result.mdata.GetIndicesOf(type, name) };
			}
			var multipleIndices = new int[rows.Count][];
			for (int i = 0; i < rows.Count; i++)
			{
				var r = rows[i];
				string type = (string)t.GetEntry(r, t.GetColumnIndex("Type"));
				string name = (string)t.GetEntry(r, t.GetColumnIndex("Name"));
				var inds = result.mdata.GetIndicesOf(type, name);
				multipleIndices[i] = inds;
			}
			// Negated lengths serve as sort keys so larger categories come first in an ascending
			// order; sizes 3, 7 and 5 give keys -3, -7 and -5 and the order 7, 5, 3.
			var ord1 = new int[multipleIndices.Length];
			for (int i = 0; i < ord1.Length; i++)
				ord1[i] = -multipleIndices[i].Length;
			var ord = ArrayUtils.Order(ord1);
			return ArrayUtils.SubArray(multipleIndices, ord);
		}

		private void FitWidthButton_OnClick(object sender, EventArgs e)
		{
			// Example: a panel 400 pixels wide with 3 columns gives floor((400 - 36 - 24) / 3) =
			// 113 pixels per plot.
			result.plotSize = (int) Math.Floor(((double) panel1.Width - axisSize - 24)/result.cols.Length);
			SetSize();
		}

		private void FitHeightButton_OnClick(object sender, EventArgs e)
		{
			result.plotSize = (int)Math.Floor(((double)panel1.Height - axisSize - 24)/result.rows.Length);
			SetSize();
		}

		private void ZoomInButton_OnClick(object sender, EventArgs e)
		{
			// Grows by 20 % but by at least one pixel, so small sizes still change: 4 becomes 5
			// and 100 becomes 120.
			result.plotSize = Math.Max((int) (result.plotSize*1.2), result.plotSize + 1);
			SetSize();
		}

		private void ZoomOutButton_OnClick(object sender, EventArgs e)
		{
			// Shrinks by 20 % truncated, never below 1: 100 becomes 80 and 1 stays 1.
			result.plotSize = Math.Max(1, (int)(result.plotSize * 0.8));
			SetSize();
		}

		/// <summary>
		/// The button's new checked state is read through GetPlotMin and GetPlotMax, and the grid
		/// plots are rebuilt for the new ranges.
		/// </summary>
		private void EqualRangesButton_OnClick(object sender, EventArgs e)
		{
			SetRanges();
			multiScatterPanel.InvalidatePlots();
			multiScatterPanelControl.Invalidate(true);
		}

		private void ExportImageButton_OnClick(object sender, EventArgs e)
		{
			Printing.PrintFullSize(multiScatterPanelControl, "MultiScatter");
		}

		/// <summary>
		/// Recolors the selected points; if the dialog is cancelled the table is unchanged but the
		/// views are still invalidated.
		/// </summary>
		private void ChangeColorPointsButton_OnClick(object sender, EventArgs e)
		{
			var sel = pointsTableView.GetSelectedRows();
			if (sel.Length == 0)
			{
				MessageBox.Show(Loc.PleaseSelectSomeRows);
				return;
			}
			var dialog = new ColorDialog {AllowFullOpen = true};
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				var color = dialog.Color.ToColor2();
				foreach (var r in sel)
					result.pointsTable.SetEntry(r, result.colorIndex, color);
			}
			pointsTableView.Invalidate(true);
			multiScatterPanel.InvalidatePlots();
			scatterPlot1.mainView.InvalidateData();
			panel1.Invalidate(true);
		}

		/// <summary>
		/// Writes the dialog's integer into the size cell of every selected point.
		/// </summary>
		private void ChangeSizePointsButton_OnClick(object sender, EventArgs e 		)
		{
			var sel = pointsTableView.GetSelectedRows();
			if (sel.Length == 0)
			{
				MessageBox.Show(Loc.PleaseSelectSomeRows);
				return;
			}
			var dialog = new IntQueryForm(2, 0, 100);
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				var size = dialog.Value;
				foreach (var r in sel)
					result.pointsTable.SetEntry(r, result.sizeIndex, size);
			}
			pointsTableView.Invalidate(true);
			multiScatterPanel.InvalidatePlots();
			scatterPlot1.mainView.InvalidateData();
			panel1.Invalidate(true);
		}

		/// <summary>
		/// Category buttons apply to every point belonging to any selected category, found through
		/// GetPointIndices.
		/// </summary>
		private void ChangeColorCategoriesButton_OnClick(object sender, EventArgs e)
		{
			var sel = categoriesTableView.GetSelectedRows();
			if (sel.Length == 0)
			{
				MessageBox.Show(Loc.PleaseSelectSomeRows);
				return;
			}
			var dialog = new ColorDialog { AllowFullOpen = true };
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				var color = dialog.Color.ToColor2();
				var rows = GetPointIndices(sel);
				foreach (var r in rows)
					result.pointsTable.SetEntry(r, result.colorIndex, color);
			}
			pointsTableView.Invalidate(true);
			multiScatterPanel.InvalidatePlots();
			scatterPlot1.mainView.InvalidateData();
			panel1.Invalidate(true);
		}

		private void ChangeSizeCategoriesButton_OnClick(object sender, EventArgs e)
		{
			var sel = categoriesTableView.GetSelectedRows();
			if (sel.Length == 0)
			{
				MessageBox.Show(Loc.PleaseSelectSomeRows);
				return;
			}
			var dialog = new IntQueryForm(2, 0, 100);
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				var size = dialog.Value;
				var rows = GetPointIndices(sel);
				foreach (var r in rows)
					result.pointsTable.SetEntry(r, result.sizeIndex, size);
			}
			pointsTableView.Invalidate(true);
			multiScatterPanel.InvalidatePlots();
			scatterPlot1.mainView.InvalidateData();
			panel1.Invalidate(true);
		}

		/// <summary>
		/// Each selected category gets a predefined color by its place in the largest-first order,
		/// so the largest gets color 0. A point in several categories keeps the color of the last,
		/// smallest one written.
		/// </summary>
		private void MultipleColorsButton_OnClick(object sender, EventArgs e)
		{
			var sel = categoriesTableView.GetSelectedRows();
			if (sel.Length == 0)
			{
				MessageBox.Show(Loc.PleaseSelectSomeRows);
				return;
			}
			var rows = GetPointIndicesPerCategory(sel);
			for (int i = 0; i < rows.Length; i++)
			{
				var r = rows[i];
				var color = GraphUtil.GetPredefinedColor(i);
				foreach (var j in r)
					result.pointsTable.SetEntry(j, result.colorIndex, color);
			}
			pointsTableView.Invalidate(true);
			multiScatterPanel.InvalidatePlots();
			scatterPlot1.mainView.InvalidateData();
		}

		/// <summary>
		/// After AddEquation the new row is the last one, at RowCount - 1, and is selected.
		/// </summary>
		private void NewEquationButton_OnClick(object sender, EventArgs e)
		{
			result.AddEquation();
			equationsTableView.SetSelectedRows(new [] { equationsTableView.RowCount - 1 });
			equationsTableView.Invalidate(true);
			multiScatterPanelControl.Invalidate(true);
			scatterPlot1.mainView.Invalidate(true);
		}

		/// <summary>
		/// Returns at once on an empty table; only the first selected row is deleted.
		/// </summary>
		private void DeleteEquationButton_OnClick(object sender, EventArgs e)
		{
			if (equationsTableView.RowCount < 1)
				return;
			var sel = equationsTableView.GetSelectedRows();
			if (sel.Length == 0)
			{
				MessageBox.Show("Please select a row.");
				return;
			}
			var row = sel[0];
			result.DeleteEquation(row);
			equationsTableView.Invalidate(true);
			multiScatterPanelControl.Invalidate(true);
			scatterPlot1.mainView.Invalidate(true);
		}

		/// <summary>
		/// Loads the row's current values into the dialog. On OK the name and function are replaced
		/// only if parsing with variable "x" reports no error, while color, width, style and x
		/// range are saved either way.
		/// </summary>
		private void EquationPropertiesButton_OnClick(object sender, EventArgs e)
		{
			var sel = equationsTableView.GetSelectedRows();
			if (sel.Length == 0)
			{
				MessageBox.Show("Please select a row.");
				return;
			}
			var row = sel[0];
			var fName = (string)result.equationsTable.GetEntry(row, result.equationNameIndex);
			var fColor = (Color2)result.equationsTable.GetEntry(row, result.equationColorIndex);
			var fWidth = (int)result.equationsTable.GetEntry(row, result.equationWidthIndex);
			var fStyle = (int)result.equationsTable.GetEntry(row, result.equationStyleIndex);
			var fMinX = (double)result.equationsTable.GetEntry(row, result.equationMinXIndex);
			var fMaxX = (double)result.equationsTable.GetEntry(row, result.equationMaxXIndex);
			var form = new EquationPropertiesForm(fName, fColor, fWidth, fStyle, fMinX, fMaxX, false, false);
			if (form.ShowDialog() == DialogResult.OK)
			{
				var newName = form.Equation;
				Function func;
				string errorMessage;
				func = Function.CreateFromString(newName, "x", out errorMessage);
				if (errorMessage == null)
				{
					result.equationsTable.SetEntry(row, result.equationNameIndex, newName);
					result.SetEquation(func, row);
				}
				result.equationsTable.SetEntry(row, result.equationColorIndex, form.LineColor);
				result.equationsTable.SetEntry(row, result.equationWidthIndex, form.LineWidth);
				result.equationsTable.SetEntry(row, result.equationStyleIndex, form.LineStyle);
				result.equationsTable.SetEntry(row, result.equationMinXIndex, form.MinX);
				result.equationsTable.SetEntry(row, result.equationMaxXIndex, form.MaxX);
			}
			equationsTableView.Invalidate(true);
			multiScatterPanelControl.Invalidate(true);
			scatterPlot1.mainView.Invalidate(true);
		}

		/// <summary>
		/// Toggles labels: if every selected point already shows its label all are cleared,
		/// otherwise all are set to "+"; with one hidden label among three, all three become "+".
		/// </summary>
		private void PointsShowLabelsButton_OnClick(object sender, EventArgs e)
		{
			var sel = pointsTableView.GetSelectedRows();
			if (sel.Length == 0)
			{
				MessageBox.Show(Loc.PleaseSelectSomeRows);
				return;
			}
			var showLabel = GetAllVisible(sel) ? "" : "+";
			foreach (var r in sel)
				result.pointsTable.SetEntry(r, result.showLabelIndex, showLabel);
			pointsTableView.Invalidate(true);
			scatterPlot1.InvalidateData();
			scatterPlot1.Invalidate(true);
		}

		private void CategoriesShowLabelsButton_OnClick(object sender, EventArgs e)
		{
			var sel = categoriesTableView.GetSelectedRows();
			if (sel.Length == 0)
			{
				MessageBox.Show(Loc.PleaseSelectSomeRows);
				return;
			}
			var rows = GetPointIndices(sel);
			var showLabel = GetAllVisible(rows) ? "" : "+";
			foreach (var r in rows)
				result.pointsTable.SetEntry(r, result.showLabelIndex, showLabel);
			pointsTableView.Invalidate(true);
			scatterPlot1.InvalidateData();
			scatterPlot1.Invalidate(true);
		}

		/// <summary>
		/// True when every row's label cell is "+", and also for an empty sequence.
		/// </summary>
		private bool GetAllVisible(IEnumerable<int> rows)
		{
			foreach (var r in rows)
			{
				var sl = (string) result.pointsTable.GetEntry(r, result.showLabelIndex);
				if (!sl.Equals("+"))
					return false;
			}
			return true;
		}
	}
}
