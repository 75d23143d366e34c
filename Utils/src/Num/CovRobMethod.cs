namespace Utils.Num
{
    /// <summary>
    /// How <see cref="LqsR.CovRob"/> estimates location and scatter: the classical mean and
    /// covariance, or the minimum covariance determinant.
    /// </summary>
    public enum CovRobMethod
    {
        CLASSIC,
        MCD
    }
}
