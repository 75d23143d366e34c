/*
 * Normalizes ratio columns against intensity columns in place. Selected columns are numbered
 * across the main matrix columns followed by the numeric columns, and the k-th ratio column is
 * paired with the k-th intensity column. For each pair, only rows with a finite ratio and
 * intensity are fitted. The fit is Lowess.CalcLowess on intensity-sorted data when the static
 * useLowess flag is set (its default); otherwise a moving box plot subtracts the median ratio of
 * each intensity bin. The result replaces the ratio column, and rows that were filtered out become
 * NaN.
 */
using BaseLibS.Api;
using BaseLibS.Num;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using System.Collections.Generic;
namespace PluginBase.Norm {
    public class IntensityDependentNormalization : IMatrixProcessing {
        /// <summary>
        /// Target number of rows per bin when MovingBoxPlot picks the bin count itself.
        /// </summary>
        private const int minBinsize = 350;
        /// <summary>
        /// Static, so it switches the method for every instance.
        /// </summary>
        public static bool useLowess = true;
        public bool HasButton { get { return false; } }
        public BaseLibS.Graph.Bitmap2 DisplayImage { get { return null; } }
        public string Description { get { return ""; } }
        public string HelpOutput { get { return ""; } }
        public string[] HelpSupplTables { get { return new string[0]; } }
        public int NumSupplTables { get { return 0; } }
        public string Name { get { return "LOWESS normalization"; } }
        public string Heading { get { return "Normalization"; } }
        public bool IsActive { get { return !Utils.BuildType.publicVersion; } }
        public float DisplayRank { get { return 29; } }
        public string[] HelpDocuments { get { return new string[0]; } }
        public int NumDocuments { get { return 0; } }
        public string Url { get { return "http://docs.example/doku.php?id=perseus:bioinformatics:activities:MatrixProcessing:Normalization:IntensityDependentNormalization"; } }

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents, ProcessInfo processInfo) {
            int[] normInds = param.GetParam<int[]>("Ratio columns").Value;
            int[] controlInds = param.GetParam<int[]>("Intensity columns").Value;
            if (normInds.Length == 0) {
                processInfo.ErrString = "Please specify some ratio columns.";
                return;
            }
            if (normInds.Length != controlInds.Length) {
                processInfo.ErrString = "The number of ratio and intensity columns have to be equal.";
                return;
            }
            double f = param.GetParam<double>("f").Value;
            for (int index = 0; index < normInds.Length; index++) {
                // Indices below ColumnCount address the main matrix and the rest address numeric
                // columns; with 4 main columns, index 6 is numeric column 2.
                float[] ratios = normInds[index] < mdata.ColumnCount ? ArrayUtils.ToFloats(mdata.Values.GetColumn(normInds[index])) : ArrayUtils.ToFloats(mdata.NumericColumns[normInds[index] - mdata.ColumnCount]);
                float[] intens = controlInds[index] < mdata.ColumnCount ? ArrayUtils.ToFloats(mdata.Values.GetColumn(controlInds[index])) : ArrayUtils.ToFloats(mdata.NumericColumns[controlInds[index] - mdata.ColumnCount]);
                double[] values = CalcSignificanceB(ratios, intens, f);
                for (int j = 0; j < values.Length; j++) {
                    if (normInds[index] < mdata.ColumnCount) {
                        mdata.Values.Set(j, normInds[index], (float)values[j]);
                    } else {
                        mdata.NumericColumns[normInds[index] - mdata.ColumnCount][j] = values[j];
                    }
                }
            }
        }

