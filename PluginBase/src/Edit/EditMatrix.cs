/*
 * Registers an "Edit matrix" analysis whose result object only keeps a reference to the input
 * matrix. AnalyzeData ignores its parameters, and GetParameters offers none.
 */
using System;
using BaseLib.Graphic;
using BaseLibS.Graph;
using BaseLibS.Param;
using System.Windows.Forms;
using PerseusApi.Generic;
using PerseusApi.Matrix;

namespace PluginBase.Edit {
	public class EditMatrix : IMatrixAnalysis {
		public string Description => "";
		public bool HasButton => true;
		public Bitmap2 DisplayImage => GraphUtils.ToBitmap2(Properties.Resources.editPointButton);
		public string Heading => null;
		public string Name => "Edit matrix";
		public bool IsActive => !Utils.BuildType.publicVersion;
		public float DisplayRank => 1;
		public string Url => "http://docs.example/doku.php?id=perseus:bioinformatics:activities:MatrixAnalysis:Misc:EditMatrix";
		public int GetMaxThreads(Parameters parameters) {
			return 1;
		}

		public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) {
			return new EditMatrixResult(mdata);
		}

		public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
			return new Parameters();
		}
	}


    /// <summary>
    /// Holds the matrix passed to AnalyzeData. Because the class is serializable, that field is
    /// part of its serialized state.
    /// </summary>
    [Serializable]
	public class EditMatrixResult : IAnalysisResult {
		private readonly IMatrixData mdata;
		public EditMatrixResult(IMatrixData mdata) {
			this.mdata = mdata;
		}

		/// <summary>
		/// Returns a new empty Windows Forms Control. Neither callback is used, and the stored
		/// matrix is not shown.
		/// </summary>
		public object CreateUiElement(Action<string> updateStatusLabel, Action<IData> newMatrix) {
            return new Control();
		}
		/// <summary>
		/// Heading and GetHeading both return the same fixed title.
		/// </summary>
		public string Heading => "Edit matrix";
		public string GetHeading() {
			return "Edit matrix";
		}
	}
}
