/*
 * Pairs the marker properties and the line properties of one plotted row in a read-only object set
 * by its constructor.
 */
namespace BaseLibS.Symbol
{
    public class SymbolLineProperties
    {
        public SymbolLineProperties(SymbolProperties symbolProperties, LineProperties lineProperties)
        {
            SymbolProperties = symbolProperties;
            LineProperties = lineProperties;
        }

        public SymbolProperties SymbolProperties { get; }
        public LineProperties LineProperties { get; }
    }
}
