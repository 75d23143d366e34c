using System.Linq;
using BaseLibS.Num.Test.Univariate.OneSample;

namespace Utils.Num.Test.Univariate.OneSample
{
    /// <summary>
    /// The one-sample tests offered for choice, with their names in the same order.
    /// </summary>
    public static class OneSampleTests
    {
        public static readonly OneSampleTest[] allTests =
            { new OneSampleTTest(), new WilcoxonSignedRankTest(), new KolmogorovSmirnovTest() };

        public static readonly string[] allNames = allTests.Select(t => t.Name).ToArray();
    }
}
