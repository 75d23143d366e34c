/*
 * Lays out one ribbon section from its image, drop-down menus and buttons. Pack clears the
 * children and rebuilds them at scale factor sfX. It moves a running x offset from left to right
 * through the image, the menu columns and the button columns. It then puts the caption below and
 * sizes the control to the wider of the content and the caption. AddColumns wraps each group of up
 * to three items in its own fixed-size ToolStrip and returns the x after the last column. Image,
 * Text, Menues and Buttons are read only when Pack runs, so set them before calling it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PerseusLib.Forms
{
    /// <summary>
    /// One ribbon section: a caption with an image, a column-wise block of heading drop-downs
    /// (<see cref="Menues"/>) and a grid of buttons.
    /// </summary>
    public class CommandSectionControl : UserControl
    {
        /// <summary>
        /// Number of items stacked in each column and the number of row heights in the content
        /// area; the caption starts below rows * rowHeight.
        /// </summary>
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
            // Row height scales with sfX: at sfX 1.5 it is 33 pixels, so the content area is 99
            // pixels tall.
            int rowHeight = (int)(22 * sfX);
            int x = 2;
            if (Image != null)
            {
                Controls.Add(new PictureBox
                {
                    Image = Image, Location = new Point(x, 2), Size = new Size(Image.Width, Image.Height), SizeMode = PictureBoxSizeMode.Zoom
                });
                // Leaves a 4-pixel gap after the image, which keeps its own pixel size and is not
                // scaled by sfX.
                x += Image.Width + 4;
            }
            // Menu columns are a fixed 102 pixels wide times sfX; with five menus this gives two
            // columns, one of three and one of two.
            x = AddColumns(Menues.Cast<ToolStripItem>().ToList(), x, (int)(102 * sfX), rowHeight);
            Font font = new Font(FontFamily.GenericSansSerif, 7.5f * sfX);
            // A button shows its plug-in's name (the tooltip's first line) beside its image.
            foreach (ToolStripButton button in Buttons)
            {
                string tip = button.ToolTipText ?? "";
                // Keeps the tooltip up to its first carriage return; a tooltip without one is used
                // whole, and a null tooltip gives empty text.
                button.Text = tip.IndexOf('\r') >= 0 ? tip.Substring(0, tip.IndexOf('\r')) : tip;
                button.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                button.Font = font;
            }
            // All button columns share one width: the widest label plus 30 scaled pixels for the
            // image. With no buttons DefaultIfEmpty gives 0, and AddColumns then adds no column.
            int buttonWidth = Buttons.Select(b => TextRenderer.MeasureText(b.Text, font).Width + (int)(30 * sfX)).DefaultIfEmpty(0).Max();
            x = AddColumns(Buttons.Cast<ToolStripItem>().ToList(), x, buttonWidth, rowHeight);
            Label caption = new Label
            {
                Text = Text, Font = font, AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.DimGray,
                Location = new Point(0, rows * rowHeight + 2), Height = (int)(15 * sfX)
            };
            // The width is the content's right edge plus 2, or the caption text width plus 6 when
            // that is larger, so a long caption widens the whole section.
            int width = Math.Max(x + 2, TextRenderer.MeasureText(Text ?? "", font).Width + 6);
            caption.Width = width;
            Controls.Add(caption);
            // The height ends one pixel below the caption.
            Size = new Size(width, caption.Bottom + 1);
        }

        /// <summary>
        /// Adds one column for each block of up to three items, starting at x and each columnWidth
        /// wide, and returns the x after the last column; an empty list returns x unchanged.
        /// </summary>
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
                    // Only drop-down buttons and plain buttons get the fixed cell size; any other
                    // item keeps its own sizing.
                    if (item is ToolStripDropDownButton || item is ToolStripButton)
                    {
                        item.AutoSize = false;
                        // Two pixels narrower than the column; with the 1-pixel top and bottom
                        // margins, each item takes exactly one row height.
                        item.Size = new Size(columnWidth - 2, rowHeight - 2);
                        item.Margin = new Padding(0, 1, 0, 1);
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
