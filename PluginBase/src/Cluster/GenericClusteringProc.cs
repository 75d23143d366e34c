/*
 * Clusters the rows of the matrix with one of three algorithms and records each row's cluster as a
 * new category column. GetParameters builds a method choice whose sub-parameter sets line up by
 * index with the switch in ProcessData, plus one shared cluster count. ProcessData copies the
 * values into a float array and wraps it in an indexer. It then runs the chosen algorithm to get
 * one cluster index per row and names each row by that index.
 */
using System;
using BaseLibS.Graph;
using BaseLibS.Num.Cluster;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using Utils.Num.Clust;
using BaseLibS.Api;
using NumPluginBase.Distance;

namespace PluginBase.Cluster {
    public class GenericClusteringProc : IMatrixProcessing {
        public bool HasButton => false;
        public Bitmap2 DisplayImage => BaseLib.Graphic.GraphUtils.ToBitmap2(Properties.Resources.kmeans);
        public string Description => "Collection of cluster algorithms without graphical output.";
        public string Name => "Generic clustering";
        public bool IsActive => true;
        public string Heading => "Clustering";
        public string HelpOutput => null;
        public string[] HelpSupplTables => new string[0];
        public int NumSupplTables => 0;
        public float DisplayRank => 8;
        public string[] HelpDocuments => new string[0];
        public int NumDocuments => 0;
        public string Url => "http://docs.example/doku.php?id=perseus:user:activities:MatrixProcessing:Clustering:GenericClusteringProc";
        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents, ProcessInfo processInfo) {
            ParameterWithSubParams<int> methodParam = param.GetParamWithSubParams<int>("Method");
            int methodInd = methodParam.Value;
            int nClusters = param.GetParam<int>("Number of clusters").Value;
            // Values are copied into a float array, narrowing each double to float, because all
            // three algorithms read the float indexer built below.
            float[,] values = new float[mdata.RowCount, mdata.ColumnCount];
            for (int i = 0; i < mdata.RowCount; i++) {
                for (int j = 0; j < mdata.ColumnCount; j++) {
                    values[i, j] = (float)mdata.Values.Get(i, j);
                }
            }
            var indexer = new BaseLibS.Num.Matrix.FloatMatrixIndexer(values);
            int[] clusterAssignment;
            switch (methodInd) {
                case 0:
                    var algParams = methodParam.GetSubParameters();
                    var limitIterParam = algParams.GetParamWithSubParams<bool>("Limit iterations");
                    // When iterations are not limited the cap becomes int.MaxValue, which in
                    // effect removes it. When they are limited, the sub-parameter value (default
                    // 10) is the cap.
                    int nIters = limitIterParam.Value ? limitIterParam.GetSubParameters().GetParam<int>("Iterations").Value : int.MaxValue;
                    int nRestarts = algParams.GetParam<int>("Restarts").Value;
                    float[,] centers;
                    KmeansClustering.GenerateClusters(indexer, nClusters, nIters, nRestarts, processInfo.Progress, out centers, out clusterAssignment);
                    break;
                case 1:
                    float[][] membership;
                    // Fuzzy c-means gets a fixed iteration count and tolerance with no user
                    // options. Only its hard assignment is used, and the membership array is
                    // discarded.
                    CMeansClustering.GenerateClusters(indexer, nClusters, 1000, 0.00001d, out membership, out clusterAssignment);
                    break;
                case 2:
                    var distanceParam = methodParam.GetSubParameters();
                    IDistance distanceFunction = Distances.GetDistanceFunction(distanceParam);
                    // K-medoids works from a distance matrix built with the distance function
                    // chosen in this method's sub-parameters.
                    var distance = new GenericDistanceMatrix(indexer, distanceFunction);
                    clusterAssignment = KmedoidClustering.GenerateClusters(indexer, distance, nClusters);
                    break;
                default:
                    throw new ArgumentException($"Unknown clustering method #{methodInd} selected");
            }
            // Each row gets a one-element category array, so assignment 3 becomes "Cluster 3". The
            // index is used as returned, without adding one.
            string[][] names = new string[clusterAssignment.Length][];
            for (int i = 0; i < names.Length; i++) {
                names[i] = new[] { "Cluster " + clusterAssignment[i] };
            }
            mdata.AddCategoryColumn("Clusters", "", names);
        }

        public Parameters GetParameters(IMatrixData matrixdData, ref string errorString) {
            var kmeansOptions = new Parameters(new Parameter[] {
                new BoolWithSubParams("Limit iterations", false) {
                    SubParamsTrue = new Parameters(new IntParam("Iterations",10))
                },
                new IntParam ("Restarts", 1) { Help ="Run the clustering a specified number of times,  report the best solution" }
            });
            Parameters kmedoidsOptions = new Parameters(Distances.GetDistanceParameters());
            // The order of Values and SubParams must match the case numbers in ProcessData: 0 is
            // k-means, 1 is fuzzy c-means with no options, and 2 is k-medoids with distance
            // options.
            Parameters parameters = new Parameters(new SingleChoiceWithSubParams("Method") {
                Values = new[] { "K-means", "Fuzzy c-means", "K-medoids" },
                SubParams = new[] { kmeansOptions, new Parameters(), kmedoidsOptions }
            }, new IntParam("Number of clusters", 10) );
            return parameters;
        }
    }
}
