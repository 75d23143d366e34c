/*
 * Registers an ICA analysis that is shown only when BuildType.publicVersion is false; it offers no
 * parameters, and AnalyzeData ignores its input and returns an IcaResult.
 */
using BaseLibS.Num;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using Utils;

namespace PluginBase.Ica {
    class IndependentComponentAnalysis : IMatrixAnalysis {
        public bool HasButton => true;

        public string Description => "";
        public string Heading => "Clustering/PCA";
        public string Name => "Independent component analysis";
        public bool IsActive => !BuildType.publicVersion;
        public float DisplayRank => 6;
        public string Url => "http://bridazo.org/doku.php?id=perseus:bioinformatics:activities:MatrixAnalysis:ClusteringPCA:IndependentComponentAnalysis";
        public BaseLibS.Graph.Bitmap2 DisplayImage => null;

        public int GetMaxThreads(Parameters parameters) {
            // No thread limit is set; AnalyzeData only constructs a result object.
            return int.MaxValue;
        }

        /// <summary>
        /// The matrix, parameters and process info are not read, so any input yields the same empty
        /// result.
        /// </summary>
        public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) {
            return new IcaResult();
        }

        public Parameters GetParameters(IMatrixData mdata, ref string errString) {
            return new Parameters();
        }
    }
}
