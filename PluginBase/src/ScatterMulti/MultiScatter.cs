/*
 * Offers a grid of scatter plots. The user picks matrix columns for the grid's rows and for its
 * columns, and AnalyzeData passes those index arrays to a MultiScatterResult. When either choice
 * is empty, it sets an error message instead and returns no result.
 */
using BaseLibS.Num;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;

namespace PluginBase.ScatterMulti {
    public class MultiScatter : IMatrixAnalysis {
        public bool HasButton => true;
        public BaseLibS.Graph.Bitmap2 DisplayImage => null;
        public string Name => "Multi scatter plot";
        public bool IsActive => true;
        public float DisplayRank => 0.6f;
        public string Heading => "Visualization";
        public string Url => "http://bridazo.org/doku.php?id=perseus:user:activities:MatrixAnalysis:Visualization:MultiScatterPlot";
        public string Description => "A grid of scatter plots: each column chosen for the rows is plotted against each column chosen for the columns.";

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) {
            var rows = param.GetParam<int[]>("Rows").Value;
            var cols = param.GetParam<int[]>("Columns").Value;
            if (rows.Length == 0 || cols.Length == 0) {
                processInfo.ErrString = "Please select some columns for the rows and the columns of the grid.";
                // Returning null with ErrString set reports the problem in place of a result.
                return null;
            }
            return new MultiScatterResult(mdata, rows, cols);
        }

        public Parameters GetParameters(IMatrixData matrixData, ref string errorString) {
            // Main column names come first and numeric column names follow, as in the grid's
            // column indices.
            var allcolnames = ArrayUtils.Concat(matrixData.ColumnNames, matrixData.NumericColumnNames);
            return new Parameters(new Parameter[] {
                new MultiChoiceParam("Rows") {Value = ArrayUtils.ConsecutiveInts(matrixData.ColumnCount), Values = allcolnames},
                new MultiChoiceParam("Columns") {Value = ArrayUtils.ConsecutiveInts(matrixData.ColumnCount), Values = allcolnames},
            });
        }
    }
}
