namespace BaseLibS.Graph
{
    /// <summary>
    /// A drawing surface in pixel coordinates.
    /// </summary>
    public interface IGraphics
    {
        void DrawLine(Pen2 pen, float x1, float y1, float x2, float y2);
        void DrawRectangle(Pen2 pen, float x, float y, float width, float height);
        void FillRectangle(Brush2 brush, float x, float y, float width, float height);
        void DrawEllipse(Pen2 pen, float x, float y, float width, float height);
        void FillEllipse(Brush2 brush, float x, float y, float width, float height);
    }
}
