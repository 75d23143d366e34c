using System;
using System.Collections.Generic;
using PerseusApi.Matrix;

namespace PluginBase.Profile {
    public static class ProfilePlot {
        /// <summary>
        /// Per main column over its valid values: lower whisker, first quartile, median, third
        /// quartile, upper whisker. Quartiles interpolate linearly between the sorted values; a
        /// whisker reaches the farthest value within 1.5 interquartile ranges of its box edge. A
        /// column without valid values gets NaN everywhere. [1,2,3,4,5] gives [1,2,3,4,5].
        /// </summary>
        public static float[][] CalcBoxValues(IMatrixData mdata) {
            float[][] result = new float[mdata.ColumnCount][];
            for (int j = 0; j < result.Length; j++) {
                List<double> vals = new List<double>();
                for (int i = 0; i < mdata.RowCount; i++) {
                    double v = mdata.Values.Get(i, j);
                    if (!double.IsNaN(v)) {
                        vals.Add(v);
                    }
                }
                if (vals.Count == 0) {
                    result[j] = new[] {float.NaN, float.NaN, float.NaN, float.NaN, float.NaN};
                    continue;
                }
                vals.Sort();
                double q1 = Quantile(vals, 0.25);
                double q3 = Quantile(vals, 0.75);
                double low = q1 - 1.5 * (q3 - q1);
                double high = q3 + 1.5 * (q3 - q1);
                result[j] = new[] {(float) vals.Find(v => v >= low), (float) q1, (float) Quantile(vals, 0.5), (float) q3,
                    (float) vals.FindLast(v => v <= high)};
            }
            return result;
        }

        private static double Quantile(IList<double> sorted, double p) {
            double pos = p * (sorted.Count - 1);
            int i = (int) Math.Floor(pos);
            return i + 1 < sorted.Count ? sorted[i] + (pos - i) * (sorted[i + 1] - sorted[i]) : sorted[i];
        }
    }
}
