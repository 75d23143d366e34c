/*
 * Runs a one-sample test on each row of the main matrix against a fixed value and appends the
 * result columns to the same matrix. GetParameters builds the dialog: a choice between one set of
 * columns or groups from a category row, the null value, the test with its own options, the
 * truncation rule, a -Log10 switch and a suffix. ProcessData reads these back by the same names
 * and index positions and resolves the column sets through GetColInds. It then picks the test,
 * side and S0, and calls OneSampleTest1 once per column set. OneSampleTest1 tests each row on its
 * finite values only, and adds p-value, optional q-value, difference and significance columns.
 */
using System;
using System.Collections.Generic;
using BaseLibS.Graph;
using BaseLibS.Num.Test.Univariate;
using BaseLibS.Num.Test.Univariate.OneSample;
using BaseLibS.Num;
using BaseLibS.Num.Test;
using BaseLibS.Param;
using Utils.Num.Test.Univariate.OneSample;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using BaseLibS.Api;

namespace PluginBase.Test {
    public class OneSampleTestProcessing : IMatrixProcessing {

        public bool HasButton => true;
        public Bitmap2 DisplayImage => BaseLib.Graphic.GraphUtils.ToBitmap2(Properties.Resources.p1);
        public string Description => "One sample-test for determining if the mean is significantly different from a fixed value (typically 0).";
        public string HelpOutput => "Two numerical columns are added, one containing the p value, the other containing the difference between the mean and the fixed value (which is usually 0). " +
            "In addition there is a categorical column added in which it is indicated by a '+' when the row is significant with respect to the specified criteria.";
        public string Url => "http://wiki.example/doku.php?id=perseus:user:activities:MatrixProcessing:Tests:OneSampleTestProcessing";
        public string[] HelpSupplTables => new string[0];
        public int NumSupplTables => 0;
        public string Name => "One-sample tests";
        public string Heading => "Tests";
        public bool IsActive => true;
        public float DisplayRank => 0;
        public string[] HelpDocuments => new string[0];
        public int NumDocuments => 0;

        public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
            return GetParametersImpl(mdata, ref errorString, false);
        }

        /// <summary>
        /// Shared builder. GetParameters always passes isVolcano false, which gives the
        /// p-value/Benjamini-Hochberg truncation choice, while true gives the choice that offers
        /// only the permutation set. The parameter names used here are the keys ProcessData looks
        /// up, so a rename here needs the same change there.
        /// </summary>
        internal static Parameters GetParametersImpl(IMatrixData mdata, ref string errorString, bool isVolcano) {
            return new Parameters(
                GetGroupingParameter(mdata),
                new DoubleParam("Value", 0) { Help = "The null hypothesis is that the mean is equal to this value." },
                GetTestParam(),
                GetTruncationParam(mdata, isVolcano, false),
                new BoolParam("-Log10", true) { Help = "Indicate here whether the p-value or -Log10 of the p-value should be reported in the output matrix." },
                new StringParam("Suffix") { Help = "This suffix will be attached to newly generated columns. That way columns from multiple runs of the test can be distinguished more easily." }
            );
        }

