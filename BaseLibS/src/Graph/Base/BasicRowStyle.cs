/*
 * The height of one row, read with its size type when BasicTableLayoutView computes row borders.
 */
namespace BaseLibS.Graph.Base
{
    public class BasicRowStyle
    {
        public BasicRowStyle(BasicSizeType sizeType, float height)
        {
            SizeType = sizeType;
            Height = height;
        }

        public BasicSizeType SizeType { get; }
        public float Height { get; }
    }
}
