using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Util
{
    /// <summary>
    /// The values of the points on one axis of a scatter plot: one number per point, or for
    /// multi-valued columns several numbers per point.
    /// </summary>
    [Serializable]
    public class ScatterPlotValues
    {
        private readonly double[] singleValues;
        private readonly double[][] multiValues;

        public ScatterPlotValues(IList<double> values)
        {
            singleValues = values.ToArray();
        }

        public ScatterPlotValues(IList<double[]> values)
        {
            multiValues = values.ToArray();
        }

        public bool IsMulti => multiValues != null;
        public IList<double> SingleValues => singleValues;
        public IList<double[]> MultiValues => multiValues;
        public int Count => IsMulti ? multiValues.Length : singleValues.Length;

        /// <summary>
        /// The decimal logarithms; values at or below zero give NaN.
        /// </summary>
        public ScatterPlotValues Log() => new ScatterPlotValues(singleValues.Select(v => v > 0 ? Math.Log10(v) : double.NaN).ToArray());

        /// <summary>
        /// The ranks 0, 1, ... of the finite values in ascending order; the others stay NaN.
        /// </summary>
        public ScatterPlotValues Rank()
        {
            double[] r = Enumerable.Repeat(double.NaN, singleValues.Length).ToArray();
            int[] valid = Enumerable.Range(0, r.Length).Where(i => !double.IsNaN(singleValues[i]) && !double.IsInfinity(singleValues[i]))
                .OrderBy(i => singleValues[i]).ToArray();
            for (int k = 0; k < valid.Length; k++) r[valid[k]] = k;
            return new ScatterPlotValues(r);
        }

        /// <summary>
        /// Turns ranks into descending ranks in place: the largest rank becomes 0.
        /// </summary>
        public void Revert()
        {
            double max = singleValues.Where(v => !double.IsNaN(v)).DefaultIfEmpty(0).Max();
            for (int i = 0; i < singleValues.Length; i++) singleValues[i] = max - singleValues[i];
        }
    }
}
