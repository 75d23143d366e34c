/*
 * Hosts the view of one data item and, unless the item is a node, a tab control whose first tab,
 * "Data", holds that view and whose later tabs hold analysis result UIs. The constructor chooses
 * the host. For node data the data control goes straight into the panel and no tab control is
 * created, so the tab methods need non-node data. SetResultControl appends a result and a tab
 * together, which keeps result k - 1 at tab k for RemoveTab. Status text from result UIs passes
 * through UpdateStatusLabel to the callback set by SetStatusLabel, and is dropped while none is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PerseusLibS.Api;
using PerseusLibS.Workflow;
using PerseusApi.Generic;
using System.ComponentModel;
using System.Diagnostics;
using PerseusLibS.Data;

namespace PerseusLib.Forms
{
	public class DataMainControl : UserControl
	{
		private Action<string> statusLabel;
		private readonly TabControl tabControl;
		private Panel mainGrid;
		/// <summary>
		/// Holds one entry per result tab, in tab order, with the Data tab excluded.
		/// </summary>
		private readonly List<IAnalysisResult> results = new List<IAnalysisResult>();
		private IContainer components = null;

		public DataMainControl(IData2 data)
		{
			InitializeComponent();
			DataType = data.DataType2;
			Id = data.Id;
			var parent = (Control)mainGrid;
			if (data.DataType2 != DataType2.Node)
			{
				tabControl = new TabControl {Dock = DockStyle.Fill, Margin =new Padding(0)};
				// Re-raises the selection change as TabSelected; the null check lets it fire when
				// nothing is subscribed.
				tabControl.SelectedIndexChanged += (sender, args) => TabSelected?.Invoke();
				mainGrid.Controls.Add(tabControl);
				var tabPage = new TabPage {Text="Data"};
				tabControl.TabPages.Add(tabPage);
				parent = tabPage;
			}
			var c = DataControlFactory.Create(DataType);
			c.SetData(data);
			c.Dock = DockStyle.Fill;
			c.Margin = new Padding(0);
			parent.Controls.Add(c);
		}

		/// <summary>
		/// Raised when another of the data and result tabs is chosen.
		/// </summary>
		public event Action TabSelected;

		public int ResultCount => results.Count;

		public DataType2 DataType { get; }

		public int Id { get; }

		public void SetResultControl(IAnalysisResult result, Action<IData2> newData)
		{
			// The result is added before the null check below, so a result whose UI is null still
			// owns its empty tab and the result and tab indices stay aligned.
			results.Add(result);
			TabPage tabPage = AddTabPage(result.Heading);
			var uiControl = result.CreateUiElement(UpdateStatusLabel, data => newData((IData2) data)) as Control;
			if ( uiControl == null)
			{
				Debug.WriteLine("DataMainControl => SetResultControl => " + result.Heading + ".CreateUiElement returned null");
				return;
			}
			uiControl.Dock = DockStyle.Fill;
			uiControl.Margin = new Padding(0);
			tabPage.Controls.Add(uiControl);
		}

		internal void UpdateStatusLabel(string text) => statusLabel?.Invoke(text);

		private TabPage AddTabPage(string text)
		{
			// TabIndex takes the page count before the add, which is this page's position.
			var tabPage = new TabPage {TabIndex = tabControl.TabPages.Count, Text=text};
			tabControl.TabPages.Add(tabPage);
			return tabPage;
		}

		/// <summary>
		/// Tab indices include the "Data" tab at 0, so tab k holds result k - 1, which goes too.
		/// </summary>
		internal void RemoveTab(int index)
		{
			tabControl.TabPages.RemoveAt(index);
			results.RemoveAt(index - 1);
		}

		public void SetStatusLabel(Action<string> status) => statusLabel = status;

		public void ShowTab(int tabInd) => tabControl.SelectedIndex = tabInd;

		public int SelectedIndex => tabControl.SelectedIndex;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			mainGrid = new Panel();
			SuspendLayout();
			mainGrid.Dock = DockStyle.Fill;
			mainGrid.Location = new Point(0, 0);
			mainGrid.Margin = new Padding(0);
			mainGrid.Name = "mainGrid";
			mainGrid.Size = new Size(465, 461);
			mainGrid.TabIndex = 0;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(mainGrid);
			Name = "DataMainControl";
			Size = new Size(465, 461);
			ResumeLayout(false);
		}
	}
}
