using System.Windows.Forms;

namespace PluginBase.Chart {
    /// <summary>
    /// The view of "Charts": it is given no data and stays empty, like the other empty views.
    /// </summary>
    public class ChartControl : Control {
    }
}
