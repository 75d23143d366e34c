using System;
using BaseLibS.Api;

namespace NumPluginBase.Distance
{
    /// <summary>
    /// The Euclidean distance over the positions where both vectors have a number, scaled up to the
    /// full length; NaN when they share none.
    /// </summary>
    [Serializable]
    public class EuclideanDistance : IDistance
    {
        public double Get(float[] x, float[] y)
        {
            double sum = 0;
            int n = 0;
            for (int i = 0; i < x.Length; i++)
            {
                double d = x[i] - y[i];
                if (double.IsNaN(d) || double.IsInfinity(d)) continue;
                sum += d * d;
                n++;
            }
            return n == 0 ? double.NaN : Math.Sqrt(sum * x.Length / n);
        }
    }
}