        /// <summary>
        /// Builds a single choice in which the selected index also picks the matching sub-parameter
        /// set. All three sets are built, but only the ones for the mode are attached. Volcano mode
        /// offers only the permutation set at index 0. Otherwise index 0 is the plain p-value
        /// threshold and index 1, the default, is Benjamini-Hochberg with a q-value switch.
        /// </summary>
        internal static Parameter GetTruncationParam(IMatrixData mdata, bool isVolcano, bool hasPreserveGrouping) {
            Parameters valuesParams = new Parameters(
                new DoubleParam("Threshold p-value", 0.05) {
                    Help = "Rows with a test result below this value are reported as significant. Depending on the choice made above this threshold value is applied to the p value " +
                    "or to the Benjamini Hochberg or permutation-based FDR."
                }
            );
            Parameters fdrBenjaminiParams = new Parameters(
                new DoubleParam("FDR", 0.05) {
                    Help = "Rows with a test result below this value are reported as significant. Depending on the choice made above this threshold value is applied to the p value " +
                    "or to the Benjamini Hochberg or permutation-based FDR."
                },
                new BoolParam("Report q-value", true) {
                    Help = "If true, for each test a column will be reported containing q-values. Filtering the table on these q-values is equivalent to applying the correponding " +
                    "FDR threshhold."
                }
            );

            List<Parameter> permutations = new List<Parameter>(
                new Parameter[] {
                    new DoubleParam("FDR", 0.05) {
                        Help = "Rows with a test result below this value are reported as significant. Depending on the choice made above this threshold value is applied to the p value " +
                        "or to the Benjamini Hochberg or permutation-based FDR."
                    },
                    new BoolParam("Report q-value", true)
                    {
                        Help = "If true, for each test a column will be reported containing q-values. " +
                        "Filtering the table on these q-values is equivalent to applying the correponding FDR threshhold."
                    },
                    new IntParam("Number of randomizations", 250) {
                        Help = "This is the number of randomizations used to generate a null distribution for calculating the permutation based FDR."
                    }
                });
            if (hasPreserveGrouping) {
                // "<None>" is prepended, so choice 0 means no preserved grouping and choice k
                // refers to category row k-1.
                permutations.Add(new SingleChoiceParam("Preserve grouping in randomizations") {
                    Values = ArrayUtils.Concat(new[] { "<None>" }, mdata.CategoryRowNames),
                    Help = "Specify here if a subgroup structure should be preserved during randomizations."
                });
            }
            if (isVolcano) {
                return new SingleChoiceWithSubParams("Use for truncation") {
                    Value = 0,
                    Values = new[] { "Permutation-based FDR" },
                    SubParams = new[] { new Parameters(permutations) },
                    Help = "The truncation is based on a permutation-based FDR.",
                    ParamNameWidth = 195,
                    TotalWidth = 800
                };
            } else {
                // ProcessData maps index 0 to PVAL and index 1 to BH, so the order of Values and
                // SubParams must stay in step with that mapping.
                return new SingleChoiceWithSubParams("Use for truncation") {
                    Value = 1,
                    Values = new[] { "p-value", "Benjamini-Hochberg FDR" },
                    SubParams = new[] { valuesParams, fdrBenjaminiParams },
                    Help = "Choose here whether the truncation should be based on the p values, if the Benjamini Hochberg correction for multiple hypothesis testing should be applied, or if a " +
                    "permutation-based FDR is calculated.",
                    ParamNameWidth = 195,
                    TotalWidth = 800
                };
            }
        }

        /// <summary>
        /// Index 0 offers a multi-choice of main columns, all selected by default, which are tested
        /// together as one set. Index 1 offers a category row and, for that row, a multi-choice of
        /// its groups, each of which is tested separately. GetColInds reads both by the same names
        /// and index positions.
        /// </summary>
        private static Parameter GetGroupingParameter(IDataWithAnnotationRows mdata) {
            SingleChoiceWithSubParams colsOrGroup = new SingleChoiceWithSubParams("Select") {
                Values = new[] { "Columns for single test", "Groups" }
            };

            colsOrGroup.SubParams = new[] {
                new Parameters(
                    new MultiChoiceParam("Columns") {
                        Value = ArrayUtils.ConsecutiveInts(mdata.ColumnNames.Count),
                        Values = mdata.ColumnNames,
                        Help = "Select here from which columns the values for the test should be taken."
                    }
                ),
                new Parameters(
                    new SingleChoiceWithSubParams("Grouping") {
                        Values = mdata.CategoryRowNames,
                        SubParams = GetGroupParameters(mdata),
                        Help = "The grouping(s) of columns to be used in the test. Each test takes two groups as input. Multiple tests can be performed simultaneously by specifying more than one pair of groups.",
                        ParamNameWidth = 120,
                        TotalWidth = 680
                    }
                )
            };

            colsOrGroup.ParamNameWidth = 120;
            colsOrGroup.TotalWidth = 800;
            return colsOrGroup;
        }

