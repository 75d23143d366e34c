using BaseLibS.Graph;

namespace PluginBase.Scatter
{
    /// <summary>
    /// The host of a <see cref="ScatterPlotView"/>: its label options, and what to do when an axis
    /// mode changes or a data layer is added or removed.
    /// </summary>
    public interface IScatterPlotParent
    {
        bool CutLabels { get; }
        bool ShowSelectedLabels { get; }
        float LabelFontSize { get; }
        FontStyle2 LabelFontStyle { get; }
        void ProvideXData();
        void ProvideYData();
        void AddDataLayer();
        void RemoveDataLayer();
    }
}
