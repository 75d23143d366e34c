/*
 * A fixed-size dialog that edits the settings of one equation line, with one label and control per
 * 28-pixel row. The constructor fills the controls, and the caller reads the edited settings from
 * the properties after the dialog closes with OK. An x limit is NaN when unset, shown as an empty
 * box and read back as NaN when empty or unreadable. Numbers use the invariant culture both ways.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using BaseLib.Graphic;
using BaseLibS.Graph;

namespace BaseLib.Query
{
    /// <summary>
    /// Edits an equation line: its text, colour, width, dash style (index into DashStyle2) and x
    /// range (empty for none), and, when <c>showInverse</c> is set, whether it gives x as a function
    /// of y.
    /// </summary>
    public class EquationPropertiesForm : Form
    {
        private readonly TextBox equation = new TextBox();
        private readonly Button color = new Button();
        /// <summary>
        /// The line width ranges from 0 (the NumericUpDown default minimum) to 100.
        /// </summary>
        private readonly NumericUpDown width = new NumericUpDown { Maximum = 100 };
        private readonly ComboBox style = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox minX = new TextBox();
        private readonly TextBox maxX = new TextBox();
        private readonly CheckBox inverse = new CheckBox { Text = "Inverse function" };

        public EquationPropertiesForm(string equation, Color2 color, int width, int style, double minX, double maxX,
            bool inverse, bool showInverse)
        {
            Text = "Equation";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(320, 250);
            this.equation.Text = equation;
            this.color.BackColor = color.ToColor();
            this.color.Click += (s, e) =>
            {
                // The colour dialog opens at the current colour; only OK changes the button
                // colour, which holds the chosen value.
                ColorDialog d = new ColorDialog { Color = this.color.BackColor };
                if (d.ShowDialog() == DialogResult.OK) this.color.BackColor = d.Color;
            };
            // A width outside 0 to 100 makes NumericUpDown throw ArgumentOutOfRangeException.
            this.width.Value = width;
            this.style.Items.AddRange(Enum.GetNames(typeof(DashStyle2)));
            // The style index refers to the DashStyle2 names in enum order; an index outside them
            // makes the combo box throw.
            this.style.SelectedIndex = style;
            // NaN is shown as an empty box; other values are written in the invariant format, for
            // example 1.5.
            this.minX.Text = double.IsNaN(minX) ? "" : minX.ToString(CultureInfo.InvariantCulture);
            this.maxX.Text = double.IsNaN(maxX) ? "" : maxX.ToString(CultureInfo.InvariantCulture);
            this.inverse.Checked = inverse;
            this.inverse.Visible = showInverse;
            // Names and controls are paired by index; the check box row has an empty label.
            string[] names = { "Equation", "Line color", "Line width", "Line style", "Min. x", "Max. x", "" };
            Control[] controls = { this.equation, this.color, this.width, this.style, this.minX, this.maxX, this.inverse };
            for (int i = 0; i < names.Length; i++)
            {
                Controls.Add(new Label { Text = names[i], Location = new Point(8, 11 + 28 * i), Width = 90 });
                controls[i].Location = new Point(100, 8 + 28 * i);
                controls[i].Width = 212;
                Controls.Add(controls[i]);
            }
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(156, 218), Size = new Size(75, 23) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 218), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string Equation => equation.Text;
        /// <summary>
        /// The colour is read back from the button's background.
        /// </summary>
        public Color2 LineColor => color.BackColor.ToColor2();
        public int LineWidth => (int)width.Value;
        public int LineStyle => style.SelectedIndex;
        public double MinX => Parse(minX.Text);
        public double MaxX => Parse(maxX.Text);
        public bool Inverse => inverse.Checked;

        /// <summary>
        /// Empty or unreadable text gives NaN: "1e3" gives 1000, while "1,5" gives NaN.
        /// </summary>
        private static double Parse(string s) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double x) ? x : double.NaN;
    }
}
