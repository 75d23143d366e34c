/*
 * Pixels are kept as width*height ARGB ints in row-major order: pixel (x, y) sits at y*Width+x, so
 * (2, 1) in a 10-wide bitmap is index 12. New pixels are 0, which Color2 reads as alpha 0.
 */
using System;

namespace BaseLibS.Graph
{
    /// <summary>
    /// A platform-neutral bitmap: ARGB pixels, row by row.
    /// </summary>
    [Serializable]
    public class Bitmap2
    {
        private readonly int[] pixels;

        public Bitmap2(int width, int height)
        {
            Width = width;
            Height = height;
            pixels = new int[width * height];
        }

        public int Width { get; }
        public int Height { get; }

        public Color2 GetPixel(int x, int y) => Color2.FromArgb(pixels[y * Width + x]);

        public void SetPixel(int x, int y, Color2 c) => pixels[y * Width + x] = c.ToArgb();
    }
}
