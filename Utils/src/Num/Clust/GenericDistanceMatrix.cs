/*
 * Computes each pairwise row distance once, up front, and answers lookups from a jagged lower
 * triangle of n(n-1)/2 floats.
 */
using BaseLibS.Api;
using BaseLibS.Num;
using BaseLibS.Num.Matrix;

namespace Utils.Num.Clust
{
    /// <summary>
    /// The distances between all pairs of rows of a matrix, computed once (lower triangle).
    /// </summary>
    public class GenericDistanceMatrix
    {
        private readonly float[][] distances;

        public GenericDistanceMatrix(FloatMatrixIndexer data, IDistance distance)
        {
            float[][] rows = new float[data.RowCount][];
            for (int i = 0; i < rows.Length; i++) rows[i] = data.GetRow(i).ToFloats();
            distances = new float[rows.Length][];
            for (int i = 0; i < rows.Length; i++)
            {
                // Row i keeps only distances to earlier rows, so row 0 is empty; 4 rows store
                // 0+1+2+3 = 6 values.
                distances[i] = new float[i];
                for (int j = 0; j < i; j++) distances[i][j] = (float)distance.Get(rows[i], rows[j]);
            }
        }

        public int Count => distances.Length;

        /// <summary>
        /// The diagonal is 0 without storage, and (1,3) reads distances[3][1].
        /// </summary>
        public double this[int i, int j] => i == j ? 0 : i > j ? distances[i][j] : distances[j][i];
    }
}
