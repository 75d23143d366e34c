using BaseLibS.Graph;
using BaseLibS.Graph.Base;

namespace PluginBase.Profile {
    /// <summary>
    /// Paints the column headers of the main view at the origin, like ScrollableControlMainViewAux
    /// does for the main area.
    /// </summary>
    public sealed class ScrollableControlColumnViewAux : BasicView {
        private readonly IMainView main;

        public ScrollableControlColumnViewAux(IMainView main) {
            this.main = main;
        }

        public override void OnPaint(IGraphics g, int width, int height) {
            main.PaintColumnView(g, 0, width);
        }
    }
}
