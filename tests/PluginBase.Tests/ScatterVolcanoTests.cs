/*
 * Tests the volcano plot, scatter plot and multi-scatter analyses, from their computed numbers to
 * their Windows Forms views. Volcano runs the analysis with S0 set to 0 on a three-row matrix
 * whose columns are split by a category row into groups A and B. It then reads the differences,
 * the log-scaled p-values and the significance column. The view tests build controls straight from
 * result objects and reach private buttons, combo boxes and tables by reflection. They click those
 * controls and capture what is passed to the export callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLibS.Param;
using BaseLibS.Table;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PluginBase.Scatter;
using PluginBase.ScatterMulti;
using PluginBase.Volcano;
using Utils.Num.Corr;
using Xunit;

namespace PluginBase.Tests
{
    public class ScatterVolcanoTests
    {
        private static IMatrixData VolcanoMatrix()
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            // Row 0 differs by 9 between group A (the first three columns) and group B. Row 1 is
            // identical in both groups, and row 2 differs by 1.
            mdata.Values.Set(new double[,] {{10, 11, 12, 1, 2, 3}, {1, 2, 3, 1, 2, 3}, {5, 6, 7, 4, 5, 6}});
            mdata.ColumnNames = Enumerable.Range(1, 6).Select(j => "c" + j).ToList();
            mdata.AddCategoryRow("Group", "", new[] {"A", "A", "A", "B", "B", "B"}.Select(s => new[] {s}).ToArray());
            return mdata;
        }

        /// <summary>
        /// Side 0 gives the results checked in the first test; sides 1 and 2 give the one-sided
        /// results.
        /// </summary>
        private static VolcanoPlotResult Volcano(int side)
        {
            VolcanoPlotAnalysis v = new VolcanoPlotAnalysis();
            IMatrixData mdata = VolcanoMatrix();
            string err = null;
            Parameters p = v.GetParameters(mdata, ref err);
            p.GetParam<int>("Side").Value = side;
            p.GetParam<double>("S0").Value = 0;
            return (VolcanoPlotResult)v.AnalyzeData(mdata, p, new ProcessInfo(new Settings(), s => { }, i => { }, 1));
        }

        /// <summary>
        /// Reads column 0 of the points table, which holds each row's significance mark.
        /// </summary>
        private static string[] Significance(VolcanoPlotResult r) =>
            Enumerable.Range(0, r.pointsTable.RowCount).Select(i => (string)r.pointsTable.GetEntry(i, 0)).ToArray();

        [Fact]
        public void VolcanoPlotGivesDifferencesPvaluesAndSignificance()
        {
            VolcanoPlotResult r = Volcano(0);
            Assert.Equal(new[] {9.0, 0, 1}, r.diffs);
            Assert.Equal(new[] {3.414, 0, 0.541}, r.lgPvals.Select(x => Math.Round(x, 3)));
            Assert.Equal(new[] {"+", "", ""}, Significance(r));
            // With S0 = 0 the threshold curve is flat: every y on it has the same value.
            Assert.All(r.curve[1], y => Assert.Equal(0.84, y, 2));
        }

        // S1: one-sided, the observed and the permuted p-values come from the same tail.
        [Theory]
        [InlineData(2, 3.715, "+ - +")]
        [InlineData(1, 0.0, "- - -")]
        public void VolcanoPlotOneSided(int side, double lgP, string significant)
        {
            // With side 2, row 0's score grows over the two-sided 3.414 by log10 2 = 0.301, which
            // means its p-value halves. With side 1 the score is 0, a p-value of 1, and no row is
            // significant.
            VolcanoPlotResult r = Volcano(side);
            Assert.Equal(lgP, r.lgPvals[0], 2);
            // Dashes in the data stand for empty marks and are stripped before comparing.
            Assert.Equal(significant.Replace("-", "").Split(' '), Significance(r));
        }

        [Fact]
        public void VolcanoStatistics()
        {
            // Only the values of row 0 that are not NaN, at the given columns, are returned.
            Assert.Equal(new[] {1.0, 3}, VolcanoPlotAnalysis.GetValues(0, new[] {0, 1, 2}, Matrix1NaN3()));
            S0Data d = new S0Data(0) {pvalsS0 = new[] {0.001, 0.5, 0.02}, pv = new[] {0.001, 0.5, 0.02, 0.3, 0.04, 0.9}, inds = new[] {0, 1, 2, -1, -1, -1}};
            // The sort orders of both p-value arrays are filled in before Significant is called.
            d.orderPvalsS0 = BaseLibS.Num.ArrayUtils.Order(d.pvalsS0);
            d.orderPv = BaseLibS.Num.ArrayUtils.Order(d.pv);
            // At 0.05 the rows with p 0.001 and 0.02 pass and the row with 0.5 does not; lastind
            // comes back as 1.
            Assert.Equal(new[] {true, false, true}, VolcanoPlotAnalysis.Significant(d, 1, 0.05, out int lastind));
            Assert.Equal(1, lastind);
            Assert.Equal(0.26, VolcanoPlotAnalysis.GetModPvalueThreshold(d, lastind), 10);
            // A group of 3 and a group of 5 are reshuffled. group1 keeps the size 5 and takes 2 of
            // the first group's indices, and the two groups together still hold all eight.
            VolcanoPlotAnalysis.Permutation perm = VolcanoPlotAnalysis.BalancedPermutations(new[] {0, 1, 2}, new[] {3, 4, 5, 6, 7});
            Assert.Equal(5, perm.group1.Length);
            Assert.Equal(2, perm.group1.Count(i => i < 3));
            Assert.Equal(Enumerable.Range(0, 8), perm.group1.Concat(perm.group2).OrderBy(i => i));
        }

        private static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Lists every control below c, each one ahead of its own children.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => Descendants(x).Prepend(x));

        /// <summary>
        /// Turns a table model into strings. Each entry is concatenated with an empty string, so a
        /// null entry becomes empty.
        /// </summary>
        private static string[][] Rows(ITableModel t) =>
            Enumerable.Range(0, t.RowCount).Select(i => Enumerable.Range(0, t.ColumnCount).Select(j => "" + t.GetEntry(i, j)).ToArray()).ToArray();

        private static IMatrixData ScatterMatrix()
        {
            IMatrixData m = PerseusFactory.CreateMatrixData();
            m.Values.Set(new double[,] {{1, 2}, {2, 4}, {3, 6}, {4, 8}});
            m.ColumnNames = new List<string> {"A", "B"};
            // N holds a NaN and an infinity, so only rows 0 and 2 have finite values in both A and
            // N.
            m.AddNumericColumn("N", "", new[] {1, double.NaN, 3, double.PositiveInfinity});
            m.AddStringColumn("Gene names", "", new[] {"g1", "g2", "g3", "g4"});
            // Row 3 has no category, so it is absent from the category counts.
            m.AddCategoryColumn("Cat", "", new[] {new[] {"x"}, new[] {"x"}, new[] {"y"}, new string[0]});
            return m;
        }

        [Fact]
        public void ScatterPlotShowsColumnsCorrelationsAndExportsCommonRows()
        {
            // The parameters and the process info are passed as null.
            ScatterPlotResult r = (ScatterPlotResult)new ScatterPlot().AnalyzeData(ScatterMatrix(), null, null);
            Assert.Equal(new[] {"A", "B", "N"}, r.dataColumnNames);
            Assert.Equal(new[] {"Gene names", "Cat"}, r.labelColumNames);
            Assert.Equal("N", r.GetNumColName(2));
            IData exported = null;
            ScatterPlotControl control = new ScatterPlotControl(r, d => exported = d);
            ScatterPlotDataView view = Descendants(control).OfType<ScatterPlotDataView>().Single();
            Assert.Equal("A - B", control.scatterPlotView.XLabel + " - " + control.scatterPlotView.YLabel);
            // A and B are exactly proportional, so the Pearson entry is 1; every other correlation
            // type shows NaN.
            Assert.Equal(CorrelationFormula.allTypes.Select((t, j) => j == CorrelationFormula.pearsonCorrInd ? "1" : "NaN"),
                Rows(r.correlationsTable).Select(row => row[0]));
            Assert.Equal(new[] {new[] {"Cat", "x", "2"}, new[] {"Cat", "y", "1"}}, Rows(Field<TableView>(view, "categoriesTableView").TableModel));
            // Index 2 puts N on the y axis.
            Field<ComboBox>(view, "yBox").SelectedIndex = 2;
            Field<ToolStripButton>(view, "exportCommonReduceMatrixButton").PerformClick();
            // The reduced export keeps rows 0 and 2, where N is finite, so column A reads 1 and 3.
            Assert.Equal(new[] {1.0, 3}, ((IMatrixData)exported).Values.GetColumn(0));
        }

        // S3 and S4: in row mode the points are matrix columns, found through the category rows.
        [Theory]
        [InlineData("exportSelectionIndicateButton")]
        [InlineData("exportSelectionReduceButton")]
        public void ScatterPlotRowModeSelectsAndExportsColumns(string button)
        {
            IMatrixData m = PerseusFactory.CreateMatrixData();
            m.Values.Set(new double[,] {{1, 2, 3}, {4, 5, 7}});
            m.ColumnNames = new List<string> {"c1", "c2", "c3"};
            m.ColumnDescriptions = new List<string> {"", "", ""};
            m.AddCategoryRow("G", "", new[] {new[] {"a"}, new[] {"a"}, new[] {"b"}});
            IData exported = null;
            // The result is built directly from the matrix, without running the analysis.
            ScatterPlotControl control = new ScatterPlotControl(new ScatterPlotResult(m, true, -1, new int[0]), d => exported = d);
            ScatterPlotDataView view = Descendants(control).OfType<ScatterPlotDataView>().Single();
            TableView categories = Field<TableView>(view, "categoriesTableView");
            Assert.Equal(new[] {new[] {"G", "a", "2"}, new[] {"G", "b", "1"}}, Rows(categories.TableModel));
            // Choosing category b, which only c3 holds, selects point 2.
            categories.SetSelectedRows(new[] {1});
            Assert.Equal(new[] {2}, control.scatterPlotView.Selection);
            Field<ToolStripButton>(view, button).PerformClick();
            IMatrixData e = (IMatrixData)exported;
            // Reduce keeps only the selected column. Indicate keeps all three columns and marks c3
            // with + in a Selection category row.
            if (button == "exportSelectionReduceButton") Assert.Equal(new[] {"c3"}, e.ColumnNames);
            else Assert.Equal(new[] {"", "", "+"}, e.GetCategoryRowAt(e.CategoryRowNames.IndexOf("Selection")).Select(c => string.Join(";", c)));
        }

        [Fact]
        public void MultiScatterGridSizesAndRanges()
        {
            // Index 2 in the second list is the numeric column N.
            MultiScatterControl c = new MultiScatterControl(new MultiScatterResult(ScatterMatrix(), new[] {0, 1}, new[] {0, 1, 2}));
            MultiScatterPanel grid = Field<MultiScatterPanel>(c, "multiScatterPanel");
            Assert.Equal((336, 236), (grid.TotalWidth + MultiScatterControl.axisSize, grid.TotalHeight + MultiScatterControl.axisSize));
            MultiScatterResult r = c.result;
            // Zooming in and out changes the shared plotSize, here to 120 and then to 96.
            Field<ToolStripButton>(c, "zoomInButton").PerformClick();
            Assert.Equal(120, r.plotSize);
            Field<ToolStripButton>(c, "zoomOutButton").PerformClick();
            Assert.Equal(96, r.plotSize);
            // The first row axis spans column A's values, from 1 to 4.
            Assert.Equal((1.0, 4.0), (c.rowAxis[0].ZoomMin, c.rowAxis[0].ZoomMax));
            Field<ToolStripButton>(c, "equalRangesButton").PerformClick();
            // Equal ranges gives every axis the common span from 1 to 8, where 8 is B's maximum;
            // N's infinity does not widen it.
            Assert.All(c.rowAxis.Concat(c.colAxis), a => Assert.Equal((1.0, 8.0), (a.ZoomMin, a.ZoomMax)));
        }

        [Fact]
        public void EachViewOpens()
        {
            IMatrixData m = ScatterMatrix();
            m.AddCategoryRow("Group", "", new[] {new[] {"A"}, new[] {"B"}});
            IAnalysisResult[] results =
            {
                new ScatterPlot().AnalyzeData(m, null, null), new MultiScatterResult(m, new[] {0, 1}, new[] {0, 2}),
                Volcano(0)
            };
            foreach (IAnalysisResult r in results)
            {
                using (Form f = new Form {Size = new Size(900, 600)})
                {
                    // The callbacks do nothing. The test only requires each view to build, show
                    // and paint into a bitmap without throwing.
                    Control c = (Control)r.CreateUiElement(s => { }, d => { });
                    c.Dock = DockStyle.Fill;
                    f.Controls.Add(c);
                    f.Show();
                    using (Bitmap b = new Bitmap(900, 600)) f.DrawToBitmap(b, new Rectangle(0, 0, 900, 600));
                }
            }
        }

        private static IMatrixData Matrix1NaN3()
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values.Set(new[,] {{1, double.NaN, 3}});
            return mdata;
        }
    }
}
