/*
 * Matrix-analysis plugin that defines the biclustering options, reads them back by name, builds
 * ordered column groups and returns a BiclusterResult. In non-interactive mode,
 * BiclusterAlg.Cluster fills the cluster arrays by annealing. In interactive mode, the result
 * carries nclusters empty clusters instead. Parameter names and choice indices in GetParameters
 * must match the strings and switch cases used in AnalyzeData, GetColGroups, GetClusterType and
 * GetPenalty.
 */
using System;
using System.Collections.Generic;
using BaseLibS.Api;
using BaseLibS.Num;
using BaseLibS.Param;
using BaseLibS.Graph;
using BaseLib.Graphic;
using NumPluginBase.Distance;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PluginBase.Properties;
using Utils;
namespace PluginBase.Biclust {
	public class Biclustering : IMatrixAnalysis {
		public bool HasButton {
			get {
				return true;
			}
		}
		public Bitmap2 DisplayImage {
			get {
				return GraphUtils.ToBitmap2(Resources.bicluster);
			}
		}
		public string Description {
			get {
				return "";
			}
		}
		public string Name {
			get {
				return "Biclustering";
			}
		}
		public bool IsActive {
			get {
				return !BuildType.publicVersion;
			}
		}
		public string Heading {
			get {
				return "Clustering/PCA";
			}
		}
		public float DisplayRank {
			get {
				return 8;
			}
		}
		public string Url {
			get {
				return "http://docs.example/doku.php?id=perseus:bioinformatics:activities:MatrixAnalysis:ClusteringPCA:Biclustering";
			}
		}
		public int GetMaxThreads(Parameters parameters) {
			return 1;
		}
		/// <summary>
		/// Returns null with processInfo.ErrString set when column groups cannot be built.
		/// notCoveredFactor stays NaN unless the Constant penalty is chosen.
		/// </summary>
		public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) {
			var nclusters = param.GetParam<int>("Number of clusters").Value;
			var scp = param.GetParamWithSubParams<int>("Clustering mode");
			var type = GetClusterType(scp);
			var scp2 = param.GetParamWithSubParams<int>("Not covered penalty");
			var penalty = GetPenalty(scp2);
			var tstart = param.GetParam<double>("Start temperature").Value;
			var nsweeps = param.GetParam<int>("Number of sweeps").Value;
			var coolingFactor = param.GetParam<double>("Cooling factor").Value;
			var coolingSteps = param.GetParam<int>("Cooling steps").Value;
			var notCoveredFactor = double.NaN;
			if (penalty == NotCoveredPenalty.Constant) {
				var sx = scp2.GetSubParameters();
				notCoveredFactor = sx.GetParam<double>("Not covered factor").Value;
			}
			var interactive = param.GetParam<bool>("Interactive calculation").Value;
			string err = null;
			var colGroups = GetColGroups(scp.GetSubParameters(), type, mdata, ref err);
			if (err != null) {
				processInfo.ErrString = err;
				return null;
			}
			int[][] rows, columns;
			if (interactive) {
				rows = new int[nclusters][];
				columns = new int[nclusters][];
				for (var i = 0; i < nclusters; i++) {
					rows[i] = new int[0];
					columns[i] = new int[0];
				}
			}
			else {
				rows = new int[nclusters][];
				columns = new int[nclusters][];
				// The temperature is passed by reference, starting at tstart; its value after the
				// call is not used here.
				var t = tstart;
				BiclusterAlg.Cluster(mdata.Values, colGroups, nclusters, rows, columns, type, tstart, nsweeps, coolingFactor, coolingSteps, penalty, notCoveredFactor, processInfo.Status, processInfo.Progress, null, null, ref t);
			}
			return new BiclusterResult(rows, columns, mdata, interactive, nclusters, type, tstart, nsweeps, coolingFactor, coolingSteps, penalty, notCoveredFactor, colGroups, processInfo.Status, processInfo.Progress);
		}
		/// <summary>
		/// Each returned entry is one group of column indices, and the groups are sorted by a key
		/// per group. Complete-rows mode uses no groups and returns null.
		/// </summary>
		private static int[][] GetColGroups(Parameters param, BiclusterType type, IDataWithAnnotationRows mdata, ref string err) {
			if (type == BiclusterType.CompleteRows) {
				return null;
			}
			// Choice 0 is the prepended "<None>", so subtracting 1 yields a category-row index,
			// and -1 means one group per column.
			var ind = param.GetParam<int>("Column groups").Value - 1;
			var c = mdata.ColumnCount;
			if (ind < 0) {
				var ret = new int[c][];
				for (var i = 0; i < c; i++) {
					ret[i] = new[] { i };
				}
				return ret;
			}
			// Sorting the distinct category values lets BinarySearch map each column's value to
			// its group index. A column with zero or several categories is rejected.
			var vals = mdata.GetCategoryRowValuesAt(ind);
			Array.Sort(vals);
			var anno = mdata.GetCategoryRowAt(ind);
			var colGroups = new List<int>[vals.Length];
			for (var i = 0; i < colGroups.Length; i++) {
				colGroups[i] = new List<int>();
			}
			for (var i = 0; i < anno.Length; i++) {
				var ss = anno[i];
				if (ss.Length != 1) {
					err = "Expression columns are not uniquely assigned to groups.";
					return null;
				}
				var s = ss[0];
				var ind2 = Array.BinarySearch(vals, s);
				colGroups[ind2].Add(i);
			}
			var m = new int[colGroups.Length][];
			for (var i = 0; i < m.Length; i++) {
				m[i] = colGroups[i].ToArray();
			}
			double[] tcg;
			if (type == BiclusterType.Unrestricted) {
				tcg = OriginalOrder(m);
			}
			else {
				// Choice 0 is "<Original order>". Any other choice picks a numeric row, and each
				// group's key is the mean of that row over the group's columns. Example: columns
				// with times 10 and 20 give key 15.
				var ind2 = param.GetParam<int>("Times").Value - 1;
				if (ind2 < 0) {
					tcg = OriginalOrder(m);
				}
				else {
					var temps = mdata.NumericRows[ind2];
					tcg = new double[m.Length];
					for (var i = 0; i < tcg.Length; i++) {
						tcg[i] = ArrayUtils.Mean(temps.SubArray(m[i]));
					}
				}
			}
			// Groups are ordered by ascending key. Example: groups {3,4} and {0,1} in original
			// order get keys 3 and 0, so {0,1} comes first.
			var order = ArrayUtils.Order(tcg);
			return m.SubArray(order);
		}
		/// <summary>
		/// Each group's key is its smallest column index, keeping groups in the order they appear
		/// in the matrix.
		/// </summary>
		private static double[] OriginalOrder(IList<int[]> colGroups) {
			var tcg = new double[colGroups.Count];
			for (var i = 0; i < tcg.Length; i++) {
				tcg[i] = ArrayUtils.Min(colGroups[i]);
			}
			return tcg;
		}
		/// <summary>
		/// The cases follow the order of "Clustering mode" Values: Unrestricted, Time series,
		/// Periodic time series, Complete rows.
		/// </summary>
		private static BiclusterType GetClusterType(ParameterWithSubParams<int> scp) {
			switch (scp.Value) {
				case 0:
					return BiclusterType.Unrestricted;
				case 1:
					return BiclusterType.TimeSeries;
				case 2:
					return BiclusterType.TimeSeriesPeriodic;
				case 3:
					return BiclusterType.CompleteRows;
			}
			throw new Exception("Never get here.");
		}
		/// <summary>
		/// The cases follow the order of "Not covered penalty" Values.
		/// </summary>
		private static NotCoveredPenalty GetPenalty(ParameterWithSubParams<int> sx) {
			switch (sx.Value) {
				case 0:
					return NotCoveredPenalty.DistanceToZero;
				case 1:
					return NotCoveredPenalty.PositiveDistanceToZero;
				case 2:
					return NotCoveredPenalty.Constant;
			}
			throw new Exception("Never get here.");
		}
		public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
			// Unrestricted mode offers only grouping, because GetColGroups ignores times there.
			// Both time-series modes add the time choice. Complete rows take no sub-parameters.
			var ps0 = new Parameters(new Parameter[] { GetGroupParameter(mdata), });
			var ps1 = new Parameters(new Parameter[] { GetGroupParameter(mdata), GetTimeParameter(mdata), });
			var ps2 = new Parameters(new Parameter[] { GetGroupParameter(mdata), GetTimeParameter(mdata), });
			var ps3 = new Parameters();
			return new Parameters(new Parameter[] {
				new IntParam("Number of clusters", 10),
				new SingleChoiceWithSubParams("Clustering mode", 1) {
					Values = new[]{ "Unrestricted", "Time series", "Periodic time series", "Complete rows"},
					SubParams = new[] {ps0, ps1, ps2, ps3},
					ParamNameWidth = 136,
					TotalWidth = 731,
				},
				new DoubleParam("Start temperature", 5),
				new IntParam("Number of sweeps", 5),
				new DoubleParam("Cooling factor", 0.9),
				new IntParam("Cooling steps", 100),
				new SingleChoiceWithSubParams("Not covered penalty") {
					Values = new[]{ "Distance to zero", "Distance to zero (positive)", "Constant" },
					SubParams = new[] {new Parameters(), new Parameters(), new Parameters(new DoubleParam("Not covered factor", 0.1))}
				},
				new BoolParam("Interactive calculation"),
			});
		}
		/// <summary>
		/// "&lt;Original order&gt;" is prepended, so the selected index minus 1 addresses
		/// NumericRowNames.
		/// </summary>
		private static Parameter GetTimeParameter(IMatrixData mdata) {
			return new SingleChoiceParam("Times") { Values = new string[] { "<Original order>" }.Concat(mdata.NumericRowNames) };
		}
		private static Parameter GetGroupParameter(IMatrixData mdata) {
			return new SingleChoiceParam("Column groups") { Values = new string[] { "<None>" }.Concat(mdata.CategoryRowNames) };
		}
	}
}
