using System.Windows.Forms;
using BaseLib.Forms.Table;
using PerseusApi.Document;
using PerseusApi.Generic;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Shows a document: one table row per main column with its annotation rows as columns.
    /// </summary>
    public class DocumentControl : DataControlBase
    {
        private readonly TableView tableView = new TableView { Dock = DockStyle.Fill, Margin = new Padding(0) };

        public DocumentControl() => Controls.Add(tableView);

        public override void SetData(IData data) => tableView.TableModel = AnnotationRowTable.Create((IDocumentData)data, null);
    }
}
