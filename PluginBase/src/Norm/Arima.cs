/*
 * Runs a Kalman filter over the series y for the state-space model given by Z, T, V and h, and
 * adds up the parts of a Gaussian log-likelihood. Each step predicts the state with T and, once
 * the step index passes sUP, propagates the covariance. It then either updates state and
 * covariance from the observation or, for a NaN observation, carries the prediction forward
 * unchanged. The caller's a and P arrays are overwritten in place and end up holding the filtered
 * state after the last step.
 */
namespace PluginBase.Norm {
    public static class Arima {
        /// <summary>
        /// The result starts with three values: ssq (the sum of squared residuals, each divided by
        /// its prediction variance), sumlog (the sum of log prediction variances) and nu (the count
        /// of non-NaN observations). The n standardized residuals follow only when op is true. sUP
        /// must hold a boxed int, because it is unboxed with a cast.
        /// </summary>
        public static double[] KalmanLike(double[] y, double[] Z,
            double[] a,
            double[,] P,
            double[,] T,
            double[,] V,
            double h,
            object sy,
            object mod, object sUP, bool op, object update)
        {
            int n = y.Length;
            int p = a.Length;
            bool useresid = op;
            double[] rsResid = new double[n];
            double[] tmp = new double[p];
            double[] anew = new double[p];
            double[,] mPnew = new double[p, p];
            double[,] M = new double[p, p];

            double sumlog = 0;
            double ssq = 0;
            int nu = 0;

            for (int l = 0; l < n; l++)
            {
                /* prediction */
                for (int i = 0; i < p; i++)
                {
                    double tmpSum = 0;
                    for (int j = 0; j < p; j++)
                    {
                        tmpSum += T[i, j] * a[j];
                    }

                    anew[i] = tmpSum;
                }

                // The covariance prediction P = T P T' + V runs only for steps after index sUP. At
                // or before that index, mPnew keeps whatever it already held, which is zeros on
                // the first step.
                if (l > (int)sUP) /* NA in the past */
                {
                    // First forms M = T P.
                    for (int i = 0; i < p; i++)
                    {
                        for (int j = 0; j < p; j++)
                        {
                            double sum = 0.0;
                            for (int k = 0; k < p; k++)
                                sum += T[i, k] * P[k, j];
                            M[i, j] = sum;
                        }
                    }
                    // Adds M T' to V to complete T P T' + V; reading T[j, k] applies the transpose
                    // without building it.
                    for (int i = 0; i < p; i++)
                        for (int j = 0; j < p; j++)
                        {
                            double sum = V[i, j];
                            for (int k = 0; k < p; k++)
                                sum += M[i, k] * T[j, k];
                            mPnew[i, j] = sum;
                        }
                }
                /* check for NA */
                if (!double.IsNaN(y[l]))
                { /* update */
                    nu++;
                    // Innovation: the observation minus its prediction Z' anew.
                    double resid = y[l];
                    for (int i = 0; i < p; i++)
                        resid -= Z[i] * anew[i];
                    // Prediction variance gain = h + Z' Pnew Z, with tmp = Pnew Z kept for the
                    // state and covariance updates. Example with p = 1, Z = 1, h = 0, Pnew = 2,
                    // anew = 3, y = 5: resid = 2, gain = 2, ssq grows by 2, a becomes 5 and P
                    // becomes 0.
                    double gain = h;
                    for (int i = 0; i < p; i++)
                    {
                        double tmpSum = 0;
                        for (int j = 0; j < p; j++)
                        {
                            tmpSum += mPnew[i, j] * Z[j];
                        }

                        tmp[i] = tmpSum;
                        gain += Z[i] * tmp[i];
                    }

                    ssq += resid * resid / gain;

                    // Residual scaled by the prediction standard deviation, so it has unit
                    // variance under the model.
                    if (useresid)
                        rsResid[l] = resid / System.Math.Sqrt(gain);
                    sumlog += System.Math.Log(gain);
                    /* K_t = T_{t+1} %*% P_t %*% Z_t %*% gain^{-1} */
                    for (int i = 0; i < p; i++)
                        a[i] = anew[i] + tmp[i] * resid / gain;

                    // Covariance update P = Pnew - tmp tmp' / gain, which shrinks uncertainty
                    // along Z.
                    for (int i = 0; i < p; i++)
                    {
                        for (int j = 0; j < p; j++)
                        {
                            P[i, j] = mPnew[i, j] - tmp[i] * tmp[j] / gain;
                        }
                    }
                }
                else
                { /* y[l] is NA */
                    // A missing observation adds nothing to ssq, sumlog or nu; state and
                    // covariance take the prediction unchanged.
                    for (int i = 0; i < p; i++)
                        a[i] = anew[i];

                    for (int i = 0; i < p; i++)
                    {
                        for (int j = 0; j < p; j++)
                        {
                            P[i, j] = mPnew[i, j];
                        }
                    }

                    if (useresid) rsResid[l] = double.NaN;
                }
            }

            // The sums and the count, then the standardized residuals when op is set.
            return BaseLibS.Num.ArrayUtils.Concat(new double[] {ssq, sumlog, nu}, op ? rsResid : new double[0]);
        }
    }
}
