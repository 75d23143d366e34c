namespace BaseLibS.Api
{
    /// <summary>
    /// A distance between two vectors of equal length.
    /// </summary>
    public interface IDistance
    {
        double Get(float[] x, float[] y);
    }
}
