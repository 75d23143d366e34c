/*
 * Replaces the main matrix with pairwise post hoc comparisons between the groups of one category
 * row, computed row by row. In each row, groups with fewer than two finite values are dropped. If
 * at least two groups remain, the pooled within-group variance is computed and every pair is
 * compared with a Tukey–Kramer statistic against a critical value at level 1 - FDR. The output has
 * one column per group holding signed -Log10 p-values from significant pairs, plus a text column
 * listing those pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Api;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Param;
using BaseLibS.Util;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using Utils.Num;

namespace PluginBase.Test {
    public class PostHocTests : IMatrixProcessing {
        public bool HasButton => false;
        public Bitmap2 DisplayImage => null;
        public string Name => "Post hoc tests";
        public string Heading => "Tests";
        public bool IsActive => true;
        public float DisplayRank => 12;
        public string[] HelpSupplTables => new string[0];
        public int NumSupplTables => 0;
        public string[] HelpDocuments => new string[0];
        public int NumDocuments => 0;
        public string Url => "http://wiki.example/doku.php?id=perseus:user:activities:MatrixProcessing:Tests:PostHocTests";
        public string Description => "Post-hoc analysis is performed, e.g. on the significant findings of an ANOVA test.";
        public string HelpOutput => "";

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
            return new Parameters(
                new SingleChoiceParam("Grouping") {
                    Values = mdata.CategoryRowNames
                },
                new DoubleParam("FDR", 0.05)
            );
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents, ProcessInfo processInfo) {
            double fdr = param.GetParam<double>("FDR").Value;
            int catrow = param.GetParam<int>("Grouping").Value;
            string[][] anno = mdata.GetCategoryRowAt(catrow);
            string[] names = ArrayUtils.UniqueValuesPreserveOrder(ArrayUtils.Concat(anno));
            int[][] cols = PerseusPluginUtils.GetMainColIndices(anno, names);
            // This is the level for the critical value; for example, an FDR of 0.05 gives q =
            // 0.95.
            double q = 1 - fdr;
            double[,] values = new double[mdata.RowCount, names.Length];
            // Holds a list of significant pair labels per row. It stays null for rows with none,
            // which become an empty string in the output.
            var sig = new List<string>[mdata.RowCount];
            for (int i = 0; i < mdata.RowCount; i++) {
                var dist = new double[cols.Length][];
                for (int k = 0; k < dist.Length; k++) {
                    dist[k] = GetValues(i, cols[k], mdata);
                }
                var goodinds = new List<int>();
                for (int k = 0; k < dist.Length; k++) {
                    // A group needs at least two values to contribute to the within-group
                    // variance, so smaller groups are dropped. goodinds keeps the original indices
                    // of the groups that remain.
                    if (dist[k].Length > 1) {
                        goodinds.Add(k);
                    }
                }
                dist = ArrayUtils.SubArray(dist, goodinds.ToArray());
                int m = dist.Length;
                // With fewer than two usable groups there is no pair to compare, so the row keeps
                // zeros and gets no pair label.
                if (m < 2) {
                    continue;
                }
                double[] means = new double[m];
                int n = 0;
                for (int k = 0; k < m; k++) {
                    means[k] = ArrayUtils.Mean(dist[k]);
                    n += dist[k].Length;
                }
                double mse = 0;
                for (int k = 0; k < m; k++) {
                    for (int l = 0; l < dist[k].Length; l++) {
                        mse += (dist[k][l] - means[k]) * (dist[k][l] - means[k]);
                    }
                }
                // Every kept group has at least two values, so df = n - m is at least m and
                // therefore positive. For example, groups of 3, 3 and 4 values give n = 10, m = 3
                // and df = 7.
                var df = n - m;
                mse /= df;
                // Groups are reordered by ascending mean, so in each pair the group at k > l has
                // the larger or equal mean and t is never negative. groupInds maps each sorted
                // position back to the original group index used for names and output columns.
                int[] order = ArrayUtils.Order(means);
                int[] groupInds = ArrayUtils.SubArray(goodinds, order);
                means = ArrayUtils.SubArray(means, order);
                dist = ArrayUtils.SubArray(dist, order);
                for (int l = 0; l < means.Length; l++) {
                    for (int k = l + 1; k < means.Length; k++) {        //k>l
                        // Tukey–Kramer form: the mean difference divided by sqrt(MSE/2 * (1/n_l +
                        // 1/n_k)), which allows groups of unequal size.
                        double t = (means[k] - means[l]) / Math.Sqrt(0.5 * mse * (1.0 / dist[l].Length + 1.0 / dist[k].Length));
                        double tt = NumR.Qtukey(q, 1, means.Length, df, true, false);
                        double p = 1 - NumR.Ptukey(t, 1, means.Length, df, true, false);
                        if (t > tt) {
                            if (sig[i] == null) {
                                sig[i] = new List<string>();
                            }
                            // The label is the higher-mean group, an underscore, then the
                            // lower-mean group.
                            sig[i].Add(names[groupInds[k]] + "_" + names[groupInds[l]]);
                            double value = -Math.Log10(p);
                            // Each cell keeps the strongest significant comparison its group takes
                            // part in. The value is positive when the group had the higher mean in
                            // that pair and negative when it had the lower. For example, p = 0.001
                            // gives 3 for the higher group and -3 for the lower one.
                            if (value > Math.Abs(values[i, groupInds[k]])) {
                                values[i, groupInds[k]] = value;
                            }
                            if (value > Math.Abs(values[i, groupInds[l]])) {
                                values[i, groupInds[l]] = -value;
                            }
                        }
                    }
                }
            }
            // The main matrix becomes rows by groups, and annotation rows are cleared because they
            // described the old columns. Column names and descriptions are then set to the group
            // names.
            mdata.Values.Set(values);
            mdata.ClearAnnotationRows();
            mdata.ColumnNames = new List<string>(names);
            mdata.ColumnDescriptions = new List<string>(names);
            var cv = new string[sig.Length];
            for (int i = 0; i < cv.Length; i++) {
                cv[i] = sig[i] == null ? "" : StringUtils.Concat(";", sig[i]);
            }
            mdata.AddStringColumn("Significant pairs", "Significant pairs", cv);
        }

        private static double[] GetValues(int row, IEnumerable<int> cols, IMatrixData data) {
            var res = new List<double>();
            foreach (int i in cols) {
                double d = data.Values.Get(row, i);
                if (!(double.IsNaN(d) || double.IsInfinity(d))) {
                    res.Add(d);
                }
            }
            return res.ToArray();
        }
    }
}
