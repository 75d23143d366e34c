/*
 * A directed edge that only records its two end nodes; creating one does not change their degree
 * counts, which Graph.AddEdge raises.
 */
using System;
using PerseusApi.Network;

namespace PerseusLibS.Data.Network
{
    [Serializable]
    internal class Edge : IEdge
    {
        public Edge(INode source, INode target)
        {
            Source = source;
            Target = target;
        }

        public INode Source { get; }
        public INode Target { get; }
    }
}
