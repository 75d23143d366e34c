/*
 * Hosts the main form's parameter panel in its own window. Closing it restores the main window's
 * title, hands the parameter view back to the main window and clears the main control's reference
 * to this window.
 */
using System.Drawing;
using System.Windows.Forms;
using PerseusLib.Properties;

namespace PerseusLib.Forms {
	public partial class PerseusParameterAuxForm : Form {
		private readonly PerseusMainForm mainWindow;

		public PerseusParameterAuxForm(PerseusMainForm mainWindow) {
			InitializeComponent();
			this.mainWindow = mainWindow;
			Icon = Resources.Perseus1;
			SetTitle();
		}

		protected override void OnClosed(System.EventArgs e) {
			mainWindow.SetTitleSingleWindow();
			mainWindow.GetParameterWindowBack();
			mainWindow.mainControl.parameterWindow = null;
		}

		internal void SetTitle() {
			Text = mainWindow.FileName + "  -  Perseus parameters";
		}
	}
}
