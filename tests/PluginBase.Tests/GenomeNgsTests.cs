using System.Linq;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PluginBase.Genome;
using Xunit;

namespace PluginBase.Tests
{
    public class GenomeNgsTests
    {
        private static ProcessInfo Info() => new ProcessInfo(new Settings(), s => { }, i => { }, 1);

        [Fact]
        public void GenomeProfilingKeepsLeadingZeroChromosomeNames()
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values.Set(new double[,] {{1}, {2}, {3}, {4}, {5}, {6}});
            mdata.ColumnNames = new[] {"v"}.ToList();
            mdata.AddCategoryColumn("Chromosome", "", new[] {"01", "01", "01", "01", "01", ""}.Select(c => c == "" ? new string[0] : new[] {c}).ToArray());
            mdata.AddNumericColumn("Position", "", new double[] {1, 2, 3, 4, 5, 6});
            GenomeAnalysis ga = new GenomeAnalysis();
            string err = null;
            Parameters param = ga.GetParameters(mdata, ref err);
            IMatrixData[] suppl = new IMatrixData[0];
            IDocumentData[] docs = new IDocumentData[0];
            ga.ProcessData(mdata, param, ref suppl, ref docs, Info());
            Assert.Equal(new[] {0, 0, 0, 0, 0, double.NaN}, Enumerable.Range(0, 6).Select(i => mdata.Values[i, 0]));
            Assert.Equal(new[] {"01", "2", "10", "X"}, GenomeAnalysis.SortChromosomes(new[] {"X", "10", "01", "2"}));
        }
    }
}
