/*
 * Base window for choosing an ordered list of input data names. A subclass calls Fill to set the
 * title and start the list with the nodes it accepts. SetInput adds further accepted nodes without
 * duplicates, and OK passes the names, in list order, to the subclass's Continue. Up, Down and
 * Remove reorder and trim the list. A user close, Cancel and OK only hide the form, so one
 * instance keeps its state and can be filled and shown again.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PerseusApi.Generic;
using PerseusLibS.Workflow;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Picks the input data of a step that takes several data sets: starts with the given nodes,
    /// and a node clicked in the graph meanwhile is added (<see cref="SetInput"/>). OK hands the
    /// names, in list order, to <see cref="Continue"/>.
    /// </summary>
    public abstract class DataInputForm : Form
    {
        private readonly Label title = new Label { Dock = DockStyle.Top, Height = 36 };
        /// <summary>
        /// Multi-selection serves Remove, while Up and Down act only on SelectedIndex, the first
        /// selected item.
        /// </summary>
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, SelectionMode = SelectionMode.MultiExtended };

        protected DataInputForm()
        {
            ClientSize = new Size(320, 300);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            Button cancel = new Button { Text = "Cancel" };
            cancel.Click += (sender, args) => Hide();
            Button ok = new Button { Text = "OK" };
            ok.Click += (sender, args) =>
            {
                // The names are copied before hiding, so Continue gets a fixed array that later
                // list changes cannot alter.
                string[] names = list.Items.Cast<string>().ToArray();
                Hide();
                Continue(names);
            };
            Button remove = new Button { Text = "Remove" };
            remove.Click += (sender, args) =>
            {
                // The selection is copied to an array first, because removing items while
                // iterating SelectedItems would change the collection being iterated.
                foreach (object item in list.SelectedItems.Cast<object>().ToArray()) list.Items.Remove(item);
            };
            Button up = new Button { Text = "Up", Width = 40 };
            up.Click += (sender, args) => Move(-1);
            Button down = new Button { Text = "Down", Width = 50 };
            down.Click += (sender, args) => Move(1);
            // With right-to-left flow the first control added, Cancel, ends up at the far right.
            buttons.Controls.AddRange(new Control[] { cancel, ok, remove, down, up });
            Controls.Add(list);
            Controls.Add(title);
            Controls.Add(buttons);
        }

        private void Move(int step)
        {
            int i = list.SelectedIndex;
            int j = i + step;
            // Does nothing when no item is selected or the item is already at the end it moves
            // toward; for the last item, a step of 1 gives j equal to the count.
            if (i < 0 || j < 0 || j >= list.Items.Count) return;
            object item = list.Items[i];
            list.Items.RemoveAt(i);
            list.Items.Insert(j, item);
            list.SelectedIndex = j;
        }

        protected void Fill(IActivity activity, DataNode[] dataNodes)
        {
            Text = activity.Name;
            title.Text = activity.Name + ": choose the input data (click data nodes in the workflow to add them).";
            // Clearing makes a repeated Fill start over instead of adding to an earlier list.
            list.Items.Clear();
            foreach (DataNode node in dataNodes.Where(Accepts))
            {
                list.Items.Add(node.Name);
            }
        }

        protected abstract bool Accepts(DataNode node);

        protected abstract void Continue(string[] names);

        public void SetInput(DataNode node)
        {
            // Items are identified by name, so a node whose name is already listed is not added
            // again.
            if (Accepts(node) && !list.Items.Contains(node.Name))
            {
                list.Items.Add(node.Name);
            }
        }

        /// <summary>
        /// Closing only hides the window, so that it can be shown again.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close by the user becomes a hide; closes for other reasons, such as the
            // application exiting, go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