        /// <summary>
        /// Holds one Groups parameter per category row, indexed like CategoryRowNames so that the
        /// Grouping choice shows the matching set. The list is the row's distinct values in
        /// first-seen order, and GetColInds rebuilds it the same way, so stored indices map back to
        /// the same names. new int[1] preselects the first group, index 0.
        /// </summary>
        private static Parameters[] GetGroupParameters(IDataWithAnnotationRows mdata) {
            var p = new Parameters[mdata.CategoryRowCount];
            for (int i = 0; i < p.Length; i++) {
                string[] values = ArrayUtils.UniqueValuesPreserveOrder(ArrayUtils.Concat(mdata.GetCategoryRowAt(i)));
                p[i] = new Parameters(
                    new MultiChoiceParam("Groups") {
                        Values = values,
                        Value = new int[1],
                        Help = "One-sample tests are performed for all groups selected here."
                    }
                );
            }
            return p;
        }

        private static SingleChoiceWithSubParams GetTestParam() {
            //Add SubParam for each possible test
            Parameters[] subParams = new Parameters[OneSampleTests.allNames.Length];
            // subParams is filled in step with OneSampleTests.allNames while reading allTests at
            // the same index, so allTests must have at least as many entries as allNames.
            for (int i = 0; i < subParams.Length; i++) {
                subParams[i] = GetTestSubParams(OneSampleTests.allTests[i]);
            }
            //Build parameter
            return new SingleChoiceWithSubParams("Test") {
                Values = OneSampleTests.allNames,
                Help = "Select here the kind of test.",
                SubParams = subParams,
                ParamNameWidth = 120,
                TotalWidth = 800
            };
        }

