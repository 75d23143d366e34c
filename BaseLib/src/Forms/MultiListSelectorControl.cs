using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Param;
using BaseLibS.Param;

namespace BaseLib.Forms
{
    /// <summary>
    /// Sorts items into named groups: the items not in a group are listed on the left, each group
    /// on the right with buttons that move the selected items in (&gt;) and out (&lt;). An item is in
    /// at most one group. A group that has a sub-parameter function shows, beside its list, the
    /// parameters that the function makes from the names of the group's items.
    /// </summary>
    public class MultiListSelectorControl : UserControl
    {
        private readonly ListBox itemList = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended, IntegralHeight = false };
        private readonly TableLayoutPanel groupTable = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Margin = new Padding(0) };
        private string[] itemNames = new string[0];
        private int[] groupOf = new int[0];
        private string[] groupNames = new string[0];
        private Func<string[], Parameters>[] subParams = new Func<string[], Parameters>[0];
        private ListBox[] groupLists = new ListBox[0];
        private Panel[] subParamHosts = new Panel[0];
        private ParameterPanel[] subParamPanels = new ParameterPanel[0];
        private bool dirty;

        public MultiListSelectorControl()
        {
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, Margin = new Padding(0) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            table.Controls.Add(itemList, 0, 0);
            table.Controls.Add(groupTable, 1, 0);
            Controls.Add(table);
        }

        /// <summary>
        /// All items; setting other items is <see cref="Init(IList{string})"/>, setting the same
        /// ones keeps their groups.
        /// </summary>
        public string[] items
        {
            get => itemNames;
            set
            {
                if (!itemNames.SequenceEqual(value)) Init(value);
            }
        }

        internal string[] GroupNames => groupNames;

        /// <summary>
        /// Sets the items, the groups and, per group, the function that makes its sub-parameters from
        /// the names of its items (null for a group without).
        /// </summary>
        public void Init(IList<string> items, string[] groupNames, Func<string[], Parameters>[] subParams)
        {
            this.groupNames = groupNames;
            this.subParams = Enumerable.Range(0, groupNames.Length).Select(g => subParams != null && g < subParams.Length ? subParams[g] : null).ToArray();
            groupTable.SuspendLayout();
            groupTable.Controls.Clear();
            groupTable.RowStyles.Clear();
            groupTable.RowCount = groupNames.Length;
            groupLists = new ListBox[groupNames.Length];
            subParamHosts = new Panel[groupNames.Length];
            subParamPanels = new ParameterPanel[groupNames.Length];
            for (int g = 0; g < groupNames.Length; g++)
            {
                groupTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / groupNames.Length));
                groupTable.Controls.Add(CreateGroupRow(g), 0, g);
            }
            groupTable.ResumeLayout();
            Init(items);
        }

        private Control CreateGroupRow(int g)
        {
            int group = g;
            Panel row = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0) };
            ListBox list = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended, IntegralHeight = false };
            GroupBox box = new GroupBox { Text = groupNames[g], Dock = DockStyle.Fill };
            box.Controls.Add(list);
            Panel buttons = new Panel { Dock = DockStyle.Left, Width = 36 };
            Button add = new Button { Text = ">", Size = new Size(30, 23), Location = new Point(3, 12) };
            Button remove = new Button { Text = "<", Size = new Size(30, 23), Location = new Point(3, 40) };
            add.Click += (s, e) => MoveIn(group, itemList.SelectedItems.Cast<Entry>().Select(x => x.index).ToArray());
            remove.Click += (s, e) => MoveOut(group, list.SelectedItems.Cast<Entry>().Select(x => x.index).ToArray());
            list.DoubleClick += (s, e) => MoveOut(group, list.SelectedItems.Cast<Entry>().Select(x => x.index).ToArray());
            buttons.Controls.Add(add);
            buttons.Controls.Add(remove);
            row.Controls.Add(box);
            if (subParams[g] != null)
            {
                Panel host = new Panel { Dock = DockStyle.Right, Width = 260 };
                row.Controls.Add(host);
                subParamHosts[g] = host;
                row.Resize += (s, e) => host.Width = Math.Max(150, row.Width / 2);
            }
            row.Controls.Add(buttons);
            groupLists[g] = list;
            return row;
        }

        /// <summary>
        /// New items in the same groups; no item is in a group yet.
        /// </summary>
        public void Init(IList<string> items)
        {
            itemNames = items?.ToArray() ?? new string[0];
            groupOf = Enumerable.Repeat(-1, itemNames.Length).ToArray();
            Changed();
        }

        /// <summary>
        /// The indices of the items in a group, ascending.
        /// </summary>
        public int[] GetSelectedIndices(int group) => Enumerable.Range(0, groupOf.Length).Where(i => groupOf[i] == group).ToArray();

        /// <summary>
        /// Puts an item into a group (taking it out of any other) or takes it out of the group.
        /// </summary>
        public void SetSelected(int group, int index, bool selected)
        {
            if (selected) groupOf[index] = group;
            else if (groupOf[index] == group) groupOf[index] = -1;
            Changed();
        }

        /// <summary>
        /// Per group, its sub-parameters with the values entered (one set, or none for a group
        /// without sub-parameters).
        /// </summary>
        public IList<Parameters[]> GetSubParameterValues()
        {
            RefreshIfDirty();
            return subParamPanels.Select(p =>
            {
                if (p == null) return new Parameters[0];
                p.SetParameters();
                return new[] { p.Parameters };
            }).ToList();
        }

        private void MoveIn(int group, IEnumerable<int> indices)
        {
            foreach (int i in indices) groupOf[i] = group;
            Changed();
            RefreshIfDirty();
        }

        private void MoveOut(int group, IEnumerable<int> indices)
        {
            foreach (int i in indices)
                if (groupOf[i] == group)
                    groupOf[i] = -1;
            Changed();
            RefreshIfDirty();
        }

        /// <summary>
        /// The lists are filled once after a series of changes (when the control is shown, or when
        /// the sub-parameters are read).
        /// </summary>
        private void Changed()
        {
            if (dirty) return;
            dirty = true;
            if (IsHandleCreated) BeginInvoke((Action)RefreshIfDirty);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (dirty) BeginInvoke((Action)RefreshIfDirty);
        }

        private void RefreshIfDirty()
        {
            if (!dirty || IsDisposed) return;
            dirty = false;
            Fill(itemList, -1);
            for (int g = 0; g < groupLists.Length; g++)
            {
                string[] before = groupLists[g].Items.Cast<Entry>().Select(x => x.name).ToArray();
                Fill(groupLists[g], g);
                if (subParamHosts[g] != null && (subParamPanels[g] == null || !before.SequenceEqual(groupLists[g].Items.Cast<Entry>().Select(x => x.name))))
                {
                    subParamHosts[g].Controls.Clear();
                    subParamPanels[g]?.Dispose();
                    subParamPanels[g] = new ParameterPanel(subParams[g](GetSelectedIndices(g).Select(i => itemNames[i]).ToArray()), 100) { Dock = DockStyle.Fill };
                    subParamHosts[g].Controls.Add(subParamPanels[g]);
                }
            }
        }

        private void Fill(ListBox list, int group)
        {
            list.BeginUpdate();
            list.Items.Clear();
            list.Items.AddRange(GetSelectedIndices(group).Select(i => (object)new Entry(i, itemNames[i])).ToArray());
            list.EndUpdate();
        }

        private class Entry
        {
            public readonly int index;
            public readonly string name;

            public Entry(int index, string name)
            {
                this.index = index;
                this.name = name;
            }

            public override string ToString() => name;
        }
    }
}
