/*
 * Shows the properties of a data node as a tree under a root named after the node. Init clears the
 * tree, adds the entries common to every data kind through InitCommon, then dispatches on the
 * node's data type to a type-specific Init overload. Matrix, sequence and document data all finish
 * in AddAnnotRowsInfo, which lists their annotation rows; network data adds nothing. Counts appear
 * in node text with decimal separators, and above fixed sizes a list of column names or category
 * values is left out, so its node shows only the count.
 */
using System;
using System.Drawing;
using BaseLibS.Util;
using PerseusLibS.Data;
using PerseusLibS.Workflow;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Network;
using PerseusLibS.Api.SequenceApi;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;

namespace PerseusLib.Forms
{
	public class DataPropertiesControl: UserControl
	{
		private TreeView treeView;
		private IContainer components = null;

		public DataPropertiesControl() => InitializeComponent();

		internal void Init(IData mdata, DataNode mnode)
		{
			Clear();
			var root = new TreeNode {Text = mnode.Name};
			treeView.Nodes.Add(root);
			// With null data the tree shows only the root node.
			if (mdata != null)
			{
				InitCommon(mdata, root);
				// The cast follows the node's DataType, not the object's runtime type, so the two
				// must agree. A type with no case here, such as Node, gets only the common
				// entries.
				switch (mnode.DataType)
				{
					case DataType2.Matrix:
						Init((IMatrixData) mdata, root);
						break;
					case DataType2.Sequence:
						Init((ISequenceData) mdata, root);
						break;
					case DataType2.Network:
						Init((INetworkData) mdata, root);
						break;
					case DataType2.Document:
						Init((IDocumentData) mdata, root);
						break;
				}
			}
			root.Expand();
		}

		internal void Clear() => treeView.Nodes.Clear();

		private static void Init(IMatrixData mdata, TreeNode root)
		{
			if (mdata.HasQuality)
				root.Nodes.Add("Quality: " + mdata.QualityName +" ("+ (mdata.QualityBiggerIsBetter ? "large" : "small") + " values are good.)");
			root.Nodes.Add("Rows (" + StringUtils.WithDecimalSeparators(mdata.RowCount)+ ")");
			var columnsNode = new TreeNode{ Text = "Main columns (" + StringUtils.WithDecimalSeparators(mdata.ColumnCount) + ")"};
			root.Nodes.Add(columnsNode);
			// Column names are listed only below 300 columns; at 300 or more the node shows just
			// its count.
			if (mdata.ColumnCount < 300)
				foreach (string columnName in mdata.ColumnNames) 
					columnsNode.Nodes.Add(columnName);
			var catColNode = new TreeNode{Text = "Categorical columns (" + StringUtils.WithDecimalSeparators(mdata.CategoryColumnCount) + ")"};
			root.Nodes.Add(catColNode);
			for (int index = 0; index < mdata.CategoryColumnCount; index++) {
				string columnName = mdata.CategoryColumnNames[index];
				// The number in parentheses is the length of this value array. The values
				// themselves are listed only when there are fewer than 100 of them.
				var columnValues = mdata.GetCategoryColumnValuesAt(index);
				var columnNode = new TreeNode{Text = columnName + " (" + StringUtils.WithDecimalSeparators(columnValues.Length)+")"};
				catColNode.Nodes.Add(columnNode);
				if (columnValues.Length < 100)
					foreach (string columnValue in columnValues)
						columnNode.Nodes.Add(columnValue);
			}
			var strColNode = new TreeNode{ Text = "String columns (" + StringUtils.WithDecimalSeparators(mdata.StringColumnCount) + ")"};
			root.Nodes.Add(strColNode);
			foreach (string columnName in mdata.StringColumnNames) 
				strColNode.Nodes.Add(columnName);
			var numColNode = new TreeNode{ Text = "Numerical columns (" + StringUtils.WithDecimalSeparators(mdata.NumericColumnCount) + ")"};
			root.Nodes.Add(numColNode);
			foreach (string columnName in mdata.NumericColumnNames) 
				numColNode.Nodes.Add(columnName);
			var multiNumColNode = new TreeNode{ Text = "Multi-numerical columns (" + StringUtils.WithDecimalSeparators(mdata.MultiNumericColumnCount) + ")"};
			root.Nodes.Add(multiNumColNode);
			foreach (string columnName in mdata.MultiNumericColumnNames) 
				multiNumColNode.Nodes.Add(columnName);
			AddAnnotRowsInfo(root, mdata);
		}

