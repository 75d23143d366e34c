using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseLibS.Api;
using BaseLibS.Num.Matrix;

namespace BaseLibS.Num.Cluster
{
    /// <summary>
    /// Agglomerative clustering of the rows or the columns of a matrix: the two nearest clusters
    /// are merged until one is left. The nodes come in merge order.
    /// </summary>
    public class HierarchicalClustering
    {
        public HierarchicalClusterNode[] TreeCluster(MatrixIndexer data, MatrixAccess access, IDistance distance,
            HierarchicalClusterLinkage linkage, bool preserveOrder, bool periodic, int nThreads, Action<int> progress)
        {
            float[][] items = GetItems(data, access);
            return Cluster(DistanceMatrix(items, distance, nThreads), ArrayUtils.FillArray(1, items.Length), linkage,
                preserveOrder, periodic, progress);
        }

        /// <summary>
        /// Groups the items into <paramref name="nKmeansClusters"/> k-means clusters, builds a tree
        /// inside each cluster and one over the cluster centres, and joins them into one tree over
        /// all items. A merge is never placed below one of its children. With no more items than
        /// k-means clusters, or with an order constraint, this is <see cref="TreeCluster"/>.
        /// </summary>
        public HierarchicalClusterNode[] TreeClusterKmeans(MatrixIndexer data, MatrixAccess access, IDistance distance,
            HierarchicalClusterLinkage linkage, bool preserveOrder, bool periodic, int nThreads, int nKmeansClusters,
            int nRestarts, int maxIterations, Action<int> progress)
        {
            float[][] items = GetItems(data, access);
            if (preserveOrder || items.Length <= nKmeansClusters)
            {
                return TreeCluster(data, access, distance, linkage, preserveOrder, periodic, nThreads, progress);
            }
            float[,] m = new float[items.Length, items[0].Length];
            for (int i = 0; i < items.Length; i++)
                for (int j = 0; j < items[i].Length; j++)
                    m[i, j] = items[i][j];
            KmeansClustering.GenerateClusters(new FloatMatrixIndexer(m), nKmeansClusters, maxIterations, nRestarts,
                progress, out float[,] centers, out int[] assignment);
            List<HierarchicalClusterNode> nodes = new List<HierarchicalClusterNode>();
            List<int> roots = new List<int>();
            List<float[]> centerItems = new List<float[]>();
            List<int> sizes = new List<int>();
            for (int c = 0; c < centers.GetLength(0); c++)
            {
                int[] members = Enumerable.Range(0, items.Length).Where(i => assignment[i] == c).ToArray();
                if (members.Length == 0) continue;
                HierarchicalClusterNode[] sub = Cluster(DistanceMatrix(ArrayUtils.SubArray(items, members), distance,
                    nThreads), ArrayUtils.FillArray(1, members.Length), linkage, false, false, null);
                int offset = nodes.Count;
                nodes.AddRange(sub.Select(n => new HierarchicalClusterNode(Code(n.left, members, offset),
                    Code(n.right, members, offset), n.distance)));
                roots.Add(sub.Length == 0 ? members[0] : -nodes.Count);
                centerItems.Add(Enumerable.Range(0, centers.GetLength(1)).Select(j => centers[c, j]).ToArray());
                sizes.Add(members.Length);
            }
            HierarchicalClusterNode[] top = Cluster(DistanceMatrix(centerItems.ToArray(), distance, nThreads),
                sizes.ToArray(), linkage, false, false, null);
            int topOffset = nodes.Count;
            nodes.AddRange(top.Select(n => new HierarchicalClusterNode(Code(n.left, roots, topOffset),
                Code(n.right, roots, topOffset), n.distance)));
            foreach (HierarchicalClusterNode n in nodes)
            {
                if (n.left < 0) n.distance = Math.Max(n.distance, nodes[-1 - n.left].distance);
                if (n.right < 0) n.distance = Math.Max(n.distance, nodes[-1 - n.right].distance);
            }
            // A stable sort by distance keeps every child before its parent.
            int[] order = ArrayUtils.Order(nodes.Select(n => n.distance).ToArray());
            int[] newIndex = new int[order.Length];
            for (int i = 0; i < order.Length; i++) newIndex[order[i]] = i;
            return order.Select(i => nodes[i]).Select(n => new HierarchicalClusterNode(
                n.left < 0 ? -1 - newIndex[-1 - n.left] : n.left, n.right < 0 ? -1 - newIndex[-1 - n.right] : n.right,
                n.distance)).ToArray();
        }

        /// <summary>
        /// Maps a child of a sub-tree to the joined tree: item i becomes items[i], node k becomes
        /// node offset+k.
        /// </summary>
        private static int Code(int child, IList<int> items, int offset) => child >= 0 ? items[child] : child - offset;

