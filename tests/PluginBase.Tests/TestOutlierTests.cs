/*
 * Runs the statistical-test processings on tiny matrices whose expected values can be worked out
 * by hand: one-sample tests, post-hoc Tukey, correlation and regression, multidimensional
 * significance and forward/reverse analysis. It also checks the distribution, Wilcoxon and FDR
 * routines behind them. Helpers build an IMatrixData from column names and a value array, fetch
 * the processing's default Parameters, and call ProcessData with a fresh ProcessInfo. Each test
 * edits nested parameters by name between fetching and running. Results are written into the input
 * matrix in place and read back by exact column name, including the trailing spaces some outputs
 * carry.
 */
using System;
using System.Linq;
using BaseLibS.Num.Test;
using BaseLibS.Num.Test.Univariate.OneSample;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PerseusPluginLib.Utils;
using PluginBase.Outlier;
using PluginBase.Test;
using Utils.Num;
using Xunit;

namespace PluginBase.Tests
{
    public class TestOutlierTests
    {
        /// <summary>
        /// values[row, column] becomes the main matrix; each column gets its given name and an
        /// empty description.
        /// </summary>
        private static IMatrixData Matrix(string[] names, double[,] values)
        {
            IMatrixData m = PerseusFactory.CreateMatrixData();
            m.Values.Set(values);
            m.ColumnNames = names.ToList();
            m.ColumnDescriptions = names.Select(_ => "").ToList();
            return m;
        }

        /// <summary>
        /// The supplementary array is sized from NumSupplTables and no documents are passed.
        /// ProcessInfo gets no-op status and progress callbacks. Tests expect a null ErrString on
        /// success and the exact message on failure.
        /// </summary>
        private static string Run(IMatrixProcessing p, IMatrixData m, Parameters param, out IMatrixData[] suppl)
        {
            suppl = new IMatrixData[p.NumSupplTables];
            IDocumentData[] docs = new IDocumentData[0];
            ProcessInfo info = new ProcessInfo(new Settings(), s => { }, i => { }, 1);
            p.ProcessData(m, param, ref suppl, ref docs, info);
            return info.ErrString;
        }

        private static string Run(IMatrixProcessing p, IMatrixData m, Parameters param) => Run(p, m, param, out _);

        /// <summary>
        /// The error from GetParameters is dropped, so a null result would only show later, when a
        /// test dereferences it.
        /// </summary>
        private static Parameters Params(IMatrixProcessing p, IMatrixData m)
        {
            string err = null;
            return p.GetParameters(m, ref err);
        }

        /// <summary>
        /// Looks the column up by exact name; a name the processing did not produce gives index -1
        /// and the indexing fails.
        /// </summary>
        private static double Numeric(IMatrixData m, string name, int row) => m.NumericColumns[m.NumericColumnNames.IndexOf(name)][row];

        private static string[] Category(IMatrixData m, string name, int row) => m.GetCategoryColumnEntryAt(m.CategoryColumnNames.IndexOf(name), row);

        /// <summary>
        /// A nonzero S0 judges the small difference not significant; the p-value column stays plain.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0.07418, false)]
        [InlineData(1, 0, 0.03709, true)]
        [InlineData(2, 0, 0.96291, false)]
        [InlineData(1, 1, 0.03709, false)]
        public void OneSampleTTestSides(int side, double s0, double p, bool significant)
        {
            // The row {1, 2, 3} is tested against 0: mean 2, sd 1, t = 2 / (1/√3) ≈ 3.464 with 2
            // df. That gives p 0.07418 two-sided, 0.03709 right and 0.96291 left, so Side 0, 1 and
            // 2 are two-sided, right and left.
            IMatrixData m = Matrix(new[] { "A", "B", "C" }, new double[,] { { 1, 2, 3 } });
            OneSampleTestProcessing proc = new OneSampleTestProcessing();
            Parameters param = Params(proc, m);
            // Side and S0 are sub-parameters of the Test choice, reached through it.
            param.GetParamWithSubParams<int>("Test").GetSubParameters().GetParam<int>("Side").Value = side;
            param.GetParamWithSubParams<int>("Test").GetSubParameters().GetParam<double>("S0").Value = s0;
            Assert.Null(Run(proc, m, param));
            Assert.Equal(-Math.Log10(p), Numeric(m, "-Log t-test p-value ", 0), 4);
            Assert.Equal(2, Numeric(m, "t-test Difference ", 0), 10);
            // The significance column holds one entry for a significant row and none otherwise.
            Assert.Equal(significant, Category(m, "t-test Significant ", 0).Length == 1);
        }

