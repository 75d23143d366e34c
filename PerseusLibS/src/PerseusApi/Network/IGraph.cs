using System.Collections.Generic;

namespace PerseusApi.Network
{
    /// <summary>
    /// A directed graph; it enumerates its nodes.
    /// </summary>
    public interface IGraph : IEnumerable<INode>
    {
    }
}
