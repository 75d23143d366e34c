/*
 * Shows the workflow's running activity nodes in a list. A one-second timer calls Refill, which
 * finds the enclosing IMainWindow by walking up the parents and reads its workflow's nodes. Stop
 * aborts the selected node's process. Refill rebuilds the list only when the running nodes differ
 * in count or order, so the selection survives ticks where nothing changed.
 */
using System.Linq;
using System.Windows.Forms;
using PerseusLibS.Workflow;

namespace PerseusLib.Forms
{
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
            // Does nothing when no item is selected or the selected node has no process info.
            stop.Click += (sender, args) => (list.SelectedItem as Entry)?.Node.processInfo?.Abort();
            Controls.Add(list);
            Controls.Add(stop);
            timer = new Timer { Interval = 1000 };
            timer.Tick += (sender, args) => Refill();
            timer.Start();
        }

        private class Entry
        {
            public ActivityNode Node;
            public override string ToString() => Node.TypeName + ": " + Node.Name;
        }

        private void Refill()
        {
            Control c = Parent;
            // Until the control sits inside a window that implements IMainWindow, each tick
            // returns without changing the list.
            while (c != null && !(c is IMainWindow))
            {
                c = c.Parent;
            }
            if (!(c is IMainWindow main)) return;
            ActivityNode[] running = main.WorkflowModel.nodes.OfType<ActivityNode>().Where(a => a.running).ToArray();
            // The same nodes in the same order mean no rebuild; one node finishing changes the
            // count and causes a refill.
            if (running.Length == list.Items.Count && Enumerable.Range(0, running.Length).All(
                    i => ((Entry)list.Items[i]).Node == running[i])) return;
            list.Items.Clear();
            foreach (ActivityNode a in running)
            {
                list.Items.Add(new Entry { Node = a });
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the timer stops it, so ticks no longer refill a disposed list.
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
