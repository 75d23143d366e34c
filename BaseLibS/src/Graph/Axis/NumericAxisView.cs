/*
 * A vertical axis is painted as background, a border at the right edge, an optional vertical
 * title, and ticks with labels at round steps inside ZoomMin to ZoomMax. Mouse down, drag and up
 * record pixel rows. When Configurable is set, releasing after a drag of more than 3 pixels zooms
 * to the dragged values, anything shorter restores TotalMin to TotalMax, and OnZoomChange reports
 * the new range.
 */
using System;
using BaseLibS.Graph.Base;

namespace BaseLibS.Graph.Axis
{
    /// <summary>
    /// A vertical numeric axis with ticks and labels over the zoomed range. When configurable,
    /// dragging over it zooms to the dragged range and a click shows the whole range again.
    /// </summary>
    public class NumericAxisView : BasicView
    {
        public event ZoomChangeHandler OnZoomChange;
        public double TotalMin { get; set; }
        public double TotalMax { get; set; }
        public double ZoomMin { get; set; }
        public double ZoomMax { get; set; }
        public string Text { get; set; } = "";
        public AxisPositioning Positioning { get; set; }

        /// <summary>
        /// When true the values grow upwards, against the direction of the screen's y.
        /// </summary>
        public bool Reverse { get; set; }

        public Color2 BackColor { get; set; } = Color2.White;
        public Color2 ForeColor { get; set; } = Color2.Black;
        public bool Configurable { get; set; }
        /// <summary>
        /// -1 means no press or no drag recorded. dragStart is cleared after each release, so an
        /// unmatched release is ignored.
        /// </summary>
        private int dragStart = -1, dragEnd = -1;

        public override void OnPaint(IGraphics g, int width, int height)
        {
            g.FillRectangle(new Brush2(BackColor), 0, 0, width, height);
            Pen2 pen = new Pen2(Color2.Black);
            g.DrawLine(pen, width - 1, 0, width - 1, height);
            Font2 font = new Font2("Arial", 7, FontStyle2.Regular);
            Brush2 brush = new Brush2(Color2.Black);
            if (!string.IsNullOrEmpty(Text))
            {
                g.DrawString(Text, font, brush, new Point2(0, 2), new StringFormat2(true));
            }
            double range = ZoomMax - ZoomMin;
            // The negated test also stops on NaN, not only on a zero or negative range.
            if (height <= 0 || !(range > 0))
            {
                return;
            }
            // About one tick per 40 pixels, at least one: a height of 200 asks for 5.
            double step = TickStep(range, Math.Max(1, height / 40));
            // Labels move right past the vertical title when there is one.
            float textX = string.IsNullOrEmpty(Text) ? 1 : font.Height + 1;
            // The first tick is the smallest multiple of step at or above ZoomMin: ZoomMin 3 with
            // step 5 starts at 5.
            for (double v = Math.Ceiling(ZoomMin / step) * step; v <= ZoomMax; v += step)
            {
                float y = ToPixel(v, height);
                g.DrawLine(pen, width - 5, y, width, y);
                // Rounding v/step removes drift from repeated adding, so 0.1+0.2 prints as 0.3.
                // "G4" keeps four significant digits.
                string label = (Math.Round(v / step) * step).ToString("G4");
                g.DrawString(label, font, brush, new Point2(textX, y - font.Height / 2), new StringFormat2(false));
            }
        }

        /// <summary>
        /// A step of 1, 2 or 5 times a power of ten that gives about n ticks over the range.
        /// </summary>
        private static double TickStep(double range, int n)
        {
            // Example: range 100 with n 5 gives raw 20, p 10, m 2, so the step is 20. Range 37
            // with n 4 gives raw 9.25, p 1, m 9.25, so the step is 10.
            double raw = range / n;
            double p = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double m = raw / p;
            return (m < 1.5 ? 1 : m < 3.5 ? 2 : m < 7.5 ? 5 : 10) * p;
        }

        private float ToPixel(double v, int height)
        {
            // Without Reverse, ZoomMin sits at the top (y 0). Zoom 0..100 on height 200 puts 25 at
            // y 50, or at 150 with Reverse.
            double f = (v - ZoomMin) / (ZoomMax - ZoomMin);
            return (float)((Reverse ? 1 - f : f) * height);
        }

        private double ToValue(int y, int height)
        {
            // This is the inverse of ToPixel, using the same Reverse flip.
            double f = (double)y / height;
            return ZoomMin + (Reverse ? 1 - f : f) * (ZoomMax - ZoomMin);
        }

        public override void OnMouseIsDown(BasicMouseEventArgs e)
        {
            dragStart = e.Y;
            dragEnd = -1;
        }

        public override void OnMouseDragged(BasicMouseEventArgs e)
        {
            dragEnd = e.Y;
        }

        public override void OnMouseIsUp(BasicMouseEventArgs e)
        {
            if (!Configurable || dragStart < 0)
            {
                return;
            }
            // A release with no drag, or with a movement of 3 pixels or less, counts as a click.
            // Min and Max make both drag directions give the same range.
            if (dragEnd >= 0 && Math.Abs(dragEnd - dragStart) > 3)
            {
                double a = ToValue(dragStart, e.Height);
                double b = ToValue(dragEnd, e.Height);
                ZoomMin = Math.Min(a, b);
                ZoomMax = Math.Max(a, b);
            }
            else
            {
                ZoomMin = TotalMin;
                ZoomMax = TotalMax;
            }
            dragStart = -1;
            // Listeners are told after a zoom and after a reset alike.
            OnZoomChange?.Invoke(this, ZoomMin, ZoomMax);
        }
    }
}
