namespace Utils.Num
{
    /// <summary>
    /// A vector function of the parameters a, such as the residuals of a fit.
    /// </summary>
    public delegate double[] FuncsX(double[] a);
}
