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

    /// <summary>
    /// One ribbon page: its sections side by side, left to right, in the order added.
    /// </summary>
    public class CommandTabControl : UserControl
    {
        public CommandTabControl()
        {
            BackColor = Color.White;
        }

        public IList<CommandSectionControl> Panels { get; } = new List<CommandSectionControl>();

        /// <summary>
        /// Places the sections and returns their height.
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
            return height;
        }
    }

    /// <summary>
    /// One ribbon section: a caption with an image, a column-wise block of heading drop-downs
    /// (<see cref="Menues"/>) and a grid of buttons.
    /// </summary>
    public class CommandSectionControl : UserControl
    {
        private const int rows = 3;

        public CommandSectionControl()
        {
            BackColor = Color.White;
        }

        public Image Image { get; set; }

        /// <summary>
        /// The section's caption, shown under its content.
        /// </summary>
        public override string Text { get; set; }

        public IList<ToolStripDropDownButton> Menues { get; } = new List<ToolStripDropDownButton>();
        public IList<ToolStripButton> Buttons { get; } = new List<ToolStripButton>();

        /// <summary>
        /// Places the image, the drop-downs (three to a column), the buttons (three to a column) and
        /// the caption, and sets the size to fit.
        /// </summary>
        internal void Pack(float sfX)
        {
            Controls.Clear();
            int rowHeight = (int)(22 * sfX);
            int x = 2;
            if (Image != null)
            {
                Controls.Add(new PictureBox
                {
                    Image = Image, Location = new Point(x, 2), Size = new Size(Image.Width, Image.Height), SizeMode = PictureBoxSizeMode.Zoom
                });
                x += Image.Width + 4;
            }
            x = AddColumns(Menues.Cast<ToolStripItem>().ToList(), x, (int)(102 * sfX), rowHeight);
            Font font = new Font(FontFamily.GenericSansSerif, 7.5f * sfX);
            // A button shows its plug-in's name (the tooltip's first line) beside its image.
            foreach (ToolStripButton button in Buttons)
            {
                string tip = button.ToolTipText ?? "";
                button.Text = tip.IndexOf('\r') >= 0 ? tip.Substring(0, tip.IndexOf('\r')) : tip;
                button.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                button.Font = font;
            }
            int buttonWidth = Buttons.Select(b => TextRenderer.MeasureText(b.Text, font).Width + (int)(30 * sfX)).DefaultIfEmpty(0).Max();
            x = AddColumns(Buttons.Cast<ToolStripItem>().ToList(), x, buttonWidth, rowHeight);
            Label caption = new Label
            {
                Text = Text, Font = font, AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.DimGray,
                Location = new Point(0, rows * rowHeight + 2), Height = (int)(15 * sfX)
            };
            int width = Math.Max(x + 2, TextRenderer.MeasureText(Text ?? "", font).Width + 6);
            caption.Width = width;
            Controls.Add(caption);
            Size = new Size(width, caption.Bottom + 1);
        }

        private int AddColumns(IList<ToolStripItem> items, int x, int columnWidth, int rowHeight)
        {
            for (int start = 0; start < items.Count; start += rows)
            {
                ToolStrip strip = new ToolStrip
                {
                    Dock = DockStyle.None, AutoSize = false, GripStyle = ToolStripGripStyle.Hidden, BackColor = Color.White,
                    LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow, RenderMode = ToolStripRenderMode.System,
                    Location = new Point(x, 0), Size = new Size(columnWidth, rows * rowHeight + 2), Padding = new Padding(0),
                    CanOverflow = false
                };
                foreach (ToolStripItem item in items.Skip(start).Take(rows))
                {
                    if (item is ToolStripDropDownButton || item is ToolStripButton)
                    {
                        item.AutoSize = false;
                        item.Size = new Size(columnWidth - 2, rowHeight - 2);
                        item.TextAlign = ContentAlignment.MiddleLeft;
                    }
                    strip.Items.Add(item);
                }
                Controls.Add(strip);
                x += columnWidth;
            }
            return x;
        }
    }
}
