/*
 * Builds an n×n matrix, which the fitting code uses as an orthogonal transformation, from n(n−1)/2
 * angles stored in the strict upper triangle of gamma. CreateOrthogonalMatrix starts from a 1×1
 * matrix holding +1 or −1, which sets the sign of the determinant. CalcTn then grows this matrix
 * by one row and column per step, with step k using the angles in column k of gamma.
 */
using System;
using System.Collections.Generic;

namespace PluginBase.Norm
{
    public class ParametrizedOrthogonalMatrix
    {
        private readonly double[,] gamma;

        public ParametrizedOrthogonalMatrix(double[,] gamma)
        {
            this.gamma = gamma;
        }

        /// <summary>
        /// Fills gamma row by row above the diagonal, so gammaLin[0] becomes gamma[0,1], then
        /// gamma[0,2], and so on; the lower triangle stays zero.
        /// </summary>
        public ParametrizedOrthogonalMatrix(IList<double> gammaLin, int n)
        {
            gamma = new double[n, n];
            var k = 0;
            for (var i = 0; i < n; i++)
            {
                for (var j = i + 1; j < n; j++)
                {
                    gamma[i, j] = gammaLin[k++];
                }
            }
        }

        public double[,] GetMatrix()
        {
            return CreateOrthogonalMatrix(gamma);
        }

        public double[,] GetMatrixNegativeDeterminant()
        {
            return CreateOrthogonalMatrix(gamma, true);
        }

        public static double[,] CreateOrthogonalMatrix(double[,] gamma)
        {
            return CreateOrthogonalMatrix(gamma, false);
        }

        public static double[,] CreateOrthogonalMatrix(double[,] gamma, bool negativeDeterminant)
        {
            var n = gamma.GetLength(0);

            // The diagonal is overwritten with π/2 in the array passed in, so the caller's gamma
            // is changed; CalcTn depends on this, because the last angle of each step then has
            // cosine 0 and sine 1.
            for (var i = 0; i < n; i++)
                gamma[i, i] = Math.PI/2.0;

            var prevtan = new double[n][,];
            //1D case
            prevtan[0] = new double[1,1];
            prevtan[0][0, 0] = negativeDeterminant ? -1 : 1;
            for (var i = 1; i < n; i++)
                prevtan[i] = CalcTn(gamma, prevtan[i - 1]);
            return prevtan[n - 1];
        }

        private static double[,] CalcTn(double[,] gamma, double[,] prevTt)
        {
            // Worked example for n=2 with angle t = gamma[0,1] and a start of +1: the rows of
            // result2 are [0,−1] and [sin t, −cos t], and the result is [[cos t, sin t], [−sin t,
            // cos t]]. A start of −1 gives [[−cos t, sin t], [sin t, cos t]], whose determinant is
            // −1.
            var prevt = prevTt.GetLength(0) + 1;
            var prevt2 = new double[prevt,prevt];
            for (var i = 0; i < prevt - 1; i++)
            {
                for (var j = 0; j < prevt - 1; j++)
                    prevt2[i, j] = prevTt[i, j];
            }
            prevt2[prevt - 1, prevt - 1] = 1;

            var result2 = new double[prevt,prevt];
            for (var i = 0; i < prevt; i++)
            {
                result2[0, i] = i == prevt - 1 ? -1 : 0;
                // Row j+1 of result2 uses row j in the same column, so the inner loop must run in
                // increasing j.
                for (var j = 0; j < prevt - 1; j++)
                    result2[j + 1, i] = Math.Sin(gamma[j, prevt - 1])*prevt2[j, i] +
                                        Math.Cos(gamma[j, prevt - 1])*result2[j, i];
            }

            var result = new double[prevt,prevt];
            for (var j = 0; j < prevt; j++)
                for (var i = 0; i < prevt; i++)
                {
                    result[i, j] = Math.Cos(gamma[i, prevt - 1])*prevt2[i, j] -
                                   Math.Sin(gamma[i, prevt - 1])*result2[i, j];
                }
            return result;
        }
    }
}
