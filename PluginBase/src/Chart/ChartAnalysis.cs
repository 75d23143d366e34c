/*
 * Adds a chart activity under Visualization whose analysis ignores the input matrix and has no
 * parameters. It returns a stateless serializable result that creates a new ChartControl each time
 * its UI element is asked for.
 */
using System;
using BaseLib.Graphic;
using BaseLibS.Api;
using BaseLibS.Graph;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using Utils;

namespace PluginBase.Chart {
    public class ChartAnalysis : IMatrixAnalysis, IActivityWithHeading {
        public bool HasButton {
            get { return true; }
        }

        public Bitmap2 DisplayImage {
            // Returns null, so no image is supplied for this activity.
            get { return null; }
        }

        public string Description {
            get { return "Display one or multiple pie charts based on numerical/expression columns."; }
        }

        public string Heading {
            get { return "Visualization"; }
        }

        public string Name {
            get { return "Charts"; }
        }

        /// <summary>
        /// The activity is active only when the build is not the public version.
        /// </summary>
        public bool IsActive {
            get { return ! BuildType.publicVersion; }
        }

        public float DisplayRank {
            get { return 10; }
        }

        public string Url {
            get { return "http://docs.example/doku.php?id=perseus:bioinformatics:activities:MatrixAnalysis:Visualization:ChartAnalysis"; }
        }

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) {
            // Neither the matrix nor the parameters are read, so every call gives an identical,
            // empty result.
            return new ChartAnalysisResult();
        }

        public Parameters GetParameters(IMatrixData matrixdData, ref string errorString) {
            // An empty parameter list means the user is shown no options before the analysis runs.
            return new Parameters(new Parameter[0]);
        }
    }

    [Serializable]
    public class ChartAnalysisResult : IAnalysisResult {
        /// <summary>
        /// Each call makes a new ChartControl with no data passed to it, so the control has no link
        /// to the result.
        /// </summary>
        public object CreateUiElement(Action<string> updateStatus, Action<IData> newData) {
            return new ChartControl();
        }

        public string Heading {
            get { return "Charts"; }
        }
    }
}
