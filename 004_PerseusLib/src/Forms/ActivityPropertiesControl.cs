using System;
using System.Windows.Forms;
using BaseLibS.Param;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Read-only view of an activity (or an analysis or visualization): its type, name, run time
    /// and the values of its parameters, with the sub-parameters of the chosen options below them.
    /// </summary>
    public class ActivityPropertiesControl : UserControl
    {
        public ActivityPropertiesControl(Parameters parameters, string typeName, string name, TimeSpan timeSpan)
        {
            Dock = DockStyle.Fill;
            Margin = new Padding(0);
            TreeView tree = new TreeView { Dock = DockStyle.Fill };
            TreeNode root = new TreeNode(typeName + ": " + name);
            root.Nodes.Add("Run time: " + timeSpan.ToString(@"hh\:mm\:ss\.ff"));
            TreeNode parameterNode = root.Nodes.Add("Parameters");
            AddParameters(parameters, parameterNode);
            tree.Nodes.Add(root);
            root.ExpandAll();
            Controls.Add(tree);
        }

        private static void AddParameters(Parameters parameters, TreeNode parent)
        {
            if (parameters == null) return;
            foreach (Parameter p in parameters.ToArray())
            {
                TreeNode node = parent.Nodes.Add(p.Name + ": " + p.StringValue);
                if (p is ParameterWithSubParams<int> choice)
                {
                    AddParameters(choice.GetSubParameters(), node);
                }
                else if (p is ParameterWithSubParams<bool> check)
                {
                    AddParameters(check.GetSubParameters(), node);
                }
            }
        }
    }

    /// <summary>
    /// The "Task control" tab: the running activities of the window's workflow, refreshed every
    /// second, with a button that stops the chosen one.
    /// </summary>
    public class ThreadControl : UserControl
    {
        private readonly ListBox list;
        private readonly Timer timer;

        public ThreadControl()
        {
            list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            Button stop = new Button { Text = "Stop", Dock = DockStyle.Bottom, Height = 24 };
            stop.Click += (sender, args) => (list.SelectedItem as Entry)?.Node.processInfo?.Abort();
            Controls.Add(list);
            Controls.Add(stop);
            timer = new Timer { Interval = 1000 };
            timer.Tick += (sender, args) => Refill();
            timer.Start();
        }

        private class Entry
        {
            public PerseusLibS.Workflow.ActivityNode Node;
            public override string ToString() => Node.TypeName + ": " + Node.Name;
        }

        private void Refill()
        {
            Control c = Parent;
            while (c != null && !(c is IMainWindow))
            {
                c = c.Parent;
            }
            if (!(c is IMainWindow main)) return;
            PerseusLibS.Workflow.ActivityNode[] running = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(
                System.Linq.Enumerable.OfType<PerseusLibS.Workflow.ActivityNode>(main.WorkflowModel.nodes), a => a.running));
            if (running.Length == list.Items.Count && System.Linq.Enumerable.All(System.Linq.Enumerable.Range(0, running.Length),
                    i => ((Entry)list.Items[i]).Node == running[i])) return;
            list.Items.Clear();
            foreach (PerseusLibS.Workflow.ActivityNode a in running)
            {
                list.Items.Add(new Entry { Node = a });
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }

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
            NumericUpDown start = new NumericUpDown { Width = 70, Maximum = decimal.MaxValue };
            NumericUpDown end = new NumericUpDown { Width = 70, Maximum = decimal.MaxValue };
            Button add = new Button { Text = "Add", Width = 50 };
            add.Click += (sender, args) =>
            {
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
