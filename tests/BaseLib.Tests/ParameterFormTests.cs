/*
 * Drives a ParameterForm through its controls, found by parameter name with GetControl, and checks
 * that Ok writes edited values back into the Parameters objects or that the panel's SetParameters
 * refuses them. The first test edits one control of each parameter kind and reads the values after
 * the form is disposed; the second enters text that is not a number.
 */
using System.Linq;
using System.Windows.Forms;
using BaseLib.Param;
using BaseLibS.Param;
using Xunit;

namespace BaseLib.Tests
{
    public class ParameterFormTests
    {
        [Fact]
        public void OkWritesEditedValuesBack()
        {
            IntParam count = new IntParam("Count", 3);
            DoubleParam width = new DoubleParam("Width", 0.3);
            BoolParam log = new BoolParam("Log");
            FileParam file = new FileParam("File");
            SingleChoiceParam side = new SingleChoiceParam("Side") { Values = new[] { "both", "left", "right" } };
            MultiChoiceParam columns = new MultiChoiceParam("Columns", new[] { 0 }) { Values = new[] { "A", "B", "C" } };
            IntParam k = new IntParam("k", 5);
            SingleChoiceWithSubParams mode = new SingleChoiceWithSubParams("Mode")
            {
                Values = new[] { "plain", "knn" }, SubParams = new[] { new Parameters(), new Parameters(k) }
            };
            Parameters parameters = new Parameters(count, width, log, file, side, columns, mode);
            using (ParameterForm form = new ParameterForm(parameters, "Test", "A test.", "", null, null))
            {
                // The file is dropped after the form is built but before it is shown, and the text
                // box must still show the path.
                file.Drop("/tmp/m.txt");
                form.Show();
                Assert.Equal("/tmp/m.txt", form.GetControl("File").Controls.OfType<TextBox>().Single().Text);
                form.GetControl("Count").Text = "7";
                form.GetControl("Width").Text = "1.5";
                ((CheckBox)form.GetControl("Log")).Checked = true;
                ((ComboBox)form.GetControl("Side")).SelectedIndex = 2;
                Control modeControl = form.GetControl("Mode");
                // Choosing the second mode ("knn") is what makes its sub-parameter k visible and
                // editable.
                modeControl.Controls.OfType<ComboBox>().Single().SelectedIndex = 1;
                Control kBox = modeControl.Controls.Find("k", true).Single();
                Assert.True(kBox.Visible);
                kBox.Text = "9";
                form.Ok();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            Assert.Equal(7, count.Value);
            Assert.Equal(1.5, width.Value);
            Assert.True(log.Value);
            Assert.Equal("/tmp/m.txt", file.Value);
            Assert.Equal(2, side.Value);
            // Columns was never touched, so it keeps its initial selection.
            Assert.Equal(new[] { 0 }, columns.Value);
            Assert.Equal(1, mode.Value);
            Assert.Equal(9, k.Value);
        }

        [Fact]
        public void UnreadableNumberKeepsValueAndDialogOpen()
        {
            IntParam count = new IntParam("Count", 3);
            using (ParameterForm form = new ParameterForm(new Parameters(count), "Test", "", "", null, null))
            {
                form.GetControl("Count").Text = "x";
                // SetParameters returns one entry for the one field it cannot read, and Count
                // stays at 3.
                Assert.Single(((ParameterPanel)form.GetControl("Count").Parent).SetParameters());
            }
            Assert.Equal(3, count.Value);
        }
    }
}
