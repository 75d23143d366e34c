using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using BaseLib.Graphic;
using BaseLibS.Graph;

namespace BaseLib.Forms
{
    /// <summary>
    /// A colour gradient over the values Min to Max (on a log scale if IsLogarithmic): colour
    /// stops at relative positions 0 to 1, shown as a bar with the range and the title.
    /// </summary>
    public class ColorScale : Control
    {
        private Color2[] colors = {Color2.Black, Color2.White};
        private double[] positions = {0, 1};

        public ColorScale()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        /// <summary>
        /// Raised when the colours or the range change.
        /// </summary>
        public event Action OnColorChange;

        public double Min { get; set; }
        public double Max { get; set; } = 1;
        public bool IsLogarithmic { get; set; }

        /// <summary>
        /// While set, the next range update from the plot is skipped (the range was set by hand).
        /// </summary>
        public bool Locked { get; set; }

        public void InitColors(Color2[] colors, double[] positions)
        {
            this.colors = colors;
            this.positions = positions;
            Invalidate();
        }

        public void FireColorChange()
        {
            Invalidate();
            OnColorChange?.Invoke();
        }

        public Color2 GetColor(double value)
        {
            double min = IsLogarithmic ? Math.Log(Min) : Min;
            double max = IsLogarithmic ? Math.Log(Max) : Max;
            double v = IsLogarithmic ? Math.Log(value) : value;
            double t = max > min ? (v - min) / (max - min) : 0;
            return ColorAt(double.IsNaN(t) ? 0 : Math.Max(0, Math.Min(1, t)));
        }

        private Color2 ColorAt(double t)
        {
            int i = 1;
            while (i < positions.Length - 1 && positions[i] < t) i++;
            double f = positions[i] > positions[i - 1] ? (t - positions[i - 1]) / (positions[i] - positions[i - 1]) : 1;
            f = Math.Max(0, Math.Min(1, f));
            Color2 a = colors[i - 1];
            Color2 b = colors[i];
            return Color2.FromArgb((int)(a.A + f * (b.A - a.A)), (int)(a.R + f * (b.R - a.R)), (int)(a.G + f * (b.G - a.G)),
                (int)(a.B + f * (b.B - a.B)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int w = Math.Max(1, Width - 20);
            for (int x = 0; x < w; x++)
            {
                using (Pen p = new Pen(ColorAt((double)x / w).ToColor())) e.Graphics.DrawLine(p, 10 + x, 20, 10 + x, 40);
            }
            e.Graphics.DrawRectangle(Pens.Black, 10, 20, w, 20);
            e.Graphics.DrawString(Text, Font, Brushes.Black, 10, 2);
            e.Graphics.DrawString(Min.ToString("G4", CultureInfo.InvariantCulture), Font, Brushes.Black, 10, 44);
            string max = Max.ToString("G4", CultureInfo.InvariantCulture);
            e.Graphics.DrawString(max, Font, Brushes.Black, 10 + w - e.Graphics.MeasureString(max, Font).Width, 44);
        }
    }
}
