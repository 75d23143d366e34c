using System;
using BaseLibS.Calc;
using BaseLibS.Graph;

namespace PluginBase.Scatter
{
    public static class DrawUtil
    {
        /// <summary>
        /// Draws y = f(x) over the pixel columns of the plot, for x within [minX, maxX] (NaN: no
        /// limit). Points where f is not finite break the line.
        /// </summary>
        public static void DrawFunction(Function f, IGraphics g, int width, int height, Color2 color, int lineWidth,
            DashStyle2 dash, double minX, double maxX, Func<double, int, int> modelToViewX,
            Func<double, int, int> modelToViewY, Func<int, int, double> viewToModelX)
        {
            Draw(g, color, lineWidth, dash, width, px =>
            {
                double x = viewToModelX(px, width);
                if (x < minX || x > maxX) return null;
                double y = f.Evaluate(x);
                return double.IsNaN(y) || double.IsInfinity(y) ? (float?)null : modelToViewY(y, height);
            }, (p, q) => new[] {p, q});
        }

        /// <summary>
        /// Draws x = f(y) over the pixel rows of the plot, for x within [minX, maxX] (NaN: no
        /// limit).
        /// </summary>
        public static void DrawFunctionInverse(Function f, IGraphics g, int width, int height, Color2 color,
            int lineWidth, DashStyle2 dash, double minX, double maxX, Func<double, int, int> modelToViewX,
            Func<double, int, int> modelToViewY, Func<int, int, double> viewToModelY)
        {
            Draw(g, color, lineWidth, dash, height, py =>
            {
                double x = f.Evaluate(viewToModelY(py, height));
                if (double.IsNaN(x) || double.IsInfinity(x) || x < minX || x > maxX) return null;
                return modelToViewX(x, width);
            }, (p, q) => new[] {q, p});
        }

        /// <summary>
        /// Joins the points (pixel, value(pixel)) over 0 to n, swapped into (x, y) by xy.
        /// </summary>
        private static void Draw(IGraphics g, Color2 color, int lineWidth, DashStyle2 dash, int n, Func<int, float?> value,
            Func<float, float, float[]> xy)
        {
            Pen2 pen = new Pen2(color, lineWidth) {DashStyle = dash};
            float? last = null;
            for (int p = 0; p <= n; p++)
            {
                float? v = value(p);
                if (v.HasValue && last.HasValue)
                {
                    float[] a = xy(p - 1, last.Value);
                    float[] b = xy(p, v.Value);
                    g.DrawLine(pen, a[0], a[1], b[0], b[1]);
                }
                last = v;
            }
        }
    }
}
