/*
 * Registers a matrix analysis under the Clustering/PCA heading. Its analysis step takes no
 * parameters and, for any input matrix, returns a serializable result that shows an empty Windows
 * Forms control headed "FA". The activity is offered only while BuildType.publicVersion is false,
 * and it runs on one thread.
 */
using System;
using System.Windows.Forms;
using BaseLibS.Api;
using BaseLibS.Graph;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using Utils;


namespace PluginBase.Fa
{
    public class FactorAnalysis : IMatrixAnalysis
    {
        public bool HasButton
        {
            get { return true; }
        }

        public Bitmap2 DisplayImage
        {
            get { return null; }
        }

        public string Description
        {
            get { return ""; }
        }

        public string Heading
        {
            get { return "Clustering/PCA"; }
        }

        public string Name
        {
            get { return "Factor analysis"; }
        }

        public bool IsActive
        {
            get { return !BuildType.publicVersion; }
        }

        public float DisplayRank
        {
            get { return 5; }
        }

        public string Url
        {
            get { return "http://docs.example/doku.php?id=perseus:bioinformatics:activities:MatrixAnalysis:ClusteringPCA:FactorAnalysis"; }
        }

        public int GetMaxThreads(Parameters parameters)
        {
            return 1;
        }

        public Parameters GetParameters(IMatrixData mdata, ref string errorString)
        {
            return new Parameters();
        }

        /// <summary>
        /// Neither the matrix nor the parameters are read, and every call yields a new FaResult.
        /// </summary>
        public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo)
        {
            return new FaResult();
        }
    }

    [Serializable]
    public class FaResult : IAnalysisResult
    {
        /// <summary>
        /// Both callbacks go unused, so the returned control never reports status or pushes new
        /// data.
        /// </summary>
        public object CreateUiElement(Action<string> updateStatus, Action<IData> newData)
        {
            return new Control();
        }

        public string Heading
        {
            get { return "FA"; }
        }
    }
}
