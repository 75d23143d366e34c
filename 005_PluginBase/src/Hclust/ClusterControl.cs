using System;
using System.Windows.Forms;
using PerseusApi.Generic;

namespace PluginBase.Hclust
{
    public class ClusterControl : UserControl
    {
        public ClusterControl(RowAndColumnClusterResult result, Action<IData> newMatrix) { }
        public Action<string> UpdateStatusLabel { get; set; }
    }
}
