/*
 * Runs a two-sample test on every row between two column groups and keeps the observed and the
 * s0-modified p-values. It then builds a null distribution by re-running the same test on
 * reshuffled column groupings, optionally moving whole preserved subgroups instead of single
 * columns. Observed and permuted p-values are pooled to find how many top-ranked rows pass the
 * requested FDR, and the test is asked for a cut-off curve at the matching threshold. AnalyzeData
 * reads the parameters and calls GetS0Data, where CalcPvals must run before GetData because
 * GetData copies the observed values. All randomizations draw from the one static seeded generator
 * r2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLib.Graphic;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Num.Test;
using BaseLibS.Num.Test.Univariate.TwoSample;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using Bitmap2 = BaseLibS.Graph.Bitmap2;
using Utils.Num.Test.Univariate.TwoSamples;

namespace PluginBase.Volcano{
    /// <summary>
    /// Holds the per-row results for one s0 value. Equality and hash use only s0, so two instances
    /// with the same s0 but different arrays compare equal. pvalsS0 and statS0 are indexed by row.
    /// pv pools the observed values with all permuted ones, and inds gives the row for each
    /// observed entry or -1 for a permuted one.
    /// </summary>
    [Serializable]
    public class S0Data{
        public readonly double s0;
        public double[] pvalsS0, statS0, pv;
        public int[] inds, orderPv, orderPvalsS0;

        public S0Data(double s0){
            this.s0 = s0;
        }

        public override bool Equals(object obj){
            var data = obj as S0Data;
            return data != null && Equals(data);
        }

        public bool Equals(S0Data other){
            if (other == null) return false;
            // double.Equals treats NaN as equal to NaN, so two instances with NaN s0 also compare
            // equal.
            return ReferenceEquals(this, other) || other.s0.Equals(s0);
        }

        /// <summary>
        /// Hashes the same single field that Equals compares, so equal instances get equal hashes.
        /// </summary>
        public override int GetHashCode(){
            return s0.GetHashCode();
        }
    }

    public class VolcanoPlotAnalysis : IMatrixAnalysis{
        /// <summary>
        /// The "Side" parameter value indexes this array, and GetParameters builds the choice list
        /// from the same array, so the UI order and the lookup order stay in step.
        /// </summary>
        private static readonly (string, TestSide)[] Sides = {("Both", TestSide.Both), ("Left", TestSide.Less), ("Right", TestSide.Greater)};

        private static readonly (string, TwoSampleTest)[] Tests ={ ("t-test", new TwoSampleTTest()) };

        /// <summary>
        /// Every permutation call in the process draws from this one generator, so the groupings a
        /// run gets depend on how many draws came before it.
        /// </summary>
        public static readonly Random2 r2 = new Random2(7);
        /// <summary>
        /// One randomized assignment of column indices to the two groups.
        /// </summary>
        public struct Permutation {
            public int[] group1;
            public int[] group2;

            public Permutation(int[] group1, int[] group2) {
                this.group1 = group1;
                this.group2 = group2;
            }
        }

        public bool HasButton => true;

        public Bitmap2 DisplayImage => GraphUtils.ToBitmap2(Properties.Resources.volcano);

        public string Description => "Visualize the results of a t-test in the form of a volcano plot. Determine significant data points with a permutation-based FDR calculation.";

        public string Heading => null;

        public string Name => "Volcano plot";

        public bool IsActive => true;

        public float DisplayRank => 1;

        public string Url => "http://perseusdocs.example/doku.php?id=perseus:user:activities:MatrixAnalysis:Misc:VolcanoPlotAnalysis";

        public int GetMaxThreads(Parameters parameters){
            return 1;
        }

        /// <summary>
        /// Returns null with ErrString set for every input error. Otherwise it hands the observed
        /// results and the permutation-based S0Data to VolcanoPlotResult.
        /// </summary>
        public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) {
            var paramWithSubParams = param.GetParamWithSubParams<int>("Grouping");
            var ind = paramWithSubParams.Value;
            var subp = paramWithSubParams.GetSubParameters();
            var sgroup1 = subp.GetParam<int>("First group (right)").StringValue;
            var sgroup2 = subp.GetParam<int>("Second group (left)").StringValue;
            if (sgroup1.Equals(sgroup2)) {
                processInfo.ErrString = "Please select two different groups.";
                return null;
            }

            var grouping = mdata.GetCategoryRowAt(ind);
            // One index array comes back per requested group name. Both arrays are sorted because
            // CompletelyContained binary-searches them.
            var ii = PerseusPluginUtils.GetMainColIndices(grouping, new[] {sgroup1, sgroup2});
            var colInds1 = ii[0];
            var colInds2 = ii[1];
            Array.Sort(colInds1);
            Array.Sort(colInds2);
            var fdr = param.GetParam<double>("FDR").Value;
            var s0 = param.GetParam<double>("S0").Value;
            var test = Tests[param.GetParam<int>("Test").Value].Item2;

            List<int[]> colIndsPreserve1 = null, colIndsPreserve2 = null;
            var nrand = param.GetParam<int>("Number of randomizations").Value;
            // Choice 0 is "<None>" in GetParameters, so subtracting one maps it to -1, which means
            // no preserved grouping.
            var preserveCatGrouping = param.GetParam<int>("Preserve grouping in randomizations").Value - 1;
            if (preserveCatGrouping >= 0){
                var preserveGrouping = mdata.GetCategoryRowAt(preserveCatGrouping);
                var cats = preserveGrouping.Concat().UniqueValuesPreserveOrder();
                var ii2 = PerseusPluginUtils.GetMainColIndices(preserveGrouping, cats);
                // A column listed under two categories appears twice here. For example, columns
                // {0,1} in A and {1,2} in B concatenate to four entries but only three unique
                // ones, which raises the error below.
                var colIndsPreserve = ii2.Concat();
                var all = colIndsPreserve.UniqueValues();
                if (colIndsPreserve.Length != all.Length){
                    processInfo.ErrString = "The grouping for randomizations is not unique";
                    return null;
                }
                // This compares counts only: the preserved categories must hold exactly as many
                // columns as the two compared groups together.
                if (colIndsPreserve.Length != colInds1.Length+colInds2.Length){
                    processInfo.ErrString = "The grouping for randomizations is not valid because it does not cover all samples.";
                    return null;
                }
                colIndsPreserve1 = new List<int[]>();
                colIndsPreserve2 = new List<int[]>();

                // Each preserved subgroup must sit wholly inside group 1 or wholly inside group 2,
                // so that permutations can move it as one block.
                foreach (var inds in ii2){
                    var group = DetermineGroup(colInds1, colInds2, inds);
                    if (group == 0){
                        processInfo.ErrString = "The grouping for randomizations is not hierarchical with respect to the main grouping.";
                        return null;
                    }
                    switch (group){
                        case 1:
                            colIndsPreserve1.Add(inds);
                            break;
                        case 2:
                            colIndsPreserve2.Add(inds);
                            break;
                    }
                }
            }

            var side = Sides[param.GetParam<int>("Side").Value].Item2;
            // Counts columns rather than the non-missing values in each row. Three columns per
            // group gives 3 + 3 - 2 = 4.0.
            var df = colInds1.Length + colInds2.Length - 2.0;
            var s0Data = GetS0Data(out var lgPvals, out var diffs, nrand, colIndsPreserve1, colIndsPreserve2, colInds1, colInds2, mdata, test, side, s0);
            return new VolcanoPlotResult(s0Data, mdata, lgPvals, diffs, fdr, s0, nrand, colIndsPreserve1, colIndsPreserve2, colInds1, colInds2, test, side, df, sgroup1, sgroup2);
        }

        /// <summary>
        /// Runs the full chain: mark significant rows, derive the threshold from the last
        /// significant rank, then ask the test for the curve at that threshold.
        /// </summary>
        public static double[][] GetCurve(S0Data s0Data, int nrand, double fdr, TwoSampleTest test, double df, double s0, TestSide side, double maxDiff, out bool[] isSignificant) {
            isSignificant = Significant(s0Data, nrand, fdr, out var lastind);
            var modPvalueThreshold = GetModPvalueThreshold(s0Data, lastind);
            return CalcCurve(test, modPvalueThreshold, df, s0, side, maxDiff);
        }

        /// <summary>
        /// Rows whose position in orderPvalsS0 is at most lastind are marked. When lastind is -1,
        /// no row is marked.
        /// </summary>
        public static bool[] Significant(S0Data s0Data, int nrand, double fdr, out int lastind){
            lastind = GetLastInd(s0Data, nrand, fdr);
            var isSignificant = new bool[s0Data.pvalsS0.Length];
            for (var ii = 0; ii <= lastind; ii++){
                isSignificant[s0Data.orderPvalsS0[ii]] = true;
            }
            return isSignificant;
        }
        public static S0Data GetS0Data(int nrand, IList<int[]> colIndsPreserve1, IList<int[]> colIndsPreserve2, int[] colInds1, int[] colInds2, IMatrixData mdata, TwoSampleTest test, TestSide side, double s0){
            return GetS0Data(out var lgPvals, out var diffs, nrand, colIndsPreserve1, colIndsPreserve2, colInds1, colInds2, mdata, test, side, s0);
        }

        /// <summary>
        /// The p-values are converted to -log10 only after both passes have run. A p-value of 0
        /// becomes positive infinity.
        /// </summary>
        public static S0Data GetS0Data(out double[] lgPvals, out double[] diffs, int nrand, IList<int[]> colIndsPreserve1, IList<int[]> colIndsPreserve2, int[] colInds1, int[] colInds2, IMatrixData mdata, TwoSampleTest test, TestSide side, double s0){
            var s0Data = new S0Data(s0);
            CalcPvals(s0Data, out lgPvals, out diffs, mdata, colInds1, colInds2, test, side, s0);
            GetData(s0Data, nrand, colIndsPreserve1, colIndsPreserve2, colInds1, colInds2, mdata, test, side, s0);
            for (var ii = 0; ii < lgPvals.Length; ii++){
                lgPvals[ii] = -Math.Log10(lgPvals[ii]);
            }
            return s0Data;
        }

        /// <summary>
        /// Fills the plain p-values for plotting and the s0-modified p-values and statistics used
        /// for the FDR. The arrays are allocated here, so any earlier contents of s0Data are
        /// replaced.
        /// </summary>
        public static void CalcPvals(S0Data s0Data, out double[] pvals, out double[] diffs, IMatrixData mdata, int[] colInds1, int[] colInds2, TwoSampleTest test, TestSide side, double s0){
            pvals = new double[mdata.RowCount];
            s0Data.pvalsS0 = new double[mdata.RowCount];
            s0Data.statS0 = new double[mdata.RowCount];
            diffs = new double[mdata.RowCount];
            for (var row = 0; row < mdata.RowCount; row++){
                var vals1 = GetValues(row, colInds1, mdata);
                var vals2 = GetValues(row, colInds2, mdata);
                // Of the test's outputs, only the statistic, the three plain p-values, the
                // difference and the three s0-modified p-values are kept.
                test.Test(vals1, vals2, out _, out _, out _, out var statistic, out var pg, out var pl, out var pr, out var diff, s0, out var pv, out var pvl, out var pvr);
                switch (side){
                    // For Less the left-tail values are stored and for Greater the right-tail
                    // values. The plain p-values for the plot use pg, pr and pl, while the FDR
                    // uses pv, pvr and pvl.
                    case TestSide.Both:
                        pvals[row] = pg;
                        s0Data.pvalsS0[row] = pv;
                        break;
                    case TestSide.Less:
                        pvals[row] = pl;
                        s0Data.pvalsS0[row] = pvl;
                        break;
                    default:
                        pvals[row] = pr;
                        s0Data.pvalsS0[row] = pvr;
                        break;
                }
                s0Data.statS0[row] = statistic;
                diffs[row] = diff;
            }
            // GetData and GetModPvalueThreshold both rely on this order having been computed
            // first.
            s0Data.orderPvalsS0 = s0Data.pvalsS0.Order();
        }

        /// <summary>
        /// The curve's second array is moved to -log10, so it shares the y scale of the plotted
        /// p-values. A null curve is returned unchanged.
        /// </summary>
        internal static double[][] CalcCurve(TwoSampleTest test, double modPvalueThreshold, double df, double s0, TestSide side, double maxDiff){
            var curve = test.CalcCurve(modPvalueThreshold, df, s0, maxDiff, side);
            if (curve != null){
                for (var i = 0; i < curve[1].Length; i++){
                    curve[1][i] = -Math.Log10(curve[1][i]);
                }
            }
            return curve;
        }

        /// <summary>
        /// Group 1 is checked first, so an empty index set, which is contained in both groups, is
        /// reported as group 1.
        /// </summary>
        private static int DetermineGroup(int[] colInds1, int[] colInds2, IEnumerable<int> inds){
            if (CompletelyContained(colInds1, inds)) return 1;
            return CompletelyContained(colInds2, inds) ? 2 : 0;
        }

        /// <summary>
        /// sortedInds must be sorted ascending for Array.BinarySearch to give correct answers.
        /// </summary>
        private static bool CompletelyContained(int[] sortedInds, IEnumerable<int> inds){
            foreach (var ind in inds){
                if (Array.BinarySearch(sortedInds, ind) < 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Gives one entry per p-value: "+" at or below the threshold (inclusive), otherwise an
        /// empty array.
        /// </summary>
        public static string[][] CalcPvalueSignificance(double[] pvals, double threshold){
            var hasSig = new string[pvals.Length][];
            for (var ii = 0; ii < hasSig.Length; ii++){
                hasSig[ii] = pvals[ii] <= threshold ? new[]{"+"} : new string[0];
            }
            return hasSig;
        }

        /// <summary>
        /// Works like BalancedPermutations but moves whole subgroups, so columns from one preserved
        /// category always stay together. The balance holds in subgroup counts, not column counts.
        /// inds1Out gets as many subgroups as the larger list, and inds2Out as many as the smaller
        /// one.
        /// </summary>
        public static void BalancedPermutationsSubgroups(IList<int[]> preserve1, IList<int[]> preserve2, out int[] inds1Out, out int[] inds2Out){
            preserve1 = preserve1.SubArray(r2.NextPermutation(preserve1.Count));
            preserve2 = preserve2.SubArray(r2.NextPermutation(preserve2.Count));
            // After this swap, index 1 always refers to the longer list, so the outputs are sized
            // by length rather than by original group.
            if (preserve1.Count < preserve2.Count){
                var tmp = preserve1;
                preserve1 = preserve2;
                preserve2 = tmp;
            }
            var newInds1 = new List<int[]>();
            var newInds2 = new List<int[]>();
            var flip = false;
            foreach (var inds in preserve2){
                if (flip){
                    if (newInds2.Count < preserve2.Count){
                        newInds2.Add(inds);
                    } else{
                        newInds1.Add(inds);
                    }
                } else{
                    if (newInds1.Count < preserve1.Count){
                        newInds1.Add(inds);
                    } else{
                        newInds2.Add(inds);
                    }
                }
                flip = !flip;
            }
            foreach (var inds in preserve1){
                if (flip){
                    if (newInds2.Count < preserve2.Count){
                        newInds2.Add(inds);
                    } else{
                        newInds1.Add(inds);
                    }
                } else{
                    if (newInds1.Count < preserve1.Count){
                        newInds1.Add(inds);
                    } else{
                        newInds2.Add(inds);
                    }
                }
                flip = !flip;
            }
            inds1Out = newInds1.ToArray().Concat();
            inds2Out = newInds2.ToArray().Concat();
        }

        /// <summary>
        /// Shuffles both groups, then deals the shorter group's entries and then the longer group's
        /// entries alternately into two new groups, each capped at its target size. For example,
        /// with shuffled [a,b,c] and [x,y,z], x goes to new1, y to new2 and z to new1, then a to
        /// new2, b to new1 and c to new2. That gives new1 = x,z,b and new2 = y,a,c, so each new
        /// group mixes both originals.
        /// </summary>
        public static Permutation BalancedPermutations(int[] inds1, int[] inds2){
            inds1 = inds1.SubArray(r2.NextPermutation(inds1.Length));
            inds2 = inds2.SubArray(r2.NextPermutation(inds2.Length));
            if (inds1.Length < inds2.Length){
                var tmp = inds1;
                inds1 = inds2;
                inds2 = tmp;
            }
            var newInds1 = new List<int>();
            var newInds2 = new List<int>();
            // flip carries over from the first loop into the second, so the alternation continues
            // across both loops instead of restarting.
            var flip = false;
            foreach (var ind in inds2){
                if (flip){
                    if (newInds2.Count < inds2.Length){
                        newInds2.Add(ind);
                    } else{
                        newInds1.Add(ind);
                    }
                } else{
                    // Once a target group is full, the entry goes to the other group. This keeps
                    // the final sizes equal to the longer and shorter original lengths.
                    if (newInds1.Count < inds1.Length){
                        newInds1.Add(ind);
                    } else{
                        newInds2.Add(ind);
                    }
                }
                flip = !flip;
            }
            foreach (var ind in inds1){
                if (flip){
                    if (newInds2.Count < inds2.Length){
                        newInds2.Add(ind);
                    } else{
                        newInds1.Add(ind);
                    }
                } else{
                    if (newInds1.Count < inds1.Length){
                        newInds1.Add(ind);
                    } else{
                        newInds2.Add(ind);
                    }
                }
                flip = !flip;
            }
            return new Permutation(newInds1.ToArray(), newInds2.ToArray());
        }

        /// <summary>
        /// The pooled list starts with every observed s0 p-value tagged by its row. Then each of
        /// nperm randomizations adds one p-value per row tagged -1, giving RowCount * (nperm + 1)
        /// entries.
        /// </summary>
        internal static void GetData(S0Data s0Data, int nperm, IList<int[]> colIndsPreserve1, IList<int[]> colIndsPreserve2, int[] colInd1, int[] colInd2, IMatrixData data, TwoSampleTest test, TestSide side, double s0){
            var pv = new List<double>();
            var inds = new List<int>();
            for (var ii = 0; ii < s0Data.pvalsS0.Length; ii++){
                pv.Add(s0Data.pvalsS0[ii]);
                inds.Add(ii);
            }
            for (var ii = 0; ii < nperm; ii++){
                int[] group1, group2;
                // A non-null colIndsPreserve1 means AnalyzeData built both preserve lists, so both
                // are used together here.
                if (colIndsPreserve1 != null){
                    BalancedPermutationsSubgroups(colIndsPreserve1, colIndsPreserve2, out group1, out group2);
                } else{
                    var permutation = BalancedPermutations(colInd1, colInd2);
                    group1 = permutation.group1;
                    group2 = permutation.group2;
                }
                for (var jj = 0; jj < data.RowCount; jj++){
                    var vals1 = GetValues(jj, group1, data);
                    var vals2 = GetValues(jj, group2, data);
                    // The same s0 is used as in the observed pass, so permuted and observed values
                    // are comparable.
                    test.Test(vals1, vals2, out _, out _, out _, out _, out _, out _, out _, out _, s0, out var pv2, out var pvl, out var pvr);
                    double p;
                    switch (side){
                        case TestSide.Both:
                            // The one-sided mapping here (Less uses pvl, otherwise pvr) is the one
                            // CalcPvals uses for the observed values.
                            p = pv2;
                            break;
                        case TestSide.Less:
                            p = pvl;
                            break;
                        default:
                            p = pvr;
                            break;
                    }
                    pv.Add(p);
                    inds.Add(-1);
                }
            }
            s0Data.pv = pv.ToArray();
            s0Data.inds = inds.ToArray();
            s0Data.orderPv = s0Data.pv.Order();
        }

        /// <summary>
        /// With no significant row, the threshold is the first entry of orderPvalsS0. With all rows
        /// significant, it is the last entry. Otherwise it is the midpoint between the last
        /// significant value and the next one, for example 0.001 and 0.003 give 0.002. The first
        /// case needs at least one row.
        /// </summary>
        internal static double GetModPvalueThreshold(S0Data s0Data, int lastind){
            double modPvalueThreshold;
            if (lastind == -1){
                modPvalueThreshold = s0Data.pvalsS0[s0Data.orderPvalsS0[0]];
            } else if (lastind == s0Data.pvalsS0.Length - 1){
                modPvalueThreshold = s0Data.pvalsS0[s0Data.orderPvalsS0[s0Data.pvalsS0.Length - 1]];
            } else{
                modPvalueThreshold = 0.5 * (s0Data.pvalsS0[s0Data.orderPvalsS0[lastind]] + s0Data.pvalsS0[s0Data.orderPvalsS0[lastind + 1]]);
            }
            return modPvalueThreshold;
        }

        /// <summary>
        /// Walks the pooled values in orderPv order. permuted entries are counted as countBottom
        /// and observed ones as countTop. The estimated FDR is countBottom / countTop / nperm,
        /// capped at 1. For example, with nperm 250, after 10 observed and 5 permuted entries it is
        /// 5 / 10 / 250 = 0.002, which passes a cut-off of 0.05 and sets lastind to 9.
        /// </summary>
        internal static int GetLastInd(S0Data s0Data, int nperm, double fdr){
            double countTop = 0, countBottom = 0;
            var lastind = -1;
            foreach (var ir in s0Data.orderPv){
                if (s0Data.inds[ir] == -1){
                    countBottom++;
                } else{
                    countTop++;
                    // With nperm 0 and no permuted entries, this is 0/0 = NaN, and Math.Min
                    // returns NaN. NaN never passes the comparison, so lastind stays -1.
                    var fdr2 = Math.Min(1, countBottom / countTop / nperm);
                    if (fdr2 <= fdr){
                        // This is overwritten each time the condition holds again, so the result
                        // is the last passing position and a later pass extends the significant
                        // set past an earlier failure.
                        lastind = (int) Math.Round(countTop - 1);
                    }
                }
            }
            return lastind;
        }

        /// <summary>
        /// NaN and infinite entries are skipped, so the returned array can be shorter than cols or
        /// empty, and the test sees only finite values.
        /// </summary>
        public static double[] GetValues(int row, IEnumerable<int> cols, IMatrixData data){
            var values = new List<double>();
            foreach (var col in cols){
                var v = data.Values.Get(row, col);
                if (double.IsNaN(v) || double.IsInfinity(v)) continue;
                values.Add(v);
            }
            return values.ToArray();
        }

        /// <summary>
        /// Needs at least one category row. Each category row gets its own pair of group choices as
        /// sub-parameters of "Grouping".
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString){
            if (mdata.CategoryRowCount == 0){
                errorString = "No category row is loaded.";
                return null;
            }

            var ps = new Parameters[mdata.CategoryRowCount];
            for (var i = 0; i < ps.Length; i++){
                var cats = mdata.GetCategoryRowAt(i).Concat().UniqueValuesPreserveOrder();
                // The second group defaults to the second category when there are at least two, so
                // the default choice passes the different-groups check in AnalyzeData.
                ps[i] = new Parameters(new SingleChoiceParam("First group (right)"){Values = cats}, new SingleChoiceParam("Second group (left)"){Values = cats, Value = cats.Length > 1 ? 1 : 0});
            }
            return new Parameters(new SingleChoiceWithSubParams("Grouping"){Values = mdata.CategoryRowNames, SubParams = ps, Help = "The grouping of columns to be used in the test.", ParamNameWidth = 120, TotalWidth = 800}, new SingleChoiceParam("Test"){Values = Tests.Select(x => x.Item1).ToArray(), Help="Select here the kind of test."}, new SingleChoiceParam("Side"){Values = Sides.Select(x => x.Item1).ToArray(), Help = "'Both' stands for the two-sided test in which the the null hypothesis can be rejected regardless of the direction of the effect. 'Left' and 'right' are the respective one sided tests."}, new IntParam("Number of randomizations", 250), new SingleChoiceParam("Preserve grouping in randomizations"){Values = new[]{"<None>"}.Concat(mdata.CategoryRowNames)}, new DoubleParam("FDR", 0.05){Help = ""}, new DoubleParam("S0", 0.1){Help = "Artificial within groups variance. It controls the relative importance of t-test p value and difference between means. At s0=0 only the p-value matters, while at nonzero s0 also the difference of means plays a role. See Tusher, Tibshirani and Chu (2001) PNAS 98, pp5116-21 for details."});
        }
    }
}
