/*
 * Fills missing cells of the chosen columns with estimates from a Bayesian PCA model fitted by
 * alternating expectation and maximization steps. ProcessData copies the columns through
 * KnnImputation.GetMatrix, Bpca builds the model and repeats BPCA_dostep until tau settles or 100
 * steps pass, and yest is written back only where the copy was flagged. All state lives in one
 * BpcaModel, which each step mutates and returns.
 */
using BaseLibS.Num;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using System;
using System.Linq;
using Utils;

namespace PluginBase.Impute {
    public class BpcaImputation : IMatrixProcessing {
        public bool HasButton => false;
        public BaseLibS.Graph.Bitmap2 DisplayImage => null;
        public string Description => "Replaces all missing values in expression columns with a constant.";
        public string HelpOutput => "Same matrix but with missing values replaced.";
        public string[] HelpSupplTables => new string[0];
        public int NumSupplTables => 0;
        public string Name => "BPCA imputation";
        public string Heading => "Imputation";
        public bool IsActive => !BuildType.publicVersion;
        public float DisplayRank => 2;
        public string[] HelpDocuments => new string[0];
        public int NumDocuments => 0;
        public string Url => "http://bridazo.org/doku.php?id=perseus:bioinformatics:activities:MatrixProcessing:Imputation:BpcaImputation";

        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo) {
            var colInds = param.GetParam<int[]>("Columns").Value;
            var k = param.GetParam<int>("k").Value;
            // Missing, infinite and already imputed cells arrive as NaN in this copy and are
            // flagged in isImputed.
            var matrix = KnnImputation.GetMatrix(mdata, colInds, out bool[,] isImputed);
            // k is the number of principal components; at most 100 steps are run, and 0.0001 is
            // the allowed change in log10 of tau between checks.
            var yest = Bpca(matrix, k, 100, 0.0001);
            for (var i = 0; i < matrix.GetLength(0); i++) {
                for (var j = 0; j < colInds.Length; j++) {
                    // Only flagged cells are replaced, including infinite and previously imputed
                    // ones; observed cells keep their original value.
                    if (!isImputed[i, j]) continue;
                    mdata.Values.Set(i, colInds[j], yest[i, j]);
                    mdata.IsImputed[i, colInds[j]] = true;
                }
            }
        }

        private static double[,] Bpca(double[,] matrix, int nPcs, int maxSteps, double threshold) {
            var M = BPCA_initmodel(matrix, nPcs);
            // tau is compared only every tenth step, against the value from the previous check,
            // starting from 1e3; a move from 1000 to 1002 gives a log10 difference of about
            // 0.00087, above 0.0001, so the loop continues.
            var tau = 1e3;
            for (var i = 1; i <= maxSteps; i++) {
                M = BPCA_dostep(M, matrix);
                if ((i%10) == 0) {
                    var tau_act = M.tau;
                    var diff = Math.Abs(Math.Log10(tau_act) - Math.Log10(tau));
                    if (diff < threshold) break;
                    tau = tau_act;
                }
            }
            return M.yest;
        }

