using BaseLibS.Graph;

namespace BaseLibS.Symbol
{
    /// <summary>
    /// How a data point is marked: colour, size in pixels and the index of its shape in
    /// <see cref="SymbolType.allSymbols"/> (negative for none).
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
