/*
 * Checks the hierarchical clustering and histogram analyses end to end on small hand-built
 * matrices. Each test builds a matrix, runs an analysis through Analyze with its default
 * parameters changed by a callback, and then inspects either the result object or the matrix
 * handed to an export callback. The cluster tests call DefineClusters on a tree before exporting
 * it, so the export carries cluster labels. The view test shows a real form and pumps its messages
 * before it clicks any buttons.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLibS.Graph;
using BaseLibS.Param;
using BaseLibS.Table;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PluginBase.Hclust;
using PluginBase.Histo;
using Xunit;

namespace PluginBase.Tests
{
    public class HclustHistoTests
    {
        /// <summary>
        /// Fetches the analysis' default parameters for this matrix and lets the caller change
        /// them. It then runs the analysis with a ProcessInfo whose status and progress callbacks
        /// do nothing. The error returned in err is whatever info.ErrString holds after the run,
        /// and it replaces any error from GetParameters.
        /// </summary>
        private static IAnalysisResult Analyze(IMatrixAnalysis a, IMatrixData mdata, Action<Parameters> set, out string err)
        {
            err = null;
            Parameters param = a.GetParameters(mdata, ref err);
            set(param);
            ProcessInfo info = new ProcessInfo(new Settings(), s => { }, i => { }, 1);
            IAnalysisResult result = a.AnalyzeData(mdata, param, info);
            err = info.ErrString;
            return result;
        }

        /// <summary>
        /// J1: rows r0..r3 with A = (1, 1.1, 5, 5), B = (1, 1, 5, 5.2), plus a numeric column N.
        /// </summary>
        private static IMatrixData J1Matrix()
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values.Set(new[,] {{1, 1}, {1.1, 1}, {5, 5}, {5, 5.2}});
            mdata.ColumnNames = new[] {"A", "B"}.ToList();
            mdata.ColumnDescriptions = new[] {"", ""}.ToList();
            mdata.AddStringColumn("Id", "", new[] {"r0", "r1", "r2", "r3"});
            mdata.AddNumericColumn("N", "", new double[] {4, 3, 2, 1});
            return mdata;
        }

        /// <summary>
        /// Calls an export method with a callback that stores the data it receives, then returns
        /// that data cast to a matrix. The result stays null if the export never calls back.
        /// </summary>
        private static IMatrixData Export(Action<Action<IData>> export)
        {
            IMatrixData exported = null;
            export(d => exported = (IMatrixData)d);
            return exported;
        }

        [Fact]
        public void HierarchicalClusteringBuildsBothTreesAndExportsRowClusters()
        {
            RowAndColumnClusterResult r = (RowAndColumnClusterResult)Analyze(new HierarchicalCluster(), J1Matrix(), p => { }, out _);
            // Worked Euclidean numbers: r0 to r1 is 0.1 and r2 to r3 is 0.2. The root joins the
            // two pairs at the mean of the four cross distances, 5.6569, 5.8, 5.5866 and 5.7315,
            // which is 5.6937.
            Assert.Equal(new[] {0.1, 0.2, 5.6937}, r.RowClustering.Nodes.Select(n => Math.Round(n.distance, 4)).OrderBy(d => d));
            // The column tree has a single node joining A and B. Their difference (0, 0.1, 0,
            // -0.2) gives sqrt(0.05) = 0.2236.
            Assert.Equal(0.2236, Math.Round(r.ColumnClustering.Nodes.Single().distance, 4));
            r.RowClustering.DefineClusters(1);
            IMatrixData e = Export(r.ExportRowClusters);
            // Ids and labels are read side by side, so a row's label is found through the position
            // of its id. The check therefore does not depend on the order of rows in the export.
            string[] ids = e.StringColumns[0];
            string[] labels = e.GetCategoryColumnAt(e.CategoryColumnNames.IndexOf("Cluster")).Select(c => c.Single()).ToArray();
            Func<string, string> label = id => labels[Array.IndexOf(ids, id)];
            Assert.Equal(label("r0"), label("r1"));
            Assert.Equal(label("r2"), label("r3"));
            Assert.NotEqual(label("r0"), label("r2"));
        }

        /// <summary>
        /// S3: the column tree over A and N (numeric) with B only displayed; the export keeps B and
        /// labels A alone.
        /// </summary>
        [Fact]
        public void ColumnTreeOfSelectedColumnsMapsToTheirMainColumns()
        {
            RowAndColumnClusterResult r = (RowAndColumnClusterResult)Analyze(new HierarchicalCluster(), J1Matrix(), p =>
            {
                // The first array lists the columns that enter the tree, where 2 is the numeric
                // column N after the two main columns. The second array lists the columns that are
                // only displayed.
                p.GetParam<int[][]>("Which columns to use").Value = new[] {new[] {0, 2}, new[] {1}};
                p.GetParamWithSubParams<bool>("Rows tree").Value = false;
            }, out _);
            // With the row tree switched off, no row distance is kept.
            Assert.Null(r.rowDistance);
            r.ColumnClustering.DefineClusters(100);
            IMatrixData e = Export(r.ExportColumnClusters);
            Assert.Equal(new[] {"A", "B"}, e.ColumnNames);
            // Category row 0 of the export holds each column's label. A, which is in the tree,
            // gets one; B, outside it, gets none.
            Assert.Equal(new[] {"Cluster 1"}, e.GetCategoryRowAt(0)[0]);
            Assert.Empty(e.GetCategoryRowAt(0)[1]);
        }

        /// <summary>
        /// The row export under a column tree over B and N (numeric), with A only displayed, keeps
        /// A after the tree's B.
        /// </summary>
        [Fact]
        public void RowExportKeepsTheColumnsOutsideTheColumnTree()
        {
            RowAndColumnClusterResult r = (RowAndColumnClusterResult)Analyze(new HierarchicalCluster(), J1Matrix(),
                p => p.GetParam<int[][]>("Which columns to use").Value = new[] {new[] {1, 2}, new[] {0}}, out _);
            r.RowClustering.DefineClusters(1);
            Assert.Equal(new[] {"B", "A"}, Export(r.ExportRowClusters).ColumnNames);
        }

        [Theory]
        [InlineData(-1, -1, "No data has been provided.")]
        [InlineData(0, -1, "The matrix contains rows without any valid values. Please remove these rows.")]
        [InlineData(-1, 0, "The matrix contains columns without any valid values. Please remove these columns.")]
        public void HierarchicalClusteringRejectsMissingData(int nanRow, int nanColumn, string message)
        {
            IMatrixData mdata = J1Matrix();
            // A negative index means no NaNs of that kind. Otherwise every cell of the given row
            // or column becomes NaN.
            for (int j = 0; j < 2 && nanRow >= 0; j++) mdata.Values.Set(nanRow, j, double.NaN);
            for (int i = 0; i < 4 && nanColumn >= 0; i++) mdata.Values.Set(i, nanColumn, double.NaN);
            Assert.Null(Analyze(new HierarchicalCluster(), mdata, p =>
            {
                // In the case without NaNs, selecting no columns at all triggers the error. The
                // row tree is switched on only when no column is all NaN, which pairs each case
                // with the message it expects.
                if (nanRow < 0 && nanColumn < 0) p.GetParam<int[][]>("Which columns to use").Value = new[] {new int[0], new int[0]};
                p.GetParamWithSubParams<bool>("Rows tree").Value = nanColumn < 0;
            }, out string err));
            Assert.Equal(message, err);
        }

        private static HistogramResult J2Result()
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values.Set(new double[,] {{1, 0}, {2, 0}, {2, 0}, {3, 0}});
            mdata.ColumnNames = new[] {"A", "B"}.ToList();
            mdata.ColumnDescriptions = new[] {"", ""}.ToList();
            mdata.AddNumericColumn("N", "", new double[] {5, 6, 7, 8});
            mdata.AddCategoryColumn("Group", "", new[] {new[] {"a"}, new[] {"a", "b"}, new[] {"b"}, new string[0]});
            mdata.AddStringColumn("Id", "", new[] {"p1", "p2", "p3", "p4"});
            // Column index 2 is the numeric column N, because the main matrix has two columns.
            return (HistogramResult)Analyze(new Histogram(), mdata, p => p.GetParam<int[]>("Columns").Value = new[] {0, 2}, out _);
        }

        [Fact]
        public void HistogramTakesMainAndNumericColumns()
        {
            HistogramResult r = J2Result();
            Assert.Equal(new[] {"A", "N"}, r.GetNames());
            // Row 1 of the points table belongs to p2: two colours, then the id, then its
            // categories joined with ';', then its values in A and N.
            Assert.Equal(new object[] {Color2.Blue, Color2.LightBlue, "p2", "a;b", 2.0, 6.0},
                Enumerable.Range(0, 6).Select(j => r.pointsTable.GetEntry(1, j)));
            // No cell was flagged as imputed, so each chosen column gets an empty list.
            Assert.Equal(new[] {new int[0], new int[0]}, r.GetImputed());
            Analyze(new Histogram(), J1Matrix(), p => p.GetParam<int[]>("Columns").Value = new int[0], out string err);
            Assert.Equal("Please specify some columns to be used for histogramming.", err);
        }

        /// <summary>
        /// Reads a private instance field by name through reflection. A wrong name makes GetField
        /// return null, and the call then throws.
        /// </summary>
        private static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Each view opens on its result in a window and exports through its buttons.
        /// </summary>
        [Fact]
        public void ViewsExportThroughTheirButtons()
        {
            IMatrixData rows = null, counts = null;
            RowAndColumnClusterResult r = (RowAndColumnClusterResult)Analyze(new HierarchicalCluster(), J1Matrix(), p => { }, out _);
            ClusterControl cluster = (ClusterControl)r.CreateUiElement(s => { }, d => rows = (IMatrixData)d);
            HistogramControl histo = (HistogramControl)J2Result().CreateUiElement(s => { }, d => counts = (IMatrixData)d);
            using (Form form = new Form {Width = 1200, Height = 600})
            {
                cluster.Dock = DockStyle.Left;
                cluster.Width = 500;
                histo.Dock = DockStyle.Fill;
                form.Controls.Add(histo);
                form.Controls.Add(cluster);
                form.Show();
                // The form is shown and its messages are pumped once, so the controls exist on
                // screen before their buttons are clicked.
                Application.DoEvents();
                // Cutting the row tree before the export gives the rows cluster labels; the check
                // below expects exactly two distinct ones.
                cluster.cutRowsButton.PerformClick();
                cluster.exportRowsButton.PerformClick();
                Field<ToolStripButton>(histo, "exportMatrixButton").PerformClick();
            }
            Assert.Equal(new[] {"Cluster 1", "Cluster 2"}, rows.GetCategoryColumnAt(rows.CategoryColumnNames.IndexOf("Cluster"))
                .Select(c => c.Single()).Distinct().OrderBy(s => s));
            // The count matrix has one column per histogrammed column plus a numeric column x.
            // Each count column sums to the four input rows.
            Assert.Equal(new[] {"A_0", "N_0"}, counts.ColumnNames);
            Assert.Equal("x", counts.NumericColumnNames.Single());
            Assert.All(new[] {0, 1}, j => Assert.Equal(4, counts.Values.GetColumn(j).Sum()));
            ITableModel categories = Field<TableView>(histo, "categoriesTableView").TableModel;
            // Each category row reads as column name, value and count. p2 belongs to both groups,
            // so a and b each count two, and p4, which has no category, adds nothing.
            Assert.Equal(new[] {"Group a 2", "Group b 2"}, Enumerable.Range(0, categories.RowCount)
                .Select(i => string.Join(" ", Enumerable.Range(0, 3).Select(j => categories.GetEntry(i, j)))));
        }
    }
}
