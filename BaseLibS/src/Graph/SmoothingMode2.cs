/*
 * The edge smoothing choice that IGraphics exposes as its SmoothingMode property.
 */
namespace BaseLibS.Graph
{
    public enum SmoothingMode2
    {
        Default,
        AntiAlias
    }
}
