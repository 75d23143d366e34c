using System;
using System.Linq;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PluginBase.Volcano;
using Xunit;

namespace PluginBase.Tests
{
    public class ScatterVolcanoTests
    {
        private static IMatrixData VolcanoMatrix()
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values.Set(new double[,] {{10, 11, 12, 1, 2, 3}, {1, 2, 3, 1, 2, 3}, {5, 6, 7, 4, 5, 6}});
            mdata.ColumnNames = Enumerable.Range(1, 6).Select(j => "c" + j).ToList();
            mdata.AddCategoryRow("Group", "", new[] {"A", "A", "A", "B", "B", "B"}.Select(s => new[] {s}).ToArray());
            return mdata;
        }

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

        private static string[] Significance(VolcanoPlotResult r) =>
            Enumerable.Range(0, r.pointsTable.RowCount).Select(i => (string)r.pointsTable.GetEntry(i, 0)).ToArray();

        [Fact]
        public void VolcanoPlotGivesDifferencesPvaluesAndSignificance()
        {
            VolcanoPlotResult r = Volcano(0);
            Assert.Equal(new[] {9.0, 0, 1}, r.diffs);
            Assert.Equal(new[] {3.414, 0, 0.541}, r.lgPvals.Select(x => Math.Round(x, 3)));
            Assert.Equal(new[] {"+", "", ""}, Significance(r));
            Assert.All(r.curve[1], y => Assert.Equal(0.84, y, 2));
        }

        // S1: one-sided, the observed and the permuted p-values come from the same tail.
        [Theory]
        [InlineData(2, 3.715, "+ - +")]
        [InlineData(1, 0.0, "- - -")]
        public void VolcanoPlotOneSided(int side, double lgP, string significant)
        {
            VolcanoPlotResult r = Volcano(side);
            Assert.Equal(lgP, r.lgPvals[0], 2);
            Assert.Equal(significant.Replace("-", "").Split(' '), Significance(r));
        }

        [Fact]
        public void VolcanoStatistics()
        {
            Assert.Equal(new[] {1.0, 3}, VolcanoPlotAnalysis.GetValues(0, new[] {0, 1, 2}, Matrix1NaN3()));
            S0Data d = new S0Data(0) {pvalsS0 = new[] {0.001, 0.5, 0.02}, pv = new[] {0.001, 0.5, 0.02, 0.3, 0.04, 0.9}, inds = new[] {0, 1, 2, -1, -1, -1}};
            d.orderPvalsS0 = BaseLibS.Num.ArrayUtils.Order(d.pvalsS0);
            d.orderPv = BaseLibS.Num.ArrayUtils.Order(d.pv);
            Assert.Equal(new[] {true, false, true}, VolcanoPlotAnalysis.Significant(d, 1, 0.05, out int lastind));
            Assert.Equal(1, lastind);
            Assert.Equal(0.26, VolcanoPlotAnalysis.GetModPvalueThreshold(d, lastind), 10);
            VolcanoPlotAnalysis.Permutation perm = VolcanoPlotAnalysis.BalancedPermutations(new[] {0, 1, 2}, new[] {3, 4, 5, 6, 7});
            Assert.Equal(5, perm.group1.Length);
            Assert.Equal(2, perm.group1.Count(i => i < 3));
            Assert.Equal(Enumerable.Range(0, 8), perm.group1.Concat(perm.group2).OrderBy(i => i));
        }

        private static IMatrixData Matrix1NaN3()
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values.Set(new[,] {{1, double.NaN, 3}});
            return mdata;
        }
    }
}
