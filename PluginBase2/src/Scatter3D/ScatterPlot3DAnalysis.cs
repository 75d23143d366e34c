/*
 * Provides a visualization activity that shows a three-dimensional scatter plot and has its own
 * button. It asks for no parameters, runs on a single thread, and its analysis step only wraps the
 * matrix in a ScatterPlot3DResult.
 */
using BaseLib.Graphic;
using BaseLibS.Api;
using BaseLibS.Graph;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PluginBase2.Properties;

namespace PluginBase2.Scatter3D {
	public class ScatterPlot3DAnalysis : IMatrixAnalysis {

		public bool HasButton => true;

		public Bitmap2 DisplayImage =>
			Resources.ballsButton_Image.ToBitmap2();

		public string Description =>
			"Plot three columns or three rows against each other as x, y and z values in " +
			"a scatter plot.";

		public string Heading => "Visualization";

		public string Name => "3D plot";

		public bool IsActive => true;

		public float DisplayRank => 3;

		public string Url => "http://docs.example/doku.php?id=perseus:user:activities:"
													+ "MatrixAnalysis:Visualization:ScatterPlot3DAnalysis";

		public int GetMaxThreads(Parameters parameters) {
			// No parallel work is done, so one thread is requested whatever the parameters.
			return 1;
		}
		public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param,
										ProcessInfo processInfo) {
			// param and processInfo are ignored.
			return new ScatterPlot3DResult(mdata);
		}

		public Parameters GetParameters(IMatrixData matrixdData, ref string errorString) {
			// An empty parameter list asks the user for no settings, and errorString is left
			// unchanged.
			return new Parameters(new Parameter[0]);
		}
	}
}
