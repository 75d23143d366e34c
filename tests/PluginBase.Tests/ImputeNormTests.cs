/*
 * Exercises the imputation and normalization plug-ins, and the numeric routines under them, on
 * tiny matrices whose answers can be worked out by hand. The plug-in tests go through Run, which
 * sets parameters, processes the matrix in place and returns the error text. They then compare
 * cells with AssertMatrix, by default to four decimals. The remaining tests call static helpers
 * directly: knn matrix extraction, angle fitting and orthogonal matrices, a Kalman likelihood
 * step, and hierarchical clustering with different linkages, order constraints and a k-means
 * start.
 */
using System;
using System.Linq;
using BaseLibS.Num.Cluster;
using BaseLibS.Num.Matrix;
using BaseLibS.Param;
using NumPluginBase.Distance;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PluginBase.Impute;
using PluginBase.Norm;
using Xunit;

namespace PluginBase.Tests
{
    public class ImputeNormTests
    {
        private const double nan = double.NaN;

        /// <summary>
        /// Builds a matrix over the given values, with its columns named c0, c1 and so on.
        /// </summary>
        private static IMatrixData Matrix(double[,] values)
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values = new DoubleMatrixIndexer(values);
            mdata.ColumnNames = Enumerable.Range(0, values.GetLength(1)).Select(j => "c" + j).ToList();
            return mdata;
        }

        /// <summary>
        /// Runs the plug-in with its own parameters, changed by <paramref name="set"/>; returns the error.
        /// </summary>
        private static string Run(IMatrixProcessing p, IMatrixData mdata, Action<Parameters> set)
        {
            string err = null;
            Parameters param = p.GetParameters(mdata, ref err);
            set(param);
            ProcessInfo info = new ProcessInfo(new Settings(), s => { }, i => { }, 1);
            // The plug-ins change mdata itself, so the supplementary tables and documents start as
            // null and are never read here.
            IMatrixData[] suppl = null;
            IDocumentData[] docs = null;
            p.ProcessData(mdata, param, ref suppl, ref docs, info);
            return info.ErrString;
        }

        /// <summary>
        /// Compares only the cells inside the bounds of expected, each rounded to the given number
        /// of decimals.
        /// </summary>
        private static void AssertMatrix(double[,] expected, MatrixIndexer actual, int digits = 4)
        {
            for (int i = 0; i < expected.GetLength(0); i++)
                for (int j = 0; j < expected.GetLength(1); j++)
                    Assert.Equal(expected[i, j], actual[i, j], digits);
        }

        [Fact]
        public void KnnImputationFillsFromNearestRows()
        {
            IMatrixData m = Matrix(new double[,] { { 1, 2, 3, nan }, { 1, 2, 3, 4 }, { 1, 2, 4, 6 }, { 10, 10, 10, 10 } });
            // Row 0 matches row 1 exactly in c0 to c2, and matches row 2 except 3 against 4 in c2.
            // With k = 2 those two rows are its nearest neighbours, so the missing cell becomes
            // the mean of their c3 values: (4 + 6) / 2 = 5.
            Assert.Null(Run(new KnnImputation(), m, p => p.GetParam<int>("k").Value = 2));
            AssertMatrix(new double[,] { { 1, 2, 3, 5 }, { 1, 2, 3, 4 }, { 1, 2, 4, 6 }, { 10, 10, 10, 10 } }, m.Values);
            Assert.True(m.IsImputed[0, 3]);
            // Only the filled cell is flagged. The scan walks all 16 cells row by row, using c / 4
            // as the row and c % 4 as the column.
            Assert.Equal(1, Enumerable.Range(0, 16).Count(c => m.IsImputed[c / 4, c % 4]));
        }

        [Fact]
        public void KnnImputationFailsWithoutNeighbours()
        {
            // Row 0 shares only two present columns with each other row (fewer than minIntersect).
            IMatrixData m = Matrix(new double[,] { { 1, 2, nan, nan }, { 1, nan, 3, 4 }, { nan, 2, 4, 6 } });
            Assert.Equal("Too many missing values for knn inputation", Run(new KnnImputation(), m, p => { }));
        }

        [Fact]
        public void KnnGetMatrixMarksMissingInfiniteAndImputed()
        {
            IMatrixData m = Matrix(new double[,] { { 1, nan, 3 }, { double.PositiveInfinity, 5, 6 } });
            m.IsImputed[1, 2] = true;
            // The columns are taken in the requested order, 2 then 0.
            double[,] copy = KnnImputation.GetMatrix(m, new[] { 2, 0 }, out bool[,] isImputed);
            // Row 0 is copied as (3, 1). Row 1 loses both of its cells: 6 was flagged as imputed
            // and infinity is not a usable value, so each comes back as NaN and is marked true.
            Assert.Equal(new[,] { { 3, 1 }, { nan, nan } }, copy);
            Assert.Equal(new[,] { { false, false }, { true, true } }, isImputed);
        }

