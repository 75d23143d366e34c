/*
 * Adapts a ProfileDefinitionView as a BasicView. Painting draws its main view starting from the
 * view's current VisibleX and VisibleY rather than the origin. Clicks and drags are passed on to
 * it, while plain mouse moves are ignored.
 */
using BaseLibS.Graph;
using BaseLibS.Graph.Base;
using PluginBase.Profile;

namespace PluginBase.Profile {
    public sealed class ScrollableControlMainViewAux2 : BasicView {
        private readonly ProfileDefinitionView main;

        public ScrollableControlMainViewAux2(ProfileDefinitionView main) {
            this.main = main;
        }

        public override void OnPaint(BaseLibS.Graph.IGraphics g, int width, int height) {
            main.PaintMainView(g, main.VisibleX, main.VisibleY, width, height);
        }

        public override void OnMouseMoved(BaseLibS.Graph.BasicMouseEventArgs e) { }

        public override void OnMouseClick(BaseLibS.Graph.BasicMouseEventArgs e) {
            main.OnMouseClickMainView(e);
        }

        public override void OnMouseDragged(BaseLibS.Graph.BasicMouseEventArgs e) {
            main.OnMouseDraggedMainView(e);
        }
    }
}
