/*
 * Tests for the box plot, biclustering, Venn and other matrix analyses, including their Windows
 * Forms views. Analyze runs an analysis with default parameters changed by a callback, and returns
 * the result along with the error text left in its ProcessInfo. Field reads private fields of the
 * results by reflection, so tests can check computed arrays. Some tests paint views into bitmaps
 * or show them in forms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PluginBase.Biclust;
using PluginBase.Box;
using PluginBase.Chart;
using PluginBase.Edit;
using PluginBase.Fa;
using PluginBase.Ica;
using PluginBase.NumVenn;
using Xunit;

namespace PluginBase.Tests
{
    public class BoxVennBiclustTests
    {
        /// <summary>
        /// AnalyzeData reports failure through info.ErrString. The failure tests expect a null
        /// result together with that message, so the string is read only after the call. The error
        /// from GetParameters is ignored.
        /// </summary>
        private static IAnalysisResult Analyze(IMatrixAnalysis a, IMatrixData mdata, Action<Parameters> set, out string err)
        {
            string e = null;
            Parameters param = a.GetParameters(mdata, ref e);
            set(param);
            ProcessInfo info = new ProcessInfo(new Settings(), s => { }, i => { }, 1);
            IAnalysisResult result = a.AnalyzeData(mdata, param, info);
            err = info.ErrString;
            return result;
        }

        /// <summary>
        /// The field is looked up only among the non-public instance fields of the runtime type. If
        /// the name is not found, GetField returns null and the GetValue call throws.
        /// </summary>
        private static T Field<T>(object o, string name) =>
            (T) o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Whiskers reach the farthest values within 1.5 interquartile ranges of the box.
        /// </summary>
        [Theory]
        [InlineData(new double[] {1, 2, 3, 4, 5}, new float[] {1, 2, 3, 4, 5})]
        [InlineData(new double[] {1, 2, 3, 4, 100}, new float[] {1, 2, 3, 4, 4})]
        public void BoxValuesPerColumnAndNaNForAnEmptyColumn(double[] column, float[] expected)
        {
            // Column 0 holds the data and column 1 is all NaN, to cover an empty column. Take the
            // second case: Q1 = 2 and Q3 = 4, so the IQR is 2 and the upper limit is 4 + 1.5 × 2 =
            // 7. The value 100 lies beyond it, so the upper whisker stops at 4. For the NaN
            // column, the first box value is NaN.
            double[,] values = new double[column.Length, 2];
            for (int i = 0; i < column.Length; i++)
            {
                values[i, 0] = column[i];
                values[i, 1] = double.NaN;
            }
            BoxPlotResult result = (BoxPlotResult) Analyze(new BoxPlotAnalysis(), AnnotClusterTests.Matrix(values), p => { }, out _);
            float[][] box = Field<float[][]>(result, "boxValues");
            Assert.Equal(expected, box[0]);
            Assert.True(float.IsNaN(box[1][0]));
        }

        /// <summary>
        /// Only the chosen columns, main or numeric, are boxed, in the order chosen.
        /// </summary>
        [Fact]
        public void BoxValuesOfTheChosenColumns()
        {
            // Indices 0 and 1 are the main columns, and 2 is the numeric column N. So {2, 0} boxes
            // N first and then c0. N's values 4, 5, 6 give interpolated quartiles of 4.5 and 5.5.
            IMatrixData mdata = AnnotClusterTests.Matrix(new double[,] {{1, 9}, {2, 9}, {3, 9}});
            mdata.AddNumericColumn("N", "", new double[] {4, 5, 6});
            BoxPlotResult result = (BoxPlotResult) Analyze(new BoxPlotAnalysis(), mdata,
                p => p.GetParam<int[]>("Columns").Value = new[] {2, 0}, out _);
            Assert.Equal(new[] {new float[] {4, 4.5f, 5, 5.5f, 6}, new float[] {1, 1.5f, 2, 2.5f, 3}},
                Field<float[][]>(result, "boxValues"));
            Assert.Equal(new[] {"N", "c0"}, Field<IMatrixData>(result, "matrixData").ColumnNames);
        }

        /// <summary>
        /// A selection set on the view is painted over the cached image; once scrolled to columns 1
        /// and 2, a click on the last visible column line selects the profile it passes through.
        /// </summary>
        [Fact]
        public void BoxPlotViewPaintsAndClicksTheSelection()
        {
            BoxPlotResult result = (BoxPlotResult) Analyze(new BoxPlotAnalysis(),
                AnnotClusterTests.Matrix(new double[,] {{0, 0, 0}, {10, 10, 10}}), p => { }, out _);
            BoxPlotView view = Field<BoxPlotView>(result.CreateUiElement(s => { }, d => { }), "view");
            // A pixel whose red channel exceeds green by more than 60, anywhere in the vertical
            // line at one sixth of the width, counts as painted selection.
            bool Red()
            {
                using (Bitmap b = new Bitmap(view.Width, view.Height))
                {
                    view.PaintMainView(new BaseLib.Graphic.CGraphics(Graphics.FromImage(b)), 0, 0, b.Width, b.Height);
                    return Enumerable.Range(0, b.Height).Any(y => b.GetPixel(b.Width / 6, y).R - b.GetPixel(b.Width / 6, y).G > 60);
                }
            }
            Assert.False(Red());
            view.Selection = new[] {0};
            Assert.True(Red());
            // With the view scrolled to start at column 1, the y coordinate places value 10 on the
            // linear Min-to-Max scale over the plot height h, measured from the top. The click
            // must therefore select row 1, the profile at 10.
            view.StartCol = 1;
            int h = view.Height - view.ColumnHeaderHeight;
            view.OnMouseClickMainView(new BaseLibS.Graph.BasicMouseEventArgs(150, (int) (h - (10 - view.Min) / (view.Max - view.Min) * h), 200, h));
            Assert.Equal(new[] {1}, view.Selection);
        }

        /// <summary>
        /// Column groups come from a category row, ordered by the mean time of their columns or,
        /// with the original order, by their first column.
        /// </summary>
        [Theory]
        [InlineData(0, "0,2|1,3")]
        [InlineData(1, "1,3|0,2")]
        public void BiclusteringColumnGroups(int times, string expected)
        {
            // Category row G puts columns {0, 2} in group b and {1, 3} in group a. With times 0,
            // groups keep the order of their first column, so b comes first. With times 1 they
            // sort by mean T: a averages (1+3)/2 = 2 and b averages (4+2)/2 = 3, so a comes first.
            IMatrixData mdata = AnnotClusterTests.Matrix(new double[2, 4]);
            mdata.AddCategoryRow("G", "", new[] {"b", "a", "b", "a"}.Select(s => new[] {s}).ToArray());
            mdata.AddNumericRow("T", "", new double[] {4, 1, 2, 3});
            BiclusterResult result = (BiclusterResult) Analyze(new Biclustering(), mdata, p =>
            {
                Parameters sub = p.GetParamWithSubParams<int>("Clustering mode").GetSubParameters();
                sub.GetParam<int>("Column groups").Value = 1;
                sub.GetParam<int>("Times").Value = times;
                p.GetParam<bool>("Interactive calculation").Value = true;
            }, out _);
            Assert.Equal(expected, string.Join("|", result.colGroups.Select(g => string.Join(",", g))));
        }

        [Fact]
        public void BiclusteringRejectsAColumnInTwoGroups()
        {
            // Column 1 has both "a" and "b", so it belongs to two groups, and the analysis must
            // return null with this error.
            IMatrixData mdata = AnnotClusterTests.Matrix(new double[2, 2]);
            mdata.AddCategoryRow("G", "", new[] {new[] {"a"}, new[] {"a", "b"}});
            IAnalysisResult result = Analyze(new Biclustering(), mdata,
                p => p.GetParamWithSubParams<int>("Clustering mode").GetSubParameters().GetParam<int>("Column groups").Value = 1, out string err);
            Assert.Null(result);
            Assert.Equal("Expression columns are not uniquely assigned to groups.", err);
        }

        /// <summary>
        /// A block of 6 rows and 4 columns at the level in noise around 0 is found as the only
        /// bicluster, in each clustering mode; with the positive penalty a negative block costs
        /// nothing uncovered and none of its cells is covered.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 4, true)]
        [InlineData(1, 0, 4, true)]
        [InlineData(2, 0, 4, true)]
        [InlineData(0, 1, -4, false)]
        public void BiclusteringFindsAPlantedBlock(int mode, int penalty, double level, bool found)
        {
            // A fixed seed makes the noise, which is uniform in [-0.5, 0.5), repeatable. The
            // planted block spans rows 5–10 and columns 3–6, shifted by level. In the negative
            // case, the single bicluster may not contain a block row and a block column together,
            // so no block cell is covered.
            Random r = new Random(3);
            double[,] values = new double[30, 10];
            for (int i = 0; i < 30; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    values[i, j] = (i >= 5 && i < 11 && j >= 3 && j < 7 ? level : 0) + r.NextDouble() - 0.5;
                }
            }
            BiclusterResult result = (BiclusterResult) Analyze(new Biclustering(), AnnotClusterTests.Matrix(values), p =>
            {
                p.GetParam<int>("Number of clusters").Value = 1;
                p.GetParamWithSubParams<int>("Clustering mode").Value = mode;
                p.GetParamWithSubParams<int>("Not covered penalty").Value = penalty;
            }, out _);
            if (found)
            {
                Assert.Equal(new[] {5, 6, 7, 8, 9, 10}, result.rows[0]);
                Assert.Equal(new[] {3, 4, 5, 6}, result.columns[0]);
            }
            else
            {
                Assert.False(result.rows[0].Any(i => i >= 5 && i < 11) && result.columns[0].Any(j => j >= 3 && j < 7));
            }
        }

        [Fact]
        public void PermutationPutsUnclusteredFirstThenConnectedClusters()
        {
            // Items 1, 2 and 6 belong to no cluster, so they come first. The clusters {3,4} and
            // {4,5} share item 4 and are placed together as 4, 5, 3, with the separate cluster {0}
            // last.
            List<HashSet<int>> clusters = new List<HashSet<int>> {new HashSet<int> {3, 4}, new HashSet<int> {4, 5}, new HashSet<int> {0}};
            Assert.Equal(new[] {1, 2, 6, 4, 5, 3, 0}, ClusterOrder.GetPermutation(clusters, 7));
        }

        /// <summary>
        /// Sets are the rows with valid values: A = {0,1,2,3}, B = {1,2,4}, C = {2,3,4}; row 5 is
        /// in none.
        /// </summary>
        [Fact]
        public void VennCountsOfThreeColumns()
        {
            double n = double.NaN;
            IMatrixData mdata = AnnotClusterTests.Matrix(new[,] {{1, n, n}, {1, 1, n}, {1, 1, 1}, {1, n, 1}, {n, 1, 1}, {n, n, n}});
            VennResult result = (VennResult) Analyze(new VennDiagram(), mdata, p => { }, out _);
            // The counts per set are 4, 3 and 3, and only A has a row of its own. countStat counts
            // the rows in 0, 1, 2 and 3 sets: row 5, row 0, rows 1, 3 and 4, and row 2.
            // combinationsInds is indexed by a bit mask with A=1, B=2 and C=4. For example, index
            // 3 (A and B only) holds row 1, and index 7 holds row 2.
            Assert.Equal(new[] {4, 3, 3}, Field<int[]>(result, "totalCounts"));
            Assert.Equal(new[] {1, 0, 0}, Field<int[]>(result, "exclusiveCounts"));
            Assert.Equal(new[] {1, 1, 3, 1}, Field<int[]>(result, "countStat"));
            Assert.Equal(new[] {"5", "0", "", "1", "", "3", "4", "2"},
                Field<int[][]>(result, "combinationsInds").Select(c => string.Join(",", c)));
            // A single selected column is rejected with the message below.
            Assert.Null(Analyze(new VennDiagram(), mdata, p => p.GetParam<int[]>("Columns").Value = new[] {0}, out string err));
            Assert.Equal("Please select 2 or 3 columns for the Venn diagram.", err);
        }

        /// <summary>
        /// Each view opens in a window and paints; the Venn view exports the rows of a region.
        /// </summary>
        [Fact]
        public void ViewsOpenAndVennExportsARegion()
        {
            double n = double.NaN;
            IMatrixData mdata = AnnotClusterTests.Matrix(new[,] {{1, 2, n}, {2, n, 3}, {3, 4, 5}});
            IData exported = null;
            // Each analysis runs with defaults on a 3×3 matrix containing NaNs.
            IMatrixAnalysis[] analyses =
            {
                new BoxPlotAnalysis(), new ChartAnalysis(), new VennDiagram(), new Biclustering(), new EditMatrix(),
                new FactorAnalysis(), new IndependentComponentAnalysis()
            };
            foreach (IMatrixAnalysis a in analyses)
            {
                IAnalysisResult result = Analyze(a, mdata, p => { }, out _);
                // The form is disposed after each analysis. DoEvents lets the shown window process
                // its pending messages before it is drawn into a bitmap.
                using (Form form = new Form {Size = new Size(600, 500)})
                {
                    Control c = (Control) result.CreateUiElement(s => { }, d => exported = d);
                    c.Dock = DockStyle.Fill;
                    form.Controls.Add(c);
                    form.Show();
                    Application.DoEvents();
                    using (Bitmap b = new Bitmap(form.Width, form.Height))
                    {
                        form.DrawToBitmap(b, new Rectangle(0, 0, b.Width, b.Height));
                    }
                    // The third region in the Venn view's list is selected and exported. The
                    // export callback stores the exported data in exported.
                    if (c is VennControl venn)
                    {
                        venn.Controls.OfType<Panel>().Single().Controls.OfType<ListBox>().Single().SelectedIndex = 2;
                        venn.ExportSelected();
                    }
                }
            }
            // Row 2 is valid in all three columns, so only row 0 falls in the "c0 and c1" region,
            // and it is exported with its NaN in c2.
            IMatrixData rows = (IMatrixData) exported;
            Assert.Equal("c0 and c1", rows.Name);
            Assert.Equal(new[] {1, 2, double.NaN}, rows.Values.GetRow(0));
        }
    }
}
