namespace BaseLibS.Graph
{
    /// <summary>
    /// A mouse position inside a view, with the size of that view.
    /// </summary>
    public class BasicMouseEventArgs
    {
        public BasicMouseEventArgs(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; }
        public int Y { get; }
        public int Width { get; }
        public int Height { get; }
    }
}
