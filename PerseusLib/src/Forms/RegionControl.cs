/*
 * Keeps a list of regions in a details list view. The bar below takes a name, a start and an end;
 * Add appends them as a row, and Remove deletes the selected rows. The regions exist only as the
 * list view's items.
 */
using System.Windows.Forms;

namespace PerseusLib.Forms
{
    /// <summary>
    /// The "Region manager" tab: a list of named regions (name, start, end) that can be added and
    /// removed.
    /// </summary>
    public class RegionControl : UserControl
    {
        public RegionControl()
        {
            ListView view = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            view.Columns.Add("Region", 100);
            view.Columns.Add("Start", 70);
            view.Columns.Add("End", 70);
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 28 };
            TextBox name = new TextBox { Width = 90 };
            // NumericUpDown has a minimum of 0 by default, so starts and ends cannot be negative.
            NumericUpDown start = new NumericUpDown { Width = 70, Maximum = decimal.MaxValue };
            NumericUpDown end = new NumericUpDown { Width = 70, Maximum = decimal.MaxValue };
            Button add = new Button { Text = "Add", Width = 50 };
            add.Click += (sender, args) =>
            {
                // A region needs a name and an end that is not before its start; a start equal to
                // the end is accepted.
                if (name.Text.Length == 0 || end.Value < start.Value) return;
                view.Items.Add(new ListViewItem(new[] { name.Text, start.Value.ToString(), end.Value.ToString() }));
            };
            Button remove = new Button { Text = "Remove", Width = 60 };
            remove.Click += (sender, args) =>
            {
                foreach (ListViewItem item in view.SelectedItems) view.Items.Remove(item);
            };
            bar.Controls.AddRange(new Control[] { name, start, end, add, remove });
            Controls.Add(view);
            Controls.Add(bar);
        }
    }
}
