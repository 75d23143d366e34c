namespace PluginBase.Scatter
{
    /// <summary>
    /// How the values of an axis are shown: as they are, as decimal logarithms, or as their ranks.
    /// </summary>
    public enum AxisMode
    {
        Linear,
        Logarithmic,
        RankedAscending,
        RankedDescending
    }
}
