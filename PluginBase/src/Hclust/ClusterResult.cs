using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Graph;
using BaseLibS.Num.Cluster;

namespace PluginBase.Hclust
{
    /// <summary>
    /// A tree over items, the order in which it shows them, and the clusters cut from it.
    /// </summary>
    [Serializable]
    public class ClusterResult
    {
        private readonly HierarchicalClusterNode[] nodes;
        private int[][] clusters;

        /// <summary>
        /// <paramref name="nodes"/> may be null (no tree). The colour map is not used here.
        /// </summary>
        public ClusterResult(HierarchicalClusterNode[] nodes, int[][] predefinedClustering,
            Dictionary<string, Color2> colorMap)
        {
            this.nodes = nodes;
            clusters = predefinedClustering;
            if (nodes == null) return;
            ItemOrderInv = nodes.Length == 0 ? new[] { 0 } : Leaves(-nodes.Length);
            ItemOrder = new int[ItemOrderInv.Length];
            for (int i = 0; i < ItemOrderInv.Length; i++) ItemOrder[ItemOrderInv[i]] = i;
        }

        /// <summary>
        /// The merges of the tree; null without a tree.
        /// </summary>
        internal HierarchicalClusterNode[] Nodes => nodes;

        /// <summary>
        /// The view position of each item; null without a tree.
        /// </summary>
        public int[] ItemOrder { get; }

        /// <summary>
        /// The item at each view position (the leaves of the tree, left to right); null without a tree.
        /// </summary>
        public int[] ItemOrderInv { get; }

        /// <summary>
        /// "1", "2", ..., one per cluster, in view order after <see cref="DefineClusters"/>.
        /// </summary>
        public IEnumerable<string> ClusterIds => Enumerable.Range(1, clusters.Length).Select(i => i.ToString());

        public int[] DataIndicesFromCluster(string id) => clusters[int.Parse(id) - 1];

        /// <summary>
        /// Cuts the tree at <paramref name="threshold"/>: every highest node whose merge distance
        /// is at most the threshold gives one cluster of its items, and each item outside those
        /// nodes is a cluster of its own.
        /// </summary>
        public void DefineClusters(double threshold)
        {
            List<int[]> result = new List<int[]>();
            Stack<int> stack = new Stack<int>();
            stack.Push(nodes.Length == 0 ? 0 : -nodes.Length);
            while (stack.Count > 0)
            {
                int c = stack.Pop();
                if (c >= 0 || nodes[-1 - c].distance <= threshold)
                {
                    result.Add(c >= 0 ? new[] { c } : Leaves(c));
                    continue;
                }
                stack.Push(nodes[-1 - c].right);
                stack.Push(nodes[-1 - c].left);
            }
            clusters = result.ToArray();
        }

        /// <summary>
        /// The items under the node code c (see <see cref="HierarchicalClusterNode"/>), left to right.
        /// </summary>
        private int[] Leaves(int c)
        {
            List<int> leaves = new List<int>();
            Stack<int> stack = new Stack<int>();
            stack.Push(c);
            while (stack.Count > 0)
            {
                c = stack.Pop();
                if (c >= 0)
                {
                    leaves.Add(c);
                    continue;
                }
                stack.Push(nodes[-1 - c].right);
                stack.Push(nodes[-1 - c].left);
            }
            return leaves.ToArray();
        }
    }
}
