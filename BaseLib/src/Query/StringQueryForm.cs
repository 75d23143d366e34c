/*
 * A small fixed-border dialog with one text box, prefilled from the constructor argument, and OK
 * and Cancel buttons. When it is shown with ShowDialog, the buttons' DialogResult values close it,
 * and AcceptButton and CancelButton tie Enter and Escape to them. The caller then checks the
 * result and reads Value.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BaseLib.Query
{
    /// <summary>
    /// Asks for one line of text, starting from <c>value</c>; OK gives it in <see cref="Value"/>.
    /// </summary>
    public class StringQueryForm : Form
    {
        private readonly TextBox textBox;

        public StringQueryForm(string value)
        {
            Text = "";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // With Manual placement the dialog opens at whatever Location the caller sets before
            // showing it.
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(300, 66);
            textBox = new TextBox { Text = value, Location = new Point(8, 8), Width = 284, Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(136, 36), Size = new Size(75, 23) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(217, 36), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { textBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Reads the text box live, so it also holds edited text after Cancel; the dialog result
        /// tells the two apart.
        /// </summary>
        public string Value => textBox.Text;
    }
}