        [Fact]
        public void BpcaImputationEstimatesMissingCells()
        {
            // Rank one, row i is (i+1)*(1, 2, 3, 4) plus a small alternating offset; the middle row
            // misses two cells, so the means of the present values are those of the full columns.
            double[,] full = new double[7, 4];
            for (int i = 0; i < 7; i++)
                for (int j = 0; j < 4; j++)
                    full[i, j] = (i + 1) * (j + 1) + ((i + j) % 2 == 0 ? 0.01 : -0.01);
            // The clone keeps the true values for comparison once the two cells are blanked.
            double[,] values = (double[,])full.Clone();
            values[3, 0] = nan;
            values[3, 3] = nan;
            IMatrixData m = Matrix(values);
            Assert.Null(Run(new BpcaImputation(), m, p => p.GetParam<int>("k").Value = 1));
            // The estimates land close to the true cells, which are 3.99 and 16.01.
            Assert.Equal(4.0025, m.Values[3, 0], 4);
            Assert.Equal(15.9932, m.Values[3, 3], 4);
            Assert.True(m.IsImputed[3, 0] && m.IsImputed[3, 3] && !m.IsImputed[3, 1]);
            // A present cell in the same row keeps its exact value.
            Assert.Equal(full[3, 1], m.Values[3, 1]);
        }

        [Theory]
        [InlineData(0.0, new double[] { 0, 1, 1, 1, 1 })]
        [InlineData(1.0, new double[] { -1, -1, -1, -1, 0 })]
        public void BackgroundSubtractionRemovesWindowQuantile(double q, double[] expected)
        {
            // With half window 1, cell i sees cells i-1 to i+1, cut off at the ends, so the window
            // minima are 1, 1, 2, 3, 4 and the maxima are 2, 3, 4, 5, 5. Quantile 0 subtracts the
            // minima and quantile 1 subtracts the maxima.
            IMatrixData m = Matrix(new double[,] { { 1, 2, 3, 4, 5 } });
            Assert.Null(Run(new BackgroundSubtraction(), m, p =>
            {
                p.GetParam<int>("Half window size").Value = 1;
                p.GetParam<double>("Quantile").Value = q;
            }));
            Assert.Equal(expected, m.Values.GetRow(0));
        }

        [Fact]
        public void ClusterNormSubtractsClusterProfiles()
        {
            // Rows 0 and 1 rise along one shape and rows 2 and 3 fall along another. After the
            // cluster profiles are subtracted, each row is flat at its own mean, 2 or 4.
            IMatrixData m = Matrix(new double[,] { { 1, 2, 3 }, { 2, 4, 6 }, { 3, 2, 1 }, { 6, 4, 2 } });
            Assert.Null(Run(new ClusterNorm(), m, p => p.GetParam<int>("Number of clusters").Value = 2));
            AssertMatrix(new double[,] { { 2, 2, 2 }, { 4, 4, 4 }, { 2, 2, 2 }, { 4, 4, 4 } }, m.Values);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(4)]
        public void ClusterNormNeedsTwoToMergeCountClusters(int nclus)
        {
            // Four rows give three merges.
            IMatrixData m = Matrix(new double[,] { { 1, 2, 3 }, { 2, 4, 6 }, { 3, 2, 1 }, { 6, 4, 2 } });
            // Both counts end in an IndexOutOfRangeException rather than in an error string.
            Assert.Throws<IndexOutOfRangeException>(() =>
                Run(new ClusterNorm(), m, p => p.GetParam<int>("Number of clusters").Value = nclus));
        }

        [Fact]
        public void LowessNormalizationLeavesResidualsOfTrend()
        {
            // Ratio (main) against intensity (numeric column, index 1 = ColumnCount + 0).
            double[,] ratio = new double[10, 1];
            // The ratio is exactly twice the intensity, a straight trend, so every residual is 0.
            // The NaN in row 3 stays NaN.
            for (int i = 0; i < 10; i++) ratio[i, 0] = 2 * (i + 1);
            ratio[3, 0] = nan;
            IMatrixData m = Matrix(ratio);
            m.AddNumericColumn("Int", "", Enumerable.Range(1, 10).Select(i => (double)i).ToArray());
            Assert.Null(Run(new IntensityDependentNormalization(), m, p =>
            {
                p.GetParam<int[]>("Ratio columns").Value = new[] { 0 };
                p.GetParam<int[]>("Intensity columns").Value = new[] { 1 };
            }));
            AssertMatrix(new double[,] { { 0 }, { 0 }, { 0 }, { nan }, { 0 }, { 0 }, { 0 }, { 0 }, { 0 }, { 0 } }, m.Values);
        }

