namespace PluginBase.ScatterMulti
{
    partial class MultiScatterControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private PluginBase.Scatter.LabeledScatterPlotView scatterPlot1;
        private System.Windows.Forms.Panel leftPanel;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.ToolStripButton fitWidthButton;
        private System.Windows.Forms.ToolStripButton fitHeightButton;
        private System.Windows.Forms.ToolStripButton zoomInButton;
        private System.Windows.Forms.ToolStripButton zoomOutButton;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.ToolStripComboBox correlationComboBox;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripButton equalRangesButton;
        private System.Windows.Forms.ToolStripButton exportImageButton;
        private System.Windows.Forms.ToolStripButton changeColorPointsButton;
        private System.Windows.Forms.ToolStripButton changeSizePointsButton;
        private System.Windows.Forms.ToolStripButton pointsShowLabelsButton;
        private System.Windows.Forms.ToolStripButton changeColorCategoriesButton;
        private System.Windows.Forms.ToolStripButton changeSizeCategoriesButton;
        private System.Windows.Forms.ToolStripButton categoriesShowLabelsButton;
        private System.Windows.Forms.ToolStripButton multipleColorsButton;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.ToolStrip toolStrip4;
        private System.Windows.Forms.ToolStrip toolStrip5;
        private System.Windows.Forms.ToolStripButton dummyButton;
        private System.Windows.Forms.ToolStripButton newEquationButton;
        private System.Windows.Forms.ToolStripButton deleteEquationButton;
        private System.Windows.Forms.ToolStripButton equationPropertiesButton;
        private BaseLib.Forms.Table.TableView pointsTableView;
        private BaseLib.Forms.Table.TableView categoriesTableView;
        internal BaseLib.Forms.Table.TableView plotsTableView;
        private BaseLib.Forms.Table.TableView equationsTableView;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiScatterControl));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.leftPanel = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.fitWidthButton = new System.Windows.Forms.ToolStripButton();
            this.fitHeightButton = new System.Windows.Forms.ToolStripButton();
            this.zoomInButton = new System.Windows.Forms.ToolStripButton();
            this.zoomOutButton = new System.Windows.Forms.ToolStripButton();
            this.correlationComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.equalRangesButton = new System.Windows.Forms.ToolStripButton();
            this.exportImageButton = new System.Windows.Forms.ToolStripButton();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.pointsTableView = new BaseLib.Forms.Table.TableView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.changeColorPointsButton = new System.Windows.Forms.ToolStripButton();
            this.changeSizePointsButton = new System.Windows.Forms.ToolStripButton();
            this.pointsShowLabelsButton = new System.Windows.Forms.ToolStripButton();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.categoriesTableView = new BaseLib.Forms.Table.TableView();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.changeColorCategoriesButton = new System.Windows.Forms.ToolStripButton();
            this.changeSizeCategoriesButton = new System.Windows.Forms.ToolStripButton();
            this.categoriesShowLabelsButton = new System.Windows.Forms.ToolStripButton();
            this.multipleColorsButton = new System.Windows.Forms.ToolStripButton();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.plotsTableView = new BaseLib.Forms.Table.TableView();
            this.toolStrip4 = new System.Windows.Forms.ToolStrip();
            this.dummyButton = new System.Windows.Forms.ToolStripButton();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.equationsTableView = new BaseLib.Forms.Table.TableView();
            this.toolStrip5 = new System.Windows.Forms.ToolStrip();
            this.newEquationButton = new System.Windows.Forms.ToolStripButton();
            this.deleteEquationButton = new System.Windows.Forms.ToolStripButton();
            this.equationPropertiesButton = new System.Windows.Forms.ToolStripButton();
            this.scatterPlot1 = new PluginBase.Scatter.LabeledScatterPlotView();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.toolStrip4.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.toolStrip5.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.leftPanel);
            this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(590, 404);
            this.splitContainer1.SplitterDistance = 329;
            this.splitContainer1.TabIndex = 0;
            // 
            // leftPanel
            // 
            this.leftPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.leftPanel.Location = new System.Drawing.Point(0, 25);
            this.leftPanel.Margin = new System.Windows.Forms.Padding(0);
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.Size = new System.Drawing.Size(329, 379);
            this.leftPanel.TabIndex = 1;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fitWidthButton,
            this.fitHeightButton,
            this.zoomInButton,
            this.zoomOutButton,
            this.correlationComboBox,
            this.equalRangesButton,
            this.exportImageButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(329, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // fitWidthButton
            // 
            this.fitWidthButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fitWidthButton.Image = ((System.Drawing.Image)(resources.GetObject("fitWidthButton.Image")));
            this.fitWidthButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.fitWidthButton.Name = "fitWidthButton";
            this.fitWidthButton.Size = new System.Drawing.Size(23, 22);
            this.fitWidthButton.ToolTipText = "Fit width";
            // 
            // fitHeightButton
            // 
            this.fitHeightButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fitHeightButton.Image = ((System.Drawing.Image)(resources.GetObject("fitHeightButton.Image")));
            this.fitHeightButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.fitHeightButton.Name = "fitHeightButton";
            this.fitHeightButton.Size = new System.Drawing.Size(23, 22);
            this.fitHeightButton.ToolTipText = "Fit height";
            // 
            // zoomInButton
            // 
            this.zoomInButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.zoomInButton.Image = ((System.Drawing.Image)(resources.GetObject("zoomInButton.Image")));
            this.zoomInButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.zoomInButton.Name = "zoomInButton";
            this.zoomInButton.Size = new System.Drawing.Size(23, 22);
            this.zoomInButton.ToolTipText = "Zoom in";
            // 
            // zoomOutButton
            // 
            this.zoomOutButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.zoomOutButton.Image = ((System.Drawing.Image)(resources.GetObject("zoomOutButton.Image")));
            this.zoomOutButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.zoomOutButton.Name = "zoomOutButton";
            this.zoomOutButton.Size = new System.Drawing.Size(23, 22);
            this.zoomOutButton.ToolTipText = "Zoom out";
            // 
            // correlationComboBox
            // 
            this.correlationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.correlationComboBox.Name = "correlationComboBox";
            this.correlationComboBox.Size = new System.Drawing.Size(121, 25);
            this.correlationComboBox.ToolTipText = "Display in plots";
            // 
            // equalRangesButton
            // 
            this.equalRangesButton.CheckOnClick = true;
            this.equalRangesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.equalRangesButton.Image = ((System.Drawing.Image)(resources.GetObject("equalRangesButton.Image")));
            this.equalRangesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.equalRangesButton.Name = "equalRangesButton";
            this.equalRangesButton.Size = new System.Drawing.Size(23, 22);
            this.equalRangesButton.ToolTipText = "Equal ranges";
            // 
            // exportImageButton
            // 
            this.exportImageButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.exportImageButton.Image = ((System.Drawing.Image)(resources.GetObject("exportImageButton.Image")));
            this.exportImageButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exportImageButton.Name = "exportImageButton";
            this.exportImageButton.Size = new System.Drawing.Size(23, 22);
            this.exportImageButton.ToolTipText = "Export image";
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.tabControl1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.scatterPlot1);
            this.splitContainer2.Size = new System.Drawing.Size(257, 404);
            this.splitContainer2.SplitterDistance = 203;
            this.splitContainer2.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(257, 203);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.pointsTableView);
            this.tabPage1.Controls.Add(this.toolStrip2);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(249, 177);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Points";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // pointsTableView
            // 
            this.pointsTableView.ColumnHeaderHeight = 26;
            this.pointsTableView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pointsTableView.HasSelectionAgent = false;
            this.pointsTableView.Location = new System.Drawing.Point(3, 28);
            this.pointsTableView.Margin = new System.Windows.Forms.Padding(0);
            this.pointsTableView.MultiSelect = true;
            this.pointsTableView.Name = "pointsTableView";
            this.pointsTableView.RowHeaderWidth = 70;
            this.pointsTableView.Size = new System.Drawing.Size(243, 146);
            this.pointsTableView.Sortable = true;
            this.pointsTableView.TabIndex = 5;
            this.pointsTableView.TableModel = null;
            this.pointsTableView.VisibleX = 0;
            this.pointsTableView.VisibleY = 0;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.changeColorPointsButton,
            this.changeSizePointsButton,
            this.pointsShowLabelsButton});
            this.toolStrip2.Location = new System.Drawing.Point(3, 3);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(243, 25);
            this.toolStrip2.TabIndex = 0;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // changeColorPointsButton
            // 
            this.changeColorPointsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.changeColorPointsButton.Image = ((System.Drawing.Image)(resources.GetObject("changeColorPointsButton.Image")));
            this.changeColorPointsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.changeColorPointsButton.Name = "changeColorPointsButton";
            this.changeColorPointsButton.Size = new System.Drawing.Size(23, 22);
            this.changeColorPointsButton.ToolTipText = "Symbol color";
            // 
            // changeSizePointsButton
            // 
            this.changeSizePointsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.changeSizePointsButton.Image = ((System.Drawing.Image)(resources.GetObject("changeSizePointsButton.Image")));
            this.changeSizePointsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.changeSizePointsButton.Name = "changeSizePointsButton";
            this.changeSizePointsButton.Size = new System.Drawing.Size(23, 22);
            this.changeSizePointsButton.ToolTipText = "Symbol size";
            // 
            // pointsShowLabelsButton
            // 
            this.pointsShowLabelsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pointsShowLabelsButton.Image = ((System.Drawing.Image)(resources.GetObject("pointsShowLabelsButton.Image")));
            this.pointsShowLabelsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pointsShowLabelsButton.Name = "pointsShowLabelsButton";
            this.pointsShowLabelsButton.Size = new System.Drawing.Size(23, 22);
            this.pointsShowLabelsButton.ToolTipText = "Show labels";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.categoriesTableView);
            this.tabPage2.Controls.Add(this.toolStrip3);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(249, 177);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Categories";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // categoriesTableView
            // 
            this.categoriesTableView.ColumnHeaderHeight = 26;
            this.categoriesTableView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.categoriesTableView.HasSelectionAgent = false;
            this.categoriesTableView.Location = new System.Drawing.Point(3, 28);
            this.categoriesTableView.Margin = new System.Windows.Forms.Padding(0);
            this.categoriesTableView.MultiSelect = true;
            this.categoriesTableView.Name = "categoriesTableView";
            this.categoriesTableView.RowHeaderWidth = 70;
            this.categoriesTableView.Size = new System.Drawing.Size(243, 146);
            this.categoriesTableView.Sortable = true;
            this.categoriesTableView.TabIndex = 5;
            this.categoriesTableView.TableModel = null;
            this.categoriesTableView.VisibleX = 0;
            this.categoriesTableView.VisibleY = 0;
            // 
            // toolStrip3
            // 
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.changeColorCategoriesButton,
            this.changeSizeCategoriesButton,
            this.categoriesShowLabelsButton,
            this.multipleColorsButton});
            this.toolStrip3.Location = new System.Drawing.Point(3, 3);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(243, 25);
            this.toolStrip3.TabIndex = 0;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // changeColorCategoriesButton
            // 
            this.changeColorCategoriesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.changeColorCategoriesButton.Image = ((System.Drawing.Image)(resources.GetObject("changeColorCategoriesButton.Image")));
            this.changeColorCategoriesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.changeColorCategoriesButton.Name = "changeColorCategoriesButton";
            this.changeColorCategoriesButton.Size = new System.Drawing.Size(23, 22);
            this.changeColorCategoriesButton.ToolTipText = "Symbol color";
            // 
            // changeSizeCategoriesButton
            // 
            this.changeSizeCategoriesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.changeSizeCategoriesButton.Image = ((System.Drawing.Image)(resources.GetObject("changeSizeCategoriesButton.Image")));
            this.changeSizeCategoriesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.changeSizeCategoriesButton.Name = "changeSizeCategoriesButton";
            this.changeSizeCategoriesButton.Size = new System.Drawing.Size(23, 22);
            this.changeSizeCategoriesButton.ToolTipText = "Symbol size";
            // 
            // categoriesShowLabelsButton
            // 
            this.categoriesShowLabelsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.categoriesShowLabelsButton.Image = ((System.Drawing.Image)(resources.GetObject("categoriesShowLabelsButton.Image")));
            this.categoriesShowLabelsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.categoriesShowLabelsButton.Name = "categoriesShowLabelsButton";
            this.categoriesShowLabelsButton.Size = new System.Drawing.Size(23, 22);
            this.categoriesShowLabelsButton.ToolTipText = "Show labels";
            // 
            // multipleColorsButton
            // 
            this.multipleColorsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.multipleColorsButton.Image = ((System.Drawing.Image)(resources.GetObject("multipleColorsButton.Image")));
            this.multipleColorsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.multipleColorsButton.Name = "multipleColorsButton";
            this.multipleColorsButton.Size = new System.Drawing.Size(23, 22);
            this.multipleColorsButton.ToolTipText = "Multiple colors";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.plotsTableView);
            this.tabPage3.Controls.Add(this.toolStrip4);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(249, 177);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Plots";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // plotsTableView
            // 
            this.plotsTableView.ColumnHeaderHeight = 26;
            this.plotsTableView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plotsTableView.HasSelectionAgent = false;
            this.plotsTableView.Location = new System.Drawing.Point(3, 28);
            this.plotsTableView.Margin = new System.Windows.Forms.Padding(0);
            this.plotsTableView.MultiSelect = true;
            this.plotsTableView.Name = "plotsTableView";
            this.plotsTableView.RowHeaderWidth = 70;
            this.plotsTableView.Size = new System.Drawing.Size(243, 146);
            this.plotsTableView.Sortable = true;
            this.plotsTableView.TabIndex = 5;
            this.plotsTableView.TableModel = null;
            this.plotsTableView.VisibleX = 0;
            this.plotsTableView.VisibleY = 0;
            // 
            // toolStrip4
            // 
            this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dummyButton});
            this.toolStrip4.Location = new System.Drawing.Point(3, 3);
            this.toolStrip4.Name = "toolStrip4";
            this.toolStrip4.Size = new System.Drawing.Size(243, 25);
            this.toolStrip4.TabIndex = 0;
            this.toolStrip4.Text = "toolStrip4";
            // 
            // dummyButton
            // 
            this.dummyButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.dummyButton.Image = ((System.Drawing.Image)(resources.GetObject("dummyButton.Image")));
            this.dummyButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.dummyButton.Name = "dummyButton";
            this.dummyButton.Size = new System.Drawing.Size(23, 22);
            this.dummyButton.Visible = false;
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.equationsTableView);
            this.tabPage4.Controls.Add(this.toolStrip5);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(249, 177);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Lines";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // equationsTableView
            // 
            this.equationsTableView.ColumnHeaderHeight = 26;
            this.equationsTableView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.equationsTableView.HasSelectionAgent = false;
            this.equationsTableView.Location = new System.Drawing.Point(3, 28);
            this.equationsTableView.Margin = new System.Windows.Forms.Padding(0);
            this.equationsTableView.MultiSelect = true;
            this.equationsTableView.Name = "equationsTableView";
            this.equationsTableView.RowHeaderWidth = 70;
            this.equationsTableView.Size = new System.Drawing.Size(243, 146);
            this.equationsTableView.Sortable = true;
            this.equationsTableView.TabIndex = 5;
            this.equationsTableView.TableModel = null;
            this.equationsTableView.VisibleX = 0;
            this.equationsTableView.VisibleY = 0;
            // 
            // toolStrip5
            // 
            this.toolStrip5.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newEquationButton,
            this.deleteEquationButton,
            this.equationPropertiesButton});
            this.toolStrip5.Location = new System.Drawing.Point(3, 3);
            this.toolStrip5.Name = "toolStrip5";
            this.toolStrip5.Size = new System.Drawing.Size(243, 25);
            this.toolStrip5.TabIndex = 0;
            this.toolStrip5.Text = "toolStrip5";
            // 
            // newEquationButton
            // 
            this.newEquationButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newEquationButton.Image = ((System.Drawing.Image)(resources.GetObject("newEquationButton.Image")));
            this.newEquationButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.newEquationButton.Name = "newEquationButton";
            this.newEquationButton.Size = new System.Drawing.Size(23, 22);
            this.newEquationButton.ToolTipText = "New equation";
            // 
            // deleteEquationButton
            // 
            this.deleteEquationButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.deleteEquationButton.Image = ((System.Drawing.Image)(resources.GetObject("deleteEquationButton.Image")));
            this.deleteEquationButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.deleteEquationButton.Name = "deleteEquationButton";
            this.deleteEquationButton.Size = new System.Drawing.Size(23, 22);
            this.deleteEquationButton.ToolTipText = "Delete equation";
            // 
            // equationPropertiesButton
            // 
            this.equationPropertiesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.equationPropertiesButton.Image = ((System.Drawing.Image)(resources.GetObject("equationPropertiesButton.Image")));
            this.equationPropertiesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.equationPropertiesButton.Name = "equationPropertiesButton";
            this.equationPropertiesButton.Size = new System.Drawing.Size(23, 22);
            this.equationPropertiesButton.ToolTipText = "Properties";
            // 
            // scatterPlot1
            // 
            this.scatterPlot1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scatterPlot1.Location = new System.Drawing.Point(0, 0);
            this.scatterPlot1.Margin = new System.Windows.Forms.Padding(0);
            this.scatterPlot1.Name = "scatterPlot1";
            this.scatterPlot1.Selection = new int[0];
            this.scatterPlot1.SelectionColor = BaseLibS.Graph.Color2.DarkOrange;
            this.scatterPlot1.Size = new System.Drawing.Size(257, 197);
            this.scatterPlot1.TabIndex = 0;
            this.scatterPlot1.XLabel = "x";
            this.scatterPlot1.XValues = null;
            this.scatterPlot1.YLabel = "y";
            this.scatterPlot1.YValues = null;
            // 
            // MultiScatterControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "MultiScatterControl";
            this.Size = new System.Drawing.Size(590, 404);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.toolStrip4.ResumeLayout(false);
            this.toolStrip4.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.toolStrip5.ResumeLayout(false);
            this.toolStrip5.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
