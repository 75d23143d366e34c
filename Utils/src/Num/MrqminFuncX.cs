namespace Utils.Num
{
    /// <summary>
    /// The residuals y at the parameters a and their derivatives dyda[data point, parameter], for a
    /// Levenberg-Marquardt fit of na parameters.
    /// </summary>
    public delegate void MrqminFuncX(double[] a, out double[] y, out double[,] dyda, int na);
}
