namespace BaseLibS.Table
{
    /// <summary>
    /// The kind of values a table column holds.
    /// </summary>
    public enum ColumnType
    {
        Text,
        Numeric
    }
}
