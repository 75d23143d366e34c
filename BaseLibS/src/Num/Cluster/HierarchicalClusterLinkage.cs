namespace BaseLibS.Num.Cluster
{
    /// <summary>
    /// The distance between two clusters: the mean, the largest or the smallest of the distances
    /// between their members.
    /// </summary>
    public enum HierarchicalClusterLinkage
    {
        Average,
        Complete,
        Single
    }
}
