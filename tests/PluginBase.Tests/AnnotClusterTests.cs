/*
 * Tests for the clustering, annotation-enrichment and category-filtering processings. Run builds
 * each processing's default parameters for the matrix, lets the test change them by name, and
 * calls ProcessData. The processing changes the given matrix in place, so the tests read results
 * from it, and from the supplementary tables that Run returns. Matrix and Cat build small inputs,
 * and the other test class in this project reuses Matrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Num.Test;
using BaseLibS.Param;
using NumPluginBase.Distance;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PluginBase.Annot;
using PluginBase.Cluster;
using Xunit;

namespace PluginBase.Tests
{
    public class AnnotClusterTests
    {
        /// <summary>
        /// The error string from GetParameters is not checked. The supplementary array is sized
        /// from NumSupplTables so the processing can fill its slots, and the document array starts
        /// empty. ProcessInfo gets no-op status and progress callbacks.
        /// </summary>
        private static IMatrixData[] Run(IMatrixProcessing p, IMatrixData mdata, Action<Parameters> set)
        {
            string err = null;
            Parameters param = p.GetParameters(mdata, ref err);
            set(param);
            IMatrixData[] suppl = new IMatrixData[p.NumSupplTables];
            IDocumentData[] docs = new IDocumentData[0];
            p.ProcessData(mdata, param, ref suppl, ref docs, new ProcessInfo(new Settings(), s => { }, i => { }, 1));
            return suppl;
        }

        /// <summary>
        /// Main columns are named c0, c1 and so on by index, which the tests later use as expected
        /// names. The method is internal so the box plot, Venn and bicluster tests can build their
        /// inputs the same way.
        /// </summary>
        internal static IMatrixData Matrix(double[,] values)
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values.Set(values);
            mdata.ColumnNames = Enumerable.Range(0, values.GetLength(1)).Select(j => "c" + j).ToList();
            return mdata;
        }

        /// <summary>
        /// Each argument becomes one category cell. An empty string gives a cell with no
        /// categories, and "o;x" gives a cell holding both "o" and "x".
        /// </summary>
        private static string[][] Cat(params string[] cells) =>
            cells.Select(c => c == "" ? new string[0] : c.Split(';')).ToArray();

        /// <summary>
        /// The four rows form two tight pairs far apart. Methods 0, 1 and 2 must each keep the
        /// pairs together in a new category column named "Clusters", labelled "Cluster 0" and
        /// "Cluster 1".
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void GenericClusteringSeparatesTwoGroups(int method)
        {
            IMatrixData mdata = Matrix(new double[,] {{0, 0}, {0, 1}, {10, 10}, {10, 11}});
            Run(new GenericClusteringProc(), mdata, p =>
            {
                p.GetParam<int>("Method").Value = method;
                p.GetParam<int>("Number of clusters").Value = 2;
            });
            string[] labels = mdata.GetCategoryColumnAt(0).Select(c => c.Single()).ToArray();
            Assert.Equal("Clusters", mdata.CategoryColumnNames[0]);
            Assert.Equal(labels[0], labels[1]);
            Assert.Equal(labels[2], labels[3]);
            Assert.NotEqual(labels[0], labels[2]);
            Assert.Equal(new[] {"Cluster 0", "Cluster 1"}, labels.Distinct().OrderBy(s => s));
        }

        /// <summary>
        /// Method index 3 must fail with an ArgumentException carrying exactly this message.
        /// </summary>
        [Fact]
        public void GenericClusteringRejectsUnknownMethod()
        {
            ArgumentException e = Assert.Throws<ArgumentException>(() => Run(new GenericClusteringProc(),
                Matrix(new double[,] {{0}, {1}}), p => p.GetParam<int>("Method").Value = 3));
            Assert.Equal("Unknown clustering method #3 selected", e.Message);
        }

        /// <summary>
        /// Rows are grouped by the length of the sequence before the first ';'.
        /// </summary>
        [Fact]
        public void PeptideClusteringGroupsByCutLength()
        {
            // Each sequence is cut at its first ';'. "AAK" and "AAR" have length 3, "GGGK" has
            // length 4 and "AK" has length 2. The expected labels number the groups by rising
            // length: length 2 is Cluster1, length 3 is Cluster2 and length 4 is Cluster3.
            IMatrixData mdata = Matrix(new double[4, 1]);
            mdata.AddStringColumn("Sequence", "", new[] {"AAK", "AAR;PEPTIDE", "GGGK", "AK;XYZ"});
            Run(new PeptideClusteringProc(), mdata, p => p.GetParam<int>("Number of clusters").Value = 1);
            Assert.Equal(new[] {"Cluster2 (len=3)", "Cluster2 (len=3)", "Cluster3 (len=4)", "Cluster1 (len=2)"},
                mdata.GetCategoryColumnAt(0).Select(c => c.Single()));
        }

        [Fact]
        public void MotifClusteringSplitsTwoMotifs()
        {
            IMatrixData mdata = Matrix(new double[4, 1]);
            mdata.AddStringColumn("Sequence window", "", new[] {"aaakaaa;GGGSGGG", "AAAKAAA", "GGGSGGG", "GGGSGGG"});
            // The motif processing is created through reflection, with nonPublic set to true, so
            // that a non-public constructor can also be used.
            IMatrixProcessing proc = (IMatrixProcessing)Activator.CreateInstance(
                typeof(GenericClusteringProc).Assembly.GetType("PluginBase.Cluster.MotifClusteringProc"), true);
            IMatrixData[] suppl = Run(proc, mdata, p => { });
            // Row 0 is expected to cluster with row 1, and rows 2 and 3 together. The first
            // supplementary table has one row, and its first value is 2.
            double[] ids = mdata.NumericColumns[mdata.NumericColumnNames.IndexOf("Clusters_2")];
            Assert.Equal(ids[0], ids[1]);
            Assert.Equal(ids[2], ids[3]);
            Assert.NotEqual(ids[0], ids[2]);
            Assert.Equal(1, suppl[0].RowCount);
            Assert.Equal(2, suppl[0].Values.Get(0, 0));
        }

        /// <summary>
        /// The inventory example, run with the default parameters: the default foreground must
        /// select the values themselves.
        /// </summary>
        [Fact]
        public void FisherExactTestsFindEnrichmentAndDepletion()
        {
            // The matrix has 10 rows and no value columns, and all 5 "+" rows are kinase.
            // Annotations = {1} points at the GO column. Enrichment for kinase is (5/5)/(5/10) =
            // 2, and for other it is 0/... = 0. Both tables are the most extreme possible. Each
            // has hypergeometric probability 1/C(10,5) = 1/252, so the two-sided p is 2/252 =
            // 0.0079365. With two equal p values, the FDR matches them.
            IMatrixData mdata = Matrix(new double[10, 0]);
            mdata.AddCategoryColumn("Sig", "", Cat("+", "+", "+", "+", "+", "", "", "", "", ""));
            mdata.AddCategoryColumn("GO", "", Cat("kinase", "kinase", "kinase", "kinase", "kinase", "other", "other",
                "other", "other", "other"));
            Run(new MultipleFisherExactTests(), mdata, p => p.GetParam<int[]>("Annotations").Value = new[] {1});
            Assert.Equal(new[] {"Selection column", "Selection value", "Category column", "Category value"},
                mdata.CategoryColumnNames);
            Assert.Equal(new[] {"kinase", "other"}, mdata.GetCategoryColumnAt(3).Select(c => c.Single()));
            Assert.Equal(new[] {"+", "+"}, mdata.GetCategoryColumnAt(1).Select(c => c.Single()));
            double[] Num(string name) => mdata.NumericColumns[mdata.NumericColumnNames.IndexOf(name)];
            Assert.Equal(new double[] {10, 10}, Num("Total size"));
            Assert.Equal(new double[] {5, 0}, Num("Intersection size"));
            Assert.Equal(new double[] {2, 0}, Num("Enrichment factor"));
            Assert.Equal(new[] {0.0079365, 0.0079365}, Num("P value"));
            Assert.Equal(new[] {0.0079365, 0.0079365}, Num("Benj. Hoch. FDR"));
        }

        /// <summary>
        /// Without collapsing, each foreground value is tested on its own; with identifiers, rows of
        /// one protein count once.
        /// </summary>
        [Theory]
        [InlineData(true, 0, 12, "+")]
        [InlineData(false, 0, 12, "down;up")]
        [InlineData(true, 1, 10, "+")]
        public void FisherExactTestsSelection(bool collapse, int idColumn, double total, string selection)
        {
            // Sig marks 4 "up" rows and 2 "down" rows. When collapsed, both are tested as a single
            // "+" selection; otherwise "down" and "up" appear as separate selection values. With
            // identifier column 1 (Protein), the duplicates P0 and P1 count once, so 12 rows give
            // a total of 10. Index 0 leaves the total at 12.
            IMatrixData mdata = Matrix(new double[12, 0]);
            mdata.AddCategoryColumn("Sig", "", Cat("up", "up", "up", "up", "down", "down", "", "", "", "", "", ""));
            mdata.AddCategoryColumn("GO", "", Cat("k", "k", "k", "k", "o", "o", "o;x", "o;x", "o;x", "o;x", "o;x", "o;x"));
            mdata.AddStringColumn("Protein", "", new[] {"P0", "P0", "P1", "P1", "P2", "P3", "P6", "P7", "P8", "P9", "P10", "P11"});
            Run(new MultipleFisherExactTests(), mdata, p =>
            {
                ParameterWithSubParams<int> values = p.GetParamWithSubParams<int>("Values");
                values.GetSubParameters().GetParam<bool>("Collapse foreground to single category").Value = collapse;
                p.GetParam<int[]>("Annotations").Value = new[] {1};
                p.GetParam<double>("Threshold value").Value = 1;
                p.GetParam<int>("Relative enrichment").Value = idColumn;
            });
            Assert.All(mdata.NumericColumns[mdata.NumericColumnNames.IndexOf("Total size")], t => Assert.Equal(total, t));
            Assert.Equal(selection, string.Join(";", mdata.GetCategoryColumnAt(1).Select(c => c.Single()).Distinct().OrderBy(s => s)));
        }

        [Theory]
        [InlineData(5, 0, 0, 5, 0.0079365079)]
        [InlineData(3, 1, 1, 3, 0.4857142857)]
        [InlineData(1, 9, 11, 3, 0.0027594562)]
        [InlineData(0, 4, 6, 0, 0.0047619048)]
        [InlineData(2, 0, 6, 4, 0.5151515152)]
        public void FisherExactTestPValues(int both, int aOnly, int bOnly, int neither, double p)
        {
            // The arguments are the four cells of a 2x2 table, checked to 9 decimal places. The
            // first row repeats the kinase table above.
            Assert.Equal(p, FisherExactTest.Test(both, aOnly, bOnly, neither), 9);
        }

        [Theory]
        [InlineData(new float[] {0, 0}, new float[] {3, 4}, 5)]
        [InlineData(new float[] {float.NaN, 0}, new float[] {1, float.NaN}, double.NaN)]
        public void EuclideanDistance(float[] a, float[] b, double d)
        {
            // (0,0) to (3,4) gives 5. In the second case no position holds two valid values, so
            // the distance is NaN.
            Assert.Equal(d, new EuclideanDistance().Get(a, b), 9);
        }

        /// <summary>
        /// The tight term survives; the loose one scores like the shuffled terms and is dropped.
        /// </summary>
        [Fact]
        public void ComplexCorrelationKeepsTightTerm()
        {
            // Term A labels three rows within 0.1 of the origin, while the B rows are spread to
            // (0,10), (10,0) and (10,10). The processing keeps column T, but only A survives, and
            // the B cells become empty.
            IMatrixData mdata = Matrix(new[,] {{0, 0}, {0, 0.1}, {0.1, 0}, {0, 10}, {10, 0}, {10, 10}});
            mdata.AddCategoryColumn("T", "", Cat("A", "A", "A", "B", "B", "B"));
            Run(new ComplexCorrelation(), mdata, p => { });
            Assert.Equal(new[] {"T"}, mdata.CategoryColumnNames);
            Assert.Equal(Cat("A", "A", "A", "", "", ""), mdata.GetCategoryColumnAt(0));
        }

        [Fact]
        public void FilterCategoriesKeepsListedTermsAndColumns()
        {
            IMatrixData mdata = Matrix(new double[3, 0]);
            mdata.AddCategoryColumn("C0", "", Cat("a;b", "b", "c"));
            mdata.AddCategoryColumn("C1", "", Cat("x", "", "y"));
            // The dictionary maps a category column index to the terms kept in it. In column 0,
            // "a;b" becomes "b" and "c" becomes empty. Column 1 is not in the dictionary, so it is
            // removed.
            ComplexCorrelation.FilterCategories(mdata, new Dictionary<int, HashSet<string>> {{0, new HashSet<string> {"b"}}});
            Assert.Equal(new[] {"C0"}, mdata.CategoryColumnNames);
            Assert.Equal(Cat("b", "b", ""), mdata.GetCategoryColumnAt(0));
        }
    }
}
