/*
 * Runs a principal component analysis on a Perseus matrix and can test categorical annotations for
 * enrichment along the top components. AnalyzeData reads and validates the values, centres each
 * row over the columns, and decomposes the result with NumUtil.SingularValueDecomposition. It then
 * ranks components by singular value, turns those values into percent variance and fixes each
 * component's sign. For each tested component, every term of every categorical column splits the
 * rows into members and non-members, and the groups are compared per term in parallel. Hits that
 * pass a p-value or Benjamini-Hochberg cutoff are gathered into a CorrelationResult and passed
 * with the matrices to PcaResult.
 */
using System;
using System.Collections.Generic;
using BaseLib.Graphic;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Param;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using PluginBase.Annot;
using PluginBase2.Properties;
using Utils.Num;

namespace PluginBase2.Pca {
    // Assumes that columns contain the analyzed entities,
    //  rows are annotating attributes
    public class PrincipalComponentAnalysis : IMatrixAnalysis {
        public bool HasButton => true;
        public Bitmap2 DisplayImage => GraphUtils.ToBitmap2(Resources.pca);
        public string Description => "Visualize the projection of the data set defined by PCA in 1, 2 and 3 dimensional viewers.";
        public string Heading => "Clustering/PCA";
        public string Name => "Principal component analysis";
        public bool IsActive => true;
        public float DisplayRank => 5;
        public string Url => "http://docs.example/doku.php?id=perseus:user:activities:MatrixAnalysis:ClusteringPCA:PrincipalComponentAnalysis";

        /// <summary>
        /// Sets no limit of its own; the term tests run on processInfo.NumThreads threads.
        /// </summary>
        public int GetMaxThreads(Parameters parameters) {
            return int.MaxValue;
        }

        /// <summary>
        /// The "Relative enrichment" choices start with "&lt;None&gt;" ahead of the string columns,
        /// which is why AnalyzeData subtracts 1 from the chosen index.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
            return new Parameters(
                new BoolWithSubParams("Category enrichment in components") {
                    Help = "Each term in all categorical columns will be tested for enrichment at high or low values in the loadings for the first few components.",
                    SubParamsTrue = new Parameters(
                        new IntParam("Number of components", 5),
                        new SingleChoiceWithSubParams("Cutoff method", 1) {
                            Values = new[] {"p-value", "Benjamini-Hochberg"},
                            SubParams = new[] {
                                new Parameters(new DoubleParam("p-value threshold", 0.05)),
                                new Parameters(new DoubleParam("Benjamini-Hochberg FDR", 0.05))
                            }
                        },
                        new SingleChoiceParam("Relative enrichment") {
                            Values = ArrayUtils.Concat(new[] {"<None>"}, mdata.StringColumnNames),
                            Help = "All rows having the same identifier will be counted as one entity in the enrichment test. The main application is for posttranslational modification sites. Then one should select here peotein or gene identifiers. This will make sure that multiple sites from the same protein (or gene) are counted only once for the enrichment analysis."
                        })
                }
            );
        }

