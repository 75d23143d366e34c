/*
 * Checks the numeric routines against small matrices whose results can be worked out by hand,
 * along with the row-major index enumerator and the Match dispatch of the JSON value kinds. M and
 * V build matrices and vectors. Eq compares every element of a result in enumeration order after
 * rounding to 9 decimals, so floating-point noise from the native calls does not fail an
 * assertion.
 */
using System;
using System.Linq;
using PluginNetwork.Lib;
using PluginNetwork.Lib.NdArray;
using PluginNetwork.Load.Parsers;
using Xunit;

namespace PluginNetwork.Tests
{
    /// <summary>
    /// Numeric through the native OpenBLAS and LAPACKE libraries, the NdArray enumerators and the
    /// JSON value kinds.
    /// </summary>
    public class NumericTests
    {
        /// <summary>
        /// A rectangular C# array enumerates row by row, so Cast flattens it in row-major order to
        /// match the shape given.
        /// </summary>
        private static NdArrayDouble M(double[,] v) =>
            new NdArrayDouble(v.Cast<double>().ToArray(), new[] { v.GetLength(0), v.GetLength(1) });

        private static NdArrayDouble V(params double[] v) => new NdArrayDouble(v);

        private static void Eq(NdArray<double> actual, params double[] expected) =>
            Assert.Equal(expected, actual.Select(x => Math.Round(x, 9)).ToArray());

        [Fact]
        public void BlasCallsGiveTheTableExamples()
        {
            NdArrayDouble a = M(new double[,] { { 1, -2 }, { -3, 4 } });
            // Row sums of absolute values: |1|+|-2| = 3 and |-3|+|4| = 7. The column sums below
            // give 1+3 = 4 and 2+4 = 6.
            Eq(a.RowAbsoluteSum(), 3, 7);
            Eq(a.ColAbsoluteSum(), 4, 6);
            Eq(V(-1, 2, -3).AbsoluteSum(), 6);
            Eq(M(new double[,] { { 1, 2 }, { 3, 4 } }).Sum(), 10);
            Eq(Numeric.MatrixDotVector(M(new double[,] { { 1, 2 }, { 3, 4 } }), V(1, 1)), 3, 7);
            Eq(Numeric.Dot(V(1, 2, 3), V(4, 5, 6)), 32);
            // Matrix product: 1·5+2·7 = 19, 1·6+2·8 = 22, 3·5+4·7 = 43, 3·6+4·8 = 50.
            Eq(Numeric.Dot(M(new double[,] { { 1, 2 }, { 3, 4 } }), M(new double[,] { { 5, 6 }, { 7, 8 } })), 19, 22, 43, 50);
            NdArrayDouble x = V(1, 2, 3);
            Eq(Numeric.ScaleByFactor(x, 2), 2, 4, 6);
            // ScaleByFactor returns a new array, and x keeps its old values.
            Eq(x, 1, 2, 3);
            NdArrayDouble y = V(1, 1);
            // Adds 2·(1,2) into y in place, so (1,1) becomes (3,5).
            Numeric.Linear(2, V(1, 2), y);
            Eq(y, 3, 5);
        }

        [Fact]
        public void StatisticsGiveTheTableExamples()
        {
            NdArrayDouble x = M(new double[,] { { 1, 1 }, { 2, 3 }, { 3, 2 } });
            // Each column is standardized. Columns {1,2,3} and {1,3,2} both have mean 2 and
            // standard deviation 1, giving -1,0,1 and -1,1,0, read back row by row.
            Eq(x.Scale(), -1, -1, 0, 1, 1, 0);
            Eq(M(new double[,] { { 1, 2 }, { 3, 4 } }).Mean(), 2, 3);
            // Variance divides by n-1: deviations -1,0,1 give 2/2 = 1. For the matrix, columns
            // {1,3} and {2,6} give 2 and 8.
            Eq(V(1, 2, 3).Var(), 1);
            Eq(M(new double[,] { { 1, 2 }, { 3, 6 } }).Var(), 2, 8);
            // The means are 2 and 7/3. The products of deviations sum to 4/3 + 0 + 5/3 = 3, and
            // 3/2 = 1.5.
            Assert.Equal(1.5, Numeric.Covariance(V(1, 2, 3), V(1, 2, 4)), 9);
            Eq(Numeric.Covariance(x), 1, 0.5, 0.5, 1);
            Eq(Numeric.Correlation(x), 1, 0.5, 0.5, 1);
            Numeric.SVD svd = Numeric.Svd(M(new double[,] { { 3, 0 }, { 0, 4 } }));
            Eq(svd.D, 4, 3);
            // Singular vectors are fixed only up to sign, so absolute values are compared. The
            // values come out descending, 4 then 3, which swaps the axes.
            Eq(Util.Map(svd.U, Math.Abs), 0, 1, 1, 0);
            Eq(Util.Map(svd.Vt, Math.Abs), 0, 1, 1, 0);
            NdArrayDouble kept = M(new double[,] { { 1, 2 }, { 3, 4 } });
            Eq(Numeric.Svd(kept).D, 5.464985704, 0.365966191);
            // Svd must leave its input unchanged.
            Eq(kept, 1, 2, 3, 4);
        }

        /// <summary>
        /// Slip 1: a column-major view gave only the diagonal.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SymmetricPowerOfRowAndColumnMajorInput(bool columnMajor)
        {
            // Strides {1, 2} read element (i, j) from data[i + 2j], so this column-major buffer
            // holds the same matrix [[1,2],[3,4]] as the row-major one.
            NdArray<double> a = columnMajor
                ? new NdArray<double>(new double[] { 1, 3, 2, 4 }, new[] { 2, 2 }, new[] { 1, 2 }, 0)
                : new NdArray<double>(new double[] { 1, 2, 3, 4 }, new[] { 2, 2 });
            // A times its transpose: 1+4 = 5, 3+8 = 11 and 9+16 = 25.
            Eq(Numeric.SymmetricPower(a), 5, 11, 11, 25);
        }

        /// <summary>
        /// Slip 2: an n×1 matrix got a leading dimension that OpenBLAS rejects, leaving zeros.
        /// </summary>
        [Fact]
        public void SingleColumnMatrices()
        {
            NdArrayDouble x = M(new double[,] { { 1 }, { 2 }, { 3 } });
            Eq(x.Mean(), 2);
            // For a single column, the covariance matrix is its variance, 1.
            Eq(Numeric.Covariance(x), 1);
        }

        [Fact]
        public void RowMajorEnumeration()
        {
            // The last index varies fastest. A zero-length dimension yields no indices at all.
            Assert.Equal(new[] { "00", "01", "02", "10", "11", "12" },
                RowMajorIndexEnumerator.GetPerm(new[] { 2, 3 }).Select(t => string.Concat(t)));
            Assert.Empty(RowMajorIndexEnumerator.GetPerm(new[] { 2, 0 }));
            Eq(M(new double[,] { { 1, 2 }, { 3, 4 } }).Transpose(), 1, 3, 2, 4);
        }

        [Fact]
        public void JsonValueMatchCallsTheBranchOfItsKind()
        {
            // Match calls only the delegate that matches the runtime kind of the value.
            Assert.Equal("many", new OneOrManyT.ManyT(new KeyValueListT()).Match(n => "num", s => "str", m => "many"));
            Assert.Equal(2.5, new OneOrManyT.OneNumericT(2.5).Match(n => n.Value, s => 0.0, m => 0.0));
            Assert.Equal("str", new OneOrManyT.OneStringT("a").Match(n => "num", s => "str", m => "many"));
        }
    }
}
