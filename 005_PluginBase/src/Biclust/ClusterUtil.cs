using PerseusApi.Matrix;

namespace PluginBase.Hclust {
	public static class ClusterUtil {
		/// <summary>
		/// Column colInd as floats; indices from ColumnCount on address the numeric columns.
		/// </summary>
		public static float[] GetColumn(IMatrixData mdata, int colInd) {
			float[] result = new float[mdata.RowCount];
			for (int i = 0; i < result.Length; i++) {
				result[i] = (float) (colInd < mdata.ColumnCount ? mdata.Values.Get(i, colInd) : mdata.NumericColumns[colInd - mdata.ColumnCount][i]);
			}
			return result;
		}
	}
}
