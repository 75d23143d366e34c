/*
 * A Windows Forms control that shows a PCA result. A top bar holds the dimension choice and three
 * axis boxes listing component labels in result.order; any change calls UpdatePlots. UpdatePlots
 * maps the selected ranks through order to component indices and draws the projections and
 * loadings with SetPlot. Two dimensions use the 2-D scatter view and one or three use the 3-D
 * view; both views sit in the same tab and one is hidden. The table tabs show the result's tables,
 * and the export button builds a scores matrix and hands it to newMatrix.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLibS.Graph;
using BaseLibS.Symbol;
using BaseLibS.Table;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PluginBase.Scatter;
using PluginBase2.Scatter3D;
using Utils.Util;

namespace PluginBase2.Pca {
    /// <summary>
    /// The PCA result: the components chosen as axes (ranked by variance, through order), the
    /// 1-D, 2-D or 3-D plots of the projections (one point per sample column) and of the loadings
    /// (one point per row) styled by their tables, the three tables, and the export of the scores
    /// as a new matrix.
    /// </summary>
    public class PcaControl : UserControl {
        private readonly PcaResult result;
        private readonly Action<IData> newMatrix;
        /// <summary>
        /// Indices 0, 1 and 2 stand for 1, 2 and 3 dimensions; UpdatePlots adds 1.
        /// </summary>
        private readonly ComboBox dimensions = NewChoice("1-D", "2-D", "3-D");
        /// <summary>
        /// The x, y and z boxes always exist; only the first dims of them are read.
        /// </summary>
        private readonly ComboBox[] axes = { NewChoice(), NewChoice(), NewChoice() };
        internal readonly ScatterPlot3DView projectionsView = new ScatterPlot3DView { Dock = DockStyle.Fill };
        internal readonly ScatterPlot3DView loadingsView = new ScatterPlot3DView { Dock = DockStyle.Fill };
        internal readonly ScatterPlotView projectionsView2D = new ScatterPlotView { Dock = DockStyle.Fill };
        internal readonly ScatterPlotView loadingsView2D = new ScatterPlotView { Dock = DockStyle.Fill };
        internal readonly Button exportButton = new Button { Text = "Export scores", AutoSize = true };
        internal readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };

        public PcaControl(PcaResult result, Action<IData> newMatrix) {
            this.result = result;
            this.newMatrix = newMatrix;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(dimensions);
            string[] names = { "x", "y", "z" };
            // This Select passes each element with its position, so label k names component
            // order[k] at rank k.
            string[] labels = result.order.Select(ComponentLabel).ToArray();
            for (int i = 0; i < 3; i++) {
                top.Controls.Add(new Label { Text = names[i], AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
                axes[i].Width = 150;
                axes[i].Items.AddRange(labels);
                // Box i starts at rank i, capped at the last rank. With two components, z also
                // starts at rank 1. With none, nothing is selected.
                axes[i].SelectedIndex = labels.Length == 0 ? -1 : Math.Min(i, labels.Length - 1);
                // The handler is attached after the initial selection, so setting it above draws
                // nothing.
                axes[i].SelectedIndexChanged += (s, e) => UpdatePlots();
                top.Controls.Add(axes[i]);
            }
            exportButton.Click += (s, e) => ExportScores();
            top.Controls.Add(exportButton);
            AddTab("Projections", projectionsView, projectionsView2D);
            AddTab("Loadings", loadingsView, loadingsView2D);
            AddTab("Projections table", new TableView { TableModel = result.projectionsTable });
            AddTab("Loadings table", new TableView { TableModel = result.loadingsTable });
            AddTab("Enrichment", new TableView { TableModel = result.correlationTable });
            Controls.Add(tabs);
            // The fill-docked tabs are added before the top-docked bar, so the bar takes its strip
            // first and the tabs do not extend under it.
            Controls.Add(top);
            dimensions.SelectedIndexChanged += (s, e) => UpdatePlots();
            // Setting this last, after its handler is attached, triggers the first UpdatePlots. It
            // picks 2-D when at least two components exist and 1-D otherwise, including when there
            // are none (Min(1, Max(0, -1)) = 0).
            dimensions.SelectedIndex = Math.Min(1, Math.Max(0, labels.Length - 1));
        }

        private static ComboBox NewChoice(params string[] items) {
            ComboBox c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 60 };
            c.Items.AddRange(items);
            return c;
        }

        private void AddTab(string text, params Control[] controls) {
            TabPage page = new TabPage(text);
            foreach (Control control in controls) {
                // Every control fills the page; in the plot tabs the 3-D and 2-D views overlap and
                // SetPlot makes one visible.
                control.Dock = DockStyle.Fill;
                page.Controls.Add(control);
            }
            tabs.TabPages.Add(page);
        }

        /// <summary>
        /// "Component k (w%)" for the component ranked k-th (from 1), w its percent of the variance.
        /// </summary>
        internal string ComponentLabel(int component, int rank) =>
            "Component " + (rank + 1) + " (" + Math.Round(result.w[component], 1) + "%)";

        private void UpdatePlots() {
            int dims = dimensions.SelectedIndex + 1;
            // dims is 0 when no dimension is chosen (index -1). Plotting is skipped while any axis
            // in use has no selection.
            if (dims == 0 || axes.Take(dims).Any(a => a.SelectedIndex < 0)) {
                return;
            }
            // Box positions are ranks; order turns them into component indices, so rank 0 selects
            // column order[0] of the values.
            int[] comps = axes.Take(dims).Select(a => result.order[a.SelectedIndex]).ToArray();
            string[] titles = axes.Take(dims).Select(a => (string) a.SelectedItem).ToArray();
            // 3-D plots read their own size and type columns; 1-D and 2-D plots share the other
            // pair.
            SetPlot(projectionsView, projectionsView2D, result.projections, comps, titles, result.projectionsTable,
                result.projectionsColorIndex, dims == 3 ? result.projectionsSize3DIndex : result.projectionsSizeIndex,
                dims == 3 ? result.projectionsType3DIndex : result.projectionsTypeIndex, result.projectionsShowLabelIndex,
                i => result.mdata.ColumnNames[i]);
            SetPlot(loadingsView, loadingsView2D, result.loadings, comps, titles, result.loadingsTable,
                result.loadingsColorIndex, dims == 3 ? result.loadingsSize3DIndex : result.loadingsSizeIndex,
                dims == 3 ? result.loadingsType3DIndex : result.loadingsTypeIndex, result.loadingsShowLabelIndex,
                i => result.mdata.StringColumnCount > 0 ? result.mdata.StringColumns[0][i] : "" + (i + 1));
        }

        /// <summary>
        /// Point i is row i of values at the chosen components, drawn with the colour, size, symbol
        /// and (when its "Show label" cell is not empty) the name from row i of the table: in two
        /// dimensions by the scatter plot view, else by the 3-D view.
        /// </summary>
        private static void SetPlot(ScatterPlot3DView view, ScatterPlotView view2D, double[,] values, int[] comps,
            string[] titles, VirtualDataTable2 table, int color, int size, int type, int showLabel, Func<int, string> name) {
            // Column gives null for an axis beyond the chosen count, so a 1-D plot gets null Y and
            // Z.
            double[] Column(int d) => d < comps.Length
                ? Enumerable.Range(0, values.GetLength(0)).Select(i => values[i, comps[d]]).ToArray()
                : null;
            // Exactly one of the two views is visible after this.
            view.Visible = comps.Length != 2;
            view2D.Visible = comps.Length == 2;
            if (comps.Length == 2) {
                view2D.XValues = new ScatterPlotValues(Column(0));
                view2D.YValues = new ScatterPlotValues(Column(1));
                view2D.XLabel = titles[0];
                view2D.YLabel = titles[1];
                view2D.Labels = Enumerable.Range(0, values.GetLength(0)).Select(name).ToArray();
                // A label appears whenever the Show label cell is not empty, whatever text it
                // holds.
                view2D.GetPointProperties = i => new SymbolProperties((Color2) table.GetEntry(i, color),
                    (int) table.GetEntry(i, size), (int) table.GetEntry(i, type), !string.IsNullOrEmpty((string) table.GetEntry(i, showLabel)));
                view2D.InitScatterPlotData();
                return;
            }
            // Only 1 or 3 reach this point, because the 2-D case has already returned.
            view.Dimensions = comps.Length;
            view.X = Column(0);
            view.Y = Column(1);
            view.Z = Column(2);
            view.XLabel = titles[0];
            view.YLabel = titles.Length > 1 ? titles[1] : "";
            view.ZLabel = titles.Length > 2 ? titles[2] : "";
            view.GetColor = i => (Color2) table.GetEntry(i, color);
            view.GetSize = i => (int) table.GetEntry(i, size);
            view.GetSymbol = i => (int) table.GetEntry(i, type);
            // Points whose Show label cell is empty get null instead of a name.
            view.GetLabel = i => string.IsNullOrEmpty((string) table.GetEntry(i, showLabel)) ? null : name(i);
            // The 3-D view is only invalidated and repaints from the new delegates and arrays.
            view.Invalidate();
        }

        /// <summary>
        /// A new matrix with one row per sample column: its scores on the ranked components as main
        /// columns, its name as a string column and the category rows as category columns.
        /// </summary>
        internal IMatrixData ExportScores() {
            IMatrixData mdata = result.mdata;
            // One output row per main column, because projections hold one row per sample column.
            int n = mdata.ColumnCount;
            // Scores are laid out by rank: column k holds component order[k], which matches the
            // name "Component k+1".
            double[,] scores = new double[n, result.order.Length];
            for (int i = 0; i < n; i++) {
                for (int k = 0; k < result.order.Length; k++) {
                    scores[i, k] = result.projections[i, result.order[k]];
                }
            }
            IMatrixData m = PerseusFactory.CreateMatrixData();
            m.Values.Set(scores);
            m.ColumnNames = Enumerable.Range(1, result.order.Length).Select(k => "Component " + k).ToList();
            m.Name = "PCA scores";
            m.AddStringColumn("Name", "", mdata.ColumnNames.ToArray());
            for (int r = 0; r < mdata.CategoryRowCount; r++) {
                // Each category row of the source becomes a category column; both have one entry
                // per sample column, so they stay aligned.
                m.AddCategoryColumn(mdata.CategoryRowNames[r], "", mdata.GetCategoryRowAt(r));
            }
            // The new matrix is both passed to newMatrix and returned to the caller.
            newMatrix(m);
            return m;
        }
    }
}
