using System.Collections.Generic;

namespace BaseLibS.Graph.Base
{
    /// <summary>
    /// Lays out child views in a grid of fixed and relative columns and rows, like a
    /// TableLayoutPanel, and passes paint and mouse events to the cell they fall in.
    /// </summary>
    public class BasicTableLayoutView : BasicView
    {
        private readonly List<(BasicView view, int column, int row)> views = new List<(BasicView, int, int)>();
        private int pressed = -1;

        public List<BasicColumnStyle> ColumnStyles { get; } = new List<BasicColumnStyle>();
        public List<BasicRowStyle> RowStyles { get; } = new List<BasicRowStyle>();

        public void Add(BasicView view, int column, int row)
        {
            views.Add((view, column, row));
        }

        public override void OnPaint(IGraphics g, int width, int height)
        {
            float[] xs = Positions(GetWidths(), width);
            float[] ys = Positions(GetHeights(), height);
            foreach ((BasicView view, int column, int row) in views)
            {
                int w = (int)(xs[column + 1] - xs[column]);
                int h = (int)(ys[row + 1] - ys[row]);
                g.TranslateTransform(xs[column], ys[row]);
                g.SetClip(0, 0, w, h);
                view.OnPaint(g, w, h);
                g.ResetClip();
                g.ResetTransform();
            }
        }

        public override void OnMouseMoved(BasicMouseEventArgs e) => Forward(e, FindCell(e), (v, a) => v.OnMouseMoved(a));

        public override void OnMouseClick(BasicMouseEventArgs e) => Forward(e, FindCell(e), (v, a) => v.OnMouseClick(a));

        /// <summary>
        /// A drag and the release that ends it go to the view the button was pressed in, even
        /// when the mouse has left its cell.
        /// </summary>
        public override void OnMouseDragged(BasicMouseEventArgs e) => Forward(e, pressed, (v, a) => v.OnMouseDragged(a));

        public override void OnMouseIsDown(BasicMouseEventArgs e)
        {
            pressed = FindCell(e);
            Forward(e, pressed, (v, a) => v.OnMouseIsDown(a));
        }

        public override void OnMouseIsUp(BasicMouseEventArgs e) => Forward(e, pressed, (v, a) => v.OnMouseIsUp(a));

        private int FindCell(BasicMouseEventArgs e)
        {
            float[] xs = Positions(GetWidths(), e.Width);
            float[] ys = Positions(GetHeights(), e.Height);
            return views.FindIndex(c => e.X >= xs[c.column] && e.X < xs[c.column + 1] && e.Y >= ys[c.row] && e.Y < ys[c.row + 1]);
        }

        /// <summary>
        /// The event goes to the view of the given cell, in that cell's coordinates.
        /// </summary>
        private void Forward(BasicMouseEventArgs e, int cell, System.Action<BasicView, BasicMouseEventArgs> action)
        {
            if (cell < 0)
            {
                return;
            }
            float[] xs = Positions(GetWidths(), e.Width);
            float[] ys = Positions(GetHeights(), e.Height);
            (BasicView view, int column, int row) = views[cell];
            action(view, new BasicMouseEventArgs((int)(e.X - xs[column]), (int)(e.Y - ys[row]),
                (int)(xs[column + 1] - xs[column]), (int)(ys[row + 1] - ys[row])));
        }

        private (BasicSizeType, float)[] GetWidths() => ColumnStyles.ConvertAll(s => (s.SizeType, s.Width)).ToArray();

        private (BasicSizeType, float)[] GetHeights() => RowStyles.ConvertAll(s => (s.SizeType, s.Height)).ToArray();

        /// <summary>
        /// Cell borders: fixed sizes first, then what is left shared among the relative ones.
        /// </summary>
        private static float[] Positions((BasicSizeType type, float size)[] styles, int total)
        {
            float fixedSum = 0, relativeSum = 0;
            foreach ((BasicSizeType type, float size) in styles)
            {
                if (type == BasicSizeType.Sized) fixedSum += size;
                else relativeSum += size;
            }
            float rest = System.Math.Max(0, total - fixedSum);
            float[] result = new float[styles.Length + 1];
            for (int i = 0; i < styles.Length; i++)
            {
                float size = styles[i].type == BasicSizeType.Sized ? styles[i].size : rest * styles[i].size / relativeSum;
                result[i + 1] = result[i] + size;
            }
            return result;
        }
    }
}
