/*
 * Holds a volcano plot: the per-row differences and -log10 p-values, a points table, and the
 * significance curve. The constructor builds the table with four style columns at indices 1 to 4,
 * one text column per string and category column, then Difference and -Log p. Before filling the
 * rows it calls CalcCurve, which stores the S0 data and gets the curve and the per-row
 * significance flags from VolcanoPlotAnalysis using the current fdr and s0. GetS0Data reuses the
 * stored data only when its s0 matches, and otherwise recomputes it from the saved permutation
 * settings. fdr, s0 and curve are not readonly, so CalcCurve can be called again with new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Num.Test;
using BaseLibS.Num.Test.Univariate.TwoSample;
using BaseLibS.Symbol;
using BaseLibS.Table;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using PluginBase.Scatter;

namespace PluginBase.Volcano {
    /// <summary>
    /// The points of a volcano plot (difference against -log10 p per matrix row), their
    /// significance and the significance curve, which the view draws as one polygon per branch.
    /// Column 0 of the points table holds "+" for significant rows.
    /// </summary>
    [Serializable]
    public class VolcanoPlotResult : IAnalysisResult {
        private readonly int nrand;
        private readonly List<int[]> colIndsPreserve1, colIndsPreserve2;
        private readonly int[] colInds1, colInds2;
        private readonly TwoSampleTest test;
        private readonly TestSide side;
        private readonly double df;
        private readonly string group1, group2;
        private S0Data s0Data;
        internal readonly IMatrixData matrixData;
        internal readonly DataTable2 pointsTable;
        internal readonly int colorIndex, typeIndex, sizeIndex, showLabelIndex;
        internal readonly double[] diffs, lgPvals;
        internal double fdr, s0;
        internal readonly IList<string> nameColumns;
        internal readonly INameInfo nameInfo;
        internal double[][] curve;

        public VolcanoPlotResult(S0Data s0Data, IMatrixData mdata, double[] lgPvals, double[] diffs, double fdr, double s0,
            int nrand, List<int[]> colIndsPreserve1, List<int[]> colIndsPreserve2, int[] colInds1, int[] colInds2,
            TwoSampleTest test, TestSide side, double df, string group1, string group2) {
            matrixData = mdata;
            this.lgPvals = lgPvals;
            this.diffs = diffs;
            this.fdr = fdr;
            this.s0 = s0;
            this.nrand = nrand;
            this.colIndsPreserve1 = colIndsPreserve1;
            this.colIndsPreserve2 = colIndsPreserve2;
            this.colInds1 = colInds1;
            this.colInds2 = colInds2;
            this.test = test;
            this.side = side;
            this.df = df;
            this.group1 = group1;
            this.group2 = group2;
            // String columns come before category columns, the same order in which the rows are
            // filled below starting at offset 5.
            nameColumns = mdata.StringColumnNames.Concat(mdata.CategoryColumnNames).ToArray();
            nameInfo = new RowNameInfo(mdata);
            pointsTable = new DataTable2("Points", "");
            pointsTable.AddColumn("Significant", 70, ColumnType.Text);
            pointsTable.AddColumn("Symbol color", 60, ColumnType.Color);
            pointsTable.AddColumn("Symbol type", 60, ColumnType.Integer);
            pointsTable.AddColumn("Symbol size", 60, ColumnType.Integer);
            pointsTable.AddColumn("Show label", 50, ColumnType.Text);
            foreach (string name in nameColumns) {
                pointsTable.AddColumn(name, 80, ColumnType.Text);
            }
            pointsTable.AddColumn("Difference", 70, ColumnType.Numeric);
            pointsTable.AddColumn("-Log p", 70, ColumnType.Numeric);
            // These indices follow the order of the first five AddColumn calls; column 0 is
            // "Significant".
            colorIndex = 1;
            typeIndex = 2;
            sizeIndex = 3;
            showLabelIndex = 4;
            // The curve must come first, because its significant array, indexed by matrix row,
            // fills column 0.
            CalcCurve(out bool[] significant, s0Data);
            for (int i = 0; i < mdata.RowCount; i++) {
                DataRow2 row = pointsTable.NewRow();
                row[0] = significant[i] ? "+" : "";
                row[colorIndex] = Color2.DarkGray;
                // Every point starts dark gray with symbol type 1, size 4 and no label.
                row[typeIndex] = 1;
                row[sizeIndex] = 4;
                row[showLabelIndex] = "";
                for (int j = 0; j < mdata.StringColumnCount; j++) {
                    // Name columns start at 5, right after the five fixed columns. With 2 string
                    // columns, category column 0 lands in table column 7.
                    row[5 + j] = mdata.StringColumns[j][i];
                }
                for (int j = 0; j < mdata.CategoryColumnCount; j++) {
                    // A row's categories are joined with semicolons into a single text cell.
                    row[5 + mdata.StringColumnCount + j] = string.Join(";", mdata.GetCategoryColumnEntryAt(j, i));
                }
                row["Difference"] = diffs[i];
                row["-Log p"] = lgPvals[i];
                pointsTable.AddRow(row);
            }
        }

        public string Heading => "Volcano plot";

        public object CreateUiElement(Action<string> updateStatusLabel, Action<IData> newMatrix) {
            return new VolcanoPlotControl(this, newMatrix, group1, group2);
        }

        /// <summary>
        /// The s0-modified p-values, with their permutations, for the current s0. They are
        /// calculated again only when s0 has changed.
        /// </summary>
        public S0Data GetS0Data() {
            // The comparison is against a new S0Data built only from s0. A recomputed result is
            // returned but not stored; s0Data changes only through CalcCurve.
            if (new S0Data(s0).Equals(s0Data)) {
                return s0Data;
            }
            return VolcanoPlotAnalysis.GetS0Data(nrand, colIndsPreserve1, colIndsPreserve2, colInds1, colInds2, matrixData,
                test, side, s0);
        }

        /// <summary>
        /// Finds the significant rows at the current FDR and the curve that separates them, drawn
        /// as far as the largest absolute difference.
        /// </summary>
        public void CalcCurve(out bool[] used, S0Data s0Data) {
            this.s0Data = s0Data;
            // The curve runs out to the largest finite absolute difference: diffs {-3, 2, NaN}
            // give 3. If no difference is finite, DefaultIfEmpty supplies 1.
            double maxDiff = diffs.Where(d => !double.IsNaN(d) && !double.IsInfinity(d)).Select(Math.Abs).DefaultIfEmpty(1).Max();
            curve = VolcanoPlotAnalysis.GetCurve(s0Data, nrand, fdr, test, df, s0, side, maxDiff, out used);
        }

        internal SymbolProperties GetPointProperties(int index) {
            var color = (Color2) pointsTable.GetEntry(index, colorIndex);
            int type = (int) pointsTable.GetEntry(index, typeIndex);
            int size = (int) pointsTable.GetEntry(index, sizeIndex);
            // Only the exact text "+" shows a label; an empty cell or any other text hides it.
            bool showLabel = ((string) pointsTable.GetEntry(index, showLabelIndex)).Equals("+");
            return new SymbolProperties(color, size, type, showLabel);
        }

        /// <summary>
        /// Two-sided the curve has a left (0) and a right (1) branch, one-sided one branch.
        /// </summary>
        internal int GetPolygonCount() {
            // When curve is null the count is 0, so GetPolygon is not reached.
            return curve == null ? 0 : side == TestSide.Both ? 2 : 1;
        }

        internal PolygonProperties GetPolygonProperties(int index) {
            // Both branches get the same black, solid-line properties; index is not used.
            return new PolygonProperties(Color2.Black, 1, DashStyle2.Solid, Color2.Black, 0, 0, false, false, 1, 0);
        }

        internal PolygonData GetPolygon(int index) {
            // curve[0] holds x and curve[1] holds y. Two-sided, branch 0 keeps the points with x <
            // 0 and branch 1 the rest, including x = 0. One-sided, every point goes into the
            // single branch. The < test binds before ==, so "x is negative" is compared with
            // "index is 0".
            int[] inds = Enumerable.Range(0, curve[0].Length)
                .Where(i => side != TestSide.Both || curve[0][i] < 0 == (index == 0)).ToArray();
            // All error bars are zero, and one array is shared by all four fields.
            var zeros = new double[inds.Length];
            return new PolygonData {
                x = curve[0].SubArray(inds), y = curve[1].SubArray(inds), xErrUp = zeros, xErrDown = zeros,
                yErrUp = zeros, yErrDown = zeros
            };
        }
    }
}
