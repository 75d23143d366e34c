/*
 * Fills missing cells in the chosen columns by k-nearest-neighbour averaging over rows. GetMatrix
 * copies the columns with missing, infinite and already imputed cells as NaN; for each row holding
 * a NaN, GetClosest ranks the other rows by a scaled distance over shared present columns, once
 * per row, and each missing cell gets the mean of the first k ranked rows with a value in that
 * column. Neighbours are read from the unchanged copy, so values imputed here never feed later
 * estimates.
 */
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace PluginBase.Impute
{
    public class KnnImputation : IMatrixProcessing
    {
        /// <summary>
        /// Rows sharing fewer than three present columns with the target get distance
        /// double.MaxValue and are left out of its neighbours.
        /// </summary>
        public const int minIntersect = 3;
        public bool HasButton { get { return false; } }
        public Bitmap2 DisplayImage { get { return null; } }
        public string Description
        {
            get
            {
                return "Replaces all missing values in expression columns with a constant.";
            }
        }

        public string HelpOutput
        {
            get
            {
                return "Same matrix but with missing values replaced.";
            }
        }

        public string[] HelpSupplTables
        {
            get { return new string[0]; }
        }

        public int NumSupplTables
        {
            get { return 0; }
        }

        public string Name
        {
            get { return "KNN imputation"; }
        }

        public string Heading
        {
            get { return "Imputation"; }
        }

        public bool IsActive { get { return !BuildType.publicVersion; } }
        public float DisplayRank
        {
            get { return 3; }
        }

        public string[] HelpDocuments
        {
            get { return new string[0]; }
        }

        public int NumDocuments
        {
            get { return 0; }
        }

        public string Url
        {
            get { return "http://bridazo.org/doku.php?id=perseus:internal:activities:MatrixProcessing:Imputation:KnnImputation"; }
        }

        public int GetMaxThreads(Parameters parameters)
        {
            return 1;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo)
        {
            int[] colInds = param.GetParam<int[]>("Columns").Value;
            int k = param.GetParam<int>("k").Value;
            bool[,] isImputed;
            double [,] matrix = GetMatrix(mdata, colInds,out isImputed);
            for (int row = 0; row < matrix.GetLength(0); row++){
                // Neighbour ranking is computed lazily, so rows without missing cells cost no
                // distance work.
                int[] closest = null;
                for (int i = 0; i < matrix.GetLength(1); i++){
                    if (!double.IsNaN(matrix[row, i]))
                        continue;
                    if (closest == null)
                    {
                        closest = GetClosest(row, matrix);
                    }
                    var vals = GetClosestVals(i, closest, matrix, k);
                    // No ranked neighbour has a value in this column; processing stops, leaving
                    // cells already filled in earlier rows and columns in place.
                    if (vals.Length==0)
                    {
                        processInfo.ErrString = "Too many missing values for knn inputation";
                        return;
                    }
                    mdata.Values.Set(row, colInds[i], (float)ArrayUtils.Mean(vals));
                    mdata.IsImputed[row, colInds[i]] = true;
                }
            }
        }

      
        /// <summary>
        /// Copies the data matrix to a double array. From each inf, -inf or NaN value, a NaN value will be in the copy.
        /// </summary>
        internal static double[,] GetMatrix(IMatrixData mdata, int[] inds, out bool[,] isImputed)
        {
            var matrix = new double[mdata.RowCount, inds.Length];
            isImputed = new bool[mdata.RowCount, inds.Length];
            for (int i = 0; i < matrix.GetLength(0); i++){
                for (var j = 0; j < inds.Length; j++) {
                    var tval = mdata.Values.Get(i, inds[j]);
                    // Cells already flagged as imputed are also treated as missing, so their
                    // values are neither used nor kept; the flags let callers write back only
                    // these cells.
                    var isNan = (mdata.IsImputed[i, inds[j]]) || double.IsNaN(tval) ||double.IsInfinity(tval);
                    isImputed[i, j] = isNan;
                    matrix[i, j] = isNan ? double.NaN : tval;
                }
            }
            return matrix;
        }

        /// <summary>
        /// Walks rows nearest first, collecting present values in column col until k are found;
        /// fewer than k, or none, come back when neighbours run out.
        /// </summary>
        private static double[] GetClosestVals(int col, int[] o, double[,] m, int k)
        {
            var list = new List<double>();
            foreach (var row in o)
            {
                if (!double.IsNaN(m[row, col]))
                    list.Add(m[row, col]);

                if (list.Count >= k)
                    break;
            }
            return list.ToArray();
        }

        private static int[] GetClosest(int row, double[,] m)
        {
            var dist = new double[m.GetLength(0)];
            for (int i = 0; i < dist.Length; i++)
            {
                if (i == row){
                    dist[i] = double.MaxValue;
                    continue;
                }
                dist[i] = CalcDistance(row, i, m);
            }
            // Order gives row indices by ascending distance, so the excluded rows, including this
            // one at MaxValue, sit at the end.
            var o = ArrayUtils.Order(dist);
            for (int i = 0; i < o.Length; i++){
                // The ranking is cut before the first MaxValue distance, keeping only rows with
                // enough overlap.
                if (dist[o[i]] == double.MaxValue)
                    return ArrayUtils.SubArray(o, i);//empty elements at end
            }
            return o;
        }

        /// <summary>
        /// Squared Euclidean distance over shared present columns, scaled up to the full column
        /// count; with 6 columns, 3 shared and differences 1, 2 and 0 it is 5 × 6/3 = 10.
        /// </summary>
        private static double CalcDistance(int row, int row2, double[,] m)
        {
            var intersect = GetIntersect(row, row2, m);
            if (intersect.Length < minIntersect)
                return double.MaxValue;
            var sum = 0.0;
            foreach (var i in intersect){
                var d = m[row, i] - m[row2, i];
                sum += d * d;
            }
            sum *= m.GetLength(1)/(double)intersect.Length;
            return sum;
        }

        /// <summary>
        /// Indices of columns present (non-NaN) in both rows.
        /// </summary>
        private static int[] GetIntersect(int row, int row2, double[,] m)
        {
            var ret = new List<int>();
            for (int i = 0; i < m.GetLength(1); i++){
                if(!double.IsNaN(m[row, i])&&
                    !double.IsNaN(m[row2, i]))
                    ret.Add(i);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Defaults to all main columns and k = 4 neighbours.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString)
        {
            return new Parameters(new Parameter[]
            {
                new MultiChoiceParam("Columns", ArrayUtils.ConsecutiveInts(mdata.ColumnCount)) { Values = mdata.ColumnNames },
                new IntParam("k", 4),
            });
        }
    }
}
