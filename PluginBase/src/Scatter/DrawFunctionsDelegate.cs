using System;
using BaseLibS.Graph;

namespace PluginBase.Scatter
{
    /// <summary>
    /// Draws the equation lines of a plot of the given size, with the maps between data values and
    /// pixels (value or pixel, and the width or height of the plot).
    /// </summary>
    public delegate void DrawFunctionsDelegate(IGraphics g, int width, int height, Func<double, int, int> modelToViewX,
        Func<double, int, int> modelToViewY, Func<int, int, double> viewToModelX, Func<int, int, double> viewToModelY);
}
