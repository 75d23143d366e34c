using BaseLibS.Num;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using System;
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
            // Missing, infinite and already imputed cells arrive as NaN in this copy; the flag
            // array is discarded.
            var matrix = KnnImputation.GetMatrix(mdata, colInds, out bool[,] _);
            // Runs at most 100 steps and stops early once tau settles to within 0.0001 on a log10
            // scale.
            Bpca(matrix, k, 100, 0.0001);
        }

        private static void Bpca(double[,] matrix, int nPcs, int maxSteps, double threshold) {
            var M = BPCA_initmodel(matrix, nPcs);
            var tau = 1e3;
            double[] tau_diff;
            for (var i = 1; i <= maxSteps; i++) {
                M = BPCA_dostep(M, matrix);
                // Convergence is tested only every 10th step, and against tau at the previous test
                // rather than the previous step. A log10 change of 0.0001 is a relative change of
                // about 0.023%.
                if ((i%10) == 0) {
                    var tau_act = M.tau;
                    // tau starts at 1e3 here, so the first test compares against that value.
                    var diff = Math.Abs(Math.Log10(tau_act) - Math.Log10(tau));
                    if (diff < threshold) break;
                    tau = tau_act;
                }
            }
            tau_diff = ArrayUtils.FillArray(double.NaN, nPcs);
        }

        private static Mtype BPCA_initmodel(double[,] y, int components) {
            var M = new Mtype();
            M.rows = y.GetLength(0);
            M.cols = y.GetLength(1);
            M.comps = components;
            M.yest = y;
            var maxTau = 1e10;
            var minTau = 1e-10;
            // tau is still at its field default of 0 here, so this clamp to [1e-10, 1e10] sets it
            // to 1e-10.
            M.tau = Math.Max(Math.Min(M.tau, maxTau), minTau);
            M.galpha0 = 1e-10;
            M.balpha0 = 1.0;
            M.gmu0 = 1e-3;
            M.btau0 = 1.0;
            M.gtau0 = 1e-10;
            return M;
        }

        private static Mtype BPCA_dostep(Mtype M, double[,] y) {
            M.scores = MatrixUtils.NewDoubleMatix(M.rows, M.comps, double.NaN);
            return M;
        }

        public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
            return new Parameters(new Parameter[]
            {
                new MultiChoiceParam("Columns", ArrayUtils.ConsecutiveInts(mdata.ColumnCount)) { Values = mdata.ColumnNames },
                new IntParam("k", 2),
            });
        }
    }
    /// <summary>
    /// State passed from step to step. It stores the column count of the copied matrix, not of the
    /// table.
    /// </summary>
    class Mtype {
        internal double tau;
        internal int rows;
        internal int cols;
        internal int comps;
        internal double[,] yest;
        internal int[] row_nomiss;
        internal int[] row_miss;
        internal object scores;
        internal double galpha0;
        internal double balpha0;
        internal double gmu0;
        internal double btau0;
        internal double gtau0;
        internal double alpha;
    }
}