		/// <summary>
		/// Takes the annotation-row interface so that matrix, sequence and document data can share
		/// it. Category rows follow the same under-100 listing rule as category columns, while
		/// string, numeric and multi-numeric row names are listed without a limit.
		/// </summary>
		private static void AddAnnotRowsInfo(TreeNode root, IDataWithAnnotationRows mdata)
		{
			var catRowNode = new TreeNode{Text = "Categorical rows (" + StringUtils.WithDecimalSeparators(mdata.CategoryRowCount) + ")"};
			root.Nodes.Add(catRowNode);
			for (int row = 0; row < mdata.CategoryRowCount; row++) {
				string rowName = mdata.CategoryRowNames[row];
				var rowValues = mdata.GetCategoryRowValuesAt(row);
				var rowNode = new TreeNode{Text = rowName + " (" + StringUtils.WithDecimalSeparators(rowValues.Length)+")"};
				catRowNode.Nodes.Add(rowNode);
				if (rowValues.Length < 100)
					foreach (string columnValue in rowValues) 
						rowNode.Nodes.Add(columnValue);
			}
			var strRowNode = new TreeNode{ Text = "String rows (" + StringUtils.WithDecimalSeparators(mdata.StringRowCount)+")"};
			root.Nodes.Add(strRowNode);
			foreach (string rowName in mdata.StringRowNames) 
				strRowNode.Nodes.Add(rowName);
			var numRowNode = new TreeNode{ Text = "Numerical rows (" + StringUtils.WithDecimalSeparators(mdata.NumericRowCount) + ")"};
			root.Nodes.Add(numRowNode);
			foreach (string rowName in mdata.NumericRowNames) 
				numRowNode.Nodes.Add(rowName);
			var multiNumRowNode = new TreeNode{Text = "Multi-numerical rows (" + StringUtils.WithDecimalSeparators(mdata.MultiNumericRowCount)+ ")"};
			root.Nodes.Add(multiNumRowNode);
			foreach (string rowName in mdata.MultiNumericRowNames) 
				multiNumRowNode.Nodes.Add(rowName);
		}

		private static void Init(ISequenceData mdata, TreeNode root)
		{
			// For sequence data the column count is shown as the number of sequences.
			root.Nodes.Add("Sequences (" + StringUtils.WithDecimalSeparators(mdata.ColumnCount) + ")");
			AddAnnotRowsInfo(root, mdata);
		}

		private static void Init(INetworkData ndata, TreeNode root)
		{
		}

		private static void Init(IDocumentData mdata, TreeNode root) => AddAnnotRowsInfo(root, mdata);

		private static void InitCommon(IData mdata, TreeNode root)
		{
			if (!string.IsNullOrEmpty(mdata.AltName))
				root.Nodes.Add( mdata.AltName);
			if (!string.IsNullOrEmpty( mdata.Description)) 
				root.Nodes.Add(StringUtils.Concat("\n",StringUtils.Wrap(mdata.Description, 52)));
			if (!string.IsNullOrEmpty(mdata.User)) 
				root.Nodes.Add("Creator: " + mdata.User);
			// The creation date and origin lines are always added; an empty origin gives the bare
			// text "Origin: ".
			root.Nodes.Add(Parser.ToString(mdata.CreationDate));
			string origin = mdata.Origin;
			root.Nodes.Add( "Origin: " + origin);
			string file = GetFile(origin);
			if (file != null)
				root.Nodes.Add( "File: " + file);
		}

		/// <summary>
		/// Returns the text after the last directory separator. For example, with '\' as the
		/// separator, C:\data\a.txt yields a.txt. It returns null for an empty origin or one with
		/// no separator. An origin that ends in a separator yields an empty name, which still adds
		/// a "File: " node.
		/// </summary>
		private static string GetFile(string origin) {
			if (string.IsNullOrEmpty(origin))
				return null;
			return !origin.Contains(Path.DirectorySeparatorChar.ToString()) ? null : origin.Substring(origin.LastIndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.InvariantCulture) + 1);
		}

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
			treeView = new TreeView();
			SuspendLayout();
			treeView.Dock = DockStyle.Fill;
			treeView.Location = new Point(0, 0);
			treeView.Margin = new Padding(0);
			treeView.Name = "treeView";
			treeView.Size = new Size(371, 363);
			treeView.TabIndex = 0;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(treeView);
			Name = "DataPropertiesControl";
			Size = new Size(371, 363);
			ResumeLayout(false);
		}
	}
}
