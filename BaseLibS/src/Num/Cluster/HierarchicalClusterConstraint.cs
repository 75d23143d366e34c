namespace BaseLibS.Num.Cluster
{
    /// <summary>
    /// PreserveOrder lets only clusters that are neighbours in the input order merge;
    /// PreserveOrderPeriodic also makes the first and the last item neighbours.
    /// </summary>
    public enum HierarchicalClusterConstraint
    {
        None,
        PreserveOrder,
        PreserveOrderPeriodic
    }
}
