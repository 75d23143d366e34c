namespace BaseLibS.Num.Test
{
    /// <summary>
    /// The side of a test: two-sided, or one-sided towards smaller (left) or larger (right)
    /// values. Each side has two spellings, which are the same values.
    /// </summary>
    public enum TestSide
    {
        Both = 0,
        Less = 1,
        Greater = 2,
        BOTH = Both,
        LEFT = Less,
        RIGHT = Greater
    }
}