        private static float[][] GetItems(MatrixIndexer data, MatrixAccess access)
        {
            return access == MatrixAccess.Rows
                ? Enumerable.Range(0, data.RowCount).Select(i => ArrayUtils.ToFloats(data.GetRow(i))).ToArray()
                : Enumerable.Range(0, data.ColumnCount).Select(j => ArrayUtils.ToFloats(data.GetColumn(j))).ToArray();
        }

        /// <summary>
        /// The lower triangle: d[i][k] for k &lt; i.
        /// </summary>
        private static double[][] DistanceMatrix(float[][] items, IDistance distance, int nThreads)
        {
            double[][] d = new double[items.Length][];
            Parallel.For(0, items.Length, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, nThreads) }, i =>
            {
                d[i] = new double[i];
                for (int k = 0; k < i; k++) d[i][k] = distance.Get(items[i], items[k]);
            });
            return d;
        }

        /// <summary>
        /// Merges the nearest pair of clusters (neighbours only, under an order constraint) until one
        /// is left, updating the distances by the linkage. A NaN distance is merged last.
        /// </summary>
        private static HierarchicalClusterNode[] Cluster(double[][] d, int[] sizes, HierarchicalClusterLinkage linkage,
            bool preserveOrder, bool periodic, Action<int> progress)
        {
            int n = sizes.Length;
            double D(int i, int k) => i > k ? d[i][k] : d[k][i];
            bool IsActive(int i) => sizes[i] > 0;
            int[] code = ArrayUtils.ConsecutiveInts(n);
            int[] next = Enumerable.Range(1, n).Select(i => i < n ? i : periodic && n > 2 ? 0 : -1).ToArray();
            int[] prev = Enumerable.Range(-1, n).Select(i => i >= 0 ? i : periodic && n > 2 ? n - 1 : -1).ToArray();
            int[] nn = new int[n];
            void FindNearest(int i)
            {
                nn[i] = -1;
                for (int k = 0; k < n; k++)
                    if (k != i && IsActive(k) && (nn[i] < 0 || Less(D(i, k), D(i, nn[i])))) nn[i] = k;
            }
            if (!preserveOrder)
                for (int i = 0; i < n; i++) FindNearest(i);
            HierarchicalClusterNode[] nodes = new HierarchicalClusterNode[Math.Max(0, n - 1)];
            for (int step = 0; step < nodes.Length; step++)
            {
                int a = -1, b = -1;
                for (int i = 0; i < n; i++)
                {
                    int k = preserveOrder ? next[i] : nn[i];
                    if (IsActive(i) && k >= 0 && (a < 0 || Less(D(i, k), D(a, b))))
                    {
                        a = i;
                        b = k;
                    }
                }
                if (a > b) (a, b) = (b, a);
                nodes[step] = new HierarchicalClusterNode(code[a], code[b], D(a, b));
                for (int k = 0; k < n; k++)
                {
                    if (k == a || k == b || !IsActive(k)) continue;
                    double dak = D(a, k), dbk = D(b, k);
                    double v = linkage == HierarchicalClusterLinkage.Single ? Math.Min(dak, dbk)
                        : linkage == HierarchicalClusterLinkage.Complete ? Math.Max(dak, dbk)
                        : (sizes[a] * dak + sizes[b] * dbk) / (sizes[a] + sizes[b]);
                    if (a > k) d[a][k] = v;
                    else d[k][a] = v;
                }
                sizes[a] += sizes[b];
                sizes[b] = 0;
                code[a] = -1 - step;
                // The merged cluster takes the place of a; under the constraint it keeps a's left
                // neighbour and b's right neighbour (a and b are neighbours).
                if (preserveOrder)
                {
                    int left = next[b] == a ? prev[b] : prev[a], right = next[b] == a ? next[a] : next[b];
                    next[a] = right;
                    prev[a] = left;
                    if (left >= 0) next[left] = a;
                    if (right >= 0) prev[right] = a;
                }
                else
                {
                    for (int k = 0; k < n; k++)
                    {
                        if (!IsActive(k) || k == a) continue;
                        if (nn[k] == a || nn[k] == b) FindNearest(k);
                        else if (Less(D(k, a), D(k, nn[k]))) nn[k] = a;
                    }
                    FindNearest(a);
                }
                progress?.Invoke((step + 1) * 100 / nodes.Length);
            }
            return nodes;
        }

        /// <summary>
        /// x &lt; y, where NaN counts as larger than any number.
        /// </summary>
        private static bool Less(double x, double y) => x < y || double.IsNaN(y) && !double.IsNaN(x);
    }
}
