using BaseLibS.Graph;

namespace PluginBase.Scatter
{
    /// <summary>
    /// How an equation line is drawn and over which x range (NaN: unlimited). An inverse equation
    /// gives x as a function of y.
    /// </summary>
    public class EquationProperties
    {
        public EquationProperties(Color2 lineColor, int lineWidth, DashStyle2 lineDashStyle, double minX, double maxX,
            bool inverse)
        {
            LineColor = lineColor;
            LineWidth = lineWidth;
            LineDashStyle = lineDashStyle;
            MinX = minX;
            MaxX = maxX;
            Inverse = inverse;
        }

        public Color2 LineColor { get; }
        public int LineWidth { get; }
        public DashStyle2 LineDashStyle { get; }
        public double MinX { get; }
        public double MaxX { get; }
        public bool Inverse { get; }
    }
}
