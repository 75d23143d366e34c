namespace PerseusApi.Network
{
    /// <summary>
    /// A node of a directed graph.
    /// </summary>
    public interface INode
    {
        /// <summary>
        /// The number of edges that end in this node.
        /// </summary>
        int InDegree { get; }

        /// <summary>
        /// The number of edges that start from this node.
        /// </summary>
        int OutDegree { get; }
    }
}
