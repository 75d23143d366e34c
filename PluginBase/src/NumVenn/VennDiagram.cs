using System.Collections.Generic;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using BaseLibS.Param;
using BaseLibS.Num;

namespace PluginBase.NumVenn {
    /// <summary>
    /// Each chosen column is a set: the rows with a valid (not NaN) value in it. The result holds,
    /// for n sets and the matrix rows:
    /// colNames: the set names; catCols[s][row]: whether the row is in set s; countCol[row]: the
    /// number of sets the row is in; totalCounts[s] and totalsInds[s]: the rows of set s;
    /// exclusiveCounts[s] and exclusiveInds[s]: the rows in set s and no other; countStat[k] and
    /// occurenceInds[k]: the rows in exactly k sets (k = 0..n); combinationsInds[mask]: the rows
    /// in exactly the sets whose bits (1 &lt;&lt; s) are set in mask (0 .. 2^n - 1), which are the
    /// regions of the diagram; data: the matrix, whose rows the regions export.
    /// </summary>
    public class VennDiagram : IMatrixAnalysis {
        public bool HasButton => true;
        public BaseLibS.Graph.Bitmap2 DisplayImage => null;
        public string Name => "Venn diagram";
        public bool IsActive => true;
        public float DisplayRank => 2;
        public string Heading => "Visualization";
        public string Url => "http://bridazo.org/doku.php?id=perseus:user:activities:MatrixAnalysis:Visualization:VennDiagram";
        public string Description => "The rows with valid values in each of two or three columns are shown as the sets of a Venn diagram.";

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        /// <summary>
        /// A selection of other than 2 or 3 columns sets an error and returns null.
        /// </summary>
        public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) {
            var colInds = param.GetParam<int[]>("Columns").Value;
            if (colInds.Length < 2 || colInds.Length > 3) {
                processInfo.ErrString = "Please select 2 or 3 columns for the Venn diagram.";
                return null;
            }
            var n = colInds.Length;
            var colNames = new string[n];
            var catCols = new bool[n][];
            for (var s = 0; s < n; s++) {
                var c = colInds[s];
                colNames[s] = c < mdata.ColumnCount ? mdata.ColumnNames[c] : mdata.NumericColumnNames[c - mdata.ColumnCount];
                catCols[s] = new bool[mdata.RowCount];
                for (var row = 0; row < mdata.RowCount; row++) {
                    var v = c < mdata.ColumnCount ? mdata.Values.Get(row, c) : mdata.NumericColumns[c - mdata.ColumnCount][row];
                    catCols[s][row] = !double.IsNaN(v);
                }
            }
            var countCol = new double[mdata.RowCount];
            var totals = Lists(n);
            var exclusives = Lists(n);
            var occurences = Lists(n + 1);
            var combinations = Lists(1 << n);
            for (var row = 0; row < mdata.RowCount; row++) {
                int mask = 0, last = -1;
                for (var s = 0; s < n; s++) {
                    if (catCols[s][row]) {
                        mask |= 1 << s;
                        last = s;
                        countCol[row]++;
                        totals[s].Add(row);
                    }
                }
                if (countCol[row] == 1) {
                    exclusives[last].Add(row);
                }
                occurences[(int) countCol[row]].Add(row);
                combinations[mask].Add(row);
            }
            var totalsInds = ToArrays(totals);
            var exclusiveInds = ToArrays(exclusives);
            var occurenceInds = ToArrays(occurences);
            return new VennResult(colNames, catCols, countCol, Counts(totalsInds), Counts(exclusiveInds), Counts(occurenceInds),
                mdata, totalsInds, exclusiveInds, occurenceInds, ToArrays(combinations));
        }

        private static List<int>[] Lists(int n) {
            var result = new List<int>[n];
            for (var i = 0; i < n; i++) {
                result[i] = new List<int>();
            }
            return result;
        }

        private static int[][] ToArrays(List<int>[] lists) {
            var result = new int[lists.Length][];
            for (var i = 0; i < lists.Length; i++) {
                result[i] = lists[i].ToArray();
            }
            return result;
        }

        private static int[] Counts(int[][] inds) {
            var result = new int[inds.Length];
            for (var i = 0; i < inds.Length; i++) {
                result[i] = inds[i].Length;
            }
            return result;
        }

        public Parameters GetParameters(IMatrixData matrixData, ref string errorString) {
            // Main column names come first and numeric column names follow, as in "Histogram".
            var allcolnames = ArrayUtils.Concat(matrixData.ColumnNames, matrixData.NumericColumnNames);
            // By default the first three main columns (or fewer) are selected.
            return new Parameters(new Parameter[] {
                new MultiChoiceParam("Columns") {Value = ArrayUtils.ConsecutiveInts(System.Math.Min(3, matrixData.ColumnCount)), Values = allcolnames},
            });
        }
    }
}
