/*
 * Input chooser for a multi-processing step. Init stores the step, the wanted data type and the
 * main control, then fills the list with the enabled nodes of that type. OK passes the chosen
 * names and the type to the main control's ContinueMultiProcessing. Init must run before the form
 * is used, since Accepts and Continue read these fields.
 */
using PerseusApi.Generic;
using PerseusLibS.Data;
using PerseusLibS.Workflow;

namespace PerseusLib.Forms
{
    public class MultiProcessingInputForm : DataInputForm
    {
        private IMultiProcessing processing;
        private DataType2 type;
        private PerseusMainControl main;

        public void Init(IMultiProcessing processing, DataType2 type, DataNode[] dataNodes, PerseusMainControl main)
        {
            this.processing = processing;
            this.type = type;
            this.main = main;
            Fill(processing, dataNodes);
        }

        protected override bool Accepts(DataNode node) => node.DataType == type && !node.IsDisabled;

        protected override void Continue(string[] names) => main.ContinueMultiProcessing(processing, names, type);
    }
}
