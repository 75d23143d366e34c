/*
 * Graph node holding only its in-degree and out-degree counts.
 */
using System;
using PerseusApi.Network;

namespace PerseusLibS.Data.Network
{
    [Serializable]
    internal class Node : INode
    {
        public int InDegree { get; set; }
        public int OutDegree { get; set; }
    }
}
