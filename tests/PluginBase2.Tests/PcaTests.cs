/*
 * Runs PrincipalComponentAnalysis as an analysis. Helpers build a matrix with columns S1…Sn, take
 * the default parameters, let the test adjust them, then call AnalyzeData and return the result
 * along with the ProcessInfo error. Tests cast the result to PcaResult to check explained
 * variance, projections, loadings and the category-enrichment table on hand-checkable matrices.
 * The last test hosts the PCA and 3D scatter controls in a real form.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BaseLibS.Param;
using BaseLibS.Table;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PluginBase2.Pca;
using PluginBase2.Scatter3D;
using Xunit;

namespace PluginBase2.Tests
{
    public class PcaTests
    {
        private static IMatrixData Matrix(double[,] values)
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values.Set(values);
            mdata.ColumnNames = Enumerable.Range(1, values.GetLength(1)).Select(j => "S" + j).ToList();
            return mdata;
        }

        private static IAnalysisResult Pca(IMatrixData mdata, Action<Parameters> set, out string err)
        {
            var pca = new PrincipalComponentAnalysis();
            string e = null;
            Parameters param = pca.GetParameters(mdata, ref e);
            set(param);
            var info = new ProcessInfo(new Settings(), s => { }, i => { }, 1);
            IAnalysisResult result = pca.AnalyzeData(mdata, param, info);
            err = info.ErrString;
            return result;
        }

        [Fact]
        public void PcaOfRankOneMatrix()
        {
            // Row 1 is twice row 0 and row 2 is constant. Centering rows gives (−2,−1,3),
            // (−4,−2,6), (0,0,0), a rank-one matrix.
            var r = (PcaResult)Pca(Matrix(new double[,] { { 0, 1, 5 }, { 0, 2, 10 }, { 7, 7, 7 } }), p => { }, out _);
            // order[0] indexes the leading component; w holds its share of variance in percent,
            // here all of it.
            int c = r.order[0];
            Assert.Equal(100, r.w[c], 6);
            // Projections run over columns: ((−2,−1,3) + 2·(−4,−2,6))/√5 = (−10,−5,15)/√5.
            Assert.Equal(new[] { -4.4721, -2.2361, 6.7082 }, Enumerable.Range(0, 3).Select(i => Math.Round(r.projections[i, c], 4)));
            // Loadings run over rows, proportional to (1, 2, 0)/√5; the constant row contributes
            // nothing.
            Assert.Equal(new[] { 0.4472, 0.8944, 0 }, Enumerable.Range(0, 3).Select(i => Math.Round(r.loadings[i, c], 4)));
        }

        /// <summary>
        /// The first component's enrichment of a categorical column "Cat" (lo on the first three
        /// rows, hi on the others) at p-value 0.05, sorted by name.
        /// </summary>
        private static DataRow2[] Enrichment(IMatrixData mdata, out PcaResult r)
        {
            mdata.AddCategoryColumn("Cat", "", Enumerable.Range(1, 6).Select(k => new[] { k <= 3 ? "lo" : "hi" }).ToArray());
            r = (PcaResult)Pca(mdata, p =>
            {
                ParameterWithSubParams<bool> e = p.GetParamWithSubParams<bool>("Category enrichment in components");
                e.Value = true;
                e.GetSubParameters().GetParam<int>("Number of components").Value = 1;
                e.GetSubParameters().GetParamWithSubParams<int>("Cutoff method").Value = 0;
            }, out _);
            // Sorting by name puts hi before lo, whatever order the table holds.
            return Enumerable.Range(0, r.correlationTable.RowCount).Select(r.correlationTable.GetRow)
                .OrderBy(row => (string)row["Name"]).ToArray();
        }

        [Fact]
        public void EnrichmentOfTiedTermsGetsOneFdr()
        {
            IMatrixData mdata = Matrix(new double[6, 3]);
            for (int k = 1; k <= 6; k++)
            {
                mdata.Values.Set(k - 1, 0, 10 - k);
                mdata.Values.Set(k - 1, 1, 10 - k);
                mdata.Values.Set(k - 1, 2, 10 + 2 * k);
            }
            DataRow2[] rows = Enrichment(mdata, out _);
            Assert.Equal(new[] { "hi", "lo" }, rows.Select(row => (string)row["Name"]));
            Assert.All(rows, row => Assert.Equal(0.049535, (double)row["P value"]));
            Assert.All(rows, row => Assert.Equal(0.049535, (double)row["Benj. Hoch. FDR"]));
            // Lo's difference is hi's negated, since the two terms split the same six rows.
            Assert.Equal(new[] { 0.31449, -0.31449 }, rows.Select(row => (double)row["Difference"]));
        }

        /// <summary>
        /// The SVD gives this component with its largest projection negative, so its loadings are
        /// flipped; the differences follow the loadings shown.
        /// </summary>
        [Fact]
        public void EnrichmentDifferenceHasTheSignOfTheShownLoadings()
        {
            DataRow2[] rows = Enrichment(Matrix(new double[,] { { 2, 3, 2 }, { 3, 1, 6 }, { 5, 3, 1 }, { 0, 8, 6 }, { 1, 4, 2 }, { 2, 6, 1 } }), out PcaResult r);
            int c = r.order[0];
            // The mean hi loading minus the mean lo loading gives 0.6061, which is the Difference
            // reported for hi.
            Assert.Equal(0.6061, (r.loadings[3, c] + r.loadings[4, c] + r.loadings[5, c] - r.loadings[0, c] - r.loadings[1, c] - r.loadings[2, c]) / 3, 4);
            Assert.Equal(new[] { 0.60609, -0.60609 }, rows.Select(row => (double)row["Difference"]));
        }

        [Fact]
        public void SmallGroupIsNotTested()
        {
            // A group of two is too small to compare, so Test returns p 1 and difference 0.
            PrincipalComponentAnalysis.Test(new double[] { 1, 2 }, new double[] { 3, 4, 5 }, out double p, out double diff);
            Assert.Equal(1, p);
            Assert.Equal(0, diff);
        }

        [Theory]
        [InlineData(false, "Data contains no expression columns.")]
        [InlineData(true, "The expression data contains invalid values.")]
        public void InvalidInputIsRejected(bool withColumns, string message)
        {
            IMatrixData mdata = withColumns ? Matrix(new double[,] { { 1, double.NaN }, { 2, 3 } }) : Matrix(new double[2, 0]);
            // On either invalid input the analysis returns null and the message is left in
            // ErrString.
            Assert.Null(Pca(mdata, p => { }, out string err));
            Assert.Equal(message, err);
        }

        [Fact]
        public void ViewsOpen()
        {
            IMatrixData mdata = Matrix(new double[,] { { 1, 2, 3 }, { 4, 5, 6 }, { 0, 1, 1 } });
            IData exported = null;
            // The export callback captures the data so the click below can be checked.
            var pca = (PcaControl)Pca(mdata, p => { }, out _).CreateUiElement(s => { }, d => exported = d);
            // The 3D scatter analysis is run with null parameters and null process info.
            var plot = (ScatterPlot3DControl)new ScatterPlot3DAnalysis().AnalyzeData(mdata, null, null).CreateUiElement(s => { }, d => { });
            using (var form = new Form { Width = 600, Height = 400 })
            {
                form.Controls.Add(pca);
                form.Show();
                // DoEvents lets the shown form process pending messages before the export click.
                Application.DoEvents();
                pca.exportButton.PerformClick();
                pca.Controls.Clear();
                form.Controls.Remove(pca);
                form.Controls.Add(plot);
                Application.DoEvents();
            }
            Assert.Equal(new[] { "Component 1", "Component 2" }, ((IMatrixData)exported).ColumnNames);
            Assert.Equal(3, pca.projectionsView2D.XValues.Count);
            // X and Z hold the first and third column values of each row.
            Assert.Equal(new double[] { 1, 4, 0 }, plot.view.X);
            Assert.Equal(new double[] { 3, 6, 1 }, plot.view.Z);
        }
    }
}
