using BaseLibS.Graph;

namespace BaseLibS.Symbol
{
    /// <summary>
    /// The shape of a data point, drawn centred on its position.
    /// </summary>
    public class SymbolType
    {
        public static SymbolType[] allSymbols =
        {
            new SymbolType(true, true), new SymbolType(true, false), new SymbolType(false, true), new SymbolType(false, false)
        };

        private readonly bool round;
        private readonly bool filled;

        private SymbolType(bool round, bool filled)
        {
            this.round = round;
            this.filled = filled;
        }

        public void Draw(int size, int x, int y, IGraphics g, Pen2 pen, Brush2 brush)
        {
            float h = size / 2f;
            if (round)
            {
                if (filled) g.FillEllipse(brush, x - h, y - h, size, size);
                g.DrawEllipse(pen, x - h, y - h, size, size);
            }
            else
            {
                if (filled) g.FillRectangle(brush, x - h, y - h, size, size);
                g.DrawRectangle(pen, x - h, y - h, size, size);
            }
        }
    }
}
