/*
 * Wraps matrix data as a serializable analysis result whose UI element is a new
 * ScatterPlot3DControl over that data.
 */
using System;
using PerseusApi.Generic;
using PerseusApi.Matrix;

namespace PluginBase2.Scatter3D {
	[Serializable]
	public class ScatterPlot3DResult : IAnalysisResult {
		internal readonly IMatrixData mdata;

		public ScatterPlot3DResult(IMatrixData mdata) {
			this.mdata = mdata;
		}

		public object CreateUiElement(Action<string> updateStatusLabel, Action<IData> newMatrix) {
			return new ScatterPlot3DControl(mdata);
		}

		public string Heading => "3D plot";
	}
}
