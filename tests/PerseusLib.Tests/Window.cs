using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BaseLib.Param;
using PerseusLib.Forms;
using PerseusLibS.Workflow;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PerseusLib.Tests
{
    /// <summary>
    /// The real main window, shown (under Xvfb in CI), with helpers that confirm the parameter
    /// dialogs it opens and pump its messages until the worker threads have reported.
    /// </summary>
    internal sealed class Window : IDisposable
    {
        public readonly PerseusMainForm Form;

        public Window()
        {
            Form = new PerseusMainForm(new PerseusWorkflowModel());
            Form.Show();
            Application.DoEvents();
        }

        public PerseusMainControl Main => Form.mainControl;
        public PerseusWorkflowModel Model => Main.WorkflowModel;

        /// <summary>
        /// Runs a command; every parameter dialog it opens is confirmed with its OK button.
        /// </summary>
        public void WithOk(Action command)
        {
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (ParameterForm f in Application.OpenForms.OfType<ParameterForm>().Where(f => f.Visible).ToArray())
                    {
                        f.AcceptButton.PerformClick();
                    }
                };
                timer.Start();
                command();
            }
        }

        public void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public DataMainControl[] Tabs => Main.resultsControl.Children.Cast<DataMainControl>().ToArray();

        /// <summary>
        /// Loads the file as the command line does and waits for its tab.
        /// </summary>
        public DataMainControl Load(string file)
        {
            int n = Tabs.Length;
            WithOk(() => Main.LoadDrop(file));
            WaitFor(() => Tabs.Length == n + 1);
            return Tabs.Last();
        }

        public static IEnumerable<T> FindAll<T>(Control root) =>
            root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(FindAll<T>(c)));

        public void Dispose()
        {
            Model.Abort();
            Form.Dispose();
        }
    }
}
