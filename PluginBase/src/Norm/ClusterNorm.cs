/*
 * Removes cluster-specific column offsets from the main matrix in place. Rows are first
 * standardized to their own mean and standard deviation. They are then clustered with
 * k-means-seeded hierarchical clustering (Euclidean distance, average linkage), and the tree is
 * cut into the requested number of clusters. Within each cluster, the column mean, skipping NaN,
 * is subtracted from every member row. Finally each row is scaled back with its saved standard
 * deviation and mean. x and mdata.Values are the same indexer, so each step sees the previous
 * step's writes.
 */
using BaseLibS.Api;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Num.Cluster;
using BaseLibS.Num.Matrix;
using BaseLibS.Param;
using NumPluginBase.Distance;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PluginBase.Hclust;
using System.Collections.Generic;
namespace PluginBase.Norm {
    public class ClusterNorm : IMatrixProcessing {
        public bool HasButton { get { return false; } }
        public BaseLibS.Graph.Bitmap2 DisplayImage { get { return null; } }
        public string Name { get { return "Cluster normalization"; } }
        public float DisplayRank { get { return 0; } }
        public string Description { get { return "Performs mean subtraction on a set of row clusters."; } }
        public string HelpOutput { get { return ""; } }
        public string[] HelpSupplTables { get { return new string[0]; } }
        public int NumSupplTables { get { return 0; } }
        public bool IsActive { get { return true; } }
        public string Heading { get { return "Normalization"; } }
        public string[] HelpDocuments { get { return new string[0]; } }
        public int NumDocuments { get { return 0; } }
        public string Url { get { return "http://docs.example/doku.php?id=perseus:user:activities:MatrixProcessing:Normalization:ClusterNorm"; } }

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents, ProcessInfo processInfo) {
            int nclus = param.GetParam<int>("Number of clusters").Value;
            MatrixIndexer x = mdata.Values;
            int rows = mdata.RowCount;
            int columns = mdata.ColumnCount;
            double[] means = new double[rows];
            double[] stddev = new double[rows];
            // Standardizes each row; its mean and standard deviation are kept for the
            // back-transformation at the end.
            for (int i = 0; i < rows; i++) {
                double[] y = new double[columns];
                for (int j = 0; j < columns; j++) {
                    double v = mdata.Values.Get(i, j);
                    y[j] = v;
                }
                means[i] = ArrayUtils.MeanAndStddev(y, out stddev[i]);
                for (int j = 0; j < columns; j++) {
                    mdata.Values.Set(i, j, (float)((mdata.Values.Get(i, j) - means[i]) / stddev[i]));
                }
            }

            HierarchicalClustering hieclu = new HierarchicalClustering();
            // The tree is built on top of 300 k-means clusters from a single restart, with
            // maxIterations set to 10.
            int numKMeansClusters = 300;
            int numRestarts = 1;
            int maxIterations = 10;
            var hieresult = hieclu.TreeClusterKmeans(new FloatMatrixIndexer(ArrayUtils.ToFloats(x)), MatrixAccess.Rows, new EuclideanDistance(), HierarchicalClusterLinkage.Average, false, false,
                processInfo.NumThreads, numKMeansClusters, numRestarts, maxIterations, processInfo.Progress);
            // The cut height lies midway between the distances of the nodes at positions Length -
            // nclus and Length - nclus + 1. Both indices are valid only when nclus is at least 2
            // and no larger than the node count. With 3 clusters and 100 nodes, the code averages
            // the distances of nodes 97 and 98.
            double distThreshold = 0.5 * (hieresult[hieresult.Length - nclus + 1].distance + hieresult[hieresult.Length - nclus].distance);
            var clustres = new ClusterResult(hieresult, new int[0][], new Dictionary<string, Color2>());
            clustres.DefineClusters(distThreshold);

            IEnumerable<string> clusterids = clustres.ClusterIds;
            foreach (string id in clusterids) {
                int[] inds = clustres.DataIndicesFromCluster(id);
                int[] counts = new int[columns];
                double[] meanValues = new double[columns];
                // Column means over a cluster's member rows count only non-NaN entries.
                foreach (int ind in inds) {
                    for (int j = 0; j < columns; j++) {
                        double v = x.Get(ind, j);
                        if (!double.IsNaN(v)) {
                            meanValues[j] += v;
                            counts[j]++;
                        }
                    }
                }
                for (int j = 0; j < columns; j++) {
                    meanValues[j] /= counts[j];
                }
                foreach (int ind in inds) {
                    for (int j = 0; j < columns; j++) {
                        x.Set(ind, j, x.Get(ind, j) - (float)meanValues[j]);
                    }
                }
            }
            // Undoes the standardization, returning the cluster-centred values to each row's
            // original scale and location.
            for (int i = 0; i < rows; i++) {
                for (int j = 0; j < columns; j++) {
                    x.Set(i, j, (float)(x.Get(i, j) * stddev[i] + means[i]));
                }
            }
        }

        public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
            return new Parameters(new Parameter[] { new IntParam("Number of clusters", 3) });
        }
    }
}
