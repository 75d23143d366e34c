using BaseLibS.Graph;

namespace PluginBase.Profile {
    /// <summary>
    /// A view whose main area and column headers are painted by the scroll helpers
    /// (ScrollableControlMainViewAux, ScrollableControlColumnViewAux) from the given offset.
    /// </summary>
    public interface IMainView {
        void PaintMainView(IGraphics g, int x, int y, int width, int height);
        void PaintColumnView(IGraphics g, int x, int width);
        void OnMouseClickMainView(BasicMouseEventArgs e);
        void Invalidate();
        void Invalidate(bool invalidateChildren);
    }
}
