/*
 * Abstract Windows Forms control whose subclasses must implement SetData to receive IData.
 */
using System.Windows.Forms;
using PerseusApi.Generic;

namespace PerseusLib {
    public abstract class DataControlBase : UserControl {
        public abstract void SetData(IData data);
    }
}
