/*
 * An immutable float position, used to place strings on IGraphics.
 */
namespace BaseLibS.Graph
{
    public struct Point2
    {
        public Point2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }
    }
}
