using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BaseLibS.Param;

namespace BaseLib.Param
{
    /// <summary>
    /// Shows a set of parameters, one row each: the name (after its group's heading, in the added
    /// groups; with the parameter's help as tooltip) and a control for the value. A parameter of
    /// type <see cref="ParamType.WinForms"/> brings its own control; for the others the panel
    /// makes one (see <see cref="ParameterEditor"/>).
    /// </summary>
    public class ParameterPanel : Panel
    {
        private const int gap = 6;
        private readonly List<ParameterEditor> editors = new List<ParameterEditor>();
        private readonly List<Label> labels = new List<Label>();
        private readonly ToolTip toolTip = new ToolTip();
        private readonly int nameWidth;

        /// <param name="parameters">The parameters shown.</param>
        /// <param name="nameWidth">Width of the name column; 0 for the default.</param>
        /// <param name="scrolls">Whether the panel scrolls when its parameters do not fit (false for
        /// a panel inside another, which takes its <see cref="PreferredHeight"/>).</param>
        public ParameterPanel(Parameters parameters, int nameWidth = 0, bool scrolls = true)
        {
            Parameters = parameters;
            this.nameWidth = nameWidth > 0 ? nameWidth : 200;
            AutoScroll = scrolls;
            string[] headings = parameters.GetAllGroupHeadings();
            for (int g = 0; g < headings.Length; g++)
            foreach (Parameter p in parameters.GetSubGroupAt(g).ToArray())
            {
                ParameterEditor editor = ParameterEditor.Create(p);
                Label label = new Label { Text = g == 0 ? p.Name : headings[g] + ": " + p.Name, AutoEllipsis = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
                if (!string.IsNullOrEmpty(p.Help)) toolTip.SetToolTip(label, p.Help);
                editors.Add(editor);
                labels.Add(label);
                Controls.Add(label);
                Controls.Add(editor.Control);
            }
            PerformLayout();
        }

        public Parameters Parameters { get; }

        /// <summary>
        /// The height that shows all parameters.
        /// </summary>
        public int PreferredHeight => editors.Sum(e => e.Height + gap) + gap;

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int y = gap + AutoScrollPosition.Y;
            int width = ClientSize.Width - nameWidth - 3 * gap;
            if (AutoScroll && PreferredHeight > ClientSize.Height) width -= SystemInformation.VerticalScrollBarWidth;
            width = Math.Max(100, width);
            for (int i = 0; i < editors.Count; i++)
            {
                int h = editors[i].Height;
                labels[i].SetBounds(gap, y, nameWidth, Math.Min(h, 24));
                editors[i].Control.SetBounds(nameWidth + 2 * gap, y, width, h);
                y += h + gap;
            }
            if (AutoScroll) AutoScrollMinSize = new System.Drawing.Size(0, PreferredHeight);
        }

        /// <summary>
        /// Writes the value of every control into its parameter. Returns the problems found (e.g. a
        /// number that cannot be read); the parameters concerned keep their old values.
        /// </summary>
        public string[] SetParameters() => editors.Select(e => e.Write()).Where(s => s != null).ToArray();

        /// <summary>
        /// Shows the current values of the parameters whose control the panel made.
        /// </summary>
        public void UpdateControls()
        {
            foreach (ParameterEditor e in editors) e.Read();
        }

        /// <summary>
        /// Gives a dropped file to the first parameter that takes drops; false when there is none.
        /// </summary>
        public bool Drop(string file)
        {
            ParameterEditor target = editors.FirstOrDefault(e => e.Parameter.IsDropTarget);
            target?.Drop(file);
            return target != null;
        }

        /// <summary>
        /// The control that shows a parameter, by name (null when there is none).
        /// </summary>
        internal Control GetControl(string name) => editors.FirstOrDefault(e => e.Parameter.Name == name)?.Control;

        protected override void Dispose(bool disposing)
        {
            if (disposing) toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