        /// <summary>
        /// Only the options a test supports are offered: S0 when HasS0 is set and Side when
        /// HasSides is set, so a test with neither gets an empty set. ProcessData reads these back
        /// only under the same HasS0 and HasSides checks.
        /// </summary>
        internal static Parameters GetTestSubParams(UnivariateTest test) {
            //Determine which arguments make sense for this particular test
            List<Parameter> subParams = new List<Parameter>();
            if (test.HasS0) {
                subParams.Add(new DoubleParam("S0", 0) {
                    Help = "Artificial within groups variance. It controls the relative importance of t-test p value and difference between means. At s0=0 only the p-value matters, while at " +
                    "nonzero s0 also the difference of means plays a role. See Tusher, Tibshirani and Chu (2001) PNAS 98, pp5116-21 for details."
                });
            }
            if (test.HasSides) {
                // The order Both, Right, Left matches ProcessData's mapping of index 0, 1 and 2 to
                // TestSide.BOTH, RIGHT and LEFT.
                subParams.Add(new SingleChoiceParam("Side") {
                    Values = new[] { "Both", "Right", "Left" },
                    Help = "'Both' stands for the two-sided test in which the the null hypothesis can be rejected regardless of the direction of the effect. 'Left' and 'Right' are the respective one sided tests."
                });
            }
            //Build parameters
            return new Parameters(subParams);
        }

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        /// <summary>
        /// Returns the column index sets to test, with one label per set through names. Column mode
        /// returns a single set with an empty label. Group mode returns one set per selected group,
        /// labelled by the group name.
        /// </summary>
        private static int[][] GetColInds(Parameters param, IDataWithAnnotationRows mdata, out string[] names) {
            ParameterWithSubParams<int> colsorGroup = param.GetParamWithSubParams<int>("Select");
            switch (colsorGroup.Value) {
                case 0:
                    int[] inds = colsorGroup.GetSubParameters().GetParam<int[]>("Columns").Value;
                    names = new[] { "" };
                    return new[] { inds };
                case 1:
                    ParameterWithSubParams<int> grouping = colsorGroup.GetSubParameters().GetParamWithSubParams<int>("Grouping");
                    int groupingInd = grouping.Value;
                    Parameters subParams = grouping.GetSubParameters();
                    int[] groupIndices = subParams.GetParam<int[]>("Groups").Value;
                    string[][] annotationRow = mdata.GetCategoryRowAt(groupingInd);
                    // This must mirror GetGroupParameters exactly so that the stored Groups
                    // indices resolve to the same names. For example, row values [A], [B], [A]
                    // give [A, B], and index 1 means B.
                    string[] allGroups = ArrayUtils.UniqueValuesPreserveOrder(ArrayUtils.Concat(mdata.GetCategoryRowAt(groupingInd)));
                    names = ArrayUtils.SubArray(allGroups, groupIndices);
                    // ProcessData indexes this result by position in names, so it must hold one
                    // index array per name in that order.
                    int[][] result = PerseusPluginUtils.GetMainColIndices(annotationRow, names);
                    return result;
            }
            throw new Exception("Never get here.");
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents, ProcessInfo processInfo) {
            int[][] colInds = GetColInds(param, mdata, out string[] names);
            // An empty Groups selection yields no sets at all. For a non-empty result, the next
            // check looks only at the first set, which in column mode is the only one.
            if (colInds.Length == 0) {
                processInfo.ErrString = "No group has been selected";
                return;
            }
            if (colInds[0].Length == 0) {
                processInfo.ErrString = "No columns have been selected";
                return;
            }
            double value = param.GetParam<double>("Value").Value;
            ParameterWithSubParams<int> truncation = param.GetParamWithSubParams<int>("Use for truncation");
            // Index 0 maps to PVAL and index 1 to BH, the two entries of the non-volcano
            // truncation choice. Any other index falls through to PERM, which OneSampleTest1
            // rejects with an exception.
            TestTruncation truncationType = truncation.Value == 0 ? TestTruncation.PVAL : (truncation.Value == 1 ? TestTruncation.BH : TestTruncation.PERM);
            // The p-value choice names its threshold "Threshold p-value" while the FDR choices
            // name it "FDR", so the key depends on the mode.
            double threshold = truncationType == TestTruncation.PVAL ? truncation.GetSubParameters().GetParam<double>("Threshold p-value").Value : truncation.GetSubParameters().GetParam<double>("FDR").Value;
            // q-values are produced only on the Benjamini-Hochberg path. The && also keeps the
            // lookup from running against the p-value sub-parameters, which have no "Report
            // q-value" entry.
            bool reportQvalue = truncationType == TestTruncation.BH && truncation.GetSubParameters().GetParam<bool>("Report q-value").Value;
            string suffix = param.GetParam<string>("Suffix").Value;
            ParameterWithSubParams<int> test = param.GetParamWithSubParams<int>("Test");
            OneSampleTest t;
            // The index comes from the Test choice built from OneSampleTests.allNames, and cases 0
            // to 2 here decide which implementation runs for each index.
            switch (test.Value) {
                case 0:
                    t = new OneSampleTTest();
                    break;
                case 1:
                    t = new WilcoxonSignedRankTest();
                    break;
                case 2:
                    t = new KolmogorovSmirnovTest();
                    break;
                default:
                    throw new Exception("Never get here.");
            }
            // A test without sides has no Side parameter, so ind stays 0 and the side becomes
            // BOTH.
            int ind = 0;
            if (t.HasSides) {
                ind = test.GetSubParameters().GetParam<int>("Side").Value;
            }
            TestSide side;
            switch (ind) {
                case 0:
                    side = TestSide.BOTH;
                    break;
                case 1:
                    side = TestSide.RIGHT;
                    break;
                case 2:
                    side = TestSide.LEFT;
                    break;
                default:
                    throw new Exception("Never get here.");
            }
            // s0 stays 0 when the test has no S0 option.
            double s0 = 0.0;
            if (t.HasS0) {
                s0 = test.GetSubParameters().GetParam<double>("S0").Value;
            }
            bool log = param.GetParam<bool>("-Log10").Value;
            for (int seqNum = 0; seqNum < names.Length; seqNum++) {
                // The appended label is a space, then the user suffix, then the set name. For
                // example, suffix "run1" and group "A" give " run1A", and in column mode the empty
                // name leaves " run1".
                OneSampleTest1(colInds[seqNum], value, truncationType, threshold, reportQvalue, t, side, log, mdata, s0, " " + suffix + names[seqNum]);
            }
        }


