using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BaseLibS.Param;
using PerseusLibS;

namespace PerseusLib.Forms
{
    /// <summary>
    /// The column choice of a matrix upload in the window: the paste control, whose columns follow
    /// the file named in the upload's file parameter. Whenever the file's text box changes (a file
    /// dropped before the dialog opens, typed, browsed for or dropped on it), the columns are read
    /// from the file's header and grouped by its "Type" row, or guessed from the names.
    /// </summary>
    [Serializable]
    public class PerseusUploadMatrixParamWf : PerseusPasteMatrixParamWf
    {
        private readonly string fileParamName;

        public PerseusUploadMatrixParamWf(string name, string fileParamName) : base(name, "")
        {
            this.fileParamName = fileParamName;
        }

        /// <summary>
        /// The upload's parameters with its column choice (a plain <see cref="PerseusPasteMatrixParam"/>)
        /// made to follow its first file parameter; other parameters are left as they are.
        /// </summary>
        public static Parameters ForUpload(Parameters parameters)
        {
            Parameter[] all = parameters.ToArray();
            FileParam file = all.OfType<FileParam>().FirstOrDefault();
            if (file == null || !all.Any(p => p.GetType() == typeof(PerseusPasteMatrixParam)))
            {
                return parameters;
            }
            return new Parameters(all.Select(p => p.GetType() == typeof(PerseusPasteMatrixParam)
                ? new PerseusUploadMatrixParamWf(p.Name, file.Name) { Value = ((PerseusPasteMatrixParam)p).Value }
                : p).ToArray());
        }

        public override object CreateControl()
        {
            PerseusPasteMatrixControl control = (PerseusPasteMatrixControl)base.CreateControl();
            bool hooked = false;
            control.ParentChanged += (sender, args) =>
            {
                Control fileControl = FindFileControl(control);
                if (hooked || fileControl == null) return;
                hooked = true;
                foreach (TextBox box in fileControl.Controls.OfType<TextBox>().Concat(fileControl is TextBox t ? new[] { t } : new TextBox[0]))
                {
                    box.TextChanged += (s, e) => ReadFile(control, box.Text);
                }
            };
            return control;
        }

        /// <summary>
        /// The control of the file parameter among the controls beside this one.
        /// </summary>
        private Control FindFileControl(Control control)
        {
            for (Control c = control.Parent; c != null; c = c.Parent)
            {
                Control found = c.Controls.Find(fileParamName, true).FirstOrDefault();
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// The header lines of the file (up to its first data row) set the columns.
        /// </summary>
        private static void ReadFile(PerseusPasteMatrixControl control, string file)
        {
            if (!File.Exists(file)) return;
            try
            {
                string[] lines = File.ReadLines(file).Take(2).Concat(File.ReadLines(file).Skip(2).TakeWhile(l => l.StartsWith("#")))
                    .ToArray();
                control.UpdateFile(string.Join("\n", lines));
            }
            catch (IOException)
            {
                // an unreadable file leaves the columns as they are
            }
        }
    }
}