        [Fact]
        public void OneSampleErrors()
        {
            IMatrixData m = Matrix(new[] { "A", "B" }, new double[,] { { 1, 2 } });
            // The category row puts A and B in different groups, "a" and "b".
            m.AddCategoryRow("G", "", new[] { new[] { "a" }, new[] { "b" } });
            OneSampleTestProcessing proc = new OneSampleTestProcessing();
            Parameters param = Params(proc, m);
            ParameterWithSubParams<int> select = param.GetParamWithSubParams<int>("Select");
            select.GetSubParameters().GetParam<int[]>("Columns").Value = new int[0];
            Assert.Equal("No columns have been selected", Run(proc, m, param));
            // Choosing 1 switches Select to its grouping branch, whose Groups list is then emptied
            // to reach the second message.
            select.Value = 1;
            select.GetSubParameters().GetParamWithSubParams<int>("Grouping").GetSubParameters().GetParam<int[]>("Groups").Value = new int[0];
            Assert.Equal("No group has been selected", Run(proc, m, param));
        }

        [Fact]
        public void PostHocTukey()
        {
            // Three groups of three: A {1,2,3}, B {2,3,4}, C {10,11,12}, with means 2, 3 and 11
            // and every within-group variance 1.
            IMatrixData m = Matrix(Enumerable.Range(0, 9).Select(i => "c" + i).ToArray(), new double[,] { { 1, 2, 3, 2, 3, 4, 10, 11, 12 } });
            m.AddCategoryRow("G", "", "AAABBBCCC".Select(c => new[] { c.ToString() }).ToArray());
            PostHocTests proc = new PostHocTests();
            Assert.Null(Run(proc, m, Params(proc, m)));
            // The main columns are replaced by one column per group.
            Assert.Equal(new[] { "A", "B", "C" }, m.ColumnNames);
            Assert.Equal(-4.087, m.Values.Get(0, 0), 3);
            Assert.Equal(-3.795, m.Values.Get(0, 1), 3);
            Assert.Equal(4.087, m.Values.Get(0, 2), 3);
            // The string column lists the pairs found different: C from A and C from B, but not A
            // from B, whose means differ by only 1.
            Assert.Equal("C_A;C_B", m.StringColumns[0][0]);
        }

        private static Parameters CorrelationParams(CorrelationTests proc, IMatrixData m, int truncation)
        {
            Parameters param = Params(proc, m);
            // The truncation choice sits under Type of association. The Pearson tests use 0, and
            // the permutation test uses 2, whose sub-parameters hold the randomization settings.
            param.GetParamWithSubParams<int>("Type of association").GetSubParameters().GetParamWithSubParams<int>("Use for truncation").Value = truncation;
            return param;
        }

