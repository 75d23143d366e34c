using System;

namespace BaseLibS.Num.Test.Univariate
{
    /// <summary>
    /// A statistical test on one or more samples of numbers, with what it supports: an S0
    /// (artificial within-group variance added to the standard error) and one-sided tests.
    /// </summary>
    [Serializable]
    public abstract class UnivariateTest
    {
        public abstract string Name { get; }
        public abstract bool HasS0 { get; }
        public abstract bool HasSides { get; }
    }
}