        public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) {
            if (mdata.ColumnCount == 0) {
                processInfo.ErrString = "Data contains no expression columns.";
                return null;
            }

            // Defaults for when enrichment is off: zero components means nothing is tested, and
            // collapseColumn -1 means no collapsing.
            int numComponents = 0;
            int collapseColumn = -1;
            bool benjaminiHochberg = false;
            double threshold = double.NaN;
            ParameterWithSubParams<bool> enrich = param.GetParamWithSubParams<bool>("Category enrichment in components");
            if (enrich.Value) {
                numComponents = enrich.GetSubParameters().GetParam<int>("Number of components").Value;
                // Index 0 is "<None>" and becomes -1; index 2 selects string column 1.
                collapseColumn = enrich.GetSubParameters().GetParam<int>("Relative enrichment").Value - 1;
                ParameterWithSubParams<int> cutoff = enrich.GetSubParameters().GetParamWithSubParams<int>("Cutoff method");
                // Choice 1, the default, is Benjamini-Hochberg; any other choice uses the raw
                // p-value threshold.
                benjaminiHochberg = cutoff.Value == 1;
                threshold = benjaminiHochberg
                    ? cutoff.GetSubParameters().GetParam<double>("Benjamini-Hochberg FDR").Value
                    : cutoff.GetSubParameters().GetParam<double>("p-value threshold").Value;
            }

            // Infinite values also set hasNan, and the whole analysis stops with an error instead
            // of skipping the row.
            double[,] a = GetExpressionDataDouble(mdata, out bool hasNan);
            if (hasNan) {
                processInfo.ErrString = "The expression data contains invalid values.";
                return null;
            }

            // Centres each row over the columns: a row [1, 2, 3] has mean 2 and becomes [-1, 0,
            // 1], and 2 is kept in means.
            double[] means = new double[a.GetLength(0)];
            for (int i = 0; i < a.GetLength(0); i++) {
                double m = 0;
                for (int j = 0; j < a.GetLength(1); j++) {
                    m += a[i, j];
                }

                m /= a.GetLength(1);
                for (int j = 0; j < a.GetLength(1); j++) {
                    a[i, j] -= m;
                }

                means[i] = m;
            }

            // a is passed by ref and, from here on, is used as the per-row component matrix (the
            // loadings); w holds the singular values and v the per-column vectors.
            NumUtil.SingularValueDecomposition(ref a, out double[] w, out double[,] v);
            // Scales column j of v by singular value j, so projections carry the component's
            // magnitude.
            for (int i = 0; i < v.GetLength(0); i++) {
                for (int j = 0; j < v.GetLength(1); j++) {
                    v[i, j] *= w[j];
                }
            }

            // Sorts components by falling singular value and drops the last: w = [3, 1, 2] gives
            // ascending order [1, 2, 0], reversed [0, 2, 1], cut to [0, 2].
            int[] order = ArrayUtils.Order(w);
            ArrayUtils.Revert(order);
            Array.Resize(ref order, order.Length - 1);
            // Enrichment runs only on the first numComponents ranked components; when numComponents is 0, no
            // component is tested.
            int[] usedIndices = numComponents < order.Length ? ArrayUtils.SubArray(order, numComponents) : order;
            // Groups the rows by the chosen identifier column, so rows that share an identifier
            // are tested as one entity.
            int[][] collapse = null;
            if (collapseColumn >= 0) {
                collapse = NumUtils.CalcCollapse(mdata.StringColumns[collapseColumn]);
            }

            // Singular values become percent variance: w = [3, 1] squares to [9, 1], sum 10,
            // giving [90, 10]. The order was computed beforehand, but squaring keeps it because
            // singular values are non-negative.
            double sumW = 0;
            for (int i = 0; i < w.Length; i++) {
                w[i] *= w[i];
                sumW += w[i];
            }

            for (int i = 0; i < w.Length; i++) {
                w[i] *= 100d / sumW;
            }

            // The sign of a component is arbitrary, so each is flipped when its largest-magnitude
            // projection entry is negative. Flipping the matching columns of a and v together
            // keeps their product unchanged.
            for (int i = 0; i < v.GetLength(1); i++) {
                if (LargestIsNegative(v, i)) {
                    for (int j = 0; j < a.GetLength(0); j++) {
                        a[j, i] *= -1;
                    }

                    for (int j = 0; j < v.GetLength(0); j++) {
                        v[j, i] *= -1;
                    }
                }
            }

            // This runs after the sign flip, so the mean differences have the sign of the loadings
            // shown.
            CorrelationResult correlationResult = CalcCorrelations(a, usedIndices, mdata, threshold, benjaminiHochberg, collapse, processInfo.NumThreads);
            return new PcaResult(a, w, v, order, mdata, correlationResult, means);
        }

        /// <summary>
        /// Picks the entry with the largest absolute value in column col: [0.2, -0.9, 0.5] picks
        /// -0.9, so the result is true.
        /// </summary>
        private static bool LargestIsNegative(double[,] v, int col) {
            double[] a = new double[v.GetLength(0)];
            for (int i = 0; i < a.Length; i++) {
                a[i] = Math.Abs(v[i, col]);
            }

            int[] order = ArrayUtils.Order(a);
            int max = order[order.Length - 1];
            return v[max, col] < 0;
        }

        /// <summary>
        /// Compares data1 (term members) with data2 (non-members). Either group with fewer than 3
        /// values gives p = 1 and difference 0. Otherwise diff is mean(data1) − mean(data2), and
        /// the p-value comes from the CalcU statistic through NormalApprox.
        /// </summary>
        internal static void Test(double[] data1, double[] data2, out double bothTails, out double diff) {
            if (data1.Length < 3 || data2.Length < 3) {
                bothTails = 1;
                diff = 0;
                return;
            }

            diff = ArrayUtils.Mean(data1) - ArrayUtils.Mean(data2);
            OneDimAnnotationEnrichment.CalcU(data1, data2, out double u, out double mu, out double sigma);
            NormalApprox(u, mu, sigma, out bothTails);
        }

        /// <summary>
        /// Standardises u to x = (u − mu) / sigma and doubles the smaller of the Errfunc values at
        /// −x and x, giving a two-sided value.
        /// </summary>
        internal static void NormalApprox(double u, double mu, double sigma, out double pe) {
            double x = (u - mu) / sigma;
            double p1 = Errfunc(-x);
            double p2 = Errfunc(x);
            pe = Math.Min(p2, p1) * 2;
        }

        private static double Errfunc(double z) {
            return NumUtils.Erffc(z / Math.Sqrt(2)) / 2;
        }

        /// <summary>
        /// Copies the matrix into a rows × columns array, but returns at the first NaN or infinite
        /// value with hasNan set and the array only partly filled.
        /// </summary>
        public static double[,] GetExpressionDataDouble(IMatrixData data, out bool hasNan) {
            double[,] a = new double[data.RowCount, data.ColumnCount];
            hasNan = false;
            for (int i = 0; i < a.GetLength(0); i++) {
                for (int j = 0; j < a.GetLength(1); j++) {
                    if (double.IsNaN(data.Values.Get(i, j)) || double.IsInfinity(data.Values.Get(i, j))) {
                        hasNan = true;
                        return a;
                    }

                    a[i, j] = data.Values.Get(i, j);
                }
            }

            return a;
        }

        /// <summary>
        /// Passes i, the position of the component within comps, not the component index itself, so
        /// stored hits refer to rank positions.
        /// </summary>
        private static CorrelationResult CalcCorrelations(double[,] a, IList<int> comps, IMatrixData matrixData,
            double threshold, bool benjaminiHochberg, int[][] collapse, int nthreads) {
            CorrelationResult result = new CorrelationResult();
            for (int i = 0; i < comps.Count; i++) {
                double[] c = new double[a.GetLength(0)];
                for (int j = 0; j < c.Length; j++) {
                    c[j] = a[j, comps[i]];
                }

                CalcCorrelations(result, i, c, threshold, benjaminiHochberg, matrixData, collapse, nthreads);
            }

            result.Sort();
            return result;
        }

        /// <summary>
        /// Runs the term tests for one component against each categorical column in turn, adding
        /// that column's hits to result.
        /// </summary>
        public static void CalcCorrelations(CorrelationResult result, int component, double[] values, double threshold,
            bool benjaminiHochberg, IMatrixData mdata, int[][] collapse, int nthreads) {
            for (int j = 0; j < mdata.CategoryColumnCount; j++) {
                CalcCorrelations(component, mdata.CategoryColumnNames[j], values,
                    mdata.GetCategoryColumnAt(j), threshold, benjaminiHochberg, result, collapse, nthreads);
            }
        }

        /// <summary>
        /// Splits the values by membership of term i and writes only slot i of the shared output
        /// arrays, so parallel calls for different terms never touch the same element.
        /// </summary>
        private static void TestTerm(int i, IList<double> values, IList<string[]> annot, IList<string> allTerms, double[] allPvals, double[] allDiffs, IList<int> allSize) {
            List<double> set1Values = new List<double>();
            List<double> set0Values = new List<double>();
            for (int j = 0; j < values.Count; j++) {
                // Array.BinarySearch needs each row's category array sorted in the default string
                // order; if it is not, members can be missed.
                int ind = Array.BinarySearch(annot[j], allTerms[i]);
                bool contains = ind >= 0;
                if (contains) {
                    set1Values.Add(values[j]);
                } else {
                    set0Values.Add(values[j]);
                }
            }

            double[] set1 = set1Values.ToArray();
            double[] set0 = set0Values.ToArray();
            Test(set1, set0, out allPvals[i], out allDiffs[i]);
            allSize[i] = set1Values.Count;
        }

        private static void CalcCorrelations(int component, string categoryName, double[] values, string[][] annot,
            double threshold, bool benjaminiHochberg, CorrelationResult result, int[][] collapse, int nthreads) {
            // With collapse set, both the categories and the loading values are reduced to one
            // entry per group before testing, and the two must stay aligned.
            if (collapse != null) {
                annot = PerseusPluginUtils.CollapseCatCol(annot, collapse);
                values = PerseusPluginUtils.CollapseNumCol(values, collapse);
            }

            string[] possibleTerms = GetAllTerms(annot);
            int termCount = possibleTerms.Length;
            double[] pvals = new double[termCount];
            double[] diffs = new double[termCount];
            int[] size = new int[termCount];
            // Work item for term i, run by ThreadDistributor over the term indices 0 to termCount
            // − 1.
            void Action(int i) {
                TestTerm(i, values, annot, possibleTerms, pvals, diffs, size);
            }

            ThreadDistributor td = new ThreadDistributor(nthreads, termCount, Action);
            td.Start();
            // These are Benjamini-Hochberg adjusted values: p·n/rank with the running minimum from
            // the largest p down, capped at 1, so tied p-values get the same value.
            PerseusPluginUtils.CalcBenjaminiHochbergFdr(pvals, threshold, out double[] padj);

            // The cutoff is inclusive: with threshold 0.05, a term with p exactly 0.05 is kept.
            List<int> keepList = new List<int>();
            for (int i = 0; i < termCount; i++) {
                if (benjaminiHochberg) {
                    if (padj[i] <= threshold) {
                        keepList.Add(i);
                    }
                } else {
                    if (pvals[i] <= threshold) {
                        keepList.Add(i);
                    }
                }
            }

            // All five arrays are cut with the same index list, so entry k still describes one
            // term.
            int[] keep = keepList.ToArray();
            pvals = ArrayUtils.SubArray(pvals, keep);
            diffs = ArrayUtils.SubArray(diffs, keep);
            padj = ArrayUtils.SubArray(padj, keep);
            possibleTerms = ArrayUtils.SubArray(possibleTerms, keep);
            size = ArrayUtils.SubArray(size, keep);
            result.Add(component, categoryName, possibleTerms, pvals, diffs, padj, size);
        }


        /// <summary>
        /// Union of all terms across the rows, sorted, with the empty term removed, so each term is
        /// tested once.
        /// </summary>
        private static string[] GetAllTerms(IEnumerable<string[]> annot) {
            HashSet<string> unionSet = new HashSet<string>();
            foreach (string[] t in annot) {
                unionSet.UnionWith(t);
            }

            string[] vals = ArrayUtils.ToArray(unionSet);
            Array.Sort(vals);
            vals = ArrayUtils.Remove(vals, "");
            return vals;
        }
    }
}
