/*
 * Builds an annotation table from a tab-separated file. Browsing for the file reads its first line
 * into both the identifier drop-down and the checklist of annotation columns. Create checks the
 * choice, calls WriteAnnotationFile with the chosen column positions and shows the written path or
 * the error text in the status label. Both lists hold the header fields in file order, so each
 * chosen index is the column's position in every row.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PerseusApi.Utils;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Makes an annotation file from a tab-separated table: its identifier column and the chosen
    /// annotation columns, written to the annotation folder.
    /// </summary>
    public class CreateAnnotationForm : Form
    {
        /// <summary>
        /// Holds the path that Create uses; it can be edited by hand after browsing, and Create
        /// takes its current text rather than the file whose header filled the lists.
        /// </summary>
        private readonly TextBox fileBox = new TextBox { Dock = DockStyle.Fill };
        private readonly ComboBox idBox = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckedListBox columnsBox = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 20 };

        public CreateAnnotationForm()
        {
            Text = "Create annotation table";
            ClientSize = new Size(460, 360);
            StartPosition = FormStartPosition.CenterParent;
            Panel filePanel = new Panel { Dock = DockStyle.Top, Height = 26 };
            Button browse = new Button { Text = "Browse...", Dock = DockStyle.Right };
            browse.Click += (sender, args) =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Text files (*.txt;*.tsv)|*.txt;*.tsv|All files (*.*)|*.*" })
                {
                    if (dialog.ShowDialog() == DialogResult.OK) ReadHeader(dialog.FileName);
                }
            };
            filePanel.Controls.Add(fileBox);
            filePanel.Controls.Add(browse);
            Button create = new Button { Text = "Create", Dock = DockStyle.Bottom };
            create.Click += (sender, args) => Create();
            // Docked controls are laid out from the last added to the first, so the fill-docked
            // list is added first and takes the space left by the top and bottom items.
            Controls.Add(columnsBox);
            Controls.Add(new Label { Text = "Annotation columns:", Dock = DockStyle.Top });
            Controls.Add(idBox);
            Controls.Add(new Label { Text = "Identifier column:", Dock = DockStyle.Top });
            Controls.Add(filePanel);
            Controls.Add(status);
            Controls.Add(create);
            Button close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(close);
            CancelButton = close;
        }

        private void ReadHeader(string file)
        {
            fileBox.Text = file;
            // Split always returns at least one element, so an empty file gives a single blank
            // column name and the check below always preselects the first column.
            string[] names = (File.ReadLines(file).FirstOrDefault() ?? "").Split('\t');
            idBox.Items.Clear();
            idBox.Items.AddRange(names.Cast<object>().ToArray());
            columnsBox.Items.Clear();
            columnsBox.Items.AddRange(names.Cast<object>().ToArray());
            if (names.Length > 0) idBox.SelectedIndex = 0;
        }

        private void Create()
        {
            int id = idBox.SelectedIndex;
            // The identifier column is removed from the checked ones, so checking it as well does
            // not repeat it; if it was the only one checked, the list is empty and the message is
            // shown.
            int[] columns = columnsBox.CheckedIndices.Cast<int>().Where(c => c != id).ToArray();
            // SelectedIndex is -1 while no file has been read.
            if (id < 0 || columns.Length == 0)
            {
                status.Text = "Choose the identifier column and at least one annotation column.";
                return;
            }
            try
            {
                // A failure reading the table or writing the output, such as a missing path, ends
                // up as the status text instead of propagating.
                status.Text = "Written to " + WriteAnnotationFile(fileBox.Text, id, columns);
            }
            catch (Exception e)
            {
                status.Text = e.Message;
            }
        }

        /// <summary>
        /// Writes the identifier column and the annotation columns of the table (its header row
        /// included, its comment lines left out) to "&lt;name&gt;_annot.txt" in the annotation folder,
        /// and gives that file's path.
        /// </summary>
        internal static string WriteAnnotationFile(string table, int id, int[] columns)
        {
            // Creating the folder does nothing if it already exists; WriteAllLines replaces an
            // existing output file of the same name.
            Directory.CreateDirectory(PerseusUtils.AnnotationFolder);
            string outFile = Path.Combine(PerseusUtils.AnnotationFolder, Path.GetFileNameWithoutExtension(table) + "_annot.txt");
            // Short rows give empty cells instead of failing: for the row "a\tb" with id 0 and
            // columns {1, 3}, the output line is "a\tb\t".
            string Cell(string[] row, int i) => i < row.Length ? row[i] : "";
            // Empty lines and lines starting with "#" are dropped; the header row is kept as the
            // first output line unless it starts with "#".
            File.WriteAllLines(outFile, File.ReadLines(table).Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray()
                .Select(l => l.Split('\t')).Select(row => string.Join("\t", new[] { Cell(row, id) }.Concat(columns.Select(c => Cell(row, c))))));
            return outFile;
        }
    }
}
