/*
 * Flags rows as multivariate outliers across a chosen set of numeric columns. ProcessData reads
 * and checks the parameters, parses the quantile text into a Function and hands the selected
 * columns to CalculatePvalues. CalculatePvalues calls CalcMultidimSignificance once per iteration,
 * each time with a new seed, and keeps each row's median p-value. Each call fits a center and a
 * covariance, either classic or MCD, and turns squared Mahalanobis distances into chi-square
 * upper-tail p-values. The p-values are then thresholded directly or through Benjamini-Hochberg
 * FDR, optionally converted to -log10, and appended to the input matrix as one numeric column and
 * one category column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Api;
using BaseLibS.Calc;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Num.Matrix;
using BaseLibS.Num.Test;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PerseusPluginLib.Utils;
using Utils.Num;

namespace PluginBase.Outlier {
    /// <summary>
    /// Works on the input matrix in place and produces no supplementary tables or documents, which
    /// matches NumSupplTables being 0.
    /// </summary>
    public class MultiDimSignificance: IMatrixProcessing {
        public bool HasButton => false;
        public Bitmap2 DisplayImage => null;
        public string[] HelpDocuments => new string[0];
        public int NumDocuments => 0;
        public string[] HelpSupplTables => new string[0];
        public int NumSupplTables => 0;
        public string Name => "Multidimensional significance";
        public string Heading => "Outliers";
        public bool IsActive => true;
        public float DisplayRank => 2;

        public string Url => "http://manual.example/doku.php?id=perseus:internal:activities:MatrixProcessing:Outliers:" +
            "MultiDimSignificance";

        public string Description => "Determines which values are significant outliers relative to a multivariate " +
            "distribution of data points.";

        public string HelpOutput => "A numerical column is added containing the significance value. Furthermore, a " +
            "categorical column is added indicating by '+' if a row is significant.";

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo) {
            var columns = param.GetParam<int[]>("Columns").Value;
            // Each validation failure sets ErrString and returns before anything is added to
            // mdata, so a rejected run leaves the matrix unchanged.
            if (columns.Length == 0) {
                processInfo.ErrString = "Please select some columns.";
                return;
            }
            var standardCovariance = param.GetParam<bool>("Use standard covariance matrix").Value;
            // Index 0 selects p values and 1 selects FDR; any other index maps to OFF, which
            // reaches the exception in the switch below.
            var testTruncation = param.GetParam<int>("Use for truncation").Value == 0 ? TestTruncation.PVAL : (param.GetParam<int>("Use for truncation").Value ==
                1 ? TestTruncation.FDR : TestTruncation.OFF);
            var thresholdVal = param.GetParam<double>("Threshold value").Value;
            // parse the quantile function
            string quantFuncStr = param.GetParam<string>("Quantile").Value;
            // The text is trimmed before the check, so an entry of only spaces is rejected as
            // empty.
            if (string.IsNullOrEmpty(quantFuncStr.Trim())) {
                processInfo.ErrString = "The 'Quantile' parameter is empty.";
                return;
            }
            string errMsg = null;
            // The quantile expression may use n and p; it is passed to the robust covariance fit
            // as the subset-size function.
            var quantFun = Function.CreateFromString(quantFuncStr.Trim(), new[] {"n", "p"}, new string[0], ref errMsg);
            // Either a reported error message or a null result counts as a parse failure, and the
            // error text is appended to the message shown.
            if (errMsg != null || quantFun == null) {
                processInfo.ErrString = "'" + quantFuncStr + "' is not a valid quantile function. " + errMsg;
                return;
            }
            int iterations = param.GetParam<int>("Iterations").Value;
            // Values below 1 are rejected, so at least one fit runs and every row's median in
            // CalculatePvalues has at least one value.
            if (iterations < 1) {
                processInfo.ErrString = "Iterations has to be larger than 1";
                return;
            }
            // Only the chosen columns are kept, in the order they were selected, while all rows
            // stay, so the p-values line up with the rows of mdata.
            var subdata = mdata.Values.ExtractColumns(columns);
            // When the -Log10 option is chosen, significance is still taken from the raw p-values
            // below, because the transform comes after this step.
            var pvals = CalculatePvalues(subdata, iterations, standardCovariance, quantFun);
            double[] fdr = null;
            string[][] isSig;
            switch (testTruncation) {
                case TestTruncation.PVAL:
                    // isSig holds one category array per row, in the same order as pvals, and
                    // becomes the significance column below.
                    isSig = PerseusPluginUtils.CalcPvalueSignificance(pvals, thresholdVal); break;
                case TestTruncation.FDR:
                    isSig = PerseusPluginUtils.CalcBenjaminiHochbergFdr(pvals, thresholdVal, out fdr); break;
                default:
                    throw new Exception("Never get here.");
            }
            string colName = "Multidim. sig. p-value";
            bool trans = param.GetParam<bool>("-Log10").Value;
            if (trans) {
                colName = "-Log " + colName;
                for (int i = 0; i < pvals.Length; i++) {
                    // A p-value of 0 is raised to double.Epsilon, so the -log10 output stays
                    // finite.
                    pvals[i] = -Math.Log10(Math.Max(pvals[i], double.Epsilon));
                }
            }
            // Only the p-value column, or its -log10, and the significance column are added; the
            // q-values that FDR mode writes into fdr are not stored.
            mdata.AddNumericColumn(colName, "", pvals);
            mdata.AddCategoryColumn("Multidim significant", "", isSig);
        }

        /// <summary>
        /// Repeats the fit with different seeds and reports the median p-value per row, which makes
        /// the result less sensitive to one random MCD subset.
        /// </summary>
        private static double[] CalculatePvalues(MatrixIndexer r, int iterations, bool standardCovariance, Function f) {
            // Laid out as one array per row with one slot per iteration, so each row's median is
            // taken across its own iteration results; for example, iterations of 0.2, 0.01 and
            // 0.05 give a median of 0.05.
            double[][] values = new double[r.RowCount][];
            for (int j = 0; j < r.RowCount; j++) {
                values[j] = new double[iterations];
            }
            // Seeding with the iteration count makes repeated runs with the same settings give the
            // same p-values.
            var rand = new Random(iterations);
            for (int j = 0; j < iterations; j++) {
                // rand.Next() draws a different seed for each iteration from the seeded generator,
                // so each fit can pick different random subsets.
                var subres = CalcMultidimSignificance(r, standardCovariance, f, rand.Next());
                for (int i = 0; i < subres.Length; i++) {
                    values[i][j] = subres[i];
                }
            }
            var res = new double[r.RowCount];
            for (int i = 0; i < r.RowCount; i++) {
                res[i] = ArrayUtils.Median(values[i]);
            }
            return res;
        }

        private static double[] CalcMultidimSignificance(MatrixIndexer mdata, bool standardCovariance, Function f, int seed) {
            // Copies the indexer into a dense array, because CovRob and Mahalanobis below take a
            // double[,].
            double[,] data = new double[mdata.RowCount, mdata.ColumnCount];
            for (int i = 0; i < data.GetLength(0); i++) {
                for (int j = 0; j < data.GetLength(1); j++) {
                    data[i, j] = mdata.Get(i, j);
                }
            }
            // CLASSIC uses the ordinary covariance over all rows; MCD fits on a subset so outliers
            // have less pull on the estimate.
            CovRobMethod method = standardCovariance ? CovRobMethod.CLASSIC : CovRobMethod.MCD;
            // Both start as null and are filled by CovRob through ref; they are local, so no
            // iteration starts from an earlier fit.
            double[] center = null;
            double[,] cov = null;
            // f is the parsed quantile expression that sets the subset size for the robust fit.
            LqsR.CovRob(ref center, ref cov, data, method, f, false, "best", seed);
            var dist2 = LqsR.Mahalanobis(data, center, cov);
            var res = new double[dist2.Length];
            // Example with two columns: a squared distance of about 5.99 gives an upper-tail p of
            // about 0.05, and larger distances give smaller p-values.
            for (int i = 0; i < res.Length; i++) {
                // The degrees of freedom equal the number of selected columns, matching the
                // dimension of the squared Mahalanobis distance.
                res[i] = NumR.Pchisq(dist2[i], mdata.ColumnCount, false, false);
            }
            return res;
        }

        /// <summary>
        /// Builds the dialog from the current column names; no columns are preselected, so a run
        /// fails with an error until the user picks some.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
            List<string> colnames = mdata.ColumnNames;
            // Truncation defaults to index 1, which is FDR, and the quantile defaults to 0.75 * n,
            // which gives 75 when n is 100.
            return new Parameters(
                new MultiChoiceParam("Columns") {Values = colnames, Help = "Columns for which the multidimensional " +
                    "significance should be calculated."},
                new SingleChoiceParam("Use for truncation") {
                    Value = 1,
                    Values = new[] { "P value", "Benjamini-Hochberg FDR" },
                    Help = "Choose here whether the truncation should be based on the p values or if the Benjamini " +
                        "Hochberg correction for multiple hypothesis testing should be applied."
                },
                new DoubleParam("Threshold value", 0.05) {
                    Help = "Rows with a test result below this value are reported as significant. Depending on the " +
                        "choice made above this threshold value is applied to the p value or to the Benjamini Hochberg " +
                        "FDR."
                },new BoolParam("Use standard covariance matrix") {
                    Help = "If checked, no attempt is made to calculate a covariance matrix that is not affected by " +
                        "outliers but just the standard covariance matrix over all datapoints is calculates."},
                new StringParam("Quantile", "0.75 * n"),
                new BoolParam("-Log10") {
                    Value = true,
                    Help = "Indicate here whether the p value or -Log10 of the p value should be reported in the " +
                        "output matrix."},
                new IntParam("Iterations", 1) {Help = "Run the outlier detection multiple times and use the median " +
                    "p-value."}
            );
        }
    }
}
