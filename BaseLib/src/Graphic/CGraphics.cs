/*
 * Carries out the platform-neutral IGraphics calls on a GDI+ Graphics that it wraps but does not
 * dispose. Each drawing call turns its neutral pen, brush, font or image into a GDI+ object, draws
 * once and disposes that object, so nothing is cached between calls. Transform and clip calls go
 * straight to the wrapped Graphics, so any transform or clip a caller sets, such as the cell
 * offsets of a table painter, applies to all later drawing.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using BaseLibS.Graph;

namespace BaseLib.Graphic
{
    /// <summary>
    /// <see cref="IGraphics"/> on a GDI+ <see cref="Graphics"/> (screen or bitmap).
    /// </summary>
    public class CGraphics : IGraphics
    {
        private readonly Graphics g;

        public CGraphics(Graphics g)
        {
            this.g = g;
        }

        public SmoothingMode2 SmoothingMode
        {
            // Only anti-aliasing is mapped: any other GDI+ mode reads as Default, and setting
            // anything but AntiAlias sets Default.
            get => g.SmoothingMode == System.Drawing.Drawing2D.SmoothingMode.AntiAlias ? SmoothingMode2.AntiAlias : SmoothingMode2.Default;
            set => g.SmoothingMode = value == SmoothingMode2.AntiAlias ? System.Drawing.Drawing2D.SmoothingMode.AntiAlias : System.Drawing.Drawing2D.SmoothingMode.Default;
        }

        public void FillRectangle(Brush2 brush, float x, float y, float width, float height)
        {
            using (Brush b = new SolidBrush(brush.Color.ToColor())) g.FillRectangle(b, x, y, width, height);
        }

        public void DrawRectangle(Pen2 pen, float x, float y, float width, float height)
        {
            using (Pen p = ToPen(pen)) g.DrawRectangle(p, x, y, width, height);
        }

        public void DrawLine(Pen2 pen, float x1, float y1, float x2, float y2)
        {
            using (Pen p = ToPen(pen)) g.DrawLine(p, x1, y1, x2, y2);
        }

        public void FillEllipse(Brush2 brush, float x, float y, float width, float height)
        {
            using (Brush b = new SolidBrush(brush.Color.ToColor())) g.FillEllipse(b, x, y, width, height);
        }

        public void DrawEllipse(Pen2 pen, float x, float y, float width, float height)
        {
            using (Pen p = ToPen(pen)) g.DrawEllipse(p, x, y, width, height);
        }

        public void DrawImageUnscaled(Bitmap2 image, int x, int y)
        {
            // The neutral image is copied pixel by pixel into a temporary GDI+ bitmap on every
            // draw.
            using (Bitmap b = image.ToBitmap()) g.DrawImageUnscaled(b, x, y);
        }

        public void DrawString(string s, Font2 font, Brush2 brush, Point2 point, StringFormat2 format)
        {
            // Only bold is kept from the font style; every other style draws regular.
            using (Font f = new Font(font.Name, font.Size, font.Style == FontStyle2.Bold ? FontStyle.Bold : FontStyle.Regular))
            using (Brush b = new SolidBrush(brush.Color.ToColor()))
            {
                if (!format.Vertical)
                {
                    g.DrawString(s, f, b, point.X, point.Y);
                    return;
                }
                // Vertical text runs downwards with the tops of the letters to the right, within
                // one line height to the right of the point (turned, since Mono's GDI+ draws no
                // vertical string format).
                GraphicsState state = g.Save();
                // Moves the origin one line height right of the point and turns it 90 degrees
                // clockwise, so the text's top faces right.
                g.TranslateTransform(point.X + f.GetHeight(g), point.Y);
                g.RotateTransform(90);
                g.DrawString(s, f, b, 0, 0);
                // Restoring the saved state puts back the caller's transform after the turned
                // draw.
                g.Restore(state);
            }
        }

        public void TranslateTransform(float dx, float dy) => g.TranslateTransform(dx, dy);

        public void ResetTransform() => g.ResetTransform();

        public void SetClip(float x, float y, float width, float height) => g.SetClip(new RectangleF(x, y, width, height));

        public void ResetClip() => g.ResetClip();

        /// <summary>
        /// The dash style is cast by numeric value onto the GDI+ enumeration.
        /// </summary>
        private static Pen ToPen(Pen2 pen) => new Pen(pen.Color.ToColor(), pen.Width) { DashStyle = (DashStyle)pen.DashStyle };
    }
}
