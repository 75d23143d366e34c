/*
 * Holds the fixed drawing settings for one polygon: line colour, width and dash style, symbol
 * colour, size and type, and whether error bars are drawn in each direction, with their line width
 * and end-cap size.
 */
using BaseLibS.Graph;

namespace PluginBase.Scatter
{
    /// <summary>
    /// How a polygon is drawn: its line, the symbols at its points and its error bars.
    /// </summary>
    public class PolygonProperties
    {
        public PolygonProperties(Color2 lineColor, int lineWidth, DashStyle2 lineStyle, Color2 symbolColor, int symbolSize,
            int symbolType, bool horizErr, bool vertErr, int errLineWidth, int errBarSize)
        {
            LineColor = lineColor;
            LineWidth = lineWidth;
            LineStyle = lineStyle;
            SymbolColor = symbolColor;
            SymbolSize = symbolSize;
            SymbolType = symbolType;
            HorizErr = horizErr;
            VertErr = vertErr;
            ErrLineWidth = errLineWidth;
            ErrBarSize = errBarSize;
        }

        public Color2 LineColor { get; }
        public int LineWidth { get; }
        public DashStyle2 LineStyle { get; }
        public Color2 SymbolColor { get; }
        public int SymbolSize { get; }
        /// <summary>
        /// An index into SymbolType.allSymbols; ScatterPlotPlane draws no symbol when it falls
        /// outside that array or when SymbolSize is not positive.
        /// </summary>
        public int SymbolType { get; }
        public bool HorizErr { get; }
        public bool VertErr { get; }
        public int ErrLineWidth { get; }
        public int ErrBarSize { get; }
    }
}
