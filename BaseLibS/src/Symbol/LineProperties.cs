/*
 * Holds the colour, width and dash style of a plotted line as read-only values set once by the
 * constructor.
 */
using BaseLibS.Graph;

namespace BaseLibS.Symbol
{
    public class LineProperties
    {
        public LineProperties(Color2 color, int width, DashStyle2 dashStyle)
        {
            Color = color;
            Width = width;
            DashStyle = dashStyle;
        }

        public Color2 Color { get; }
        public int Width { get; }
        public DashStyle2 DashStyle { get; }
    }
}
