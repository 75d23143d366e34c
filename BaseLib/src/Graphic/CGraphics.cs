using System.Drawing;
using System.Drawing.Drawing2D;
using BaseLibS.Graph;

namespace BaseLib.Graphic
{
    /// <summary>
    /// <see cref="IGraphics"/> on a System.Drawing surface.
    /// </summary>
    public class CGraphics : IGraphics
    {
        private readonly Graphics g;

        public CGraphics(Graphics g)
        {
            this.g = g;
        }

        private static Pen ToPen(Pen2 pen) =>
            new Pen(pen.Color.ToColor(), pen.Width) { DashStyle = (DashStyle)pen.DashStyle };

        public void DrawLine(Pen2 pen, float x1, float y1, float x2, float y2)
        {
            using (Pen p = ToPen(pen)) g.DrawLine(p, x1, y1, x2, y2);
        }

        public void DrawRectangle(Pen2 pen, float x, float y, float width, float height)
        {
            using (Pen p = ToPen(pen)) g.DrawRectangle(p, x, y, width, height);
        }

        public void FillRectangle(Brush2 brush, float x, float y, float width, float height)
        {
            using (Brush b = new SolidBrush(brush.Color.ToColor())) g.FillRectangle(b, x, y, width, height);
        }

        public void DrawEllipse(Pen2 pen, float x, float y, float width, float height)
        {
            using (Pen p = ToPen(pen)) g.DrawEllipse(p, x, y, width, height);
        }

        public void FillEllipse(Brush2 brush, float x, float y, float width, float height)
        {
            using (Brush b = new SolidBrush(brush.Color.ToColor())) g.FillEllipse(b, x, y, width, height);
        }
    }
}