        [Fact]
        public void CorrelationPearson()
        {
            // Against t = 1..4 the row {1,3,2,4} has r = 0.8. Then t = 0.8·√2 / √(1 − 0.64) ≈
            // 1.886 with 2 df, giving two-sided p 0.2.
            IMatrixData m = Matrix(new[] { "A", "B", "C", "D" }, new double[,] { { 1, 3, 2, 4 } });
            m.AddNumericRow("t", "", new double[] { 1, 2, 3, 4 });
            CorrelationTests proc = new CorrelationTests();
            Assert.Null(Run(proc, m, CorrelationParams(proc, m, 0)));
            Assert.Equal(0.8, Numeric(m, "Pearson Corr.Coef.", 0), 10);
            Assert.Equal(-Math.Log10(0.2), Numeric(m, "Pearson p-value (-log10)", 0), 6);
            Assert.Empty(Category(m, "Pearson Significant", 0));
        }

        [Fact]
        public void RegressionGivesSlopeOfDataRowOnAnnotation()
        {
            // 3, 5, 7, 9 is 1 + 2·Dose, so the fitted slope is exactly 2.
            IMatrixData m = Matrix(new[] { "A", "B", "C", "D" }, new double[,] { { 3, 5, 7, 9 } });
            m.AddNumericRow("Dose", "", new double[] { 1, 2, 3, 4 });
            CorrelationTests proc = new CorrelationTests();
            Parameters param = Params(proc, m);
            // Type 1 is the regression branch; its only numeric output here is the slope.
            param.GetParamWithSubParams<int>("Type of association").Value = 1;
            Assert.Null(Run(proc, m, param));
            Assert.Equal(2, m.NumericColumns.Single()[0], 10);
        }

        [Fact]
        public void CorrelationGroupsByEntry()
        {
            IMatrixData m = Matrix(Enumerable.Range(0, 6).Select(i => "c" + i).ToArray(), new double[,] { { 1, 2, 3, 1, 5, 9 } });
            m.AddNumericRow("t", "", new double[] { 1, 2, 3, 4, 5, 6 });
            // Column c1 is in both a and b; c5 has no entry and falls in neither group.
            m.AddCategoryRow("G", "", new[] { new[] { "a" }, new[] { "a", "b" }, new[] { "a" }, new[] { "b" }, new[] { "b" }, new string[0] });
            CorrelationTests proc = new CorrelationTests();
            Parameters param = CorrelationParams(proc, m, 0);
            // Column mode 2 gives one correlation per category entry, named with the entry as a
            // suffix.
            param.GetParamWithSubParams<int>("Column mode").Value = 2;
            Assert.Null(Run(proc, m, param));
            // Group a is c0–c2: values 1, 2, 3 against t 1, 2, 3, so r = 1.
            Assert.Equal(1, Numeric(m, "Pearson Corr.Coef. a", 0), 10);
            // Group b is c1, c3, c4: values 2, 1, 5 against t 2, 4, 5. Sxy = 3.667, Sxx = 4.667,
            // Syy = 8.667, so r = 3.667 / √40.44 ≈ 0.5766.
            Assert.Equal(0.5766, Numeric(m, "Pearson Corr.Coef. b", 0), 4);
        }

        [Fact]
        public void CorrelationPermutationPreservesGrouping()
        {
            IMatrixData m = Matrix(Enumerable.Range(0, 5).Select(i => "c" + i).ToArray(),
                new double[,] { { 1, 2, 3, 4, 6 }, { 3, 1, 2, 5, 4 }, { 1, 3, 2, 4, 5 } });
            m.AddNumericRow("t", "", new double[] { 1, 2, 3, 4, 5 });
            // Each column gets its own Rep entry, so every group holds one column.
            m.AddCategoryRow("Rep", "", Enumerable.Range(0, 5).Select(i => new[] { "r" + i }).ToArray());
            CorrelationTests proc = new CorrelationTests();
            Parameters param = CorrelationParams(proc, m, 2);
            Parameters perm = param.GetParamWithSubParams<int>("Type of association").GetSubParameters()
                .GetParamWithSubParams<int>("Use for truncation").GetSubParameters();
            perm.GetParam<int>("Number of randomizations").Value = 5;
            perm.GetParam<int>("Preserve grouping in randomizations").Value = 1;
            Assert.Null(Run(proc, m, param));
            // Single-column subgroups leave every permutation as it is, so the k-th smallest real
            // p-value meets 5 (k - 1) equal or smaller permuted ones: FDR (k - 1) / k.
            Assert.Equal(new[] { 0, 2 / 3.0, 0.5 }, Enumerable.Range(0, 3).Select(i => Numeric(m, "Pearson q-value", i)), new Tolerance());
            // A second category row where c0 is in both x and y, so columns do not split into
            // disjoint groups.
            m.AddCategoryRow("Overlap", "", new[] { new[] { "x", "y" }, new[] { "x" }, new[] { "y" }, new[] { "y" }, new[] { "x" } });
            // With the second category row present, value 2 selects that overlapping grouping,
            // which is rejected before any result is written.
            perm.GetParam<int>("Preserve grouping in randomizations").Value = 2;
            Assert.Equal("The grouping for randomizations is not unique", Run(proc, m, param));
        }

