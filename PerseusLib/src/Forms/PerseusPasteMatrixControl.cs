/*
 * Lets the user sort the columns of a pasted or dropped table into five groups (main, numerical,
 * categorical, text and multi-numerical) through a multi-list selector. UpdateFile reads the
 * header of the table text to get column names. It preselects the groups exactly from a "Type"
 * header row when one exists, and by heuristic otherwise. Value packs the item list and each
 * group's selected indices into semicolon-joined strings, and reads them back in the same layout.
 * The first two groups also carry numeric filter sub-parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BaseLib.Forms;
using BaseLibS.Parse;
using BaseLibS.Util;
using PerseusApi.Utils;
using PerseusLibS;

namespace PerseusLib.Forms
{
	public class PerseusPasteMatrixControl : UserControl
	{
		private MultiListSelectorControl multiListSelectorControl1;
		private IContainer components = null;

		public string Filter { get; set; }
		
		public PerseusPasteMatrixControl() : this(new string[0])
		{
		}
		
		public PerseusPasteMatrixControl(IList<string> items) : this(items, null)
		{
		}

		public PerseusPasteMatrixControl(IList<string> items, string text)
		{
			InitializeComponent();
			// One entry per group name, in the same order as at Init. The first two groups build
			// filter parameters from the strings passed in; the other three have no
			// sub-parameters.
			Func<string[], BaseLibS.Param.Parameters>[] subParams =
			{
				delegate(string[] s)
				{
					NumFilterParams f = PerseusUtils.GetNumFilterParams(s);
					return new BaseLibS.Param.Parameters(f);
				},
				delegate (string[] s)
				{
					NumFilterParams f = PerseusUtils.GetNumFilterParams(s);
					return new BaseLibS.Param.Parameters(f);
				},
				null,
				null,
				null
			};
			multiListSelectorControl1.Init(items, new[] {"Main", "Numerical", "Categorical", "Text", "Multi-numerical"}, subParams);
			// Null or empty text skips parsing, so the selector keeps only the items given.
			if (!String.IsNullOrEmpty(text))
				UpdateFile(text);
		}

		public int[] ExpressionColumnIndices => multiListSelectorControl1.GetSelectedIndices(0);

		public int[] NumericalColumnIndices => multiListSelectorControl1.GetSelectedIndices(1);

		public int[] CategoryColumnIndices => multiListSelectorControl1.GetSelectedIndices(2);

		public int[] TextColumnIndices => multiListSelectorControl1.GetSelectedIndices(3);

		public int[] MultiNumericalColumnIndices => multiListSelectorControl1.GetSelectedIndices(4);

		/// <summary>
		/// Six strings: index 0 holds all items, and indices 1 to 5 hold the selected indices of
		/// groups 0 to 4. For example, items A, B, C with A and C in Main give "A;B;C" and "0;2".
		/// </summary>
		public string[] Value
		{
			get
			{
				string[] value = new string[6];
				value[0] = StringUtils.Concat(";", multiListSelectorControl1.items);
				value[1] = StringUtils.Concat(";", ExpressionColumnIndices);
				value[2] = StringUtils.Concat(";", NumericalColumnIndices);
				value[3] = StringUtils.Concat(";", CategoryColumnIndices);
				value[4] = StringUtils.Concat(";", TextColumnIndices);
				value[5] = StringUtils.Concat(";", MultiNumericalColumnIndices);
				return value;
			}
			set
			{
				// An empty first string yields no items, because splitting "" would give one empty
				// item. The loop restores at most five groups and never reads past the array's
				// end.
				multiListSelectorControl1.items = value[0].Length > 0 ? value[0].Split(';') : new string[0];
				for (int i = 0; i < Math.Min(5, value.Length - 1); i++)
				{
					foreach (int index in GetIndices(value[i+1]))
						multiListSelectorControl1.SetSelected(i, index, true);
				}
			}
		}

		private static IEnumerable<int> GetIndices(string s)
		{
			// An empty string gives no indices. Any piece that is not an integer makes int.Parse
			// throw.
			string[] v = s.Length > 0 ? s.Split(';') : new string[0];
			int[] i = new int[v.Length];
			for (int j = 0; j < i.Length; j++)
				i[j] = int.Parse(v[j]);
			return i;
		}

		internal void UpdateFile(string text)
		{
			// Uses a comma delimiter when the text looks like CSV, and a tab otherwise.
			char c = PerseusConstants.GuessCsv(text) ? ',' : '\t';
			Dictionary<string, string[]> columnTypes = new Dictionary<string, string[]>();
			Stream s = PerseusConstants.ToStream(text);
			StreamReader reader = new StreamReader(s);
			string[] names = TabSep.GetColumnNames(reader, 0, PerseusUtils.commentPrefix,
				PerseusUtils.commentPrefixExceptions, columnTypes, c);
			reader.Close();
			string[] type = null;
			// A "Type" header row supplies per-column types for exact selection.
			if (columnTypes.ContainsKey("Type"))
			{
				type = columnTypes["Type"];
				columnTypes.Remove("Type");
			}
			multiListSelectorControl1.Init(names);
			if (type != null)
				BaseLib.Forms.FormUtils.SelectExact(names, type, multiListSelectorControl1);
			else
				BaseLib.Forms.FormUtils.SelectHeuristic(names, multiListSelectorControl1);
		}

		public IList<BaseLibS.Param.Parameters[]> GetSubParameterValues()
		{
			return multiListSelectorControl1.GetSubParameterValues();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.multiListSelectorControl1 = new MultiListSelectorControl();
			this.SuspendLayout();
			// 
			// multiListSelectorControl1
			// 
			this.multiListSelectorControl1.Dock = DockStyle.Fill;
			this.multiListSelectorControl1.Location = new Point(0, 0);
			this.multiListSelectorControl1.Margin = new Padding(0);
			this.multiListSelectorControl1.Name = "multiListSelectorControl1";
			this.multiListSelectorControl1.Size = new Size(401, 306);
			this.multiListSelectorControl1.TabIndex = 0;
			this.multiListSelectorControl1.Text = "button1";
			// 
			// PerseusPasteMatrixControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.multiListSelectorControl1);
			this.Name = "PerseusPasteMatrixControl";
			this.Size = new Size(401, 306);
			this.ResumeLayout(false);
		}
	}
}
