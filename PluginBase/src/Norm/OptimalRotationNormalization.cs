/*
 * Fits an orthogonal n×n matrix so that its pairwise 2×2 rotation angles match a table of target
 * angles, using a Levenberg–Marquardt least-squares loop with finite-difference derivatives. The
 * n(n−1)/2 fit parameters are the angles that ParametrizedOrthogonalMatrix turns into the matrix,
 * and the residual function maps these parameters to per-pair errors. The public FitNonlin wraps a
 * residual function so that it also returns a Jacobian built by Dyda. The private FitNonlin drives
 * Mrqmin repeatedly, and Mrqmin calls Mrqcof to form the normal equations. Mrqmin keeps its
 * working state in ref arguments, so its first call must pass a negative alamda and its last call
 * a zero one.
 */
using System;
using System.Collections.Generic;
using BaseLibS.Num;
using Utils.Num;

namespace PluginBase.Norm
{
    public static class OptimalRotationNormalization
    {
        /// <summary>
        /// Only the upper triangle of alpha is read (alpha[i,j] with i&lt;j), one target angle per
        /// pair, so there are as many residuals as parameters.
        /// </summary>
        public static double[,] GetOptimalTransformation(double[,] alpha)
        {
            var n = alpha.GetLength(0);
            var npar = n*(n - 1)/2;

            var ndata = n*(n - 1)/2;
            FuncsX func = delegate(double[] aa)
            {
                var PR = new ParametrizedOrthogonalMatrix(aa, n);
                var Q = PR.GetMatrix();
                var fit = new double[ndata];
                for (var l = 0; l < npar; l++)
                {
                    int i, j;
                    GetTriangleIndices(l, out i, out j, n, npar);
                    var alphaij = alpha[i, j];
                    var QQ = new double[2,2];
                    QQ[0, 0] = Q[i, i];
                    QQ[0, 1] = Q[i, j];
                    QQ[1, 0] = Q[j, i];
                    QQ[1, 1] = Q[j, j];
                    // The 2×2 block of Q at rows and columns i and j need not be orthogonal
                    // itself, so it is first replaced by the closest orthogonal matrix; for a
                    // rotation [[cos t, sin t], [-sin t, cos t]], Atan2 of its first row returns
                    // t.
                    var closestQQ = NumUtil.GetClosestOrthogonalMatrix(QQ);
                    var alphaij2 = Math.Atan2(closestQQ[0, 1], closestQQ[0, 0]);
                    fit[l] = alphaij - alphaij2;
                }
                return fit;
            };
            var a = new double[npar];
            // Seed 7 makes the small Gaussian start (standard deviation 0.02) the same on every
            // call, so results are reproducible.
            var rnd = new Random2(7);
            for (var k = 0; k < a.Length; k++)
                a[k] = .02*rnd.NextGaussian();

            double chisq;

            // Derivatives use a step of 0.00005 and one thread; the fitted angles are written back
            // into a.
            FitNonlin(ndata, a, null, null, out chisq, func, 0.00005, 1);
            var PR2 = new ParametrizedOrthogonalMatrix(a, n);
            var QQ2 = PR2.GetMatrix();
            return QQ2;
        }

        public static double[,] GetOptimalTransformationOld(double[,] alpha)
        {
            var n = alpha.GetLength(0);
            var npar = n*(n - 1)/2;
            // Here each pair contributes four residuals: the entries of the 2×2 block of Q are
            // compared with the rotation [[cos, sin], [-sin, cos]] of the target angle, so ndata
            // is 4·npar = 2n(n−1).
            var ndata = n*(n - 1)*2;
            FuncsX func = delegate(double[] aa)
            {
                var PR = new ParametrizedOrthogonalMatrix(aa, n);
                var Q = PR.GetMatrix();
                var fit = new double[ndata];
                for (var l = 0; l < npar; l++)
                {
                    int i, j;
                    GetTriangleIndices(l, out i, out j, n, npar);
                    var alphaij = alpha[i, j];
                    var costheta = Math.Cos(alphaij);
                    var sintheta = Math.Sin(alphaij);
                    fit[4*l] = costheta - Q[i, i];
                    fit[4*l + 1] = sintheta - Q[i, j];
                    fit[4*l + 2] = -sintheta - Q[j, i];
                    fit[4*l + 3] = costheta - Q[j, j];
                }
                return fit;
            };
            var a = new double[npar];
            var rnd = new Random2(7);
            for (var k = 0; k < a.Length; k++)
                a[k] = .1;

            double chisq;

            FitNonlin(ndata, a, null, null, out chisq, func, 0.00005, 1);
            var PR2 = new ParametrizedOrthogonalMatrix(a, n);
            var QQ2 = PR2.GetMatrix();
            return QQ2;
        }

