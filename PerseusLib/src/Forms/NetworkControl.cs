/*
 * Shows an INetworkData as nested tabs. A leading "Graphs" tab holds the collection's own
 * annotation table, followed by one tab per network that contains an inner pair of Nodes and Edges
 * tables. Each table is a VirtualDataTable2. CreateColumns declares its columns up front, and a
 * GetRowData callback computes row values on request. Columns and values follow the same category,
 * numeric, text, multi-numeric order, so their positions line up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLibS.Num;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusApi.Network;

namespace PerseusLib.Forms {
    public class NetworkControl : DataControlBase {
        private TabControl tabs;
        private IContainer components = null;

        public NetworkControl()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The cast requires an INetworkData, and any other IData throws InvalidCastException.
        /// Pages are appended to whatever tabs already holds.
        /// </summary>
        public override void SetData(IData data)
        {
            var networkData = (INetworkData) data;
            var table = CreateDataTable(networkData, networkData.Name, networkData.Description);
            // The collection-level table comes first, so network tabs start at index 1.
            tabs.TabPages.Add(CreateTab("Graphs", table));
            int i = 0;
            foreach (var networkInfo in networkData) {
                var tc = new TabControl { Dock = DockStyle.Fill, Margin = new Padding(0) };
                var nodeTable = CreateDataTable(networkInfo.NodeTable, "Nodes", "Node table");
                var edgeTable = CreateDataTable(networkInfo.EdgeTable, "Edges", "Edge table");
                tc.TabPages.Add(CreateTab("Nodes", nodeTable));
                tc.TabPages.Add(CreateTab("Edges", edgeTable));
                // Labels are numbered from 1 in enumeration order, so the first network reads "1:
                // " followed by its name.
                var tp = new TabPage { Text = string.Format("{0}: {1}", i + 1, networkInfo.Name) };
                tp.Controls.Add(tc);
                tabs.TabPages.Add(tp);
                i++;
            }
        }

        /// <summary>
        /// Wraps a table model in a filling TableView on a new page.
        /// </summary>
        private static TabPage CreateTab(string header, ITableModel table)
        {
            var tabPage = new TabPage { Text = header };
            tabPage.Controls.Add(new TableView {
                TableModel = table,
                Dock = DockStyle.Fill,
                Margin = new Padding(0)
            });
            return tabPage;
        }

        /// <summary>
        /// Rows are not copied up front. GetRowData reads the source data each time a row is
        /// requested, and it uses data.RowCount as the row total given to the table.
        /// </summary>
        private static ITableModel CreateDataTable(IDataWithAnnotationColumns data, string name, string description)
        {
            var table = new VirtualDataTable2(name, description, data.RowCount);
            CreateColumns(data, table);
            {
                table.GetRowData = row => {
                    var values = new List<object>();
                    for (int i = 0; i < data.CategoryColumnCount; i++) {
                        // A missing category entry becomes an empty array, so Concat gets an empty
                        // array instead of null and the cell comes out empty.
                        values.Add(StringUtils.Concat(";", data.GetCategoryColumnEntryAt(i, row) ?? new string[0]));
                    }
                    for (int i = 0; i < data.NumericColumnCount; i++) {
                        // Numeric values are rounded to 6 significant digits only for display; the
                        // source data is left as is.
                        values.Add(NumUtils.RoundSignificantDigits(data.NumericColumnAt(i, row), 6));
                    }
                    for (int i = 0; i < data.StringColumnCount; i++) {
                        values.Add(data.StringColumnAt(i, row));
                    }
                    for (int i = 0; i < data.MultiNumericColumnCount; i++) {
                        // As with categories, a null multi-numeric entry is replaced by an empty
                        // array before joining with ";".
                        values.Add(StringUtils.Concat(";", data.MultiNumericColumnAt(i, row) ?? new double[0]));
                    }
                    return values.ToArray();
                };
            }
            return table;
        }

        /// <summary>
        /// Declares columns in the same four-group order that GetRowData emits values, with a type
        /// prefix of C:, N:, T: or M: and a width of 60. When a descriptions list is shorter than
        /// its names list, the name serves as the description; for example, three numeric names
        /// with one description give columns 2 and 3 their names.
        /// </summary>
        private static void CreateColumns(IDataWithAnnotationColumns data, TableModelImpl table)
        {
            for (int i = 0; i < data.CategoryColumnCount; i++) {
                string description = i < data.CategoryColumnDescriptions.Count ? data.CategoryColumnDescriptions[i] : data.CategoryColumnNames[i];
                table.AddColumn("C: " + data.CategoryColumnNames[i], 60, ColumnType.ParameterString, description);
            }
            for (int i = 0; i < data.NumericColumnCount; i++) {
                string description = i < data.NumericColumnDescriptions.Count ? data.NumericColumnDescriptions[i] : data.NumericColumnNames[i];
                table.AddColumn("N: " + data.NumericColumnNames[i], 60, ColumnType.Double, description);
            }
            for (int i = 0; i < data.StringColumnCount; i++) {
                string description = i < data.StringColumnDescriptions.Count ? data.StringColumnDescriptions[i] : data.StringColumnNames[i];
                table.AddColumn("T: " + data.StringColumnNames[i], 60, ColumnType.StringLine, description);
            }
            for (int i = 0; i < data.MultiNumericColumnCount; i++) {
                string description = i < data.MultiNumericColumnDescriptions.Count ? data.MultiNumericColumnDescriptions[i] : data.MultiNumericColumnNames[i];
                table.AddColumn("M: " + data.MultiNumericColumnNames[i], 60, ColumnType.DoubleArray, description);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The single tabs control fills the whole control, and SetData adds every page to it.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabs = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            // 
            // tabs
            // 
            this.tabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabs.Location = new System.Drawing.Point(0, 0);
            this.tabs.Margin = new System.Windows.Forms.Padding(0);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.Size = new System.Drawing.Size(457, 394);
            this.tabs.TabIndex = 0;
            // 
            // NetworkControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabs);
            this.Name = "NetworkControl";
            this.Size = new System.Drawing.Size(457, 394);
            this.ResumeLayout(false);
        }
    }
}
