using BaseLibS.Graph;

namespace BaseLibS.Symbol
{
    /// <summary>
    /// How one point is drawn: colour, size in pixels, index into <see cref="SymbolType.allSymbols"/>
    /// and whether its label is shown.
    /// </summary>
    public class SymbolProperties
    {
        public SymbolProperties(Color2 color, int size, int type, bool showLabel)
        {
            Color = color;
            Size = size;
            Type = type;
            ShowLabel = showLabel;
        }

        public Color2 Color { get; }
        public int Size { get; }
        public int Type { get; }
        public bool ShowLabel { get; }
    }
}
