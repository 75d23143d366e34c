using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using BaseLib.Forms.Scroll;
using BaseLib.Graphic;
using BaseLibS.Graph.Base;

namespace BaseLib.Forms.Base
{
    /// <summary>
    /// Writes what a control shows to an image file that the user chooses in a save dialog. The
    /// format follows the file extension (PNG, JPEG, BMP, GIF or TIFF).
    /// </summary>
    public static class Printing
    {
        private const string filter = "PNG image (*.png)|*.png|JPEG image (*.jpg)|*.jpg|Bitmap (*.bmp)|*.bmp|" +
            "GIF image (*.gif)|*.gif|TIFF image (*.tif)|*.tif";

        /// <summary>
        /// Asks for a file and writes the top-left <paramref name="width"/> × <paramref name="height"/>
        /// pixels of the control there. The control is a <see cref="BasicView"/>, an <see cref="ISimpleScrollableControl"/>,
        /// whose client draws its whole content (not only the visible part), or any other
        /// <see cref="Control"/>.
        /// </summary>
        public static void Print(object control, string title, int width, int height)
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = filter, FileName = title, Title = title })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;
                WriteImage(control, dialog.FileName, width, height);
            }
        }

        /// <summary>
        /// <see cref="Print"/> at the total size of the content (of the control where it is not an
        /// <see cref="IScrollableControl"/>).
        /// </summary>
        public static void PrintFullSize(Control control, string title)
        {
            if (control is IScrollableControl s) Print(control, title, s.Width1, s.Height1);
            else Print(control, title, control.Width, control.Height);
        }

        internal static void WriteImage(object control, string file, int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height)))
            {
                if (control is BasicView view)
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.White);
                        view.OnPaint(new CGraphics(g), bitmap.Width, bitmap.Height);
                    }
                }
                else if (control is ISimpleScrollableControl s && s.Client != null)
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.White);
                        s.Client.OnPaint(g, 0, 0, bitmap.Width, bitmap.Height);
                    }
                }
                else
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        Draw((Control)control, (Control)control, g);
                    }
                }
                bitmap.Save(file, GetFormat(file));
            }
        }

        /// <summary>
        /// Draws a control and, over it, its visible children (each draws only itself), at their
        /// places in the client area of <paramref name="root"/>.
        /// </summary>
        private static void Draw(Control c, Control root, Graphics g)
        {
            Point p = c == root ? Point.Empty : root.PointToClient(c.PointToScreen(Point.Empty));
            using (Bitmap b = new Bitmap(Math.Max(1, c.Width), Math.Max(1, c.Height)))
            {
                c.DrawToBitmap(b, new Rectangle(0, 0, b.Width, b.Height));
                g.DrawImage(b, p.X, p.Y);
            }
            for (int i = c.Controls.Count - 1; i >= 0; i--)
                if (c.Controls[i].Visible)
                    Draw(c.Controls[i], root, g);
        }

        private static ImageFormat GetFormat(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg": return ImageFormat.Jpeg;
                case ".bmp": return ImageFormat.Bmp;
                case ".gif": return ImageFormat.Gif;
                case ".tif":
                case ".tiff": return ImageFormat.Tiff;
                default: return ImageFormat.Png;
            }
        }
    }
}
