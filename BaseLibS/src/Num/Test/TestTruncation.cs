namespace BaseLibS.Num.Test
{
    /// <summary>
    /// How significance is decided: on the p-values, on Benjamini-Hochberg q-values or on a
    /// permutation-based FDR. Each has two spellings, which are the same values; OFF is none of
    /// them.
    /// </summary>
    public enum TestTruncation
    {
        Pvalue = 0,
        Bh = 1,
        PermutationFdr = 2,
        PVAL = Pvalue,
        FDR = Bh,
        BH = Bh,
        PERM = PermutationFdr,
        OFF = 3
    }
}
