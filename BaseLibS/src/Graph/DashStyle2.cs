/*
 * The line patterns a Pen2 can carry; Solid is the default value.
 */
namespace BaseLibS.Graph
{
    public enum DashStyle2
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot
    }
}
