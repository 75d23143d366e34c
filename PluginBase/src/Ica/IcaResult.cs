/*
 * Result of the ICA analysis; its UI element is a new, empty Windows Forms control, independent of
 * any data.
 */
using PerseusApi.Generic;
using System;
using System.Windows.Forms;
using Utils;
using BaseLibS.Graph;

namespace PluginBase.Ica {
    [Serializable]
    public class IcaResult : IAnalysisResult {
        public object CreateUiElement(Action<string> updateStatus, Action<IData> newData) {
            return new Control();
        }

        public string Heading => "ICA";
    }
}
