/*
 * Finds, for each chosen pair of forward and reverse columns, the rows whose two values are
 * outliers of that pair's robust two-dimensional distribution, then replaces the matrix with one
 * row per hit (row, pair). ProcessData reads the column pairs and the truncation settings. It fits
 * a minimum covariance determinant estimate to each pair's complete rows and turns squared
 * Mahalanobis distances into chi-square p values. Hits are filtered by p value or
 * Benjamini-Hochberg FDR and then by angle, and collected in parallel lists. It then snapshots the
 * original annotations, clears the matrix, writes the hit table with those annotations, and builds
 * a supplementary 0/1 table of outlier rows against pairs, where GetCatRow and CreateCatCol merge
 * category-row entries of a pair's two columns.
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
    public class ForwardReverseAnalysis: IMatrixProcessing {
        public bool HasButton => false;
        public Bitmap2 DisplayImage => null;
        public string[] HelpDocuments => new string[0];
        public int NumDocuments => 0;
        public string[] HelpSupplTables => new[] {""};
        public int NumSupplTables => 1;
        public string Name => "Forward-reverse analysis";
        public string Heading => "Outliers";
        /// <summary>
        /// The analysis is offered only when the build is not the public version.
        /// </summary>
        public bool IsActive => !Utils.BuildType.publicVersion;
        public float DisplayRank => 3;

        public string Url => "http://manual.example/doku.php?id=perseus:bioinformatics:activities:MatrixProcessing:Outliers:" +
            "ForwardReverseAnalysis";

        public string Description => "Determines which values are significant outliers relative to a 2D " +
            "distribution of data points.";

        public string HelpOutput => "A numerical column is added containing the significance value. Furthermore, a " +
            "categorical column is added indicating by '+' if a row is significant.";

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents,
            ProcessInfo processInfo) {
            // Forward and reverse selections are paired by position, so the i-th forward column
            // goes with the i-th reverse column. Both lists must therefore have the same length
            // and at least one entry.
            var forwCols = param.GetParam<int[]>("Forward columns").Value;
            var revCols = param.GetParam<int[]>("Reverse columns").Value;
            if (forwCols.Length != revCols.Length) {
                processInfo.ErrString = "Number of forward and reverse columns must be equal.";
                return;
            }
            if (forwCols.Length == 0) {
                processInfo.ErrString = "Please specify some columns.";
                return;
            }
            // Choice index 0 selects p values and 1 selects Benjamini-Hochberg FDR; any other
            // index maps to OFF, which the switch below meets with its default case.
            var testTruncation = param.GetParam<int>("Use for truncation").Value == 0 ? TestTruncation.PVAL : (param.GetParam<int>("Use for truncation").Value ==
                1 ? TestTruncation.FDR : TestTruncation.OFF);
            var thresholdVal = param.GetParam<double>("Threshold value").Value;
            var maxAngle = param.GetParam<double>("Max angle").Value;
            // These lists grow in step, one entry per hit, so the same position in each refers to
            // the same hit; fdrs is filled only in FDR mode.
            var colIndList = new List<int>();
            var rowIndList = new List<int>();
            var values = new List<double>();
            var fdrs = new List<double>();
            var angles = new List<double>();
            var ratiosNorm = new List<double>();
            var ratiosLn1 = new List<double>();
            var ratiosLn2 = new List<double>();
            var stringColumns = new List<string>[mdata.StringColumnCount];
            for (int i = 0; i < mdata.StringColumnCount; i++) {
                stringColumns[i] = new List<string>();
            }
            var catColumns = new List<string[]>[mdata.CategoryColumnCount];
            for (int i = 0; i < mdata.CategoryColumnCount; i++) {
                catColumns[i] = new List<string[]>();
            }
            var sampleCol = new List<string>();
            var colInds = new List<int[]>();
            // Declared outside the pair loop and passed by ref, so from the second pair on, CovRob
            // receives whatever center and covariance the previous pair's call left in them.
            double[] center = null;
            double[,] cov = null;
            for (int i = 0; i < forwCols.Length; i++) {
                int indF = forwCols[i];
                int indR = revCols[i];
                var vals1 = mdata.Values.GetColumn(indF);
                var vals2 = mdata.Values.GetColumn(indR);
                // Only rows with both a forward and a reverse value enter the fit; validVals maps
                // a position in data back to the original row index.
                var validVals = new List<int>();
                for (int j = 0; j < vals1.Length; j++) {
                    if (!double.IsNaN(vals1[j]) && !double.IsNaN(vals2[j])) {
                        validVals.Add(j);
                    }
                }
                var data = new double[validVals.Count, 2];
                for (int j = 0; j < validVals.Count; j++) {
                    int ind = validVals[j];
                    data[j, 0] = vals1[ind];
                    data[j, 1] = vals2[ind];
                }
                double[] pvals;
                try {
                    // Robust center and scatter are fitted, then each point's squared distance to
                    // that center is taken, as the chi-square step with 2 degrees of freedom
                    // expects.
                    LqsR.CovRob(ref center, ref cov, data, CovRobMethod.MCD, null, false, "best", 7);
                    double[] dist2 = LqsR.Mahalanobis(data, center, cov);
                    pvals = new double[dist2.Length];
                    for (int j = 0; j < pvals.Length; j++) {
                        // Upper-tail chi-square probability with 2 degrees of freedom, so a larger
                        // distance gives a smaller p value.
                        pvals[j] = NumR.Pchisq(dist2[j], 2, false, false);
                    }
                } catch (Exception) {
                    pvals = new double[validVals.Count];
                    for (int j = 0; j < pvals.Length; j++) {
                        pvals[j] = 1;
                    }
                }
                double[] fdr = null;
                string[][] indSelRows;
                switch (testTruncation) {
                    case TestTruncation.PVAL:
                        indSelRows = PerseusPluginUtils.CalcPvalueSignificance(pvals, thresholdVal);
                        break;
                    case TestTruncation.FDR:
                        indSelRows = PerseusPluginUtils.CalcBenjaminiHochbergFdr(pvals, thresholdVal, out fdr); break;
                    default:
                        throw new Exception("Never get here.");
                }
                // j indexes indSelRows, pvals, data and validVals alike; rows whose entry is empty
                // are skipped.
                for (int j = 0; j < indSelRows.Length; j++) {
                    if (indSelRows[j].Length == 0) {
                        continue;
                    }
                    // A p value of 0 gives negative infinity here, which is replaced by a large
                    // finite negative number.
                    var val = Math.Log10(pvals[j]);
                    if (double.IsNegativeInfinity(val)) {
                        val = -NumR.DBL_MAX_EXP / 2;
                    }
                    double x = data[j, 0];
                    double y = data[j, 1];
                    double norm = Math.Sqrt(x * x + y * y);
                    // Shifting by 45 degrees maps the anti-diagonal direction (1, -1) to 0 and the
                    // diagonal (1, 1) to 90; Atan2 gives (-180, 180], so the sum lies in (-135,
                    // 225].
                    double angle = Math.Atan2(y, x) / Math.PI * 180 + 45;
                    // Wraps (-135, -90) up to (225, 270), leaving every angle in [-90, 270].
                    if (angle < -90) {
                        angle += 360;
                    }
                    // Mirrors angles above 90 onto [-90, 90) and flips the signs of value and norm
                    // to mark the side. Example: x = -2, y = 2 gives 135 + 45 = 180, so angle
                    // becomes 0, norm -2.83 and the log p turns positive; x = 2, y = -2 gives
                    // angle 0, norm 2.83 and a negative log p.
                    if (angle > 90) {
                        val = -val;
                        angle = 180 - angle;
                        norm *= -1;
                    }
                    // Drops hits near the diagonal x = y; with the default 50, a point at (1, 1)
                    // with angle 90 is dropped while (2, -2) at angle 0 is kept.
                    if (Math.Abs(angle) > maxAngle) {
                        continue;
                    }
                    // The pair position i is stored, not a matrix column index, together with the
                    // original row.
                    colIndList.Add(i);
                    rowIndList.Add(validVals[j]);
                    values.Add(val);
                    if (testTruncation == TestTruncation.FDR) {
                        fdrs.Add(fdr[j]);
                    }
                    angles.Add(angle);
                    ratiosNorm.Add(norm);
                    ratiosLn1.Add(x);
                    ratiosLn2.Add(y);
                    // Annotations are copied from the original row, so a row that is a hit in
                    // several pairs appears once per pair.
                    for (int k = 0; k < mdata.StringColumnCount; k++) {
                        stringColumns[k].Add(mdata.StringColumns[k][validVals[j]]);
                    }
                    for (int k = 0; k < mdata.CategoryColumnCount; k++) {
                        catColumns[k].Add(mdata.GetCategoryColumnEntryAt(k, validVals[j]));
                    }
                    // colInds keeps the pair's two matrix column indices for merging category rows
                    // into columns later.
                    sampleCol.Add(mdata.ColumnNames[forwCols[i]] + "_" + mdata.ColumnNames[revCols[i]]);
                    colInds.Add(new int[] {forwCols[i], revCols[i]});
                }
            }
            // Columns are log p (sign-flipped on the mirrored side), angle, signed norm, forward
            // value, reverse value and, in FDR mode, the q-value as a sixth column.
            var newData = new double[values.Count, testTruncation == TestTruncation.FDR ? 6 : 5];
            for (int i = 0; i < values.Count; i++) {
                newData[i, 0] = values[i];
                newData[i, 1] = angles[i];
                newData[i, 2] = ratiosNorm[i];
                newData[i, 3] = ratiosLn1[i];
                newData[i, 4] = ratiosLn2[i];
                if (testTruncation == TestTruncation.FDR) {
                    newData[i, 5] = fdrs[i];
                }
            }
            // Copies of the original annotations are taken before Clear, because the hit table and
            // the supplementary table still need them; rowNames holds the original main column
            // names.
            var colNames = new List<string>(mdata.StringColumnNames);
            var catColNames = new List<string>(mdata.CategoryColumnNames);
            var strColumns = new List<string[]>(mdata.StringColumns);
            var rowNames = new List<string>(mdata.ColumnNames);
            var catRowNames = new List<string>(mdata.CategoryRowNames);
            var catRows = new string[mdata.CategoryRowCount][][];
            for (int i = 0; i < catRows.Length; i++) {
                catRows[i] = mdata.GetCategoryRowAt(i);
            }
            var catCols = new string[mdata.CategoryColumnCount][][];
            for (int i = 0; i < catCols.Length; i++) {
                catCols[i] = mdata.GetCategoryColumnAt(i);
            }
            mdata.Clear();
            mdata.Values.Set(newData);
            // Quality and imputation are set to zero and false arrays of the same shape as
            // newData.
            mdata.Quality.Set(new double[newData.GetLength(0), newData.GetLength(1)]);
            mdata.IsImputed.Set(new bool[newData.GetLength(0), newData.GetLength(1)]);
            mdata.ColumnNames = new List<string>(new[] {"log pval", "angles", "log ratio", "log ratio1", "log ratio2"});
            mdata.ColumnDescriptions = new List<string>(new[] {"log pval", "angles", "log ratio", "log ratio1", "log ratio2"});
            if (testTruncation == TestTruncation.FDR) {
                mdata.ColumnNames.Add("q-value");
                mdata.ColumnDescriptions.Add("q-value");
            }
            // Each original string and category column is added back holding only the entries
            // collected for the hits.
            for (int i = 0; i < stringColumns.Length; i++) {
                mdata.AddStringColumn(colNames[i], colNames[i], stringColumns[i].ToArray());
            }
            for (int i = 0; i < catColumns.Length; i++) {
                mdata.AddCategoryColumn(catColNames[i], catColNames[i], catColumns[i].ToArray());
            }
            mdata.AddStringColumn("Sample", "Sample", sampleCol.ToArray());
            // Each original category row becomes a category column: for each hit, CreateCatCol
            // merges that row's entries at the pair's forward and reverse columns.
            for (int i = 0; i < catRowNames.Count; i++) {
                mdata.AddCategoryColumn(catRowNames[i], catRowNames[i], CreateCatCol(catRows[i], colInds));
            }
            // supplementary outliers x conditions table
            int[] outlierRows = ArrayUtils.UniqueValues(rowIndList);
            int[] outlierPairs = ArrayUtils.UniqueValues(colIndList);
            double[,] outlCondVal = new double[outlierRows.Length, outlierPairs.Length];
            int nv = 0;
            // Marks 1 at (row, pair) for every hit, leaving other cells 0. Array.BinarySearch
            // finds positions only in an ascending array, so this relies on UniqueValues returning
            // sorted values.
            while (nv < colIndList.Count) {
                int rowPos = Array.BinarySearch(outlierRows, rowIndList[nv]);
                int pairPos = Array.BinarySearch(outlierPairs, colIndList[nv]);
                outlCondVal[rowPos, pairPos] = 1;
                nv++;
            }
            IMatrixData suppl = PerseusFactory.CreateMatrixData();
            suppl.Values.Set(outlCondVal);
            suppl.Quality.Set(new double[outlCondVal.GetLength(0), outlCondVal.GetLength(1)]);
            suppl.IsImputed.Set(new bool[outlCondVal.GetLength(0), outlCondVal.GetLength(1)]);
            supplTables = new[] {suppl};
            string[] condiRowNames = new string[outlierPairs.Length];
            for (int i = 0; i < condiRowNames.Length; i++) {
                // outlierPairs holds pair positions, not matrix column indices, so they are mapped
                // through forwCols and revCols to rebuild the pair name.
                condiRowNames[i] = rowNames[forwCols[outlierPairs[i]]] + "_" + rowNames[revCols[outlierPairs[i]]];
            }
            suppl.ColumnNames = condiRowNames.ToList();
            suppl.ColumnDescriptions = condiRowNames.ToList();
            // The supplementary table carries the original rows' full string and category entries,
            // picked out at the outlier rows.
            for (int i = 0; i < colNames.Count; i++) {
                suppl.AddStringColumn(colNames[i], colNames[i],
                    ArrayUtils.SubArray(strColumns[i], outlierRows));
            }
            for (int i = 0; i < catColNames.Count; i++) {
                suppl.AddCategoryColumn(catColNames[i], catColNames[i],
                    ArrayUtils.SubArray(catCols[i], outlierRows));
            }
            // Category rows are merged per pair with GetCatRow, then reduced to the pairs with
            // hits, matching the column order of outlierPairs.
            for (int i = 0; i < catRowNames.Count; i++) {
                suppl.AddCategoryRow(catRowNames[i], catRowNames[i],
                    ArrayUtils.SubArray(GetCatRow(catRows[i], forwCols, revCols), outlierPairs));
            }
        }

        /// <summary>
        /// For each pair position, merges the distinct values of the category row at that pair's
        /// forward and reverse matrix columns.
        /// </summary>
        private static string[][] GetCatRow(string[][] catRow, int[] forwCols, int[] revCols) {
            string[][] res = new string[forwCols.Length][];
            for (int i = 0; i < res.Length; i++) {
                res[i] = ArrayUtils.UniqueValues(ArrayUtils.Concat(catRow[forwCols[i]], catRow[revCols[i]]));
            }
            return res;
        }

        /// <summary>
        /// For each hit, merges the distinct values of the category row at the two matrix columns
        /// stored in colInds, so the result lines up with the hit rows.
        /// </summary>
        private static string[][] CreateCatCol(string[][] catRow, List<int[]> colInds) {
            string[][] res = new string[colInds.Count][];
            for (int i = 0; i < res.Length; i++) {
                res[i] = ArrayUtils.UniqueValues(ArrayUtils.Concat(ArrayUtils.SubArray(catRow, colInds[i])));
            }
            return res;
        }

        /// <summary>
        /// Defaults alternate columns: with six columns the pairs are (0,1), (2,3) and (4,5); an
        /// odd column count leaves one more forward than reverse column, which ProcessData reports
        /// as an error.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
            var forwList = new List<int>();
            var revList = new List<int>();
            for (int i = 0; i < mdata.ColumnNames.Count; i++) {
                if (i % 2 == 0) {
                    forwList.Add(i);
                } else {
                    revList.Add(i);
                }
            }
            // Truncation defaults to index 1, Benjamini-Hochberg FDR, with threshold 0.05 and a
            // maximum angle of 50 degrees.
            return new Parameters(
                new MultiChoiceParam("Forward columns") {Values = mdata.ColumnNames, Value = forwList.ToArray(), Help = ""},
                new MultiChoiceParam("Reverse columns") {Values = mdata.ColumnNames, Value = revList.ToArray(), Help = ""},
                new SingleChoiceParam("Use for truncation") {
                    Value = 1,
                    Values = new[] {"P value", "Benjamini-Hochberg FDR"},
                    Help = "Choose here whether the truncation should be based on the p values or if the Benjamini " +
                        "Hochberg correction for multiple hypothesis testing should be applied."
                },
                new DoubleParam("Threshold value", 0.05) {
                    Help = "Rows with a test result below this value are reported as significant. Depending on the " +
                        "choice made above this threshold value is applied to the p value or to the Benjamini Hochberg " +
                        "FDR."
                },
                new DoubleParam("Max angle", 50));
        }
    }
}
