namespace BaseLibS.Num.Matrix
{
    /// <summary>
    /// Whether the rows or the columns of a matrix are the items (clustered, checked, ...).
    /// </summary>
    public enum MatrixAccess
    {
        Rows,
        Columns
    }
}
