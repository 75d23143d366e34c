using System.Windows.Forms;
using BaseLib.Forms.Table;
using PerseusApi.Generic;
using PerseusLibS.Api.SequenceApi;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Shows sequences: one table row per sequence (its name and the sequence) with the annotation
    /// rows as columns.
    /// </summary>
    public class SequenceControl : DataControlBase
    {
        private readonly TableView tableView = new TableView { Dock = DockStyle.Fill, Margin = new Padding(0) };

        public SequenceControl() => Controls.Add(tableView);

        public override void SetData(IData data)
        {
            ISequenceData sdata = (ISequenceData)data;
            tableView.TableModel = AnnotationRowTable.Create(sdata, sdata.Sequences);
        }
    }
}
