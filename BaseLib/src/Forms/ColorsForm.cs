/*
 * Wraps a ColorScale in a small dialog with two range boxes and a Log check box. These are filled
 * from the scale each time the form is shown. OK writes the parsed values back, locks the range
 * and raises the scale's change event.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace BaseLib.Forms
{
    /// <summary>
    /// Shows a <see cref="ColorScale"/> and lets the user set its range and log scale; OK applies
    /// them and locks the range against the next update from the plot.
    /// </summary>
    public class ColorsForm : Form
    {
        public ColorsForm()
        {
            Text = "Colors";
            ClientSize = new Size(320, 130);
            ColorScale = new ColorScale { Location = new Point(0, 0), Size = new Size(320, 64) };
            TextBox min = new TextBox { Location = new Point(10, 70), Width = 90 };
            TextBox max = new TextBox { Location = new Point(110, 70), Width = 90 };
            CheckBox log = new CheckBox { Text = "Log", Location = new Point(210, 70), Width = 100 };
            Button ok = new Button { Text = "OK", Location = new Point(235, 100), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { ColorScale, min, max, log, ok });
            AcceptButton = ok;
            // The fields are filled on Shown rather than in the constructor, so they show the
            // range the caller set after construction.
            Shown += (s, e) =>
            {
                min.Text = ColorScale.Min.ToString(CultureInfo.InvariantCulture);
                max.Text = ColorScale.Max.ToString(CultureInfo.InvariantCulture);
                log.Checked = ColorScale.IsLogarithmic;
            };
            ok.Click += (s, e) =>
            {
                // Text that does not parse as an invariant-culture number, such as "1,5", leaves
                // that bound as it was; the other settings are still applied.
                if (double.TryParse(min.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double a)) ColorScale.Min = a;
                if (double.TryParse(max.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double b)) ColorScale.Max = b;
                ColorScale.IsLogarithmic = log.Checked;
                // The lock is set before the event fires, so handlers already see the range as set
                // by hand.
                ColorScale.Locked = true;
                ColorScale.FireColorChange();
            };
        }

        public ColorScale ColorScale { get; }
    }
}
