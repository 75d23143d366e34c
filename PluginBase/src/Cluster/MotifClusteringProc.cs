/*
 * Clusters sequence motifs from a chosen string column, either for one fixed cluster count or for
 * each count in a range. It adds a numeric assignment column per count and a supplementary table
 * of fit scores. ProcessData reads the column and the weights, turns each entry into one uppercase
 * pattern, works out the count range and hands everything to Cluster. Cluster runs the motif
 * clustering once per count and keys assignments and scores by count. It then writes them into the
 * matrix and into the single supplementary table that NumSupplTables announces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Graph;
using BaseLibS.Param;
using Utils.Num.Clust;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;

namespace PluginBase.Cluster {
	class MotifClusteringProc : IMatrixProcessing {
        public bool HasButton => false;
        public Bitmap2 DisplayImage => null;
        public string Description => "";
        public string Name => "Motif clustering";
        /// <summary>
        /// Shown only when Utils.BuildType.publicVersion is false.
        /// </summary>
        public bool IsActive => !Utils.BuildType.publicVersion;
        public string Heading => "Clustering";
        public string HelpOutput => null;
        public string[] HelpSupplTables => new string[0];
        public int NumSupplTables => 1;
        public float DisplayRank => 11;
        public string[] HelpDocuments => new string[0];
        public int NumDocuments => 0;
        public string Url => "http://docs.example/doku.php?id=perseus:internal:activities:MatrixProcessing:Clustering:MotifClusteringProc";
        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents, ProcessInfo processInfo) {
			// convert sequences from patterns to actual sequences
			string[] sequences = mdata.StringColumns[param.GetParam<int>("Sequence window").Value];
			string[] patterns = new string[sequences.Length];
			for (int i = 0; i < sequences.Length; i++) {
				string seq = sequences[i];
				// Only the text before the first semicolon is kept and uppercased, so "pekS;pekT"
				// becomes "PEKS". An empty entry yields an empty pattern.
				string[] arr = seq.Length > 0 ? seq.Split(';') : new string[0];
				patterns[i] = arr.Length > 0 ? arr[0].ToUpper() : "";
			}
			int nRestarts = param.GetParam<int>("Number of restarts").Value;

			float sigmaParam = (float)param.GetParam<double>("Weight small clusters").Value;
			double lambdaParam = param.GetParam<double>("Weight inter-cluster similarity").Value;
			float betaParam = (float)param.GetParam<double>("Weight pseudo counts").Value;
			bool useTrash = param.GetParam<bool>("Use trash cluster").Value;
			var clusterPrefs = param.GetParamWithSubParams<int>("Clustering preferences");
			int clusterPrefsInd = clusterPrefs.Value;
			Parameters clusterPrefsParams = clusterPrefs.GetSubParameters();
			int clustersFrom = 0;
			int clustersTo = 0;
			// A fixed count sets from and to to the same value, so Cluster runs exactly once.
			switch (clusterPrefsInd) {
				case 0:
					clustersFrom = clustersTo = clusterPrefsParams.GetParam<int>("Number of clusters").Value;
					break;
				case 1:
					// The range string is split at '-' and each half is parsed as a short. The
					// default "2-4" gives from 2 and to 4, so counts 2, 3 and 4 are each
					// clustered.
					clustersFrom = short.Parse(clusterPrefsParams.GetParam<string>("Range (from-to)").Value.Split('-')[0]);
					clustersTo = short.Parse(clusterPrefsParams.GetParam<string>("Range (from-to)").Value.Split('-')[1]);
					break;
			}
			Cluster(mdata, ref supplTables, patterns, clustersFrom, clustersTo, nRestarts, sigmaParam, lambdaParam, betaParam, useTrash);
		}

		public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
			List<string> colnames = mdata.StringColumnNames;
			// Preselects the first string column whose name equals "SEQUENCE WINDOW" in any case,
			// otherwise the first string column.
			int windowInd = 0;
			for (int i = 0; i < colnames.Count; i++) {
				if (!colnames[i].ToUpper().Equals("SEQUENCE WINDOW")) continue;
				windowInd = i;
				break;
			}
			SingleChoiceParam winParam = new SingleChoiceParam("Sequence window") {
				Values = colnames,
				Value = windowInd,
				Help = "Specify here the column that contains the sequence windows around the site."
			};

			SingleChoiceWithSubParams clusterPrefsParam = new SingleChoiceWithSubParams("Clustering preferences") {
				Values = new[] { "Fixed number of clusters", "Scan a range of clusters" },
				SubParams = new[]{ new Parameters(new Parameter[] { new IntParam("Number of clusters", 2) })
				   , new Parameters(new Parameter[]{new StringParam("Range (from-to)", "2-4")})
				}
			};

			Parameters parameters = new Parameters( winParam, clusterPrefsParam
				, new IntParam("Number of restarts", 10)
				, new DoubleParam("Weight small clusters", 5)
				, new DoubleParam("Weight inter-cluster similarity", 0.8)
				, new DoubleParam("Weight pseudo counts", 0.5)
				, new BoolParam("Use trash cluster", false)
			);
			return parameters;
		}

		private void Cluster(IMatrixData mdata, ref IMatrixData[] supplTables, string[] patterns, int nClustsFrom, int nClustsTo, int nRestarts, float sigmaParam, double lambdaParam, float betaParam, bool useTrash) {


			Dictionary<int, double[]> assign = new Dictionary<int, double[]>();
			Dictionary<int, double> quals = new Dictionary<int, double>();
			// quality is passed by ref and overwritten by every GenerateClusters call, so it is
			// copied into quals right after each run.
			double quality = 0;
		    for (int nClust = nClustsFrom; nClust <= nClustsTo; nClust++) {
				int[] assign2 = new int[patterns.Length];
				Utils.Num.Clust.MotifClustering.GenerateClusters(patterns, nClust, nRestarts, sigmaParam, lambdaParam, betaParam, ref assign2, ref quality, useTrash);
				// Integer assignments are converted to doubles because they are added as numeric
				// columns rather than category columns.
				double[] assign2d = new double[patterns.Length];
				int idA2d = 0;
				foreach (int id in assign2) {
					assign2d[idA2d++] = Convert.ToDouble(id);
				}
				assign.Add(nClust, assign2d);
				quals.Add(nClust, quality);
			}

			foreach (KeyValuePair<int, double[]> entry in assign) {
				// Adds one column per scanned count, named by the count, for example "Clusters_3".
				mdata.AddNumericColumn("Clusters_" + entry.Key, "Clusters of motifs", entry.Value);
			}

			supplTables = new IMatrixData[1];


			IMatrixData qualities = PerseusApi.Utils.PerseusFactory.CreateMatrixData();
			qualities.ColumnNames = new List<string>(new[] { "Number of clusters", "Score" });
			qualities.ColumnDescriptions = new List<string>(new[] { "Number of clusters", "Overall fit of the clustering result" });
			// The table has one row per scanned count: column 0 holds the count and column 1 the
			// score, narrowed to float before storing.
			qualities.Values.Init(quals.Count, 2);

			int insIdx = 0;
			foreach (KeyValuePair<int, double> entry in quals) {
				qualities.Values.Set(insIdx, 0, entry.Key);
				qualities.Values.Set(insIdx, 1, (float)entry.Value);
				insIdx++;
			}
			supplTables[0] = qualities;
		}
	}
}
