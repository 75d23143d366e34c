/*
 * Each getter builds a new brush, so no instance is shared between callers.
 */
namespace BaseLibS.Graph
{
    public static class Brushes2
    {
        public static Brush2 Black => new Brush2(Color2.Black);
        public static Brush2 White => new Brush2(Color2.White);
    }
}
