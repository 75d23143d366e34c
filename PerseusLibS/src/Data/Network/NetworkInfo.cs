using System;
using System.Collections.Generic;
using PerseusApi.Generic;
using PerseusApi.Network;

namespace PerseusLibS.Data.Network
{
    /// <summary>
    /// One network: its graph, the node table (row nodeIndex[node] per node) and the edge table
    /// (row edgeIndex[edge] per edge).
    /// </summary>
    [Serializable]
    public class NetworkInfo : INetworkInfo
    {
        public NetworkInfo(IGraph graph, IDataWithAnnotationColumns nodeTable, Dictionary<INode, int> nodeIndex,
            IDataWithAnnotationColumns edgeTable, Dictionary<IEdge, int> edgeIndex, string name)
        {
            Graph = graph;
            NodeTable = nodeTable;
            NodeIndex = nodeIndex;
            EdgeTable = edgeTable;
            EdgeIndex = edgeIndex;
            Name = name;
        }

        public string Name { get; }
        public IGraph Graph { get; }
        public IDataWithAnnotationColumns NodeTable { get; }
        public IDictionary<INode, int> NodeIndex { get; }
        public IDataWithAnnotationColumns EdgeTable { get; }
        public IDictionary<IEdge, int> EdgeIndex { get; }
    }
}