        [Theory]
        [InlineData(new int[0], new int[0], "Please specify some ratio columns.")]
        [InlineData(new[] { 0 }, new[] { 1, 1 }, "The number of ratio and intensity columns have to be equal.")]
        public void LowessNormalizationChecksColumns(int[] ratio, int[] intensity, string error)
        {
            IMatrixData m = Matrix(new double[,] { { 1, 2 }, { 2, 3 } });
            // An empty ratio list, or ratio and intensity lists of unequal length, is reported
            // through the error string.
            Assert.Equal(error, Run(new IntensityDependentNormalization(), m, p =>
            {
                p.GetParam<int[]>("Ratio columns").Value = ratio;
                p.GetParam<int[]>("Intensity columns").Value = intensity;
            }));
        }

        [Fact]
        public void OptimalRotationFitsAngles()
        {
            // A second coordinate of 0.3 yields a fitted matrix that is a rotation by 0.3 radians:
            // cos 0.3 = 0.9553 and sin 0.3 = 0.2955.
            AssertMatrix(new[,] { { 0.9553, 0.2955 }, { -0.2955, 0.9553 } },
                new DoubleMatrixIndexer(OptimalRotationNormalization.GetOptimalTransformation(new[,] { { 0, 0.3 }, { 0, 0 } })));
            // For f(a) = (a0², a0·a1) at a = (1, 2), the derivatives by parameter 0 are 2·a0 = 2
            // and a1 = 2. The results are rounded to six places before comparing.
            Assert.Equal(new double[] { 2, 2 }, OptimalRotationNormalization.Dyda(new double[] { 1, 2 },
                a => new[] { a[0] * a[0], a[0] * a[1] }, 0, 1e-4).Select(v => Math.Round(v, 6)));
            int[][] pairs = Enumerable.Range(0, 6).Select(l =>
            {
                // Linear index l maps to the l-th pair (i, j) with i < j among 4 items, taken in
                // row order; 6 is the number of such pairs.
                OptimalRotationNormalization.GetTriangleIndices(l, out int i, out int j, 4, 6);
                return new[] { i, j };
            }).ToArray();
            Assert.Equal(new[] { new[] { 0, 1 }, new[] { 0, 2 }, new[] { 0, 3 }, new[] { 1, 2 }, new[] { 1, 3 }, new[] { 2, 3 } }, pairs);
        }

        [Fact]
        public void ParametrizedOrthogonalMatrixFromAngles()
        {
            // Three angles give a 3 × 3 orthogonal matrix. The second call builds a 2 × 2 matrix
            // from one angle with determinant -1, which is a reflection rather than a rotation.
            ParametrizedOrthogonalMatrix q = new ParametrizedOrthogonalMatrix(new[] { 0.1, 0.2, 0.3 }, 3);
            AssertMatrix(new[,] { { 0.9752, 0.0978, 0.1987 }, { -0.1538, 0.9447, 0.2896 }, { -0.1593, -0.3130, 0.9363 } },
                new DoubleMatrixIndexer(q.GetMatrix()));
            AssertMatrix(new[,] { { -0.9553, 0.2955 }, { 0.2955, 0.9553 } },
                new DoubleMatrixIndexer(new ParametrizedOrthogonalMatrix(new[] { 0.3 }, 2).GetMatrixNegativeDeterminant()));
        }

        [Theory]
        [InlineData(false, new[] { 0.5, 0.693147, 1 })]
        [InlineData(true, new[] { 0.5, 0.693147, 1, 0.707107 })]
        public void KalmanLikeReturnsSumsAndResiduals(bool op, double[] expected)
        {
            double[] a = { 0 };
            double[,] p = { { 1 } };
            // Trace with one observation of 1, state 0 with variance 1, a transition of 1, no
            // state noise and 1 added to the variance. The innovation variance is 1 + 1 = 2, so
            // the first value is 1² / 2 = 0.5, the second is ln 2 = 0.693147 and the third is 1.
            // With op set, the scaled residual 1 / √2 = 0.707107 is appended.
            double[] result = Arima.KalmanLike(new double[] { 1 }, new double[] { 1 }, a, p, new double[,] { { 1 } },
                new double[,] { { 0 } }, 1, null, null, -1, op, null);
            Assert.Equal(expected, result.Select(v => Math.Round(v, 6)));
            // a and p are updated in place: the state moves halfway toward the observation, to
            // 0.5, and its variance halves to 0.5.
            Assert.Equal(0.5, a[0]);
            Assert.Equal(0.5, p[0, 0]);
        }

