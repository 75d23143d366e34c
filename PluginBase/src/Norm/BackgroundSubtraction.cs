/*
 * Removes a slowly varying baseline from each row of the main matrix in place. For every row, the
 * values are copied out and a running quantile over neighbouring columns is computed at each
 * position. That baseline is then subtracted from the stored values. The whole baseline of a row
 * is computed before any of its values change, so earlier subtractions never feed into later
 * windows.
 */
using BaseLibS.Api;
using BaseLibS.Num;
using BaseLibS.Num.Matrix;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using System;
namespace PluginBase.Norm {
    public class BackgroundSubtraction : IMatrixProcessing {
        public bool HasButton { get { return false; } }
        public BaseLibS.Graph.Bitmap2 DisplayImage { get { return null; } }
        public string Name { get { return "Background subtraction"; } }
        public float DisplayRank { get { return 0; } }
        public string Description { get { return ""; } }
        public string HelpOutput { get { return ""; } }
        public string[] HelpSupplTables { get { return new string[0]; } }
        public int NumSupplTables { get { return 0; } }
        /// <summary>
        /// Hidden in public builds.
        /// </summary>
        public bool IsActive { get { return !Utils.BuildType.publicVersion; } }
        public string Heading { get { return "Normalization"; } }
        public string[] HelpDocuments { get { return new string[0]; } }
        public int NumDocuments { get { return 0; } }
        public string Url { get { return "http://docs.example/doku.php?id=perseus:bioinformatics:activities:MatrixProcessing:Normalization:BackgroundSubtraction"; } }

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents, ProcessInfo processInfo) {
            int halfWindowSize = param.GetParam<int>("Half window size").Value;
            double quantile = param.GetParam<double>("Quantile").Value;
            for (int i = 0; i < mdata.RowCount; i++) {
                double[] x = GetRow(mdata, i);
                double[] d = Normalize(x, halfWindowSize, quantile);
                for (int j = 0; j < d.Length; j++) {
                    // The subtraction uses the original stored value, since the copied row x is
                    // not modified.
                    mdata.Values.Set(i, j, mdata.Values.Get(i, j) - (float)d[j]);
                }
            }
        }

        /// <summary>
        /// The baseline at position i is the chosen quantile of x over columns i - halfWindowSize
        /// through i + halfWindowSize, clipped to the row. Example with halfWindowSize 400 and 1000
        /// columns: at i = 10 the window is columns 0 to 410 (411 values); at i = 500 it is columns
        /// 100 to 900.
        /// </summary>
        private static double[] Normalize(double[] x, int halfWindowSize, double quantile) {
            double[] o = new double[x.Length];
            for (int i = 0; i < o.Length; i++) {
                int l = Math.Max(i - halfWindowSize, 0);
                int r = Math.Min(i + halfWindowSize + 1, x.Length);
                o[i] = ArrayUtils.Quantile(ArrayUtils.SubArray(x, l, r), quantile);
            }
            return o;
        }

        private static double[] GetRow(IMatrixData mdata, int row) {
            double[] x = new double[mdata.ColumnCount];
            for (int i = 0; i < x.Length; i++) {
                x[i] = mdata.Values.Get(row, i);
            }
            return x;
        }

        /// <summary>
        /// Defaults: a half window of 400 columns and the 0.2 quantile.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
            return new Parameters(new Parameter[] {
                new IntParam("Half window size", 400),
                new DoubleParam("Quantile", 0.2)});
        }
    }
}
