namespace BaseLibS.Table
{
    /// <summary>
    /// The kind of values in a table column. Several names stand for the same kind, as the callers
    /// use them: Text/String/StringLine, Numeric/Number/Double, Integer/Int,
    /// Annotation/ParameterString/Category (categories, several joined by ';') and
    /// MultiNumeric/DoubleArray.
    /// </summary>
    public enum ColumnType
    {
        Text,
        String = Text,
        StringLine = Text,
        Numeric,
        Number = Numeric,
        Double = Numeric,
        Integer,
        Int = Integer,
        Annotation,
        ParameterString = Annotation,
        Category = Annotation,
        MultiNumeric,
        DoubleArray = MultiNumeric,
        Boolean,
        Color,
        DashStyle
    }
}
