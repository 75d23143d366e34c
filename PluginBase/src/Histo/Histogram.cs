/*
 * Offers a histogram view of chosen columns: GetParameters builds a column choice over main and
 * numeric column names, and AnalyzeData passes the matrix and the chosen indices to
 * HistogramResult, or reports an error when none are chosen.
 */
using System.Linq;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using BaseLibS.Param;
using BaseLibS.Num;

namespace PluginBase.Histo {
    public class Histogram : IMatrixAnalysis {
        public bool HasButton => true;

        public BaseLibS.Graph.Bitmap2 DisplayImage
            => BaseLib.Graphic.GraphUtils.ToBitmap2(Properties.Resources.histogram_Image);
        public string Name => "Histogram";
        public bool IsActive => true;
        public float DisplayRank => 1.5f;
        public string Heading => "Visualization";
        public string Url => "http://bridazo.org/doku.php?id=perseus:user:activities:MatrixAnalysis:Visualization:Histogram";
        public string Description => "The values are displayed in form of a histogram. Multiple columns can be displayed as separate histograms.";

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) {
            var colInds = param.GetParam<int[]>("Columns").Value;
            if (colInds.Length == 0) {
                processInfo.ErrString = "Please specify some columns to be used for histogramming.";
                return null;
            }
            return new HistogramResult(mdata, colInds);
        }

        public Parameters GetParameters(IMatrixData matrixData, ref string errorString) {
            // Choice indices address this combined list, main names first, so the default
            // 0..ColumnCount-1 selects every main column and no numeric one; with 3 main and 2
            // numeric columns, indices 3 and 4 would name the numeric columns.
            var allcolnames = ArrayUtils.Concat(matrixData.ColumnNames, matrixData.NumericColumnNames);
            return new Parameters(new Parameter[] {
                new MultiChoiceParam("Columns") {Value = ArrayUtils.ConsecutiveInts(matrixData.ColumnCount), Values = allcolnames},
            });
        }
    }
}
