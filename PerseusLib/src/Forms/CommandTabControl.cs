using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PerseusLib.Forms
{
    /// <summary>
    /// One ribbon page: its sections side by side, left to right, in the order added; a page wider
    /// than the window scrolls horizontally.
    /// </summary>
    public class CommandTabControl : UserControl
    {
        public CommandTabControl()
        {
            BackColor = Color.White;
            AutoScroll = true;
        }

        public IList<CommandSectionControl> Panels { get; } = new List<CommandSectionControl>();

        /// <summary>
        /// Places the sections and returns their height, with room for the horizontal scroll bar.
        /// </summary>
        internal int Pack(float sfX)
        {
            Controls.Clear();
            int x = 0;
            int height = 0;
            foreach (CommandSectionControl section in Panels)
            {
                section.Pack(sfX);
                section.Dock = DockStyle.None;
                section.Location = new Point(x, 0);
                Controls.Add(section);
                x += section.Width + 1;
                Controls.Add(new Label { BorderStyle = BorderStyle.Fixed3D, Location = new Point(x - 1, 2), Size = new Size(2, section.Height - 4) });
                height = Math.Max(height, section.Height);
            }
            return height + SystemInformation.HorizontalScrollBarHeight;
        }
    }
}