        public static void FitNonlin(int ndata, double[] a, double[] amin, double[] amax, out double chisq,
            FuncsX func, double epsilon, int nthreads)
        {
            // The adapter calls func once for the residuals and twice more per parameter for the
            // central differences, so one Jacobian costs 2·na+1 calls.
            MrqminFuncX fu = (double[] a1, out double[] y1, out double[,] dyda, int na) =>
            {
                dyda = new double[ndata,na];
                y1 = func.Invoke(a1);
                for (var i = 0; i < na; i++)
                {
                    var dda = Dyda(a1, func, i, epsilon);
                    for (var j = 0; j < ndata; j++)
                        dyda[j, i] = dda[j];
                }
            };

            FitNonlin(ndata, a, amin, amax, out chisq, fu, nthreads);
        }

        public static double[] Dyda(IList<double> a, FuncsX func, int ind, double epsilon)
        {
            // Working on copies leaves the caller's parameters unchanged; only parameter ind
            // moves, by half the step each way, and the difference is divided by the full step:
            // (f(a+ε/2) − f(a−ε/2))/ε.
            var a1 = new double[a.Count];
            var a2 = new double[a.Count];
            for (var i = 0; i < a.Count; i++)
            {
                a1[i] = a[i];
                a2[i] = a[i];
            }
            a1[ind] += epsilon*.5;
            a2[ind] -= epsilon*.5;
            var y1 = func(a1);
            var y2 = func(a2);
            var dyda = new double[y1.Length];
            for (var i = 0; i < dyda.Length; i++)
                dyda[i] = (y1[i] - y2[i])/epsilon;
            return dyda;
        }


        private static void FitNonlin(int ndata, double[] a, double[] amin, double[] amax, out double chisq,
            MrqminFuncX func, int nthreads)
        {
            var ma = a.Length;
            var covariance = new double[ma,ma];
            var alpha = new double[ma,ma];
            // A negative lambda tells Mrqmin to allocate its work arrays and evaluate the starting
            // point.
            var alamda = -1.0;
            double ochisq = 0;
            double[,] oneda = null;
            var mfit = 0;
            double[] atry = null, beta = null, da = null;
            // Initialization
            Mrqmin(ndata, a, amin, amax, covariance, alpha, out chisq, func,
                ref alamda, ref ochisq, ref oneda, ref mfit,
                ref atry, ref beta, ref da, nthreads);

            var its = 0;
            // Each accepted step divides lambda by 10 and each rejected step multiplies it by 10.
            // The loop therefore ends when repeated improvements push lambda below 1e-60, when
            // repeated failures push it above 1e60, or after 500 calls.
            while (alamda > 1.0e-60 && alamda < 1.0e60 && its < 500)
            {
                Mrqmin(ndata, a, amin, amax, covariance, alpha, out chisq, func,
                    ref alamda, ref ochisq, ref oneda, ref mfit,
                    ref atry, ref beta, ref da, nthreads);
                its++;
            }
            // A final call with lambda 0 takes no step and leaves the covariance in the local
            // array, while a keeps the last accepted parameters.
            alamda = 0;
            Mrqmin(ndata, a, amin, amax, covariance, alpha, out chisq, func,
                ref alamda, ref ochisq, ref oneda, ref mfit,
                ref atry, ref beta, ref da, nthreads);
        }