        /// <summary>
        /// Only rows whose ratio and intensity are both finite enter the fit. inds remembers their
        /// original row positions so fitted values can be written back; every other row stays NaN.
        /// </summary>
        private static double[] CalcSignificanceB(IList<float> ratios, IList<float> intens, double f) {
            double[] result = new double[ratios.Count];
            for (int i = 0; i < result.Length; i++) {
                result[i] = double.NaN;
            }
            var rs = new List<double>();
            var ins = new List<double>();
            var inds = new List<int>();
            for (int i = 0; i < ratios.Count; i++) {
                if (!float.IsNaN(ratios[i]) && !double.IsInfinity(ratios[i]) && !float.IsNaN(intens[i]) && !double.IsInfinity(intens[i])) {
                    rs.Add(ratios[i]);
                    ins.Add(intens[i]);
                    inds.Add(i);
                }
            }
            double[] res;
            if (useLowess) {
                double[] inFiltered = ins.ToArray();
                // The Lowess path needs intensities in ascending order, so ratios and inds are
                // permuted with the same order, which keeps res[j] aligned with row inds[j].
                int[] order = ArrayUtils.Order(inFiltered);
                double[] rsFiltered = rs.ToArray();
                inFiltered = ArrayUtils.SubArray(inFiltered, order);
                rsFiltered = ArrayUtils.SubArray(rsFiltered, order);
                inds = ArrayUtils.SubList(inds, order);
                Lowess.CalcLowess(inFiltered, rsFiltered, f, 2, 0, out _, out res);
            } else {
                // MovingBoxPlot returns values in input order, so inds needs no reordering on this
                // path.
                res = MovingBoxPlot(rs.ToArray(), ins.ToArray());
            }
            for (int j = 0; j < inds.Count; j++) {
                result[inds[j]] = res[j];
            }
            return result;
        }

        /// <summary>
        /// Sorts positions by control value, splits them into nbins consecutive bins of nearly
        /// equal size, and subtracts each bin's median from its values. When nbins is negative the
        /// count is max(1, round(len / 350)); an explicit count is capped at 1 + len / 4. Example
        /// with 1000 values: 3 bins, ranges 0, 333, 667, 1000, giving bin sizes 333, 334 and 333.
        /// </summary>
        private static double[] MovingBoxPlot(IList<double> values, IList<double> controlValues, int nbins = -1) {
            int len = values.Count;
            if (len == 0) {
                return new double[0];
            }
            nbins = nbins < 0 ? System.Math.Max(1, (int)System.Math.Round(len / (double)minBinsize)) : System.Math.Min(nbins, 1 + len / 4);
            var ranges = new int[nbins + 1];
            for (int i = 0; i < nbins + 1; i++) {
                ranges[i] = (int)System.Math.Round(i / (double)nbins * len);
            }
            var res = new double[len];
            int[] order = ArrayUtils.Order(controlValues);
            var binMat = new int[nbins][];
            for (int i = 0; i < nbins; i++) {
                binMat[i] = new int[ranges[i + 1] - ranges[i]];
                System.Array.Copy(order, ranges[i], binMat[i], 0, ranges[i + 1] - ranges[i]);
            }
            for (int i = 0; i < nbins; i++) {
                double[] binValues = ArrayUtils.SubArray(values, binMat[i]);
                int[] orderinner = ArrayUtils.Order(binValues);
                // The median is the element at rank round((n - 1) / 2). Math.Round rounds half to
                // even, so a bin of 334 uses rank 166.
                double median = binValues[orderinner[(int)System.Math.Round(.5 * (binValues.Length - 1))]];
                for (int j = 0; j < binMat[i].Length; j++) {
                    double v = binValues[j];
                    res[binMat[i][j]] = v - median;
                }
            }
            return res;
        }

        /// <summary>
        /// Both lists offer the same combined names, matching the indexing used in ProcessData.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
            string[] names = ArrayUtils.Concat(mdata.ColumnNames, mdata.NumericColumnNames);
            return new Parameters(new Parameter[] {
                new MultiChoiceParam("Ratio columns") { Values = names, Help = "Ratio columns which will be normalized." },
                new MultiChoiceParam("Intensity columns") { Values = names, Repeats = true, Help = "Intensity columns which are used to normalize the ratio columns." },
                new DoubleParam("f", 0.2)
            });
        }
    }
}
