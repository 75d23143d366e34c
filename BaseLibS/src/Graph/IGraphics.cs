namespace BaseLibS.Graph
{
    /// <summary>
    /// A drawing surface: the screen, a bitmap or a vector target.
    /// </summary>
    public interface IGraphics
    {
        SmoothingMode2 SmoothingMode { get; set; }
        void FillRectangle(Brush2 brush, float x, float y, float width, float height);
        void DrawRectangle(Pen2 pen, float x, float y, float width, float height);
        void DrawLine(Pen2 pen, float x1, float y1, float x2, float y2);
        void FillEllipse(Brush2 brush, float x, float y, float width, float height);
        void DrawEllipse(Pen2 pen, float x, float y, float width, float height);
        void DrawImageUnscaled(Bitmap2 image, int x, int y);
        void DrawString(string s, Font2 font, Brush2 brush, Point2 point, StringFormat2 format);

        /// <summary>
        /// Moves the origin; later drawing is relative to it until ResetTransform.
        /// </summary>
        void TranslateTransform(float dx, float dy);

        void ResetTransform();

        /// <summary>
        /// Limits drawing to the rectangle (in the current coordinates) until ResetClip.
        /// </summary>
        void SetClip(float x, float y, float width, float height);

        void ResetClip();
    }
}
