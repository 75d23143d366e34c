namespace BaseLibS.Graph.Axis
{
    /// <summary>
    /// The side of the plot the axis stands on.
    /// </summary>
    public enum AxisPositioning
    {
        Left,
        Bottom
    }
}
