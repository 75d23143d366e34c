namespace PerseusApi.Network
{
    /// <summary>
    /// A directed edge.
    /// </summary>
    public interface IEdge
    {
        INode Source { get; }
        INode Target { get; }
    }
}
