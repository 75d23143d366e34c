/*
 * A callback that carries an axis's new visible minimum and maximum values.
 */
namespace BaseLibS.Graph.Axis
{
    public delegate void ZoomChangeHandler(object source, double min, double max);
}