        [Fact]
        public void CorrelationNeedsNumericRow()
        {
            string err = null;
            // With no numeric row, GetParameters returns null and reports through err instead.
            Assert.Null(new CorrelationTests().GetParameters(Matrix(new[] { "A" }, new double[1, 1]), ref err));
            Assert.Equal("No numeric row is loaded.", err);
        }

        private static Parameters MultiDimParams(IMatrixData m)
        {
            Parameters param = Params(new MultiDimSignificance(), m);
            // Only the single column is used, with the standard covariance matrix.
            param.GetParam<int[]>("Columns").Value = new[] { 0 };
            param.GetParam<bool>("Use standard covariance matrix").Value = true;
            return param;
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void MultiDimSignificanceClassic(int truncation)
        {
            // Nine zeros and one 10: the lone outlier should be the only row flagged.
            IMatrixData m = Matrix(new[] { "x" }, new double[,] { { 0 }, { 0 }, { 0 }, { 0 }, { 0 }, { 0 }, { 0 }, { 0 }, { 0 }, { 10 } });
            Parameters param = MultiDimParams(m);
            param.GetParam<int>("Use for truncation").Value = truncation;
            Assert.Null(Run(new MultiDimSignificance(), m, param));
            Assert.Equal(0.1239, Numeric(m, "-Log Multidim. sig. p-value", 0), 4);
            Assert.Equal(2.3539, Numeric(m, "-Log Multidim. sig. p-value", 9), 4);
            // The same rows are flagged whichever truncation is used, as both InlineData cases
            // check.
            Assert.Equal(new[] { 9 }, Enumerable.Range(0, 10).Where(i => Category(m, "Multidim significant", i).Length > 0));
        }

        [Theory]
        [InlineData("Columns", "", "Please select some columns.")]
        [InlineData("Quantile", " ", "The 'Quantile' parameter is empty.")]
        [InlineData("Quantile", "0.75 * m", "'0.75 * m' is not a valid quantile function. Unknown name 'm'.")]
        [InlineData("Quantile", "0.75 * (n", "'0.75 * (n' is not a valid quantile function. ')' expected at position 10.")]
        [InlineData("Iterations", "0", "Iterations has to be larger than 1")]
        public void MultiDimSignificanceErrors(string name, string value, string error)
        {
            IMatrixData m = Matrix(new[] { "x" }, new double[,] { { 0 }, { 1 }, { 2 } });
            Parameters param = MultiDimParams(m);
            // ValueText sets the parameter from text, so malformed input reaches the processing's
            // own checks. The quantile parser reports unknown names and the position where it
            // expected ')'.
            param.GetParam(name).ValueText = value;
            Assert.Equal(error, Run(new MultiDimSignificance(), m, param));
        }

        [Fact]
        public void ForwardReverse()
        {
            // 50 points of normal noise (sd 0.2, the normal quantiles of (i + 0.5) / 50, the y values
            // shuffled against x), then the outliers.
            double Z(double q) => Enumerable.Range(0, 60).Aggregate((lo: -10.0, hi: 10.0), (b, _) =>
                Distributions.Normal((b.lo + b.hi) / 2, true) < q ? ((b.lo + b.hi) / 2, b.hi) : (b.lo, (b.lo + b.hi) / 2)).lo;
            // Z, defined above, inverts the normal CDF by 60 halvings of [-10, 10], returning the
            // lower bound.
            double[,] v = new double[53, 2];
            for (int i = 0; i < 50; i++)
            {
                v[i, 0] = 0.2 * Z((i + 0.5) / 50);
                // 17 and 50 share no factor, so (17i + 25) mod 50 visits each of 0..49 once. The y
                // values are therefore the same quantiles as x in another order.
                v[i, 1] = 0.2 * Z(((17 * i + 25) % 50 + 0.5) / 50);
            }
            // (3, −3) and (−3, 3) lie far off the diagonal; (3, 3) lies along it.
            v[50, 0] = 3; v[50, 1] = -3;
            v[51, 0] = -3; v[51, 1] = 3;
            v[52, 0] = 3; v[52, 1] = 3;
            IMatrixData m = Matrix(new[] { "F", "R" }, v);
            m.AddStringColumn("Id", "", Enumerable.Range(0, 53).Select(i => "p" + i).ToArray());
            m.AddCategoryRow("C", "", new[] { new[] { "x" }, new[] { "y" } });
            ForwardReverseAnalysis proc = new ForwardReverseAnalysis();
            Assert.Null(Run(proc, m, Params(proc, m), out IMatrixData[] suppl));
            Assert.Equal(new[] { "log pval", "angles", "log ratio", "log ratio1", "log ratio2", "q-value" }, m.ColumnNames);
            // Only the two off-diagonal outliers remain. Their projection (F − R)/√2 is ±6/√2,
            // while (3, 3) projects to 0.
            Assert.Equal(2, m.RowCount);
            // The log p-value column is signed: far below −10 for p50 and far above 10 for p51.
            Assert.True(m.Values.Get(0, 0) < -10 && m.Values.Get(1, 0) > 10);
            // Log ratio is (3 − (−3))/√2 ≈ 4.2426; log ratio1 and log ratio2 are the F and R
            // values. Row 1 mirrors row 0.
            Assert.Equal(new[] { 0, 4.2426, 3, -3 }, new[] { 1, 2, 3, 4 }.Select(j => m.Values.Get(0, j)), new Tolerance());
            Assert.Equal(new[] { 0, -4.2426, -3, 3 }, new[] { 1, 2, 3, 4 }.Select(j => m.Values.Get(1, j)), new Tolerance());
            Assert.Equal(new[] { "p50", "p51" }, m.StringColumns[m.StringColumnNames.IndexOf("Id")]);
            // The Sample column names the column pair as F_R, and the category row C is carried
            // over unchanged.
            Assert.Equal(new[] { "F_R", "F_R" }, m.StringColumns[m.StringColumnNames.IndexOf("Sample")]);
            Assert.Equal(new[] { "x", "y" }, Category(m, "C", 0));
            // The first supplementary table has one column per pair and holds 1 for each kept row,
            // keyed by Id.
            Assert.Equal(new double[,] { { 1 }, { 1 } }, suppl[0].Values.ToArray2D());
            Assert.Equal(new[] { "F_R" }, suppl[0].ColumnNames);
            Assert.Equal(new[] { "p50", "p51" }, suppl[0].StringColumns[0]);
        }

        [Theory]
        [InlineData("Normal upper", 1.959964, 0, 0.025)]
        [InlineData("Normal lower", -1, 0, 0.1586553)]
        [InlineData("t upper", 2.228139, 10, 0.025)]
        [InlineData("t lower", -3.4641016, 2, 0.0370900)]
        [InlineData("chisq upper", 9.21, 2, 0.0100022)]
        [InlineData("chisq lower", 3.841459, 1, 0.95)]
        [InlineData("tukey upper", 15.588, 2, 3.85e-4)]
        [InlineData("qtukey", 0.95, 2, 3.9265)]
        [InlineData("qtukey", 0.95, 3, 4.3392)]
        [InlineData("qtukey infinite df", 0.95, 2, 2.7718)]
        [InlineData("Kolmogorov upper", 0.5, 0, 0.96395)]
        [InlineData("Kolmogorov upper", 1.36, 0, 0.04949)]
        public void DistributionValues(string function, double x, double arg, double expected)
        {
            double value;
            switch (function)
            {
                case "Normal upper": value = Distributions.Normal(x, false); break;
                case "Normal lower": value = Distributions.Normal(x, true); break;
                case "t upper": value = Distributions.StudentT(x, arg, false); break;
                case "t lower": value = Distributions.StudentT(x, arg, true); break;
                case "chisq upper": value = NumR.Pchisq(x, arg, false, false); break;
                case "chisq lower": value = NumR.Pchisq(x, arg, true, false); break;
                // Ptukey is given one range, arg degrees of freedom and 4 means.
                case "tukey upper": value = NumR.Ptukey(x, 1, arg, 4, false, false); break;
                // The degrees of freedom are set to twice the number of means.
                case "qtukey": value = NumR.Qtukey(x, 1, arg, 2 * arg, true, false); break;
                case "qtukey infinite df": value = NumR.Qtukey(x, 1, arg, 1e6, true, false); break;
                default: value = KolmogorovSmirnovTest.KolmogorovUpperTail(x); break;
            }
            // Compares the ratio to 1 at 3 decimals, a relative check, so tiny upper tails such as
            // 3.85e-4 are held to the same precision.
            Assert.Equal(1, value / expected, 3);
        }

        [Fact]
        public void WilcoxonExactSides()
        {
            // {1,2,3} against 0 has all ranks positive, so W = 1 + 2 + 3 = 6. Of the 2³ equally
            // likely sign patterns only one reaches 6, giving right 1/8, two-sided 1/4 and left 1.
            new WilcoxonSignedRankTest().Test(new double[] { 1, 2, 3 }, 0, out double w, out _, out double both, out double right,
                out double left, out double diff, 0, out _, out _, out _);
            Assert.Equal(new[] { 6, 0.25, 0.125, 1, 2 }, new[] { w, both, right, left, diff });
        }

        [Fact]
        public void BenjaminiHochberg()
        {
            // The NaN is left out, so m = 4. Sorted p 0.01, 0.03, 0.04, 0.5 give p·4/rank = 0.04,
            // 0.06, 0.0533, 0.5. The running minimum from the top lowers 0.06 to 0.0533, and only
            // 0.04 falls below 0.05.
            string[][] sig = PerseusPluginUtils.CalcBenjaminiHochbergFdr(new[] { 0.01, 0.04, 0.03, 0.5, double.NaN }, 0.05, out double[] q);
            Assert.Equal(new[] { 0.04, 0.16 / 3, 0.16 / 3, 0.5, double.NaN }, q, new Tolerance());
            Assert.Equal(new[] { 1, 0, 0, 0, 0 }, sig.Select(s => s.Length));
        }

        private class Tolerance : System.Collections.Generic.IEqualityComparer<double>
        {
            /// <summary>
            /// Absolute tolerance 1e-4; NaN matches only NaN.
            /// </summary>
            public bool Equals(double a, double b) => double.IsNaN(a) ? double.IsNaN(b) : Math.Abs(a - b) < 1e-4;
            /// <summary>
            /// A constant hash keeps equal-by-tolerance values in the same bucket, as Equals
            /// requires.
            /// </summary>
            public int GetHashCode(double d) => 0;
        }
    }
}
