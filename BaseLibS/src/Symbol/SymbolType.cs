using System;
using System.Linq;
using BaseLibS.Graph;

namespace BaseLibS.Symbol
{
    /// <summary>
    /// A marker shape. Points refer to a shape by its index in <see cref="allSymbols"/>.
    /// </summary>
    [Serializable]
    public class SymbolType
    {
        public const int FilledCircle = 1;

        public static readonly SymbolType[] allSymbols =
        {
            new SymbolType("Circle", false, false), new SymbolType("Filled circle", false, true),
            new SymbolType("Square", true, false), new SymbolType("Filled square", true, true)
        };

        public static readonly string[] allNames = allSymbols.Select(s => s.Name).ToArray();

        private readonly bool square;
        private readonly bool filled;

        private SymbolType(string name, bool square, bool filled)
        {
            Name = name;
            this.square = square;
            this.filled = filled;
        }

        public string Name { get; }

        /// <summary>
        /// Draws the shape of the given size centred at (x, y): its outline with the pen, filled
        /// shapes also with the brush.
        /// </summary>
        public void Draw(int size, int x, int y, IGraphics g, Pen2 pen, Brush2 brush)
        {
            float x0 = x - size / 2f;
            float y0 = y - size / 2f;
            if (square)
            {
                if (filled) g.FillRectangle(brush, x0, y0, size, size);
                g.DrawRectangle(pen, x0, y0, size, size);
            }
            else
            {
                if (filled) g.FillEllipse(brush, x0, y0, size, size);
                g.DrawEllipse(pen, x0, y0, size, size);
            }
        }
    }
}
