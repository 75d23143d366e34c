/*
 * Lets the user change the equations and polygons held by the ScatterPlotResult of the owning
 * ScatterPlotControl, using two tables split one above the other. Every tool-strip button runs its
 * change through Edit. Edit then reassigns both table models from the result and repaints the plot
 * view, so new or removed curves show at once. ScatterPlotControl must be set before Init or any
 * button is used, because Result is read through it. Init also fills the x and y boxes whose
 * indices AddPolygon turns into columns.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLib.Query;
using BaseLibS.Calc;
using BaseLibS.Graph;

namespace PluginBase.Scatter
{
    /// <summary>
    /// The "Curves" tab of a scatter plot: the equations (new, delete, properties) and the
    /// polygons (one added per chosen pair of x and y columns, delete) of the plot's result.
    /// </summary>
    public class ScatterPlotLinesControl : UserControl
    {
        private readonly TableView equationsTableView = new TableView {Dock = DockStyle.Fill, MultiSelect = false};
        private readonly TableView polygonsTableView = new TableView {Dock = DockStyle.Fill, MultiSelect = false};
        private readonly ToolStripComboBox xBox = new ToolStripComboBox {DropDownStyle = ComboBoxStyle.DropDownList};
        private readonly ToolStripComboBox yBox = new ToolStripComboBox {DropDownStyle = ComboBoxStyle.DropDownList};

        public ScatterPlotLinesControl()
        {
            SplitContainer split = new SplitContainer {Dock = DockStyle.Fill, Orientation = Orientation.Horizontal};
            ToolStrip equationsStrip = new ToolStrip();
            equationsStrip.Items.Add("New equation", null, (s, e) => Edit(() => Result.AddEquation()));
            equationsStrip.Items.Add("Delete", null, (s, e) => Edit(() => Selected(equationsTableView, Result.DeleteEquation)));
            equationsStrip.Items.Add("Properties", null, (s, e) => Edit(() => Selected(equationsTableView, EditEquation)));
            split.Panel1.Controls.Add(equationsTableView);
            split.Panel1.Controls.Add(equationsStrip);
            ToolStrip polygonsStrip = new ToolStrip();
            polygonsStrip.Items.Add(new ToolStripLabel("x"));
            polygonsStrip.Items.Add(xBox);
            polygonsStrip.Items.Add(new ToolStripLabel("y"));
            polygonsStrip.Items.Add(yBox);
            polygonsStrip.Items.Add("Add polygon", null, (s, e) => Edit(AddPolygon));
            polygonsStrip.Items.Add("Delete", null, (s, e) => Edit(() => Selected(polygonsTableView, Result.DeletePolygon)));
            split.Panel2.Controls.Add(polygonsTableView);
            split.Panel2.Controls.Add(polygonsStrip);
            Controls.Add(split);
        }

        public ScatterPlotControl ScatterPlotControl { get; set; }

        /// <summary>
        /// Reads through ScatterPlotControl on each use, so it needs that property set first.
        /// </summary>
        private ScatterPlotResult Result => ScatterPlotControl.result;

        public void Init()
        {
            equationsTableView.TableModel = Result.equationsTable;
            polygonsTableView.TableModel = Result.polygonSummaryTable;
            // Both boxes list the names in dataColumnNames order, so a box's SelectedIndex is the
            // index that AddPolygon passes to GetCol.
            foreach (string name in Result.dataColumnNames)
            {
                xBox.Items.Add(name);
                yBox.Items.Add(name);
            }
        }

        private void Edit(Action edit)
        {
            edit();
            // The models are assigned again after the edit so the tables pick up rows the result
            // added or removed. Invalidate(true) also repaints the view's child controls, where
            // the plot is drawn.
            equationsTableView.TableModel = Result.equationsTable;
            polygonsTableView.TableModel = Result.polygonSummaryTable;
            ScatterPlotControl.scatterPlotView.Invalidate(true);
        }

        private static void Selected(TableView table, Action<int> action)
        {
            int[] sel = table.GetSelectedRows();
            // MultiSelect is off, so sel[0] is the only selected row, and its index goes to the
            // action unchanged.
            if (sel.Length == 0)
            {
                MessageBox.Show("Please select a row.");
                return;
            }
            action(sel[0]);
        }

        private void EditEquation(int row)
        {
            ScatterPlotResult r = Result;
            EquationProperties p = r.GetEquationProperties(row);
            var form = new EquationPropertiesForm((string)r.equationsTable.GetEntry(row, r.equationNameIndex), p.LineColor,
                p.LineWidth, (int)p.LineDashStyle, p.MinX, p.MaxX, p.Inverse, true);
            // Cancelling the dialog leaves the row and its function untouched.
            if (form.ShowDialog() != DialogResult.OK) return;
            Function func = Function.CreateFromString(form.Equation, "x", out string error);
            // An equation that does not parse keeps the old text and function. The colour, width,
            // style, x range and inverse flag below are written either way.
            if (error == null)
            {
                r.equationsTable.SetEntry(row, r.equationNameIndex, form.Equation);
                r.SetEquation(func, row);
            }
            r.equationsTable.SetEntry(row, r.equationColorIndex, form.LineColor);
            r.equationsTable.SetEntry(row, r.equationWidthIndex, form.LineWidth);
            r.equationsTable.SetEntry(row, r.equationStyleIndex, form.LineStyle);
            r.equationsTable.SetEntry(row, r.equationMinXIndex, form.MinX);
            r.equationsTable.SetEntry(row, r.equationMaxXIndex, form.MaxX);
            r.equationsTable.SetEntry(row, r.equationInverseIndex, form.Inverse);
        }

        /// <summary>
        /// Adds the polygon through the points of the chosen x and y columns, without error bars.
        /// </summary>
        private void AddPolygon()
        {
            double[] x = Result.GetCol(xBox.SelectedIndex);
            double[] y = Result.GetCol(yBox.SelectedIndex);
            // A null column from GetCol adds nothing.
            if (x == null || y == null) return;
            // One zero array serves as all four error arrays, so every bar has zero length and
            // ErrorBar draws nothing.
            double[] zeros = new double[x.Length];
            // Null row names become empty strings, so every point gets a label string.
            string[] labels = Result.labelNameInfo.GetRowNames().Select(s => s ?? "").ToArray();
            // The polygon is named after the two columns, e.g. "A - B".
            Result.AddPolygon(x, zeros, zeros, y, zeros, zeros, labels, xBox.Text + " - " + yBox.Text);
        }
    }
}
