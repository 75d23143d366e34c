namespace BaseLibS.Graph.Axis
{
    /// <summary>
    /// The side of the plot an axis stands on.
    /// </summary>
    public enum AxisPositioning
    {
        Left,
        Bottom
    }
}
