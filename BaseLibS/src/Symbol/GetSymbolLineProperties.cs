namespace BaseLibS.Symbol
{
    /// <summary>
    /// The symbol and line of one row of a plot.
    /// </summary>
    public delegate SymbolLineProperties GetSymbolLineProperties(int row);
}
