using System;
using System.Collections.Generic;
using System.Linq;
using PerseusApi.Network;
using PerseusApi.Utils;
using PerseusLibS.Data.Network;

namespace PluginNetwork.Create
{
    /// <summary>
    /// The network of one pull-down: the bait and its interactors.
    /// </summary>
    public static class PullDownNetwork
    {
        public class DuplicateNodeException : Exception
        {
            public DuplicateNodeException(string message) : base(message)
            {
            }
        }

        public class BaitNotFoundException : Exception
        {
            public BaitNotFoundException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// A network named after the bait: the bait node (row 0 of the node table), and for each row
        /// with edge labels a node named by its gene name with an edge bait → gene whose "Class"
        /// category holds the labels. The bait's own row adds no node. Unless
        /// <paramref name="addMissingBait"/> is set, the bait must be among the gene names. The
        /// extra annotation per row is not used (it may be null).
        /// </summary>
        public static INetworkInfo CreateNetwork(string bait, string[] geneNames, string[][] edgeLabels, string[][] extra,
            bool addMissingBait)
        {
            if (!addMissingBait && !geneNames.Contains(bait))
            {
                throw new BaitNotFoundException($"The bait {bait} is not among the gene names.");
            }
            Graph graph = new Graph();
            List<string> names = new List<string> { bait };
            Dictionary<INode, int> nodeIndex = new Dictionary<INode, int>();
            INode baitNode = graph.AddNode();
            nodeIndex[baitNode] = 0;
            Dictionary<IEdge, int> edgeIndex = new Dictionary<IEdge, int>();
            List<string[]> classes = new List<string[]>();
            for (int i = 0; i < geneNames.Length; i++)
            {
                if (edgeLabels[i].Length == 0 || geneNames[i] == bait)
                {
                    continue;
                }
                if (names.Contains(geneNames[i]))
                {
                    throw new DuplicateNodeException($"The gene name {geneNames[i]} occurs more than once among the interactors of {bait}.");
                }
                INode node = graph.AddNode();
                nodeIndex[node] = names.Count;
                names.Add(geneNames[i]);
                edgeIndex[graph.AddEdge(baitNode, node)] = classes.Count;
                classes.Add(edgeLabels[i]);
            }
            var nodeTable = PerseusFactory.CreateDataWithAnnotationColumns();
            nodeTable.AddStringColumn("Node", "", names.ToArray());
            var edgeTable = PerseusFactory.CreateDataWithAnnotationColumns();
            edgeTable.AddStringColumn("Source", "", classes.Select(c => bait).ToArray());
            edgeTable.AddStringColumn("Target", "", names.Skip(1).ToArray());
            edgeTable.AddCategoryColumn("Class", "", classes.ToArray());
            return new NetworkInfo(graph, nodeTable, nodeIndex, edgeTable, edgeIndex, bait);
        }
    }
}