        private static BpcaModel BPCA_initmodel(double[,] y, int components) {
            var M = new BpcaModel();
            M.rows = y.GetLength(0);
            M.cols = y.GetLength(1);
            M.comps = components;
            M.yest = (double[,]) y.Clone();
            // The covariance is taken over the centred data with missing cells at their column
            // mean; the loadings PA start as its leading eigenvectors, scaled by the square roots
            // of their eigenvalues.
            M.mean = new double[M.cols];
            for (var j = 0; j < M.cols; j++) {
                M.mean[j] = ArrayUtils.Mean(Enumerable.Range(0, M.rows).Select(i => y[i, j]).Where(v => !double.IsNaN(v)).ToArray());
                for (var i = 0; i < M.rows; i++) M.yest[i, j] = double.IsNaN(y[i, j]) ? 0 : y[i, j] - M.mean[j];
            }
            var covy = MatrixUtils.Multiply(MatrixUtils.Transpose(M.yest), M.yest);
            // Dividing the cross product by rows - 1 gives the sample covariance of the centred
            // columns.
            for (var j = 0; j < M.cols; j++) for (var l = 0; l < M.cols; l++) covy[j, l] /= M.rows - 1;
            M.PA = MatrixUtils.Eigenvectors(covy, M.comps, out double[] eig);
            for (var j = 0; j < M.cols; j++) for (var c = 0; c < M.comps; c++) M.PA[j, c] *= Math.Sqrt(eig[c]);
            // tau starts as the inverse of the variance left outside the chosen components: with a
            // trace of 10 and leading eigenvalues summing to 8, tau is 1/2.
            M.tau = 1 / (Enumerable.Range(0, M.cols).Sum(j => covy[j, j]) - eig.Sum());
            var maxTau = 1e10;
            var minTau = 1e-10;
            // Clamps tau, the inverse residual variance, to [1e-10, 1e10].
            M.tau = Math.Max(Math.Min(M.tau, maxTau), minTau);
            // Prior constants: galpha0 and balpha0 enter UpdateAlpha, while gmu0, btau0 and gtau0
            // enter the tau update in BPCA_dostep.
            M.galpha0 = 1e-10;
            M.balpha0 = 1.0;
            M.gmu0 = 1e-3;
            M.btau0 = 1.0;
            M.gtau0 = 1e-10;
            M.SigW = MatrixUtils.NewDoubleMatix(M.comps, M.comps, 0);
            for (var c = 0; c < M.comps; c++) M.SigW[c, c] = 1;
            M.alpha = UpdateAlpha(M);
            return M;
        }

        private static BpcaModel BPCA_dostep(BpcaModel M, double[,] y) {
            var scores = MatrixUtils.NewDoubleMatix(M.rows, M.comps, double.NaN);
            M.scores = scores;
            int d = M.cols, q = M.comps;
            var WtW = MatrixUtils.Multiply(MatrixUtils.Transpose(M.PA), M.PA);
            var Rx = MatrixUtils.NewDoubleMatix(q, q, 0);
            // Rx is I + tau·PAᵀPA + SigW, the score precision a row would have with every column
            // present; it is built once per step from the previous loadings.
            for (var a = 0; a < q; a++) for (var b = 0; b < q; b++) Rx[a, b] = (a == b ? 1 : 0) + M.tau * WtW[a, b] + M.SigW[a, b];
            var T = new double[d, q];
            var trS = 0.0;
            // Expectation step, row by row: the scores x from the present cells, the missing cells
            // estimated as PA x, and the sufficient statistics T and trS.
            for (var i = 0; i < M.rows; i++) {
                var mis = Enumerable.Range(0, d).Where(j => double.IsNaN(y[i, j])).ToArray();
                var R = (double[,]) Rx.Clone();
                // Each missing column's share of tau·PAᵀPA is removed, so R reflects only the
                // cells this row actually has.
                foreach (var j in mis) for (var a = 0; a < q; a++) for (var b = 0; b < q; b++) R[a, b] -= M.tau * M.PA[j, a] * M.PA[j, b];
                var Rinv = MatrixUtils.Inverse(R);
                var dy = new double[d];
                var ex = new double[q];
                for (var j = 0; j < d; j++) {
                    if (double.IsNaN(y[i, j])) continue;
                    dy[j] = y[i, j] - M.mean[j];
                    for (var a = 0; a < q; a++) ex[a] += M.tau * M.PA[j, a] * dy[j];
                }
                for (var a = 0; a < q; a++) scores[i, a] = Enumerable.Range(0, q).Sum(b => Rinv[a, b] * ex[b]);
                // Missing centred values are predicted from the scores; present cells keep their
                // centred observed value, so yest reproduces them exactly.
                foreach (var j in mis) for (var a = 0; a < q; a++) dy[j] += M.PA[j, a] * scores[i, a];
                for (var j = 0; j < d; j++) {
                    M.yest[i, j] = dy[j] + M.mean[j];
                    trS += dy[j] * dy[j];
                    for (var a = 0; a < q; a++) T[j, a] += dy[j] * scores[i, a];
                }
                foreach (var j in mis) {
                    // For missing cells the uncertainty of the prediction is added: the residual
                    // variance 1/tau and the score covariance projected through PA, in both trS
                    // and T.
                    trS += 1 / M.tau;
                    for (var a = 0; a < q; a++) for (var b = 0; b < q; b++) {
                        T[j, a] += M.PA[j, b] * Rinv[b, a];
                        trS += M.PA[j, a] * Rinv[a, b] * M.PA[j, b];
                    }
                }
            }
            for (var j = 0; j < d; j++) for (var a = 0; a < q; a++) T[j, a] /= M.rows;
            trS /= M.rows;
            // Maximization step: new loadings, their covariance SigW, tau and the priors alpha.
            var Rxinv = MatrixUtils.Inverse(Rx);
            var Dw = MatrixUtils.Multiply(MatrixUtils.Multiply(MatrixUtils.Transpose(T), M.PA), Rxinv);
            // Dw combines the inverse of Rx, the data term and alpha/rows on the diagonal,
            // penalising components with large alpha.
            for (var a = 0; a < q; a++) for (var b = 0; b < q; b++) Dw[a, b] = Rxinv[a, b] + M.tau * Dw[a, b] + (a == b ? M.alpha[a] / M.rows : 0);
            var Dwinv = MatrixUtils.Inverse(Dw);
            M.PA = MatrixUtils.Multiply(T, Dwinv);
            var TtPA = MatrixUtils.Multiply(MatrixUtils.Transpose(T), M.PA);
            // The new tau is the column count, nudged by the prior, over the residual variance
            // left after the new loadings explain tr(TᵀPA), plus prior terms on the mean and tau.
            M.tau = (d + 2 * M.gtau0 / M.rows) / (trS - Enumerable.Range(0, q).Sum(a => TtPA[a, a]) + (M.gmu0 * M.mean.Sum(m => m * m) + 2 * M.gtau0 / M.btau0) / M.rows);
            for (var a = 0; a < q; a++) for (var b = 0; b < q; b++) M.SigW[a, b] = Dwinv[a, b] * d / M.rows;
            M.alpha = UpdateAlpha(M);
            return M;
        }

