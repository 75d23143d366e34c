/*
 * A fixed-border dialog with a drop-down of SymbolType.allNames, OK and Cancel. It is shown and
 * closed like a text query dialog, and SymbolTypeIndex gives the chosen position in that list.
 */
using System.Drawing;
using System.Windows.Forms;
using BaseLibS.Symbol;

namespace BaseLib.Query
{
    /// <summary>
    /// Asks for a symbol type; OK gives its index into <see cref="SymbolType.allSymbols"/>.
    /// </summary>
    public class SymbolTypeQueryForm : Form
    {
        private readonly ComboBox box;

        public SymbolTypeQueryForm()
        {
            Text = "Symbol type";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(300, 66);
            // DropDownList style allows only picking a listed entry, never typing free text.
            box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(8, 8), Width = 284 };
            box.Items.AddRange(SymbolType.allNames);
            // The preselection is the int SymbolType.FilledCircle; setting SelectedIndex outside
            // the list's range throws ArgumentOutOfRangeException.
            box.SelectedIndex = SymbolType.FilledCircle;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(136, 36), Size = new Size(75, 23) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(217, 36), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { box, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public int SymbolTypeIndex => box.SelectedIndex;
    }
}
