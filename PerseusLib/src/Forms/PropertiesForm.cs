/*
 * Lets the user edit four properties of data nodes and reports which ones were changed. Each
 * property setter stores the value both in its control and in a private baseline field. The
 * getters read the control, and each HasChanged flag compares the two. The caller therefore sets
 * the values, shows the form and reads the flags after OK. The two colours are held as the back
 * colours of two buttons, each of which opens a colour dialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Edits the alternative name, description, fill colour and line colour of data nodes. Each
    /// "HasChanged" flag tells whether the user changed that field from the value it was given.
    /// </summary>
    public class PropertiesForm : Form
    {
        private readonly TextBox altNameBox = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox descriptionBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly Button fillButton = new Button { Dock = DockStyle.Left, Width = 60, FlatStyle = FlatStyle.Flat };
        private readonly Button lineButton = new Button { Dock = DockStyle.Left, Width = 60, FlatStyle = FlatStyle.Flat };
        /// <summary>
        /// Baselines written only by the property setters; until the caller sets a value, each flag
        /// compares against this initial empty text or default colour.
        /// </summary>
        private string altName = "";
        private string description = "";
        private Color fillColor;
        private Color lineColor;

        public PropertiesForm()
        {
            Text = "Properties";
            // Manual placement leaves the window's position to whoever shows the form.
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ClientSize = new Size(380, 220);
            TableLayoutPanel grid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5, Padding = new Padding(6) };
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            // The description row takes all the height left over by the fixed-height rows.
            grid.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            grid.Controls.Add(new Label { Text = "Alternative name", Dock = DockStyle.Fill }, 0, 0);
            grid.Controls.Add(altNameBox, 1, 0);
            grid.Controls.Add(new Label { Text = "Description", Dock = DockStyle.Fill }, 0, 1);
            grid.Controls.Add(descriptionBox, 1, 1);
            grid.Controls.Add(new Label { Text = "Fill colour", Dock = DockStyle.Fill }, 0, 2);
            grid.Controls.Add(fillButton, 1, 2);
            grid.Controls.Add(new Label { Text = "Line colour", Dock = DockStyle.Fill }, 0, 3);
            grid.Controls.Add(lineButton, 1, 3);
            fillButton.Click += (sender, args) => PickColor(fillButton);
            lineButton.Click += (sender, args) => PickColor(lineButton);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            grid.Controls.Add(buttons, 1, 4);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(grid);
        }

        private static void PickColor(Button button)
        {
            // The dialog opens at the button's current colour, and cancelling leaves that colour
            // unchanged.
            using (ColorDialog dialog = new ColorDialog { Color = button.BackColor })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    button.BackColor = dialog.Color;
                }
            }
        }

        public string AltName
        {
            get => altNameBox.Text;
            // Null becomes empty text in both the box and the baseline, so a null value with an
            // untouched box reports no change.
            set => altNameBox.Text = altName = value ?? "";
        }

        public string Description
        {
            get => descriptionBox.Text;
            set => descriptionBox.Text = description = value ?? "";
        }

        public Color FillColor
        {
            get => fillButton.BackColor;
            set => fillButton.BackColor = fillColor = value;
        }

        public Color LineColor
        {
            get => lineButton.BackColor;
            set => lineButton.BackColor = lineColor = value;
        }

        /// <summary>
        /// Text is compared exactly and case-sensitively, so an edit that is later undone to the
        /// same text counts as unchanged.
        /// </summary>
        public bool AltNameHasChanged => AltName != altName;
        public bool DescriptionHasChanged => Description != description;
        /// <summary>
        /// Colours are compared by ARGB value because Color equality also compares names, so a
        /// named colour and the same value picked in the dialog would otherwise differ.
        /// </summary>
        public bool FillColorHasChanged => FillColor.ToArgb() != fillColor.ToArgb();
        public bool LineColorHasChanged => LineColor.ToArgb() != lineColor.ToArgb();
    }
}
