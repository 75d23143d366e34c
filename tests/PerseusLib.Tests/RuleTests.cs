/*
 * Checks the rules behind the window without opening it. The heading test feeds a fixed set of
 * stub activities to PerseusConstants' grouping helpers, with and without a heading-order file.
 * The table test builds a MatrixData in code, hands it to a MatrixControl and reads its table
 * model. The upload test shows a ParameterForm for the generic matrix upload, drops a typed file
 * on it and reads back the column choice it stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLib.Param;
using BaseLibS.Graph;
using BaseLibS.Num.Matrix;
using BaseLibS.Param;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusLib.Forms;
using PerseusLibS;
using PerseusLibS.Data.Matrix;
using PerseusPluginLib.Load;
using Xunit;

namespace PerseusLib.Tests
{
    /// <summary>
    /// The rules the window's jobs rest on: ribbon grouping by heading, the matrix table, and the
    /// upload's column choice following the file.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// A stub that carries only the members the grouping reads: name, heading, active flag and
        /// display rank.
        /// </summary>
        private class Activity : IActivityWithHeading
        {
            public Activity(string name, string heading, bool active = true, float rank = 0)
            {
                Name = name;
                Heading = heading;
                IsActive = active;
                DisplayRank = rank;
            }

            public string Name { get; }
            public string Heading { get; }
            public bool IsActive { get; }
            public float DisplayRank { get; }
            public string Description => "";
            public bool HasButton => false;
            public Bitmap2 DisplayImage => null;
            public string Url => "";
            public int GetMaxThreads(Parameters parameters) => 1;
        }

        /// <summary>
        /// The set holds two Imputation activities listed with rank 2 before rank 1, and an
        /// inactive activity that is the only one under "Secret". It also holds one active activity
        /// with an empty heading, an inactive one with a null heading, and one each under Basic and
        /// Filter.
        /// </summary>
        private static readonly Activity[] activities =
        {
            new Activity("Log", "Basic"), new Activity("Impute 2", "Imputation", rank: 2), new Activity("Impute 1", "Imputation", rank: 1),
            new Activity("Hidden", "Secret", false), new Activity("Other", ""), new Activity("Gone", null, false), new Activity("Cut", "Filter")
        };

        /// <summary>
        /// Without a heading file the headings come out alphabetically. With a file, the listed
        /// headings come first in file order, and a listed heading that no activity has ("No such
        /// heading") is dropped. Filter then follows alphabetically. "Secret" never appears,
        /// because its only activity is inactive.
        /// </summary>
        [Theory]
        [InlineData(null, "Basic|Filter|Imputation")]
        [InlineData("Imputation\nNo such heading\nBasic", "Imputation|Basic|Filter")]
        public void HeadingsFollowTheHeadingFileThenTheAlphabetSkippingInactive(string file, string expected)
        {
            // Each case uses its own file name, so the case without a file cannot read the other
            // case's file.
            string name = "headingOrderRuleTest" + (file == null ? "None" : "Given") + ".txt";
            string path = Path.Combine(FileUtils.executablePath, "perseus", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Deleting the file makes the first case run with no heading file; the directory was
            // created just before, so the delete cannot fail on a missing folder.
            if (file == null) File.Delete(path); else File.WriteAllText(path, file);
            Assert.Equal(expected.Split('|'), PerseusConstants.GetAllHeadings(activities, Path.Combine("perseus", name)));
            // Within a heading, activities sort by ascending rank: "Impute 1" (rank 1) comes
            // before "Impute 2" (rank 2), the opposite of their array order.
            Assert.Equal(new[] { "Impute 1", "Impute 2" }, PerseusConstants.GetActivitiesByHeading("Imputation", activities).Select(a => a.Name));
            // Only the active activity with an empty heading counts as having no heading; the
            // inactive one with a null heading is left out.
            Assert.Equal(new[] { "Other" }, PerseusConstants.GetActivitiesWithoutHeading(activities).Select(a => a.Name));
        }

        [Fact]
        public void MatrixTableHasGroupColumnsAndTypeRow()
        {
            MatrixData m = new MatrixData
            {
                Values = new DoubleMatrixIndexer(new[,] { { 1.23456789, 2 }, { 3, double.NaN } }),
                ColumnNames = { "A", "B" },
                ColumnDescriptions = { "", "" }
            };
            // Row 1's category is null and shows as an empty string in the table.
            m.AddCategoryColumn("Cat", "", new[] { new[] { "a", "b" }, null });
            m.AddNumericColumn("N1", "", new[] { 0.5, 1 });
            m.AddStringColumn("Id", "", new[] { "x", "y" });
            m.AddMultiNumericColumn("MN", "", new[] { new double[] { 1, 2 }, null });
            // A category row gives each main column a group; it becomes the second annotation row,
            // after "Type".
            m.AddCategoryRow("Grp", "", new[] { new[] { "g1" }, new[] { "g2" } });
            MatrixControl control = new MatrixControl();
            control.SetData(m);
            ITableModel table = control.Controls.OfType<TableView>().Single().TableModel;
            int[] cols = Enumerable.Range(0, table.ColumnCount).ToArray();
            // Non-main columns are prefixed by type letter: C category, N numeric, T text, M
            // multi-numeric.
            Assert.Equal(new[] { "A", "B", "C: Cat", "N: N1", "T: Id", "M: MN" }, cols.Select(table.GetColumnName));
            Assert.Equal(new[] { "Type", "Grp" }, new[] { table.GetAnnotationRowName(0), table.GetAnnotationRowName(1) });
            Assert.Equal(new object[] { "Main", "Main", "Category", "Numeric", "Text", "Multi-numeric" }, cols.Select(c => table.GetAnnotationRowValue(0, c)));
            Assert.Equal(new object[] { "g1", "g2" }, new[] { table.GetAnnotationRowValue(1, 0), table.GetAnnotationRowValue(1, 1) });
            // Main values show rounded to six significant digits (1.23456789 gives 1.23457).
            // Category and multi-numeric cells are joined with ";".
            Assert.Equal(new object[] { 1.23457, 2.0, "a;b", 0.5, "x", "1;2" }, cols.Select(c => table.GetEntry(0, c)));
            // A missing main value stays NaN, while null category and multi-numeric entries show
            // as "".
            Assert.Equal(new object[] { 3.0, double.NaN, "", 1.0, "y", "" }, cols.Select(c => table.GetEntry(1, c)));
        }

        [Fact]
        public void UploadColumnsFollowTheDroppedFilesHeaderAndTypeRow()
        {
            string file = Path.Combine(Path.GetTempPath(), "perseuslib-tests", "typed.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The type row makes Id text, X and S main, Y numeric and G category.
            File.WriteAllText(file, "Id\tX\tY\tG\tS\n#!{Type}T\tE\tN\tC\tE\nr1\t1\t2\ta\t3\n");
            string err = null;
            Parameters parameters = PerseusUploadMatrixParamWf.ForUpload(new GenericMatrixUpload().GetParameters(ref err));
            using (ParameterForm form = new ParameterForm(parameters, "Upload", "", "", null, null))
            {
                // The file is dropped on the first drop target before the form is shown. DoEvents
                // lets the form build its controls before OK is pressed.
                parameters.GetDropTargets()[0].Drop(file);
                form.Show();
                Application.DoEvents();
                form.AcceptButton.PerformClick();
            }
            // Columns holds the names joined by ";" and then one index list per group. Here main
            // is "1;4" (X and S), numeric "2" (Y), category "3" (G) and text "0" (Id). The last
            // list is empty.
            Assert.Equal(new[] { "Id;X;Y;G;S", "1;4", "2", "3", "0", "" }, parameters.GetParam<string[]>("Columns").Value);
        }
    }
}