        public static void Mrqmin(int ndata, double[] a, double[] amin, double[] amax, double[,] covar,
            double[,] alpha, out double chisq, MrqminFuncX func,
            ref double alamda, ref double ochisq, ref double[,] oneda, ref int mfit,
            ref double[] atry, ref double[] beta, ref double[] da, int nthreads)
        {
            // A missing bound means no bound: each parameter may then range over all finite
            // doubles.
            if (amin == null)
            {
                amin = new double[a.Length];
                for (var i = 0; i < amin.Length; i++)
                    amin[i] = double.MinValue;
            }
            if (amax == null)
            {
                amax = new double[a.Length];
                for (var i = 0; i < amax.Length; i++)
                    amax[i] = double.MaxValue;
            }
            var ma = a.Length;
            int j, l;
            // On the first call, lambda starts at 0.001, alpha, beta and chisq are computed at a,
            // and atry starts as a copy of a.
            if (alamda < 0.0)
            {
                atry = new double[ma];
                beta = new double[ma];
                da = new double[ma];
                mfit = ma;
                oneda = new double[mfit,1];
                alamda = 0.001;
                Mrqcof(ndata, a, alpha, beta, out chisq, func);
                ochisq = chisq;
                for (l = 0; l < ma; l++) atry[l] = a[l];
            }
            for (j = 0; j < ma; j++)
            {
                for (l = 0; l < ma; l++) covar[j, l] = alpha[j, l];
                // Scaling the diagonal by 1+lambda moves between a Gauss–Newton step when lambda
                // is small and a short gradient-like step when it is large; Gaussj then solves
                // this system for the step da, with beta as the right-hand side.
                covar[j, j] = alpha[j, j]*(1.0 + alamda);
                oneda[j, 0] = beta[j];
            }
            NumUtils.Gaussj(covar, mfit, oneda, 1);
            for (j = 0; j < mfit; j++) da[j] = oneda[j, 0];
            // With lambda 0, the matrix just inverted is the unscaled alpha, so after Covsrt covar
            // holds the covariance, and chisq is reset to the best value found.
            if (alamda == 0.0)
            {
                NumUtils.Covsrt(covar);
                chisq = ochisq;
                return;
            }
            for (j = 0; j < ma; j++)
            {
                var temp = a[j] + da[j];
                // A parameter whose step would leave its bounds keeps its previous trial value
                // instead of being clipped to the bound.
                if (temp < amin[j] || temp > amax[j])
                    continue;
                atry[j] = temp;
            }
            // The trial curvature and gradient are written into covar and da, which serve as
            // scratch space here; they replace alpha and beta only if the trial is accepted.
            Mrqcof(ndata, atry, covar, da, out chisq, func);
            // On improvement, the trial becomes the new point; on failure, a, alpha and beta are
            // left unchanged and chisq reports the best value rather than the rejected one.
            if (chisq < ochisq)
            {
                alamda *= 0.1;
                ochisq = chisq;
                for (j = 0; j < ma; j++)
                {
                    for (l = 0; l < ma; l++)
                        alpha[j, l] = covar[j, l];
                    beta[j] = da[j];
                    a[j] = atry[j];
                }
            }
            else
            {
                alamda *= 10.0;
                chisq = ochisq;
            }
        }

        public static void Mrqcof(int ndata, double[] a, double[,] alpha, double[] beta, out double chisq,
            MrqminFuncX func)
        {
            var ma = a.Length;
            double[] y;
            double[,] dyda;
            // Only the lower triangle is accumulated and then mirrored at the end, which halves
            // the work for this symmetric matrix.
            for (var j = 0; j < ma; j++)
            {
                for (var k = 0; k <= j; k++)
                    alpha[j, k] = 0.0;
                beta[j] = 0.0;
            }

            chisq = 0.0;
            // y holds residuals, so chisq is their plain unweighted sum of squares; alpha collects
            // JᵀJ and beta collects −Jᵀy over all ndata rows.
            func(a, out y, out dyda, ma);
            for (var i = 0; i < ndata; i++)
            {
                for (var j = 0; j < ma; j++)
                {
                    var wt = dyda[i, j];
                    for (var l = 0; l <= j; l++)
                        alpha[j, l] += wt*dyda[i, l];
                    beta[j] -= y[i]*wt;
                }
                chisq += y[i]*y[i];
            }
            for (var j = 1; j < ma; j++)
                for (var k = 0; k < j; k++)
                    alpha[k, j] = alpha[j, k];
        }

        /// <summary>
        /// Maps a linear index to the pair (i, j), i&lt;j, in row-major order over the upper
        /// triangle, the same order in which ParametrizedOrthogonalMatrix reads gammaLin. For n=3
        /// and npar=3: ind 0 gives xdata 2 and kk = floor(0.5·(1+√21)) = 2, hence (0,1); ind 1
        /// gives kk 2 and jj 0, hence (0,2); ind 2 gives kk 1, hence (1,2).
        /// </summary>
        public static void GetTriangleIndices(int ind, out int ind1, out int ind2, int n, int npar)
        {
            var xdata = npar - ind - 1;
            var kk = (int) Math.Floor(.5*(1 + Math.Sqrt(5 + 8*xdata)));
            ind1 = n - kk - 1;
            var jj = xdata - kk*(kk - 1)/2;
            ind2 = n - jj - 1;
        }
    }
}
