/*
 * Builds and drives the WinForms control that edits one parameter of a ParameterPanel. Create
 * chooses an editor: the parameter's own control when its type is WinForms, otherwise one matched
 * on the parameter's runtime class, with a text box as the fallback. It then names the control
 * after the parameter and calls Read once. Read copies the parameter's value into the control, and
 * Write copies the edited value back, returning a problem text or null. The two editors with
 * sub-parameters nest non-scrolling ParameterPanels and share SubParamsLayout, which shows one
 * sub-panel under a selector and collects the sub-panels' problems on Write.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms;
using BaseLibS.Param;

namespace BaseLib.Param
{
    /// <summary>
    /// The control of one parameter in a <see cref="ParameterPanel"/>: it shows the value
    /// (<see cref="Read"/>) and writes the edited value back (<see cref="Write"/>).
    /// </summary>
    internal abstract class ParameterEditor
    {
        /// <summary>
        /// Each subclass constructor must set Control, because Create uses editor.Control as soon
        /// as the constructor returns.
        /// </summary>
        protected ParameterEditor(Parameter parameter)
        {
            Parameter = parameter;
        }

        public Parameter Parameter { get; }
        /// <summary>
        /// Set only by subclass constructors; ParameterPanel places this control in its row and
        /// sets its bounds.
        /// </summary>
        public Control Control { get; protected set; }

        /// <summary>
        /// The height the control needs.
        /// </summary>
        public virtual int Height => 24;

        /// <summary>
        /// Called once by Create and again by ParameterPanel.UpdateControls, so it must tolerate
        /// being repeated on an already filled control.
        /// </summary>
        public abstract void Read();

        /// <summary>
        /// Writes the control's value into the parameter; returns a problem, or null.
        /// </summary>
        public abstract string Write();

        /// <summary>
        /// The parameter takes the file itself, and Read then shows the new value. OwnControlEditor
        /// and FileEditor replace this sequence.
        /// </summary>
        public virtual void Drop(string file)
        {
            Parameter.Drop(file);
            Read();
        }

        /// <summary>
        /// The parameter's own control where its type is WinForms, else one for its kind; a kind
        /// not known here is edited as the text of its value.
        /// </summary>
        public static ParameterEditor Create(Parameter p)
        {
            ParameterEditor editor;
            // This check runs before the class switch, so any parameter class whose Type is
            // WinForms gets its own control.
            if (p.Type == ParamType.WinForms) editor = new OwnControlEditor(p);
            else
                switch (p)
                {
                    // The cases match on the runtime class, and the first matching case wins.
                    case BoolParam b: editor = new BoolEditor(b); break;
                    // Single and multiple file parameters share one editor and pass their own
                    // filter; the last argument allows selecting several files.
                    case FileParam f: editor = new FileEditor(f, f.Filter, false); break;
                    case MultiFileParam m: editor = new FileEditor(m, m.Filter, true); break;
                    case SingleChoiceParam s: editor = new SingleChoiceEditor(s); break;
                    case MultiChoiceParam m: editor = new MultiChoiceEditor(m); break;
                    case MultiChoiceMultiBinParam m: editor = new MultiBinEditor(m); break;
                    case SingleChoiceWithSubParams s: editor = new SingleChoiceWithSubParamsEditor(s); break;
                    case BoolWithSubParams b: editor = new BoolWithSubParamsEditor(b); break;
                    default: editor = new TextEditor(p); break;
                }
            // The control carries the parameter's name, so it can be found by name among the
            // panel's controls.
            editor.Control.Name = p.Name;
            // Reading here means every new editor already shows the parameter's current value.
            editor.Read();
            return editor;
        }
    }

    /// <summary>
    /// Wraps a control that the parameter creates and keeps in step with its value.
    /// </summary>
    internal class OwnControlEditor : ParameterEditor
    {
        public OwnControlEditor(Parameter p) : base(p)
        {
            // The result of CreateControl is cast to a WinForms Control, so another object type
            // throws InvalidCastException. The parameter is then asked to show its value in that
            // control.
            Control = (Control)p.CreateControl();
            p.UpdateControlFromValue();
        }

        /// <summary>
        /// The row height follows the supplied control's height instead of the default 24.
        /// </summary>
        public override int Height => Control.Height;

        /// <summary>
        /// The parameter keeps its control up to date itself.
        /// </summary>
        public override void Read() { }

        /// <summary>
        /// Copying is delegated to the parameter, and no problem is ever reported.
        /// </summary>
        public override string Write()
        {
            Parameter.SetValueFromControl();
            return null;
        }

        /// <summary>
        /// Read is not called after the drop, because Read does nothing here.
        /// </summary>
        public override void Drop(string file) => Parameter.Drop(file);
    }

    /// <summary>
    /// A text box over <see cref="Parameter.ValueText"/>: strings, integers, numbers and any other
    /// kind that reads its value from text.
    /// </summary>
    internal class TextEditor : ParameterEditor
    {
        /// <summary>
        /// A single text box that round-trips ValueText, for every class without its own editor.
        /// </summary>
        private readonly TextBox textBox = new TextBox();

        public TextEditor(Parameter p) : base(p)
        {
            Control = textBox;
        }

        public override void Read() => textBox.Text = Parameter.ValueText;

        public override string Write()
        {
            // The previous text is kept so that a rejected value can be put back.
            string old = Parameter.ValueText;
            try
            {
                // Only FormatException, OverflowException and InvalidCastException are turned into
                // a problem text; any other exception from the setter propagates to the caller.
                Parameter.ValueText = textBox.Text;
                return null;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                // Restoring the old text lets the parameter keep its previous value after a failed
                // parse.
                Parameter.ValueText = old;
                // For a parameter "Count" with the text "abc", this returns "Count: 'abc' is not a
                // valid value.".
                return $"{Parameter.Name}: '{textBox.Text}' is not a valid value.";
            }
        }
    }

    /// <summary>
    /// A check box mapped to the Boolean value; Write never reports a problem.
    /// </summary>
    internal class BoolEditor : ParameterEditor
    {
        private readonly CheckBox checkBox = new CheckBox();
        private readonly BoolParam param;

        public BoolEditor(BoolParam p) : base(p)
        {
            param = p;
            Control = checkBox;
        }

        public override void Read() => checkBox.Checked = param.Value;

        public override string Write()
        {
            param.Value = checkBox.Checked;
            return null;
        }
    }

    /// <summary>
    /// A text box with a browse button; files dropped on the text box are taken. Several files
    /// (multi) are shown joined by '|'.
    /// </summary>
    internal class FileEditor : ParameterEditor
    {
        /// <summary>
        /// AllowDrop is already true here, so ParameterForm.TakeDrops leaves this box's own drop
        /// handling alone. The anchors let it stretch with the panel.
        /// </summary>
        private readonly TextBox textBox = new TextBox { AllowDrop = true, Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top };

        public FileEditor(Parameter p, string filter, bool multi) : base(p)
        {
            // The panel takes the inherited default height of 24.
            Panel panel = new Panel { Height = Height };
            Button browse = new Button { Text = "Browse...", Width = 80, Height = 23, Dock = DockStyle.Right };
            // The width is set from the panel's initial width; the Left/Right anchor then keeps
            // the gap to the right-docked button when the panel is resized.
            textBox.Width = panel.Width - browse.Width - 6;
            panel.Controls.Add(textBox);
            panel.Controls.Add(browse);
            browse.Click += (s, e) =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Multiselect = multi })
                {
                    // An empty or null filter leaves the dialog's default filter.
                    if (!string.IsNullOrEmpty(filter)) dialog.Filter = filter;
                    // With one selected file, Join gives just that name, so single and multiple
                    // selections share this line.
                    if (dialog.ShowDialog() == DialogResult.OK) textBox.Text = string.Join("|", dialog.FileNames);
                }
            };
            // Copy is offered only when the drag carries files.
            textBox.DragEnter += (s, e) => e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            textBox.DragDrop += (s, e) =>
            {
                // Dropping a.txt and b.txt gives "a.txt|b.txt" when several files are allowed,
                // otherwise only "a.txt". An empty drop changes nothing.
                if (e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0) textBox.Text = multi ? string.Join("|", files) : files[0];
            };
            Control = panel;
        }

        public override void Read() => textBox.Text = Parameter.ValueText;

        /// <summary>
        /// Shows the file; the parameter takes it on OK.
        /// </summary>
        public override void Drop(string file) => textBox.Text = file;

        /// <summary>
        /// The text is assigned as it stands, and no problem text is returned.
        /// </summary>
        public override string Write()
        {
            Parameter.ValueText = textBox.Text;
            return null;
        }
    }

    internal class SingleChoiceEditor : ParameterEditor
    {
        /// <summary>
        /// DropDownList allows only the listed items to be chosen.
        /// </summary>
        private readonly ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly SingleChoiceParam param;

        public SingleChoiceEditor(SingleChoiceParam p) : base(p)
        {
            param = p;
            // Items are added in the order of Values, so a combo index equals a Values index.
            comboBox.Items.AddRange(p.Values.Cast<object>().ToArray());
            Control = comboBox;
        }

        /// <summary>
        /// An out-of-range value shows no selection; for example, Value 5 with 3 items gives -1.
        /// </summary>
        public override void Read() => comboBox.SelectedIndex = param.Value >= 0 && param.Value < comboBox.Items.Count ? param.Value : -1;

        public override string Write()
        {
            // When nothing is selected, -1 is written back.
            param.Value = comboBox.SelectedIndex;
            return null;
        }
    }

    /// <summary>
    /// All values on the left, the chosen ones on the right, in the order chosen; with
    /// <see cref="MultiChoiceParam.Repeats"/> a value may be chosen more than once.
    /// </summary>
    internal class MultiChoiceEditor : ParameterEditor
    {
        private readonly ListBox all = new ListBox { SelectionMode = SelectionMode.MultiExtended, IntegralHeight = false };
        private readonly ListBox chosen = new ListBox { SelectionMode = SelectionMode.MultiExtended, IntegralHeight = false };
        /// <summary>
        /// Indices into Values, in the order shown in the chosen list: position k of that list is
        /// chosenIndices[k], which Remove relies on.
        /// </summary>
        private readonly List<int> chosenIndices = new List<int>();
        private readonly MultiChoiceParam param;

        public MultiChoiceEditor(MultiChoiceParam p) : base(p)
        {
            param = p;
            all.Items.AddRange(p.Values.Cast<object>().ToArray());
            Button add = new Button { Text = ">", Size = new Size(30, 23), Location = new Point(3, 20) };
            Button remove = new Button { Text = "<", Size = new Size(30, 23), Location = new Point(3, 50) };
            // The > button and a double click on the left list both add every item selected there.
            add.Click += (s, e) => Add(all.SelectedIndices.Cast<int>().ToArray());
            // The < button and a double click on the right list both remove the selected
            // positions.
            remove.Click += (s, e) => Remove(chosen.SelectedIndices.Cast<int>().ToArray());
            all.DoubleClick += (s, e) => Add(all.SelectedIndices.Cast<int>().ToArray());
            chosen.DoubleClick += (s, e) => Remove(chosen.SelectedIndices.Cast<int>().ToArray());
            // The two lists share the width equally around a 36-pixel column for the 30-pixel
            // buttons.
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 3, RowCount = 1 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 36));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            Panel buttons = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0) };
            buttons.Controls.Add(add);
            buttons.Controls.Add(remove);
            all.Dock = DockStyle.Fill;
            chosen.Dock = DockStyle.Fill;
            table.Controls.Add(all, 0, 0);
            table.Controls.Add(buttons, 1, 0);
            table.Controls.Add(chosen, 2, 0);
            Control = table;
        }

        public override int Height => 130;

        /// <summary>
        /// Chooses the values at these indices (into <see cref="MultiChoiceParam.Values"/>).
        /// </summary>
        internal void Add(IEnumerable<int> indices)
        {
            // Without Repeats, an index already chosen is skipped; with Repeats, every selected
            // index is appended again.
            foreach (int i in indices)
                if (param.Repeats || !chosenIndices.Contains(i))
                    chosenIndices.Add(i);
            // Without Repeats, the list keeps the order of Values: chosen [3] plus 1 gives [1, 3].
            // With Repeats, the order of adding is kept.
            if (!param.Repeats) chosenIndices.Sort();
            Fill();
        }

        /// <summary>
        /// Removes the chosen values at these positions of the chosen list.
        /// </summary>
        internal void Remove(IEnumerable<int> positions)
        {
            // Removing from the highest position down stops earlier removals from shifting later
            // ones. Positions 1 and 3 of [a, b, c, d] leave [a, c].
            foreach (int i in positions.OrderByDescending(i => i)) chosenIndices.RemoveAt(i);
            Fill();
        }

        private void Fill()
        {
            chosen.BeginUpdate();
            chosen.Items.Clear();
            // The whole list is rebuilt from chosenIndices; BeginUpdate and EndUpdate hold off
            // redrawing meanwhile.
            chosen.Items.AddRange(chosenIndices.Select(i => (object)param.Values[i]).ToArray());
            chosen.EndUpdate();
        }

        public override void Read()
        {
            chosenIndices.Clear();
            // A null value counts as nothing chosen, and indices outside Values are dropped. Order
            // and duplicates are kept as given.
            chosenIndices.AddRange((param.Value ?? new int[0]).Where(i => i >= 0 && i < param.Values.Count));
            Fill();
        }

        public override string Write()
        {
            param.Value = chosenIndices.ToArray();
            return null;
        }
    }

    /// <summary>
    /// The values sorted into the bins with a <see cref="MultiListSelectorControl"/>.
    /// </summary>
    internal class MultiBinEditor : ParameterEditor
    {
        /// <summary>
        /// Lets the values be sorted into several bins; the bins and values are passed to the
        /// selector's Init.
        /// </summary>
        private readonly MultiListSelectorControl selector = new MultiListSelectorControl();
        private readonly MultiChoiceMultiBinParam param;

        public MultiBinEditor(MultiChoiceMultiBinParam p) : base(p)
        {
            param = p;
            // The selector gets the values, the bin names and an array of Bins.Count null entries.
            selector.Init(p.Values, p.Bins.ToArray(), new Func<string[], Parameters>[p.Bins.Count]);
            Control = selector;
        }

        /// <summary>
        /// Each bin gets 90 pixels, with at least 160: 3 bins give 270.
        /// </summary>
        public override int Height => Math.Max(160, param.Bins.Count * 90);

        public override void Read()
        {
            // Init is called again with the values before the stored selections are marked.
            selector.Init(param.Values);
            int[][] value = param.Value ?? new int[0][];
            // Bins beyond Bins.Count and indices outside Values are skipped, and a null value
            // marks nothing.
            for (int bin = 0; bin < Math.Min(value.Length, param.Bins.Count); bin++)
                foreach (int i in value[bin])
                    if (i >= 0 && i < param.Values.Count)
                        selector.SetSelected(bin, i, true);
        }

        public override string Write()
        {
            // Builds one index array per bin, for bins 0 to Bins.Count - 1.
            param.Value = Enumerable.Range(0, param.Bins.Count).Select(selector.GetSelectedIndices).ToArray();
            return null;
        }
    }

    /// <summary>
    /// The choice, and under it the sub-parameters of the chosen item (each item keeps its own).
    /// </summary>
    internal class SingleChoiceWithSubParamsEditor : ParameterEditor
    {
        private readonly ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(0, 0) };
        /// <summary>
        /// There is one panel per item, and panel i holds the sub-parameters of item i.
        /// </summary>
        private readonly ParameterPanel[] panels;
        private readonly SingleChoiceWithSubParams param;

        public SingleChoiceWithSubParamsEditor(SingleChoiceWithSubParams p) : base(p)
        {
            param = p;
            comboBox.Items.AddRange(p.Values.Cast<object>().ToArray());
            // An item with no entry in SubParams, or a null one, gets a panel over empty
            // Parameters. The panels do not scroll, so the layout uses their full height.
            panels = Enumerable.Range(0, p.Values.Count)
                .Select(i => new ParameterPanel(i < p.SubParams.Count && p.SubParams[i] != null ? p.SubParams[i] : new Parameters(), p.ParamNameWidth, false)).ToArray();
            Control = SubParamsLayout.Create(comboBox, panels);
            // Changing the choice swaps which sub-panel is visible.
            comboBox.SelectedIndexChanged += (s, e) => SubParamsLayout.Show(panels, comboBox.SelectedIndex);
        }

        public override int Height => SubParamsLayout.Height(panels);

        public override void Read()
        {
            // SelectedIndexChanged fires only when the index changes, so the next line shows the
            // panel explicitly.
            comboBox.SelectedIndex = param.Value >= 0 && param.Value < comboBox.Items.Count ? param.Value : -1;
            SubParamsLayout.Show(panels, comboBox.SelectedIndex);
            // Every item's panel is refreshed, not only the visible one.
            foreach (ParameterPanel panel in panels) panel.UpdateControls();
        }

        public override string Write()
        {
            param.Value = comboBox.SelectedIndex;
            // All items' sub-parameters are written, not only the chosen item's, and problems from
            // any panel are returned.
            return SubParamsLayout.Write(panels);
        }
    }

    /// <summary>
    /// The check box, and under it the sub-parameters for its current state.
    /// </summary>
    internal class BoolWithSubParamsEditor : ParameterEditor
    {
        private readonly CheckBox checkBox = new CheckBox { Location = new Point(0, 0) };
        private readonly ParameterPanel[] panels;
        private readonly BoolWithSubParams param;

        public BoolWithSubParamsEditor(BoolWithSubParams p) : base(p)
        {
            param = p;
            // Index 0 holds the sub-parameters for false and index 1 those for true; a null set
            // becomes an empty panel.
            panels = new[] { new ParameterPanel(p.SubParamsFalse ?? new Parameters(), p.ParamNameWidth, false),
                new ParameterPanel(p.SubParamsTrue ?? new Parameters(), p.ParamNameWidth, false) };
            Control = SubParamsLayout.Create(checkBox, panels);
            checkBox.CheckedChanged += (s, e) => SubParamsLayout.Show(panels, checkBox.Checked ? 1 : 0);
        }

        public override int Height => SubParamsLayout.Height(panels);

        public override void Read()
        {
            checkBox.Checked = param.Value;
            // CheckedChanged fires only on a change, so the matching panel is shown explicitly
            // here.
            SubParamsLayout.Show(panels, param.Value ? 1 : 0);
            foreach (ParameterPanel panel in panels) panel.UpdateControls();
        }

        public override string Write()
        {
            param.Value = checkBox.Checked;
            // Both panels are written, whichever state is checked.
            return SubParamsLayout.Write(panels);
        }
    }

    /// <summary>
    /// A selector control on top and, under it, one of several sub-parameter panels.
    /// </summary>
    internal static class SubParamsLayout
    {
        /// <summary>
        /// The y offset at which every sub-panel starts, below the selector.
        /// </summary>
        private const int top = 28;

        /// <summary>
        /// All panels are stacked at the same place and start hidden; Show makes one of them
        /// visible.
        /// </summary>
        public static Control Create(Control selector, ParameterPanel[] panels)
        {
            Panel panel = new Panel();
            selector.Width = 250;
            panel.Controls.Add(selector);
            foreach (ParameterPanel p in panels)
            {
                p.BorderStyle = BorderStyle.FixedSingle;
                p.Visible = false;
                panel.Controls.Add(p);
            }
            panel.Layout += (s, e) =>
            {
                // On each layout pass, every panel gets the full width and its preferred height
                // plus 2 for the single border.
                foreach (ParameterPanel p in panels) p.SetBounds(0, top, panel.ClientSize.Width, p.PreferredHeight + 2);
            };
            return panel;
        }

        /// <summary>
        /// The selector row plus the tallest panel: panels of 100 and 60 give 28 + 102 = 130, and
        /// no panels give 28.
        /// </summary>
        public static int Height(ParameterPanel[] panels) => top + panels.Select(p => p.PreferredHeight + 2).DefaultIfEmpty(0).Max();

        public static void Show(ParameterPanel[] panels, int index)
        {
            // An index of -1, or one out of range, hides every panel.
            for (int i = 0; i < panels.Length; i++) panels[i].Visible = i == index;
        }

        public static string Write(ParameterPanel[] panels)
        {
            string[] problems = panels.SelectMany(p => p.SetParameters()).ToArray();
            // Problems from all panels are joined by newlines; the result is null when there are
            // none.
            return problems.Length > 0 ? string.Join("\n", problems) : null;
        }
    }
}
