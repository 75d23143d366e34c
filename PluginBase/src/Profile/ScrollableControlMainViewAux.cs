/*
 * Adapts an IMainView as a BasicView: painting draws the main view from offset 0, 0 over the full
 * given width and height, clicks are passed on, and mouse moves are ignored.
 */
using BaseLibS.Graph.Base;
using PluginBase.Profile;

namespace PluginBase.Profile {
    public sealed class ScrollableControlMainViewAux : BasicView {
        private readonly IMainView main;

        public ScrollableControlMainViewAux(IMainView main) {
            this.main = main;
        }

        public override void OnPaint(BaseLibS.Graph.IGraphics g, int width, int height) {
            main.PaintMainView(g, 0, 0, width, height);
        }

        public override void OnMouseMoved(BaseLibS.Graph.BasicMouseEventArgs e) { }

        public override void OnMouseClick(BaseLibS.Graph.BasicMouseEventArgs e) {
            main.OnMouseClickMainView(e);
        }
    }
}