        [Theory]
        [InlineData(HierarchicalClusterLinkage.Average, 5.6937)]
        [InlineData(HierarchicalClusterLinkage.Complete, 5.8)]
        [InlineData(HierarchicalClusterLinkage.Single, 5.5866)]
        public void TreeClusterLinkages(HierarchicalClusterLinkage linkage, double root)
        {
            // These are the same points as in the plug-in tests, with pair distances 0.1 and 0.2.
            // The root is the mean of the four cross distances under Average, the largest of them
            // (5.8) under Complete and the smallest (5.5866) under Single.
            MatrixIndexer data = new DoubleMatrixIndexer(new[,] { { 1, 1 }, { 1.1, 1 }, { 5, 5 }, { 5, 5.2 } });
            HierarchicalClusterNode[] nodes = new HierarchicalClustering().TreeCluster(data, MatrixAccess.Rows,
                new EuclideanDistance(), linkage, false, false, 1, null);
            Assert.Equal(new[] { 0.1, 0.2, root }, nodes.Select(n => Math.Round(n.distance, 4)));
        }

        [Theory]
        [InlineData(new double[] { 0, 10, 1, 11 }, false, false, new[] { 1, 1, 10.0 })]
        [InlineData(new double[] { 0, 10, 11, 1 }, true, false, new[] { 1, 9.5, 7.3333 })]
        [InlineData(new double[] { 0, 10, 11, 1 }, true, true, new[] { 1, 1, 10.0 })]
        public void TreeClusterOrderConstraints(double[] x, bool preserveOrder, bool periodic, double[] distances)
        {
            // Each column is one item on a line. Unconstrained, 0 joins 1, 10 joins 11, and the
            // root averages 10, 11, 9 and 10 to get 10. When order is preserved only neighbours
            // merge: 10 and 11 join first, then 1 joins them at mean(9, 10) = 9.5, and 0 joins at
            // mean(10, 11, 1) = 7.3333. Periodic order makes the last item a neighbour of the
            // first, so 1 and 0 can pair again.
            MatrixIndexer data = new DoubleMatrixIndexer(new[,] { { x[0], x[1], x[2], x[3] } });
            HierarchicalClusterNode[] nodes = new HierarchicalClustering().TreeCluster(data, MatrixAccess.Columns,
                new EuclideanDistance(), HierarchicalClusterLinkage.Average, preserveOrder, periodic, 1, null);
            Assert.Equal(distances, nodes.Select(n => Math.Round(n.distance, 4)));
        }

        [Fact]
        public void TreeClusterKmeansCoversAllItems()
        {
            MatrixIndexer data = new DoubleMatrixIndexer(new double[,] { { 0 }, { 0.5 }, { 10 }, { 10.4 }, { 20 }, { 21 } });
            HierarchicalClusterNode[] nodes = new HierarchicalClustering().TreeClusterKmeans(data, MatrixAccess.Rows,
                new EuclideanDistance(), HierarchicalClusterLinkage.Average, false, false, 1, 3, 1, 10, null);
            // 0.4 joins 10 and 10.4, 0.5 joins 0 and 0.5, and 1 joins 20 and 21. 9.95 is the mean
            // of 10, 10.4, 9.5 and 9.9. 15.275 is the mean of the eight distances from the four
            // lower values to 20 and 21.
            Assert.Equal(new[] { 0.4, 0.5, 1, 9.95, 15.275 }, nodes.Select(n => Math.Round(n.distance, 4)));
            Hclust.ClusterResult clusters = new Hclust.ClusterResult(nodes, new int[0][], null);
            // ItemOrderInv is a permutation of all six items, so every item appears in the tree.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, clusters.ItemOrderInv.OrderBy(i => i));
            clusters.DefineClusters(5);
            // Cutting with 5 leaves the three close pairs as the clusters.
            Assert.Equal(new[] { "0,1", "2,3", "4,5" }, clusters.ClusterIds.Select(id =>
                string.Join(",", clusters.DataIndicesFromCluster(id).OrderBy(i => i))).OrderBy(s => s));
        }
    }
}