        /// <summary>
        /// Each component's alpha is (2·galpha0 + cols) over tau·|w_c|² plus SigW_cc and a prior
        /// term; with 10 columns, tau·|w_c|² = 4 and SigW_cc = 1 it is about 10/5 = 2, so weak
        /// components get large alpha.
        /// </summary>
        private static double[] UpdateAlpha(BpcaModel M) {
            var WtW = MatrixUtils.Multiply(MatrixUtils.Transpose(M.PA), M.PA);
            return Enumerable.Range(0, M.comps).Select(c => (2 * M.galpha0 + M.cols) / (M.tau * WtW[c, c] + M.SigW[c, c] + 2 * M.galpha0 / M.balpha0)).ToArray();
        }

        /// <summary>
        /// Defaults to all main columns and two components.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
            return new Parameters(new Parameter[]
            {
                new MultiChoiceParam("Columns", ArrayUtils.ConsecutiveInts(mdata.ColumnCount)) { Values = mdata.ColumnNames },
                new IntParam("k", 2),
            });
        }
    }
    /// <summary>
    /// Holds the state shared by BPCA_initmodel, BPCA_dostep and UpdateAlpha; fields are filled in
    /// place and the same instance is returned by each step.
    /// </summary>
    class BpcaModel {
        internal double tau;
        internal int rows;
        internal int cols;
        internal int comps;
        /// <summary>
        /// Current full estimate, rows×cols, with observed cells kept and missing ones predicted.
        /// </summary>
        internal double[,] yest;
        internal int[] row_nomiss;
        internal int[] row_miss;
        internal object scores;
        internal double galpha0;
        internal double balpha0;
        internal double gmu0;
        internal double btau0;
        internal double gtau0;
        internal double[] alpha;
        internal double[] mean;
        /// <summary>
        /// Loadings, cols×comps; SigW below is their comps×comps covariance term.
        /// </summary>
        internal double[,] PA;
        internal double[,] SigW;
    }
}
