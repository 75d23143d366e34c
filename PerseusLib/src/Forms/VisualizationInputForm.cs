/*
 * Form through which a visualization plug-in picks its input data nodes; Init must run before use,
 * since Continue hands the chosen names back to the main control through the stored reference.
 */
using PerseusLibS.Api.PluginApi;
using PerseusLibS.Workflow;

namespace PerseusLib.Forms
{
    public class VisualizationInputForm : DataInputForm
    {
        private IVisualization visualization;
        private PerseusMainControl main;

        public void Init(IVisualization visualization, DataNode[] dataNodes, PerseusMainControl main)
        {
            this.visualization = visualization;
            this.main = main;
            Fill(visualization, dataNodes);
        }

        protected override bool Accepts(DataNode node) => !node.IsDisabled;

        protected override void Continue(string[] names) => main.ContinueVisualization(visualization, names);
    }
}