        /// <summary>
        /// Fills per-row p-values and differences, decides significance from the S0 variants, then
        /// appends columns in this order: p-value, optional q-value, difference, significance.
        /// </summary>
        private static void OneSampleTest1(int[] colInd1, double value, TestTruncation truncation, double threshold, bool reportQvalue, OneSampleTest test, TestSide side,
            bool log, IMatrixData data, double s0, string suffix) {
            double[] pvalue = new double[data.RowCount];
            double[] pvalue2 = new double[data.RowCount];
            double[] diff = new double[data.RowCount];
            for (int i = 0; i < data.RowCount; i++) {
                // Only finite values reach the test, so v1 can be shorter than colInd1 or even
                // empty.
                double[] v1 = GetValues(i, colInd1, data);
                // The test writes diff[i] directly, and the statistic and the unnamed output are
                // discarded.
                test.Test(v1, value, out double tStat, out _, out double pValueTwoSided, out double pValueOneSidedRight, out double pValueOneSidedLeft, out diff[i], s0, out double pValueTwoSided2, out double pValueOneSidedRight2, out double pValueOneSidedLeft2);
                pvalue[i] = side == TestSide.BOTH ? pValueTwoSided : (side == TestSide.RIGHT ? pValueOneSidedRight : pValueOneSidedLeft);
                // pvalue2 holds the S0-modified p-values: they give the significance and the
                // q-values, while the output column reports the plain pvalue.
                pvalue2[i] = side == TestSide.BOTH ? pValueTwoSided2 : (side == TestSide.RIGHT ? pValueOneSidedRight2 : pValueOneSidedLeft2);
            }
            double[] qvals = null;
            string[][] sig;
            switch (truncation) {
                case TestTruncation.PVAL:
                    sig = PerseusPluginUtils.CalcPvalueSignificance(pvalue2, threshold);
                    break;
                case TestTruncation.BH:
                    // qvals is assigned only here, so it stays null in p-value mode and no q-value
                    // column is added.
                    sig = PerseusPluginUtils.CalcBenjaminiHochbergFdr(pvalue2, threshold, out qvals);
                    break;
                case TestTruncation.PERM:
                    throw new Exception("Permutation based FDR is not implemented.");
                default:
                    throw new Exception("Never get here.");
            }
            string pval = test.Name + " p-value";
            // The log transform runs after significance has been decided and changes only the
            // reported pvalue. For example, 0.001 becomes 3, and a p-value of 0 becomes positive
            // infinity.
            if (log) {
                pval = "-Log " + pval;
                for (int i = 0; i < pvalue.Length; i++) {
                    pvalue[i] = -Math.Log10(pvalue[i]);
                }
            }
            data.AddNumericColumn(pval + suffix, "", pvalue);
            if (reportQvalue && qvals != null) {
                data.AddNumericColumn(test.Name + " q-value" + suffix, "", qvals);
            }
            data.AddNumericColumn(test.Name + " Difference" + suffix, "", diff);
            data.AddCategoryColumn(test.Name + " Significant" + suffix, "", sig);
        }

        /// <summary>
        /// Collects the row's entries from the given columns in column order, skipping NaN and both
        /// infinities.
        /// </summary>
        private static double[] GetValues(int row, IEnumerable<int> cols, IMatrixData data) {
            List<double> res = new List<double>();
            foreach (int i in cols) {
                double d = data.Values.Get(row, i);
                if (!double.IsNaN(d) && !double.IsInfinity(d)) {
                    res.Add(d);
                }
            }
            return res.ToArray();
        }
    }
}
