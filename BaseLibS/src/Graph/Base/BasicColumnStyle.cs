/*
 * The width of one column, read with its size type when BasicTableLayoutView computes column
 * borders.
 */
namespace BaseLibS.Graph.Base
{
    public class BasicColumnStyle
    {
        public BasicColumnStyle(BasicSizeType sizeType, float width)
        {
            SizeType = sizeType;
            Width = width;
        }

        public BasicSizeType SizeType { get; }
        public float Width { get; }
    }
}
