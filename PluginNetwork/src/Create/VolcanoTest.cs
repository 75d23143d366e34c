using BaseLibS.Num.Test;
using BaseLibS.Num.Test.Univariate.TwoSample;
using PerseusApi.Matrix;
using PluginBase.Volcano;

namespace PluginNetwork.Create
{
    /// <summary>
    /// The volcano test of the case columns against the control columns, with the FDR estimated
    /// from balanced permutations of the columns, as the volcano plot does it.
    /// </summary>
    public class VolcanoTest
    {
        private readonly S0Data s0Data;
        private readonly int permutations;
        private readonly double fdr;

        public VolcanoTest(IMatrixData mdata, string name, (int[] caseColumns, int[] controlColumns) columns,
            (TwoSampleTest test, TestSide side) test, (double s0, double fdr) cutoff, int permutations)
        {
            s0Data = VolcanoPlotAnalysis.GetS0Data(permutations, null, null, columns.caseColumns, columns.controlColumns, mdata,
                test.test, test.side, cutoff.s0);
            this.permutations = permutations;
            fdr = cutoff.fdr;
        }

        /// <summary>
        /// Per row, whether it is significant at the FDR with the S0 of the cut-off.
        /// </summary>
        public bool[] Significant() => VolcanoPlotAnalysis.Significant(s0Data, permutations, fdr, out _);
    }
}
