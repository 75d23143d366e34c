namespace BaseLibS.Graph
{
    public static class DashStyles
    {
        /// <summary>
        /// The dash style stored as a number in a table cell: 0 solid, 1 dash, 2 dot, 3 dash-dot,
        /// 4 dash-dot-dot.
        /// </summary>
        public static DashStyle2 DashStyleFromIndex(int index) => (DashStyle2)index;
    }
}
