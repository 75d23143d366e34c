using PerseusApi.Generic;
using PerseusApi.Matrix;
using BaseLibS.Param;
using Utils.Num.Corr;

namespace PluginBase.Scatter {
    public class ScatterPlot : IMatrixAnalysis {
        public bool HasButton => true;
        public BaseLibS.Graph.Bitmap2 DisplayImage => null;
        public string Name => "Scatter plot";
        public bool IsActive => true;
        public float DisplayRank => 0.5f;
        public string Heading => "Visualization";
        public string Url => "http://bridazo.org/doku.php?id=perseus:user:activities:MatrixAnalysis:Visualization:ScatterPlot";
        public string Description => "Two columns of the matrix are plotted against each other, one point per row, with their correlations.";

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        /// <summary>
        /// Each point is a matrix row. The Pearson correlation of the two columns shown is
        /// calculated at once, the other correlations on demand.
        /// </summary>
        public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) {
            return new ScatterPlotResult(mdata, false, -1, new[] {CorrelationFormula.pearsonCorrInd});
        }

        public Parameters GetParameters(IMatrixData matrixData, ref string errorString) {
            return new Parameters();
        }
    }
}
