/*
 * Converts colours through their packed ARGB value, alpha included, and copies bitmaps pixel by
 * pixel between System.Drawing and the neutral types; a null bitmap converts to null.
 */
using System.Drawing;
using BaseLibS.Graph;

namespace BaseLib.Graphic
{
    /// <summary>
    /// Conversions between the platform-neutral drawing types and System.Drawing.
    /// </summary>
    public static class GraphUtils
    {
        public static Color ToColor(this Color2 c) => Color.FromArgb(c.ToArgb());

        public static Color2 ToColor2(this Color c) => Color2.FromArgb(c.ToArgb());

        public static Bitmap2 ToBitmap2(this Bitmap bitmap)
        {
            if (bitmap == null) return null;
            Bitmap2 result = new Bitmap2(bitmap.Width, bitmap.Height);
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    result.SetPixel(x, y, bitmap.GetPixel(x, y).ToColor2());
            return result;
        }

        public static Bitmap ToBitmap(this Bitmap2 bitmap)
        {
            if (bitmap == null) return null;
            // The copy is a new image of the same size; the caller owns the returned Bitmap and
            // must dispose it, as CGraphics does.
            Bitmap result = new Bitmap(bitmap.Width, bitmap.Height);
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    result.SetPixel(x, y, bitmap.GetPixel(x, y).ToColor());
            return result;
        }
    }
}
