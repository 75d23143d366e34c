namespace BaseLibS.Graph.Base
{
    /// <summary>
    /// A rectangle that paints itself and takes the mouse, in its own coordinates; a host
    /// control or a layout view gives it its size and passes the events on.
    /// </summary>
    public class BasicView
    {
        public virtual void OnPaint(IGraphics g, int width, int height) { }

        public virtual void OnMouseMoved(BasicMouseEventArgs e) { }

        public virtual void OnMouseClick(BasicMouseEventArgs e) { }

        /// <summary>
        /// The mouse moved with a button held.
        /// </summary>
        public virtual void OnMouseDragged(BasicMouseEventArgs e) { }

        public virtual void OnMouseIsDown(BasicMouseEventArgs e) { }

        public virtual void OnMouseIsUp(BasicMouseEventArgs e) { }
    }
}
