/*
 * Holds the arrays of a finished Venn-type analysis and turns them into a display on request. The
 * constructor stores every argument by reference. CreateUiElement hands all of them, together with
 * the newMatrix callback, to a VennControl; the status-label callback is not passed on.
 */
using PerseusApi.Generic;
using PerseusApi.Matrix;
using System;

namespace PluginBase.NumVenn {
    [Serializable]
    public class VennResult : IAnalysisResult {
		string[] colNames;
        bool[][] catCols;
        double[] countCol;
        int[] totalCounts, exclusiveCounts, countStat;
        IMatrixData data;
        int[][] totalsInds, exclusiveInds, occurenceInds, combinationsInds;
        public VennResult(string[] colNames, bool[][] catCols, double[] countCol, int[] totalCounts, int[] exclusiveCounts, int[] countStat, IMatrixData data, int[][] totalsInds, int[][] exclusiveInds, int[][] occurenceInds, int[][] combinationsInds) {
            this.colNames = colNames;
            this.catCols = catCols;
            this.countCol = countCol;
            this.totalCounts = totalCounts;
            this.exclusiveCounts = exclusiveCounts;
            this.countStat = countStat;
            this.data = data;
            this.totalsInds = totalsInds;
            this.exclusiveInds = exclusiveInds;
            this.occurenceInds = occurenceInds;
            this.combinationsInds = combinationsInds;
        }
		/// <summary>
		/// Creates a new control on each call, and every control shares the same stored arrays.
		/// </summary>
		public object CreateUiElement(Action<string> updateStatusLabel, Action<IData> newMatrix) {
			return new VennControl(colNames, catCols, countCol, totalCounts, exclusiveCounts, countStat, data, totalsInds, exclusiveInds, occurenceInds, combinationsInds, newMatrix);
		}
		public string Heading { get => "Venn"; }
	}
}
