using System;

namespace Utils.Num
{
    public static partial class NumUtil
    {
        /// <summary>
        /// The orthogonal 2 x 2 matrix nearest to <paramref name="m"/> (in the Frobenius norm): the
        /// rotation [[cos t, sin t], [-sin t, cos t]] when det m &gt;= 0, otherwise the reflection
        /// [[cos t, sin t], [sin t, -cos t]], with t the angle that maximises trace(Q'm).
        /// </summary>
        public static double[,] GetClosestOrthogonalMatrix(double[,] m)
        {
            if (m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0] >= 0)
            {
                double t = Math.Atan2(m[0, 1] - m[1, 0], m[0, 0] + m[1, 1]);
                return new[,] { { Math.Cos(t), Math.Sin(t) }, { -Math.Sin(t), Math.Cos(t) } };
            }
            double s = Math.Atan2(m[0, 1] + m[1, 0], m[0, 0] - m[1, 1]);
            return new[,] { { Math.Cos(s), Math.Sin(s) }, { Math.Sin(s), -Math.Cos(s) } };
        }
    }
}
