/*
 * A small fixed dialog with one NumericUpDown for an integer between min and max; after OK, the
 * caller reads Value.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BaseLib.Query
{
    /// <summary>
    /// Asks for a whole number between <c>min</c> and <c>max</c>, starting from <c>value</c>; OK gives
    /// it in <see cref="Value"/>.
    /// </summary>
    public class IntQueryForm : Form
    {
        private readonly NumericUpDown upDown;

        public IntQueryForm(int value, int min, int max)
        {
            Text = "";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 66);
            // A start value outside min to max makes NumericUpDown throw
            // ArgumentOutOfRangeException. The default of zero decimal places keeps entries whole.
            upDown = new NumericUpDown { Minimum = min, Maximum = max, Value = value, Location = new Point(8, 8), Width = 284 };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(136, 36), Size = new Size(75, 23) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(217, 36), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { upDown, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The decimal is cast to int and stays within min to max.
        /// </summary>
        public int Value => (int)upDown.Value;
    }
}
