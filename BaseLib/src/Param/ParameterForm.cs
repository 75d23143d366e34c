using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BaseLibS.Param;

namespace BaseLib.Param
{
    /// <summary>
    /// The dialog that asks for the parameters of an activity: its description, every parameter
    /// (see <see cref="ParameterPanel"/>), the help texts of the output and the supplementary
    /// tables, and the buttons Help (when there is a help action), OK and Cancel. OK writes the
    /// values back into the parameters. A file dropped on the dialog goes to the first parameter
    /// that takes drops.
    /// </summary>
    public class ParameterForm : Form
    {
        private readonly ParameterPanel parameterPanel;
        private readonly Button okButton;
        private bool focusOk;

        public ParameterForm(Parameters parameters, string name, string description, string helpOutput,
            IList<string> helpSupplTables, Action help)
        {
            Text = name;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            MinimizeBox = false;
            parameterPanel = new ParameterPanel(parameters) { Dock = DockStyle.Fill };
            Controls.Add(parameterPanel);
            int height = parameterPanel.PreferredHeight;
            if (!string.IsNullOrEmpty(description))
            {
                Label descriptionLabel = new Label { Text = description, Dock = DockStyle.Top, Padding = new Padding(6) };
                descriptionLabel.Resize += (s, e) => descriptionLabel.Height = TextRenderer.MeasureText(description, descriptionLabel.Font,
                    new Size(Math.Max(50, descriptionLabel.Width - 12), 0), TextFormatFlags.WordBreak).Height + 12;
                Controls.Add(descriptionLabel);
                height += 40;
            }
            string helpText = GetHelpText(helpOutput, helpSupplTables);
            if (helpText.Length > 0)
            {
                Controls.Add(new TextBox
                {
                    Text = helpText, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Bottom, Height = 60
                });
                height += 60;
            }
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36, Padding = new Padding(3) };
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Size = new Size(80, 25) };
            okButton = new Button { Text = "OK", Size = new Size(80, 25) };
            okButton.Click += (s, e) => Ok();
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            if (help != null)
            {
                Button helpButton = new Button { Text = "Help", Size = new Size(80, 25) };
                helpButton.Click += (s, e) => help();
                buttons.Controls.Add(helpButton);
            }
            Controls.Add(buttons);
            height += 36;
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(700, Math.Min(Math.Max(height + 12, 150), Screen.PrimaryScreen.WorkingArea.Height - 80));
            TakeDrops(this);
        }

        /// <summary>
        /// Files dropped anywhere on the dialog, except on a control that takes drops itself, go to
        /// the parameters.
        /// </summary>
        private void TakeDrops(Control c)
        {
            if (!c.AllowDrop)
            {
                c.AllowDrop = true;
                c.DragEnter += (s, e) => e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
                c.DragDrop += (s, e) =>
                {
                    if (e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0) parameterPanel.Drop(files[0]);
                };
            }
            foreach (Control child in c.Controls) TakeDrops(child);
        }

        private static string GetHelpText(string helpOutput, IList<string> helpSupplTables)
        {
            List<string> lines = new List<string>();
            if (!string.IsNullOrEmpty(helpOutput)) lines.Add("Output: " + helpOutput);
            if (helpSupplTables != null)
                lines.AddRange(helpSupplTables.Select((t, i) => $"Supplementary table {i + 1}: {t}"));
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// The OK button gets the focus when the dialog is shown.
        /// </summary>
        public void FocusOkButton()
        {
            focusOk = true;
            if (Visible) okButton.Select();
        }

        /// <summary>
        /// Writes the values back and closes with OK; a value that cannot be read is reported and
        /// the dialog stays open.
        /// </summary>
        internal void Ok()
        {
            string[] problems = parameterPanel.SetParameters();
            if (problems.Length > 0)
            {
                MessageBox.Show(this, string.Join("\n", problems), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        internal Control GetControl(string parameterName) => parameterPanel.GetControl(parameterName);

        protected override void OnLoad(EventArgs e)
        {
            // Values set after the dialog was made (e.g. a file dropped onto the parameters before
            // it opens) are shown.
            parameterPanel.UpdateControls();
            base.OnLoad(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (focusOk) okButton.Select();
        }
    }
}
