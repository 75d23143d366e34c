/*
 * Hosts DataMainControl views as tab pages in one or more TabControl groups inside a filling
 * panel, and reports selection changes through the single SelectionChanged event. The constructor
 * creates one group. AddControl puts each new view into the first group, selects it and hooks the
 * view's own TabSelected event. ActivateChild, ActiveChild and RemoveControl find a view by
 * comparing the first control on each page. activeRow records which group is current, and -1 after
 * Clear means none. Tab switches in any group, a lone first page being added and result-tab
 * changes in the active view all pass through FireSelectionChange.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PerseusLib.Forms {
    public class MultiTabControl : UserControl {
        private bool vertical;
        /// <summary>
        /// One TabControl per tab group, in layout order; a group's position in this list is the
        /// row that activeRow and GetNextTabControl use.
        /// </summary>
        private readonly List<TabControl> tabControls;
        private readonly List<SplitContainer> splitContainers;
        public event Action SelectionChanged;
        /// <summary>
        /// Index into tabControls of the group that ActiveChild reads, with -1 meaning none. It
        /// starts at 0, so the initial group counts as active before any call.
        /// </summary>
        private int activeRow;
        /// <summary>
        /// Panel filling the whole control; the tab groups are added to it.
        /// </summary>
        private System.Windows.Forms.Panel grid1;
        private IContainer components = null;

        public MultiTabControl()
        {
            InitializeComponent();
            // The constructor leaves exactly one group, so the index-0 fallback in
            // GetNextTabControl has a target.
            var tabControl = CreateTabControl();
            tabControls = new List<TabControl> { tabControl };
            grid1.Controls.Add(tabControl);
        }

        #region Public methods and properties

        /// <summary>
        /// Collects the hosted view of every page, group by group in tab order; each page is
        /// expected to hold its view at Controls[0].
        /// </summary>
        public Control[] Children
        {
            get
            {
                var controls = new List<Control>();
                foreach (var tabControl in tabControls) {
                    foreach (TabPage tabPage in tabControl.TabPages) {
                        controls.Add(tabPage.Controls[0]);
                    }
                }
                return controls.ToArray();
            }
        }

        /// <summary>
        /// Same traversal as Children, but returns the pages themselves; RemoveControl searches
        /// this list.
        /// </summary>
        public TabPage[] TabItems
        {
            get
            {
                var tabList = new List<TabPage>();
                foreach (var tabControl in tabControls) {
                    foreach (TabPage tabPage in tabControl.TabPages) {
                        tabList.Add(tabPage);
                    }
                }
                return tabList.ToArray();
            }
        }

        internal void FireSelectionChange()
        {
			SelectionChanged?.Invoke();
        }

        /// <summary>
        /// True as soon as any group has a page; false when all groups are empty, as after Clear.
        /// </summary>
        public bool HasChildControls
        {
            get
            {
                foreach (var tabControl in tabControls) {
                    if (tabControl.TabPages.Count > 0) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Resolves the active group, then its selected page, and returns null when no group is
        /// active or nothing is selected (SelectedIndex -1).
        /// </summary>
        public Control ActiveChild
        {
            get {
                var tabControl = ActiveTabControl;
                if (tabControl == null) {
                    return null;
                }
                int i = tabControl.SelectedIndex;
                if (i < 0) {
                    return null;
                }
                var tabPage = tabControl.TabPages[i];
                return tabPage.Controls[0];
            }
        }

        public void AddControl(DataMainControl c, string title, Color fillColor)
        {
            int row;
            // With getEmptiest false this yields the first group and row 0.
            var tc = GetNextTabControl(out row, false);
            // The receiving group becomes the active one, so ActiveChild looks there.
            activeRow = row;
            var tp = CreateTabPage(title, fillColor);
            tp.Controls.Add(c);
            // Choosing a result tab inside the active view is a selection change too.
            c.TabSelected += () => {
                // The handler captures c and forwards only while c is the view being shown, so tab
                // changes inside background views raise nothing.
                if (ActiveChild == c) {
                    FireSelectionChange();
                }
            };
            tc.TabPages.Add(tp);
            // For a second or later page, selecting it moves the selection off the previous page,
            // and the group's SelectedIndexChanged handler reports that.
            tc.SelectedTab = tp;
            // When the new page is the group's only one, listeners are told through an explicit
            // call.
            if (tc.TabPages.Count < 2) {
                FireSelectionChange();
            }
        }

        public void RemoveControl(DataMainControl c)
        {
            // Stops at the first page whose first control equals c; pages without controls are
            // skipped by the Count check.
            foreach (var tabControl in tabControls) {
                foreach (var tabPage in TabItems) {
                    if (tabPage.Controls.Count <= 0 || !tabPage.Controls[0].Equals(c)) {
                        continue;
                    }
                    tabControl.TabPages.Remove(tabPage);
                    return;
                }
            }
        }

        public void ActivateChild(DataMainControl c)
        {
            // Groups are searched in order. The first group containing c gets that page selected
            // and becomes activeRow. If no group holds c, neither the selection nor activeRow
            // changes.
            for (int i = 0; i < tabControls.Count; i++) {
                var tabControl = tabControls[i];
                var tabPage = GetTabPage(tabControl, c);
                if (tabPage == null) {
                    continue;
                }
                tabControl.SelectedTab = tabPage;
                activeRow = i;
                return;
            }
        }

        public void Clear()
        {
            foreach (var tabControl in tabControls) {
                tabControl.TabPages.Clear();
            }
            // No group is active afterwards, so ActiveChild returns null until AddControl or
            // ActivateChild sets a row again.
            activeRow = -1;
        }
        #endregion

        #region Private methods and properties

        /// <summary>
        /// Picks the group that receives a new page. With getEmptiest it returns the first group
        /// holding the fewest pages; for example, counts [2, 1, 1] give row 1. Row -1 and null come
        /// back only when there are no groups, because the minimum is taken from the same list.
        /// </summary>
        private TabControl GetNextTabControl(out int row, bool getEmptiest)
        {
            if (getEmptiest) {
                int tabCount = GetMinTabCount();
                for (int i = 0; i < tabControls.Count; i++) {
                    var tc = tabControls[i];
                    int n = tc.TabPages.Count;
                    if (n == tabCount) {
                        row = i;
                        return tc;
                    }
                }
                row = -1;
                return null;
            }
            row = 0;
            return tabControls[0];
        }

        private int GetMinTabCount()
        {
            // Starting at int.MaxValue lets the first group lower the value; an empty list returns
            // int.MaxValue.
            int c = int.MaxValue;
            foreach (var tc in tabControls) {
                int n = tc.TabPages.Count;
                if (n < c) {
                    c = n;
                }
            }
            return c;
        }

        private TabControl CreateTabControl()
        {
            var c = new TabControl {
                Name = "tabControl1",
                SelectedIndex = 0,
                TabIndex = 0,
                Dock = DockStyle.Fill,
                Margin = new Padding(0)
            };
            // Each group reports its own tab switches, so switching tabs in any group raises
            // SelectionChanged.
            c.SelectedIndexChanged += (sender, args) => {
                FireSelectionChange();
            };
            return c;
        }

        private static TabPage CreateTabPage(string text, Color background)
        {
            var p = new TabPage {
                Margin = new Padding(0),
                Text = text,
                Dock = DockStyle.Fill
            };
            // The caller's fill color shows behind and around the hosted view.
            p.BackColor = background;
            return p;
        }

        /// <summary>
        /// activeRow must be -1 or a valid index into tabControls, or this lookup goes out of
        /// range.
        /// </summary>
        private TabControl ActiveTabControl => activeRow < 0 ? null : tabControls[activeRow];

        /// <summary>
        /// Matches on the page's first control, so every page in tc must have one; returns null
        /// when tc does not host c, which lets ActivateChild move on to the next group.
        /// </summary>
        private static TabPage GetTabPage(TabControl tc, DataMainControl c)
        {
            foreach (TabPage p in tc.TabPages) {
                var c1 = p.Controls[0];
                if (c1.Equals(c)) {
                    return p;
                }
            }
            return null;
        }

        private int GroupCount => tabControls.Count;

        /// <summary>
        /// Builds a group's context menu from its position and tab count, and returns if tc is not
        /// a known group. With one group, the two split choices appear only if that group has at
        /// least two tabs. With several groups, next-group items need a later group and
        /// previous-group items need an earlier one. The "all" items and "Create new tab group"
        /// need at least two tabs, and the split toggle names the direction opposite to vertical.
        /// Example: the last of three groups, holding one tab, gets "Move to previous tab group"
        /// plus one split toggle.
        /// </summary>
        private void ShowMenu(TabControl tc)
        {
            int groupIndex = tabControls.IndexOf(tc);
            if (groupIndex < 0) {
                return;
            }
            if (GroupCount == 1) { // first tab group
                if (tc.TabCount <= 1) {
                    return;
                }
                var cm = new ContextMenu();
                var menu = new MenuItem { Text = "New horizontal tab group" };
                menu.Click += (sender, args) => AddSecondHorizontalTabGroup();
                cm.MenuItems.Add(menu);
                menu = new MenuItem { Text = "New vertical tab group" };
                menu.Click += (sender, args) => AddSecondVerticalTabGroup();
                cm.MenuItems.Add(menu);
            }
            else { // second group exists
                int nTabs = tc.TabCount;
                var cm = new ContextMenu();
                if (groupIndex < GroupCount - 1) {
                    var menu = new MenuItem { Text = "Move to next tab group" };
                    menu.Click += (sender, args) => MoveToNextTabGroup(tc, groupIndex);
                    cm.MenuItems.Add(menu);
                    if (nTabs > 1) {
                        menu = new MenuItem { Text = "Move all to next tab group" };
                        menu.Click += (sender, args) => MoveAllToNextTabGroup(tc, groupIndex);
                        cm.MenuItems.Add(menu);
                    }
                }
                if (groupIndex > 0) {
                    var menu = new MenuItem { Text = "Move to previous tab group" };
                    menu.Click += (sender, args) => MoveToPreviousTabGroup(tc, groupIndex);
                    cm.MenuItems.Add(menu);
                    if (nTabs > 1) {
                        menu = new MenuItem { Text = "Move all to previous tab group" };
                        menu.Click += (sender, args) => MoveAllToPreviousTabGroup(tc, groupIndex);
                        cm.MenuItems.Add(menu);
                    }
                }
                if (nTabs > 1) {
                    var menu = new MenuItem { Text = "Create new tab group" };
                    menu.Click += (sender, args) => CreateNewTabGroup(tc, groupIndex);
                    cm.MenuItems.Add(menu);
                }
                if (vertical) {
                    var menu = new MenuItem { Text = "Change to horizontal split" };
                    menu.Click += (sender, args) => ChangeToHorizontalSplit(tc, groupIndex);
                    cm.MenuItems.Add(menu);
                }
                else {
                    var menu = new MenuItem { Text = "Change to vertical split" };
                    menu.Click += (sender, args) => ChangeToVerticalSplit(tc, groupIndex);
                    cm.MenuItems.Add(menu);
                }
            }
        }

        private void ChangeToVerticalSplit(TabControl tc, int groupIndex)
        {
            MessageBox.Show("Not implemented.");
        }

        private void ChangeToHorizontalSplit(TabControl tc, int groupIndex)
        {
            MessageBox.Show("Not implemented.");
        }

        private void CreateNewTabGroup(TabControl tc, int groupIndex)
        {
            if (vertical) {
            }
            else {
            }
        }

        private void MoveAllToPreviousTabGroup(TabControl tc, int groupIndex)
        {
        }

        private void MoveAllToNextTabGroup(TabControl tc, int groupIndex)
        {
        }

        /// <summary>
        /// Needs groupIndex &gt; 0, which ShowMenu ensures by offering this item only for later
        /// groups. A lone tab is passed to MoveAllToPreviousTabGroup; otherwise the selected page
        /// is detached and appended at the end of the previous group.
        /// </summary>
        private void MoveToPreviousTabGroup(TabControl tc, int groupIndex)
        {
            int nTabs = tc.TabCount;
            if (nTabs == 1) {
                MoveAllToPreviousTabGroup(tc, groupIndex);
            }
            else {
                var tp = tc.SelectedTab;
                tc.TabPages.Remove(tp);
                tabControls[groupIndex - 1].TabPages.Add(tp);
            }
        }

        /// <summary>
        /// Mirror of MoveToPreviousTabGroup toward groupIndex + 1, which ShowMenu offers only when
        /// a later group exists.
        /// </summary>
        private void MoveToNextTabGroup(TabControl tc, int groupIndex)
        {
            int nTabs = tc.TabCount;
            if (nTabs == 1) {
                MoveAllToNextTabGroup(tc, groupIndex);
            }
            else {
                var tp = tc.SelectedTab;
                tc.TabPages.Remove(tp);
                tabControls[groupIndex + 1].TabPages.Add(tp);
            }
        }

        private void AddSecondHorizontalTabGroup()
        {
        }

        private void AddSecondVerticalTabGroup()
        {
        }
        #endregion
        /// <summary>
        /// Disposes the designer container, when one exists, before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates grid1 docked to fill the control; the constructor adds the first tab group to it
        /// afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.grid1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // grid1
            // 
            this.grid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid1.Location = new System.Drawing.Point(0, 0);
            this.grid1.Margin = new System.Windows.Forms.Padding(0);
            this.grid1.Name = "grid1";
            this.grid1.Size = new System.Drawing.Size(554, 410);
            this.grid1.TabIndex = 0;
            // 
            // MultiTabControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grid1);
            this.Name = "MultiTabControl";
            this.Size = new System.Drawing.Size(554, 410);
            this.ResumeLayout(false);
        }
    }
}
