using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PerseusLib.Forms
{
    /// <summary>
    /// The ribbon: one tab per <see cref="CommandTabControl"/>, titled with its text. Tabs are added
    /// first; <see cref="Pack"/> then lays out their sections and fixes the height.
    /// </summary>
    public class CommandControl : UserControl
    {
        private readonly TabControl tabControl;
        private readonly List<CommandTabControl> tabs = new List<CommandTabControl>();
        private int packedHeight;

        public CommandControl(float sfX)
        {
            tabControl = new TabControl
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0),
                Font = new Font(FontFamily.GenericSansSerif, 8.1f * sfX)
            };
            Controls.Add(tabControl);
        }

        public IList<CommandTabControl> Tabs => tabs;

        public void AddTab(CommandTabControl tab)
        {
            tabs.Add(tab);
            TabPage page = new TabPage { Text = tab.Text, Margin = new Padding(0), Padding = new Padding(0), BackColor = Color.White };
            tab.Dock = DockStyle.Fill;
            page.Controls.Add(tab);
            tabControl.TabPages.Add(page);
        }

        /// <summary>
        /// Lays out the sections of every tab and sets the height to that of the tallest tab plus
        /// the tab headers.
        /// </summary>
        public void Pack(float sfX)
        {
            int contentHeight = tabs.Select(t => t.Pack(sfX)).DefaultIfEmpty(0).Max();
            packedHeight = contentHeight + (int)(26 * sfX) + 6;
            MinimumSize = new Size(0, packedHeight);
            Height = packedHeight;
        }

        public override Size GetPreferredSize(Size proposedSize) =>
            new Size(Math.Max(proposedSize.Width, 1), packedHeight > 0 ? packedHeight : Height);
    }
}
