/*
 * Clusters the rows and/or columns of a data matrix hierarchically and hands the trees to a
 * heat-map result. GetParameters builds a parameter tree with one "tree" switch per axis and a
 * two-bin column selector. Each switch holds distance, linkage, constraint and optional k-means
 * sub-parameters. AnalyzeData reads those same parameter names back, builds the matrix from the
 * first-bin columns, and checks each selected axis for invalid values. It then calls RunClustering
 * once per selected axis, which turns the choice indices into enums and runs either plain or
 * k-means-preprocessed tree clustering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Graphic;
using BaseLibS.Api;
using BaseLibS.Num.Cluster;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using NumPluginBase.Distance;
using PluginBase.Properties;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Num.Matrix;

namespace PluginBase.Hclust
{
    public class HierarchicalCluster : IMatrixAnalysis
    {
        public string Description => "This activity performs hierarchical clustering of rows and/or columns and produces a visual heat map representation "
            +"of the clustered matrix. Clustering can be performed with a choice of distances and linkages. This activity can also be used just to "
            +"display your data in a heat map without performing clustering by deselecting row and column clustering.";

        public bool HasButton => true;
        public Bitmap2 DisplayImage => Resources.rowClustersButton.ToBitmap2();
        public string Heading => "Clustering/PCA";
        public string Name => "Hierarchical clustering";
        public bool IsActive => true;
        public float DisplayRank => 0;
        public string Url => "http://docs.example/doku.php?id=perseus:user:activities:MatrixAnalysis:ClusteringPCA:HierarchicalCluster";

        /// <summary>
        /// Sets no limit of its own on threads; the count the clustering actually uses comes from
        /// processInfo.NumThreads.
        /// </summary>
        public int GetMaxThreads(Parameters parameters)
        {
            return int.MaxValue;
        }

        public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo)
        {
            // Value holds two index arrays in the order of the Bins set in GetParameters: [0] is
            // the columns to cluster, [1] is the display-only columns.
            var columnsToClusterParam = param.GetParam<int[][]>("Which columns to use");
            var columnsToCluster = columnsToClusterParam.Value;
            // Stops only when both bins are empty; a selection with display-only columns and no
            // clustering columns still continues.
            if (columnsToCluster[0].Length + columnsToCluster[1].Length == 0)
            {
                processInfo.ErrString = "No data has been provided.";
                return null;
            }
            var rowWithSubParams = param.GetParamWithSubParams<bool>("Rows tree");
            bool doRowClustering = rowWithSubParams.Value;
            var colWithSubParams = param.GetParamWithSubParams<bool>("Columns tree");
            var doColClustering = colWithSubParams.Value;

            HierarchicalClusterNode[] rowNodes = null;
            HierarchicalClusterNode[] columnNodes = null;
            IDistance distance = null;
            // Only the clustering-bin columns enter the matrix that is clustered; the display-only
            // columns reach the result separately through columnsToCluster[1].
            var clusterData = ClusterUtil.GetDataMatrix(mdata, columnsToCluster[0]);
            if (doRowClustering)
            {
                // The check runs only for an axis that will be clustered. On failure the error
                // text is set and null is returned before that axis is clustered.
                if (clusterData.HasNanOrInf(MatrixAccess.Rows))
                {
                    processInfo.ErrString = "The matrix contains rows without any valid values. Please remove these rows.";
                    return null;
                }
                rowNodes = RunClustering(processInfo, rowWithSubParams.GetSubParameters(), clusterData, MatrixAccess.Rows, out distance);
            }
            if (doColClustering)
            {
                // If this check fails, any row tree already computed above is dropped with the
                // null return.
                if (clusterData.HasNanOrInf(MatrixAccess.Columns))
                {
                    processInfo.ErrString = "The matrix contains columns without any valid values. Please remove these columns.";
                    return null;
                }
                // The distance from column clustering goes into a discarded local, so the result
                // only ever receives the row distance, or null when rows are not clustered.
                columnNodes = RunClustering(processInfo, colWithSubParams.GetSubParameters(), clusterData, MatrixAccess.Columns, out IDistance d);
            }
            // A null node array marks an axis that was not clustered; no predefined row clusters
            // and an empty color map are passed.
            return new RowAndColumnClusterResultMatrix(rowNodes, columnNodes, mdata, distance, columnsToCluster[0], columnsToCluster[1], new int[0][], new Dictionary<string, Color2>());
        }

        /// <summary>
        /// Reads one axis's sub-parameters by the names created in GetParameters. Constraint index
        /// 0 gives useConstraints=false, periodic=false; index 1 gives true, false; index 2 gives
        /// true, true.
        /// </summary>
        public static HierarchicalClusterNode[] RunClustering(ProcessInfo processInfo, Parameters param, 
            MatrixIndexer clusterData, MatrixAccess access, out IDistance distance)
        {
            distance = Distances.GetDistanceFunction(param);
            var linkage = IndexToLinkage(param.GetParam<int>("Linkage").Value);
            var constraint = IndexToClusterConstraint(param.GetParam<int>("Constraint").Value);
            var useConstraints = constraint == HierarchicalClusterConstraint.PreserveOrder
                                 || constraint == HierarchicalClusterConstraint.PreserveOrderPeriodic;
            var periodic = constraint == HierarchicalClusterConstraint.PreserveOrderPeriodic;
            var preprocess = param.GetParamWithSubParams<bool>("Preprocess with k-means");
            var doPreprocess = preprocess.Value;
            var subParam = preprocess.GetSubParameters();
            // -1 is only a placeholder for disabled preprocessing; it is read only when
            // doPreprocess is true.
            var numKMeansClusters = doPreprocess ? subParam.GetParam<int>("Number of clusters").Value : -1;
            var c = new HierarchicalClustering();
            var numTotalItems = access == MatrixAccess.Rows ? clusterData.RowCount : clusterData.ColumnCount;
            // K-means preprocessing runs only when there are more items than pre-clusters. With
            // the default of 300 clusters, 250 rows fall through to plain TreeCluster, while 1000
            // rows go through TreeClusterKmeans.
            if (doPreprocess && numTotalItems > numKMeansClusters)
            {
                var numRestarts = subParam.GetParam<int>("Number of restarts").Value;
                var maxIterations = subParam.GetParam<int>("Maximal number of iterations").Value;
                return c.TreeClusterKmeans(clusterData, access, distance, linkage, useConstraints, 
                    periodic, processInfo.NumThreads, numKMeansClusters, numRestarts, maxIterations, processInfo.Progress);
            }
            return c.TreeCluster(clusterData, access, distance, linkage, useConstraints, periodic, processInfo.NumThreads, processInfo.Progress);
        }

        /// <summary>
        /// The index order must match the "Linkage" Values array in GetParameters (Average,
        /// Complete, Single); any other index throws.
        /// </summary>
        private static HierarchicalClusterLinkage IndexToLinkage(int index)
        {
            switch (index)
            {
                case 0:
                    return HierarchicalClusterLinkage.Average;
                case 1:
                    return HierarchicalClusterLinkage.Complete;
                case 2:
                    return HierarchicalClusterLinkage.Single;
                default:
                    throw new Exception("Unknown linkage");
            }
        }

        /// <summary>
        /// The index order must match the "Constraint" Values array (None, Preserve order, Preserve
        /// order (periodic)); any other index throws.
        /// </summary>
        private static HierarchicalClusterConstraint IndexToClusterConstraint(int index)
        {
            switch (index)
            {
                case 0:
                    return HierarchicalClusterConstraint.None;
                case 1:
                    return HierarchicalClusterConstraint.PreserveOrder;
                case 2:
                    return HierarchicalClusterConstraint.PreserveOrderPeriodic;
                default:
                    throw new Exception("Unknown cluster constraint");
            }
        }

        /// <summary>
        /// The widths are applied to both tree switches. The column selector's defaults put the
        /// main columns in the clustering bin and leave the display bin empty.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString)
        {
            const int totalWidth = 731;
            const int paramNameWidth = 136;
            // The argument ("Rows" or "Columns") only changes help text. The parameter names stay
            // fixed because RunClustering looks them up by name.
            Func<string, Parameters> generateSubParameters = columnsOrRows =>
            {
                var list = new List<Parameter>
                {
                    Distances.GetDistanceParameters(
                        "Function that defines the nearness of item pairs.", 590, 100),
                    new SingleChoiceParam("Linkage")
                    {
                        Values = new []{"Average", "Complete", "Single"},
                        Help = "Describes how the distance between two clusters is defined,"
                               +" based on the distances between single items."
                    },
                    new SingleChoiceParam("Constraint")
                    {
                        Values = new string[] { "None", "Preserve order", "Preserve order (periodic)" }
                    },
                    new BoolWithSubParams("Preprocess with k-means", true)
                    {
                        SubParamsTrue = new Parameters(new Parameter[]
                        {
                            new IntParam("Number of clusters", 300),
                            new IntParam("Maximal number of iterations", 10), 
                            new IntParam("Number of restarts", 1)
                        }),
                        Help = "If selected, " + columnsOrRows.ToLower() +" will be first clustered into the specified "
                               + "numbers of pre-clusters with the k-means algorithm. For a large number of " 
                               + columnsOrRows.ToLower() +" this can lead to a substantial reduction of computing time."
                    }
                };
                return new Parameters(list);
            };
            // Produces the "Rows tree" / "Columns tree" switch that AnalyzeData reads; it is on by
            // default, so both axes are clustered unless deselected.
            Func<string, Parameter> subParams = (columnsOrRows) =>
            {
                var param = new BoolWithSubParams(columnsOrRows + " tree", true)
                {
                    SubParamsTrue = generateSubParameters(columnsOrRows),
                    ParamNameWidth = paramNameWidth,
                    TotalWidth = totalWidth,
                    Help = "If selected the " + columnsOrRows.ToLower() + " of the matrix will be clustered and a tree will be displayed that indicates " +
                           "the hierarchical clustering result for the " + columnsOrRows.ToLower() + "."
                };
                return param;
            };
            // The selectable list is ColumnNames followed by NumericColumnNames. The default value
            // covers only indices 0..ColumnCount-1, so numeric columns start in neither bin.
            var paramList = new[]
            {
                subParams("Rows"),
                subParams("Columns"),
                new MultiChoiceMultiBinParam("Which columns to use")
                {
                    Values = mdata.ColumnNames.Concat(mdata.NumericColumnNames).ToList(),
                    Bins = new []{"Use for clustering", "Display in heat map but do not use for clustering"}, 
                    Value = new[] {ArrayUtils.ConsecutiveInts(mdata.ColumnCount), new int[0] },
                    Help = "Specific columns can be excluded here from clustering. "+ 
                           "Columns that were not used for clustering can still be displayed in the heat map."
                }
            };
            return new Parameters(paramList);
        }
    }
}
