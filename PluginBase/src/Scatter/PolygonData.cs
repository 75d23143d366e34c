namespace PluginBase.Scatter
{
    /// <summary>
    /// The points of a polygon (a line through points) and their error bars.
    /// </summary>
    public class PolygonData
    {
        public double[] x, y, xErrUp, xErrDown, yErrUp, yErrDown;
    }
}
