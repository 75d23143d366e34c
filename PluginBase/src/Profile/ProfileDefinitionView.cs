using BaseLibS.Graph;

namespace PluginBase.Profile {
    /// <summary>
    /// A scrolled view that ScrollableControlMainViewAux2 paints from its visible offset and
    /// passes clicks and drags to.
    /// </summary>
    public abstract class ProfileDefinitionView {
        /// <summary>
        /// The scroll offset: the content point shown at the top left.
        /// </summary>
        public int VisibleX { get; set; }
        public int VisibleY { get; set; }
        public abstract void PaintMainView(IGraphics g, int x, int y, int width, int height);
        public abstract void OnMouseClickMainView(BasicMouseEventArgs e);
        public abstract void OnMouseDraggedMainView(BasicMouseEventArgs e);
    }
}
