/*
 * The graph keeps its nodes but stores no edges: AddEdge only raises the end nodes' degree counts
 * and returns a new edge, so enumeration yields nodes alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PerseusApi.Network;

namespace PerseusLibS.Data.Network
{
    /// <summary>
    /// A directed graph that counts the edges into and out of each node.
    /// </summary>
    [Serializable]
    public class Graph : IGraph
    {
        private readonly List<INode> nodes = new List<INode>();

        public INode AddNode()
        {
            Node node = new Node();
            nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Both nodes must be of the concrete Node type, or the casts throw; a self-loop raises
        /// both counts of one node.
        /// </summary>
        public IEdge AddEdge(INode source, INode target)
        {
            ((Node)source).OutDegree++;
            ((Node)target).InDegree++;
            return new Edge(source, target);
        }

        public IEnumerator<INode> GetEnumerator() => nodes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
