using BaseLibS.Num.Test.Univariate.TwoSample;

namespace Utils.Num.Test.Univariate.TwoSamples
{
    /// <summary>
    /// The two-sample tests offered for choice.
    /// </summary>
    public static class TwoSampleTests
    {
        public static readonly TwoSampleTest[] allTests = { new TwoSampleTTest() };
    }
}
