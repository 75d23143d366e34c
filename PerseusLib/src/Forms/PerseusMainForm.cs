/*
 * Builds the main window around a PerseusMainControl and a CommandControl stacked in a two-row
 * table. It wires the File, Tools, Window and Help menus, drag-and-drop and Ctrl+V, and routes
 * each action to the main control or its workflow model. The session name and folder are not
 * stored on the form; they are read and written through the shared PerseusWorkflowModel, so open,
 * save, import, export and rename keep both window titles in step with that model. The constructor
 * must run InitializeComponent2 before anything touches mainControl or the menu fields, because
 * that method creates them. The results and parameter panes can be moved out into separate windows
 * and moved back, with the splitters adjusted each way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using BaseLib.Forms;
using BaseLib.Forms.Base;
using BaseLib.Query;
using BaseLibS.Graph;
using BaseLibS.Util;
using PerseusApi.Document;
using PerseusLib.Utils;
using PerseusLibS;
using PerseusLibS.Workflow;
using Utils;

namespace PerseusLib.Forms
{
    public class PerseusMainForm : Form
    {
        /// <summary>
        /// Display scale factor measured from the form's Graphics object in the constructor and set
        /// once. It is passed to the command control and the main control, and it scales the menu
        /// font.
        /// </summary>
        public float SfX { get; }

        /// <summary>
        /// Created in InitializeComponent2 with the workspace and this form, so it is null until
        /// that call has run.
        /// </summary>
        internal PerseusMainControl mainControl;

        private TableLayoutPanel tableLayoutPanel1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem windowToolStripMenuItem;
        private ToolStripMenuItem renameSessionToolStripMenuItem;
        private ToolStripMenuItem horizontalverticalSplitToolStripMenuItem;
        private ToolStripMenuItem splitjoinWindowToolStripMenuItem;
        private ToolStripMenuItem splitjoinParamWindowToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem1;

        /// <summary>
        /// Shared workflow model handed in by the caller; FileName and FolderPath live here, not on
        /// the form.
        /// </summary>
        private readonly PerseusWorkflowModel workspace;

        /// <summary>
        /// Disposed in Dispose when it is not null.
        /// </summary>
        private IContainer components = null;

		public PerseusMainForm(PerseusWorkflowModel workspace)
		{
			// The plain designer method only sets a size and a name; the real controls come from
			// InitializeComponent2 below.
			InitializeComponent();
            // The workspace must be stored before InitializeComponent2, which passes it to the new
            // PerseusMainControl.
            this.workspace = workspace;
		    // The scale must be known before InitializeComponent2, which multiplies the menu font
		    // size by SfX. The Graphics object is disposed as soon as it has been read.
		    using (System.Drawing.Graphics g = CreateGraphics()) SfX = FormUtils.GetDpiScale(g);
            InitializeComponent2();
            // The command bar goes into row 0 of the table, which is auto-sized, above the main
            // control in row 1.
            var commandControl1 = new CommandControl(SfX)
            {
                Dock = DockStyle.Fill,
                Location = new System.Drawing.Point(0, 0),
                Margin = new Padding(0),
                Name = "commandControl1",
                Size = new System.Drawing.Size(919, 95),
                TabIndex = 2
            };
			tableLayoutPanel1.Controls.Add(commandControl1, 0, 0);
			// The menu items attach to the menu fields, so this call needs InitializeComponent2 to
			// have run first.
			AddMenuItems();
			StartPosition = FormStartPosition.CenterScreen;
		    // Only when BuildType.publicVersion is false: each run gets its own new folder, named
		    // by a fresh GUID under "workflows" beside the executable. Every workflow change
		    // writes a timestamped XML snapshot into that folder.
		    if (!BuildType.publicVersion)
		    {
                //Save automatically after changes
                string workflowDirectory = Path.Combine(FileUtils.executablePath, "workflows", Guid.NewGuid().ToString());
		        Directory.CreateDirectory(workflowDirectory);
		        mainControl.WorkflowModel.PerseusWorkflowModelChanged += (sender, args) =>
		        {
		            System.Diagnostics.Debug.WriteLine($"Workflow changed {DateTime.Now}");
		            mainControl.SetStatusString("autosaving workflow...");
		            mainControl.SetProgress(10);
		            // The timestamp goes down to ten-thousandths of a second, so changes in quick
		            // succession still get distinct file names of the form
		            // year-month-day-hour-minute-second-fraction.xml.
		            string workflowFile = Path.Combine(workflowDirectory, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ffff") + ".xml");
                    // The export runs on a thread-pool task so the UI thread does not wait for it.
                    // Any exception is written to debug output and swallowed inside the task.
                    Task.Run(() =>
		            {
		                try
		                {
		                    mainControl.WorkflowModel.WorkflowExport(workflowFile);
		                }
		                catch (Exception exception)
		                {
		                    System.Diagnostics.Debug.WriteLine(exception.Message);
		                }
		            }).GetAwaiter().OnCompleted(() =>
		            {
		                mainControl.SetStatusString("saved to " + workflowFile);
		                mainControl.SetProgress(100);
		            });
		        };
		    }
		    // Icons and click handlers for the Window menu entries are attached here rather than
		    // in InitializeComponent2.
		    renameSessionToolStripMenuItem.Image = Properties.Resources.blue;
		    horizontalverticalSplitToolStripMenuItem.Image = Properties.Resources.rotate;
		    splitjoinWindowToolStripMenuItem.Image = Properties.Resources.monitors;
		    splitjoinParamWindowToolStripMenuItem.Image = Properties.Resources.monitors;
		    renameSessionToolStripMenuItem.Click += RenameButton_OnClick;
		    horizontalverticalSplitToolStripMenuItem.Click += (this.OrientationButtonOnClick);
		    splitjoinWindowToolStripMenuItem.Click += SplitWindowButton_OnClick;
		    splitjoinParamWindowToolStripMenuItem.Click += SplitParameterWindowButton_OnClick;
		    // Selection changes in the model are forwarded to the main control.
		    mainControl.WorkflowModel.SelectionChanged += mainControl.WorkflowSelectionChanged;
		    // The label shows the localized version word followed by this assembly's version.
		    mainControl.versionLabel.Text = Loc.Version + " " + Assembly.GetExecutingAssembly().GetName().Version;
		    // The title is built from FileName, which is read from the workspace.
		    SetTitle();
		    // These events only fire because AllowDrop is set to true in InitializeComponent2.
		    DragEnter += PerseusMainFormDragEnter;
		    DragDrop += PerseusMainFormDragDrop;
		    // Init receives the command bar and the scale factor; Pack then lays the command bar
		    // out at the same scale.
		    mainControl.Init(commandControl1, SfX);
		    commandControl1.Pack(SfX);
		    // Closing asks for confirmation and may cancel the close. KeyDown sees Ctrl+V from any
		    // child control because KeyPreview is true.
		    Closing += PerseusMainWindow_OnClosing;
		    KeyDown += OnKeyPress;
		}

		/// <summary>
		/// Designer-style setup written by hand: it creates the table, the main control and the
		/// menu items, fills the menus, sizes everything and then resumes layout. It must run after
		/// workspace and SfX are set, because it passes the workspace to the main control and
		/// scales the menu font by SfX.
		/// </summary>
		private void InitializeComponent2()
		{
		    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PerseusMainForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.mainControl = new PerseusMainControl(workspace, this);
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.windowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameSessionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.horizontalverticalSplitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitjoinWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitjoinParamWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            // Layout stays suspended until every control is configured, so the form is not laid
            // out again after each change.
            this.tableLayoutPanel1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            // The main control sits in row 1; row 0 stays empty until the constructor adds the
            // command bar.
            this.tableLayoutPanel1.Controls.Add(this.mainControl, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 24);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // Row 0 auto-sizes to fit the command bar; row 1 takes 100 percent of the remaining
            // height for the main control.
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(953, 534);
            this.tableLayoutPanel1.TabIndex = 2;
            // mainControl
            // 
            this.mainControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainControl.Location = new System.Drawing.Point(0, 0);
            this.mainControl.Margin = new System.Windows.Forms.Padding(0);
            this.mainControl.Name = "mainControl";
            this.mainControl.Size = new System.Drawing.Size(953, 534);
            this.mainControl.TabIndex = 1;
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = Loc.File;
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(47, 20);
            this.toolsToolStripMenuItem.Text = Loc.Tools;
            // windowToolStripMenuItem
            // 
            this.windowToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameSessionToolStripMenuItem,
            this.horizontalverticalSplitToolStripMenuItem,
            this.splitjoinWindowToolStripMenuItem,
            this.splitjoinParamWindowToolStripMenuItem});
            this.windowToolStripMenuItem.Name = "windowToolStripMenuItem";
            this.windowToolStripMenuItem.Size = new System.Drawing.Size(63, 20);
            this.windowToolStripMenuItem.Text = Loc.Window;
            // renameSessionToolStripMenuItem
            // 
            this.renameSessionToolStripMenuItem.Size = new System.Drawing.Size(233, 22);
            this.renameSessionToolStripMenuItem.Text = Loc.RenameSession;
            // horizontalverticalSplitToolStripMenuItem
            // 
            this.horizontalverticalSplitToolStripMenuItem.Size = new System.Drawing.Size(233, 22);
            this.horizontalverticalSplitToolStripMenuItem.Text = Loc.HorizontalVerticalOrientation;
            // splitjoinWindowToolStripMenuItem
            // 
            this.splitjoinWindowToolStripMenuItem.Size = new System.Drawing.Size(233, 22);
            this.splitjoinWindowToolStripMenuItem.Text = Properties.Resources.PerseusMainForm_InitializeComponent2__Split_join_results_window;
            // splitjoinParamWindowToolStripMenuItem
            // 
            this.splitjoinParamWindowToolStripMenuItem.Size = new System.Drawing.Size(233, 22);
            this.splitjoinParamWindowToolStripMenuItem.Text = Properties.Resources.PerseusMainForm_InitializeComponent2__Split_join_properties_window;
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.windowToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(953, 24);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "";
			// The font size is 8.1 multiplied by the scale factor; for example, SfX 1.5 gives 8.1
			// × 1.5 = 12.15 points.
			menuStrip1.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, (float)(8.1 * SfX));
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem1});
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = Loc.Help;
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Image = Properties.Resources.help2;
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(99, 22);
            this.helpToolStripMenuItem1.Text = Loc.Help;
            // 
            // PerseusMainForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(953, 558);
            // Docking follows reverse z-order. The menu strip, added last, docks first at the top
            // (its default dock), and the table set to fill then takes the remaining area.
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            // Lets the form handle Ctrl+V before the focused child control receives the key.
            this.KeyPreview = true;
            this.Name = "PerseusMainForm";
            this.Text = Loc.Perseus;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Session name stored on the workspace. It is used in the title, as the default name in
        /// save dialogs and as the base of the .sps file name.
        /// </summary>
        public string FileName
		{
			get { return workspace.fileName; }
			set { workspace.fileName = value; }
		}

		/// <summary>
		/// Folder of the last opened, saved, imported or exported file. An empty or nonexistent
		/// folder makes Save fall back to Save As.
		/// </summary>
		public string FolderPath
		{
			get { return workspace.folderPath; }
			set { workspace.folderPath = value; }
		}

		/// <summary>
		/// Fills the File and Tools menus in display order. The Export, Import and Create
		/// annotation entries appear only when BuildType.publicVersion is false. Exit is added
		/// last, so it ends up at the bottom of File even though the Tools items are added in
		/// between.
		/// </summary>
		private void AddMenuItems()
		{
            ToolStripMenuItem saveMenuItem = new ToolStripMenuItem { Text = Loc.Save, Image = Properties.Resources.save };
            fileToolStripMenuItem.DropDownItems.Add(saveMenuItem);
            saveMenuItem.Click += SaveMenuItem_OnClick;

            ToolStripMenuItem saveAsMenuItem = new ToolStripMenuItem { Text = Loc.SaveAs, Image = Properties.Resources.save_as };
            fileToolStripMenuItem.DropDownItems.Add(saveAsMenuItem);
            saveAsMenuItem.Click += SaveAsMenuItem_OnClick;

            ToolStripMenuItem saveAsImageMenuItem = new ToolStripMenuItem { Text = Properties.Resources.PerseusMainForm_AddMenuItems_Save_as_image, Image = Properties.Resources.saveAsButton };
            fileToolStripMenuItem.DropDownItems.Add(saveAsImageMenuItem);
            saveAsImageMenuItem.Click += ExportGraphicsButton_OnClick;

            if (!BuildType.publicVersion)
		    {
		        ToolStripMenuItem exportButton = new ToolStripMenuItem {Text = Properties.Resources.PerseusMainForm_AddMenuItems_Export, Image = Properties.Resources.blue};
		        fileToolStripMenuItem.DropDownItems.Add(exportButton);
		        exportButton.Click += WorkflowExportMenuItem_OnClick;
		    }
		    ToolStripMenuItem openMenuItem = new ToolStripMenuItem { Text = Properties.Resources.PerseusMainForm_AddMenuItems_Open, Image = Properties.Resources.open };
            fileToolStripMenuItem.DropDownItems.Add(openMenuItem);
            openMenuItem.Click += OpenMenuItem_OnClick;

            if (!BuildType.publicVersion)
		    {
		        ToolStripMenuItem importButton = new ToolStripMenuItem {Text = Properties.Resources.PerseusMainForm_AddMenuItems_Import, Image = Properties.Resources.blue};
		        fileToolStripMenuItem.DropDownItems.Add(importButton);
		        importButton.Click += WorkflowImportMenuItem_OnClick;
		    }
            ToolStripMenuItem newMenuItem = new ToolStripMenuItem { Text = Properties.Resources.PerseusMainForm_AddMenuItems_New, Image = Properties.Resources._new };
            fileToolStripMenuItem.DropDownItems.Add(newMenuItem);
            newMenuItem.Click += NewMenuItem_OnClick;

            ToolStripMenuItem newWindowMenuItem = new ToolStripMenuItem {Text = Properties.Resources.PerseusMainForm_AddMenuItems_New_window, Image = Properties.Resources.Perseus};
            fileToolStripMenuItem.DropDownItems.Add(newWindowMenuItem);
            newWindowMenuItem.Click += NewWindowMenuItem_OnClick;
            

            ToolStripMenuItem downloadAnnotationMenuItem = new ToolStripMenuItem {Text = Properties.Resources.PerseusMainForm_AddMenuItems_Annotation_download, Image = Properties.Resources.blue};
            toolsToolStripMenuItem.DropDownItems.Add(downloadAnnotationMenuItem);
            downloadAnnotationMenuItem.Click += AnnotationMenuItem_OnClick;

            ToolStripMenuItem linkToPluginStoreMenuItem = new ToolStripMenuItem { Text = Properties.Resources.PerseusMainFrom_LinkToPluginStore, Image = Properties.Resources.Perseus };
            toolsToolStripMenuItem.DropDownItems.Add(linkToPluginStoreMenuItem);
            linkToPluginStoreMenuItem.Click += LinkToPluginStore_OnClick;
            // The Help entry itself was created in InitializeComponent2; only its click handler is
            // attached here.
            helpToolStripMenuItem1.Click += HelpMenuItem_OnClick;

		    if (!BuildType.publicVersion)
		    {
		        ToolStripMenuItem createAnnotationMenuItem = new ToolStripMenuItem { Text = Properties.Resources.PerseusMainForm_AddMenuItems_Create_annotation, Image = Properties.Resources.blue };
		        toolsToolStripMenuItem.DropDownItems.Add(createAnnotationMenuItem);
                createAnnotationMenuItem.Click += ((sender, args) =>
                {
                    Form form = new CreateAnnotationForm();
                    form.ShowDialog();
                });
		    }
            ToolStripMenuItem exitMenuItem = new ToolStripMenuItem { Text = Loc.Exit, Image = Properties.Resources.exit };
            fileToolStripMenuItem.DropDownItems.Add(exitMenuItem);
            exitMenuItem.Click += ExitMenuItem_OnClick;
		}

        /// <summary>
        /// Opens the plugin-store page through NetworkingUtils.TryOpenUrl.
        /// </summary>
        private void LinkToPluginStore_OnClick(object sender, EventArgs e)
        {
            NetworkingUtils.TryOpenUrl("http://docs.example/doku.php?id=perseus:user:plugins:store");
        }

        /// <summary>
        /// Ctrl+V anywhere in the form pastes into the main control; other keys pass through
        /// untouched.
        /// </summary>
        private void OnKeyPress(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.V)
            {
                mainControl.Paste();
            }
        }

	    private void OrientationButtonOnClick(object sender, EventArgs eventArgs)
	    {
	        mainControl.ChangeOrientation();
	    }

	    /// <summary>
	    /// Accepts the drop with Copy only if file paths are offered and at least one of them
	    /// remains after PerseusConstants.GetValidFiles. Otherwise the effect is None, which shows
	    /// the no-drop cursor.
	    /// </summary>
	    internal static void PerseusMainFormDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[]) e.Data.GetData(DataFormats.FileDrop, false);
                files = PerseusConstants.GetValidFiles(files);
                e.Effect = files.Length == 0 ? DragDropEffects.None : DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Loads each path through the same route as a dropped file, in order. A null sequence does
        /// nothing. Unlike the drop handler, this method does not filter the paths through
        /// GetValidFiles.
        /// </summary>
        public void LoadFiles(IEnumerable<string> inFiles)
        {
            if (inFiles != null)
            {
                foreach (string inFile in inFiles)
                {
                    mainControl.LoadDrop(inFile);
                }
            }
        }

        /// <summary>
        /// The file list is filtered again here because DragEnter does not keep its filtered array.
        /// Each remaining path is passed to LoadDrop in order.
        /// </summary>
        private void PerseusMainFormDragDrop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            files = PerseusConstants.GetValidFiles(files);
            foreach (string t in files)
            {
                mainControl.LoadDrop(t);
            }
        }

        /// <summary>
        /// Hands the workflow panel, with its full drawing width and height, to Printing.Print
        /// under the title "Workflow".
        /// </summary>
        private void ExportGraphicsButton_OnClick(object sender, EventArgs e)
        {
            Printing.Print(mainControl.workflowPanelControl, "Workflow", mainControl.workflowPanelControl.Width1, mainControl.workflowPanelControl.Height1);
        }
		
        /// <summary>
        /// While the results pane is split off into its own window, this window's title names the
        /// workflow window instead of the application.
        /// </summary>
        public void SetTitle()
        {
            if (mainControl.auxWindow == null)
            {
                SetTitleSingleWindow();
            }
            else
            {
                Text = FileName + "  -  " + Properties.Resources.PerseusMainForm_SetTitle_Perseus_workflow;
            }
        }

        internal void SetTitleSingleWindow()
        {
            Text = FileName + "  -  " + Loc.Perseus;
        }

        /// <summary>
        /// Loads the chosen session, then adopts its base name as FileName and its directory as
        /// FolderPath, so a later Save writes back to the same file. Titles are refreshed only when
        /// the name actually changes.
        /// </summary>
        private void OpenMenuItem_OnClick(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog { Filter = Properties.Resources.PerseusMainForm_SaveAsMenuItem_OnClick_Stored_perseus_session____sps____sps };
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                var f = openFileDialog.FileName;
                mainControl.LoadSession(f);
                var nameWithoutExtension = Path.GetFileNameWithoutExtension(f);
                if (!nameWithoutExtension.Equals(FileName))
                {
                    FileName = nameWithoutExtension;
                    SetTitle();
                    mainControl.auxWindow?.SetTitle();
                }
                FolderPath = Path.GetDirectoryName(f);
            }
        }

        public void SaveMenuItem_OnClick(object sender, EventArgs e)
        {
            SaveSession();
        }

        /// <summary>
        /// Without a usable folder there is no target path, so Save behaves like Save As. Otherwise
        /// the target is FolderPath plus FileName, with .sps appended unless the name already ends
        /// with it in any letter case. For example, "run1" becomes "run1.sps", while "Run1.SPS"
        /// stays as it is. mainControl.ShowMessage is passed along for messages from the save.
        /// </summary>
        internal void SaveSession()
        {
            if (string.IsNullOrEmpty(FolderPath) || !Directory.Exists(FolderPath))
            {
                SaveAsSession();
            }
            else
            {
                var f = FileName;
                if (!f.ToLower().EndsWith(".sps"))
                {
                    f += ".sps";
                }
                var fullPath = Path.Combine(FolderPath, f);
                mainControl.WorkflowModel.SaveSession(fullPath, mainControl.ShowMessage);
            }
        }

        private void SaveAsMenuItem_OnClick(object sender, EventArgs e)
        {
            SaveAsSession();
        }

        /// <summary>
        /// Proposes the current FileName in the dialog. On OK it saves to the chosen path and, as
        /// Open does, takes that path's base name and folder as the new session name and location.
        /// Cancel leaves everything unchanged.
        /// </summary>
        internal void SaveAsSession()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = Properties.Resources.PerseusMainForm_SaveAsMenuItem_OnClick_Stored_perseus_session____sps____sps,
                FileName = FileName
            };
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                var f = saveFileDialog.FileName;
                mainControl.WorkflowModel.SaveSession(f, mainControl.ShowMessage);
                var nameWithoutExtension = Path.GetFileNameWithoutExtension(f);
                if (!nameWithoutExtension.Equals(FileName))
                {
                    FileName = nameWithoutExtension;
                    SetTitle();
                    mainControl.auxWindow?.SetTitle();
                }
                FolderPath = Path.GetDirectoryName(f);
            }
        }

        /// <summary>
        /// Clears the session in the main control and redraws the workflow overview; FileName and
        /// FolderPath keep their old values.
        /// </summary>
        private void NewMenuItem_OnClick(object sender, EventArgs e)
        {
            mainControl.ClearSessionInfo();
            mainControl.workflowPanelControl.InvalidateOverview();
        }

        private static void NewWindowMenuItem_OnClick(object sender, EventArgs e)
        {
            PerseusConstants.StartNewInstance();
        }

        /// <summary>
        /// Close raises the Closing event, so the exit confirmation still applies here.
        /// </summary>
        private void ExitMenuItem_OnClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows a name prompt placed at the main control's top-left screen corner, moved 27 pixels
        /// down. On OK the new name is applied to both window titles. Only the session name
        /// changes; no file on disk is renamed.
        /// </summary>
        private void RenameButton_OnClick(object sender, EventArgs e)
        {
            var renameForm = new StringQueryForm(FileName);
            var point = mainControl.PointToScreen(new System.Drawing.Point(0, 0));
            renameForm.Top = point.Y + 27;
            renameForm.Left = point.X;
            if (renameForm.ShowDialog() == DialogResult.OK)
            {
                FileName = renameForm.Value;
                SetTitle();
                mainControl.auxWindow?.SetTitle();
            }
        }

        /// <summary>
        /// Toggles the results pane between this window and a separate PerseusAuxForm. Splitting
        /// moves resultsControl into the new form and collapses its placeholder with splitter
        /// distance 0. Joining closes the form and clears the field, so the next click splits
        /// again.
        /// </summary>
        private void SplitWindowButton_OnClick(object sender, EventArgs e)
        {
            if (mainControl.auxWindow == null)
            {
                mainControl.auxWindow = new PerseusAuxForm(this);
                mainControl.multiTabControlPlaceholder.Controls.Clear();
                mainControl.splitContainer1.SplitterDistance = 0;
                mainControl.auxWindow.mainView.Controls.Add(mainControl.resultsControl);
                mainControl.auxWindow.Show();
            }
            else
            {
                mainControl.auxWindow.Close();
                mainControl.auxWindow = null;
            }
            SetTitle();
        }

        /// <summary>
        /// Does the same toggle for the parameter pane. splitContainer3 moves into a
        /// PerseusParameterAuxForm, and splitContainer2's splitter is pushed to its full width,
        /// leaving no room for the pane in this window.
        /// </summary>
        private void SplitParameterWindowButton_OnClick(object sender, EventArgs e)
        {
            if (mainControl.parameterWindow == null)
            {
                mainControl.parameterWindow = new PerseusParameterAuxForm(this);
                mainControl.propertiesWindowContainer.Controls.Clear();
                mainControl.splitContainer2.SplitterDistance = mainControl.splitContainer2.Width;
                mainControl.parameterWindow.mainView.Controls.Add(mainControl.splitContainer3);
                mainControl.parameterWindow.Show();
            }
            else
            {
                mainControl.parameterWindow.Close();
                mainControl.parameterWindow = null;
            }
            SetTitle();
        }

        /// <summary>
        /// Reverses the results split. It sets the splitter to two thirds of the width (900 pixels
        /// wide gives 900 * 2 / 3 = 600), then moves resultsControl from the aux form back into its
        /// placeholder. It reads mainControl.auxWindow, so it must run while that field is still
        /// set.
        /// </summary>
        internal void GetResultsWindowBack()
        {
            mainControl.splitContainer1.SplitterDistance = mainControl.splitContainer1.Width * 2 / 3;
            mainControl.auxWindow.mainView.Controls.Remove(mainControl.resultsControl);
            mainControl.multiTabControlPlaceholder.Controls.Add(mainControl.resultsControl);
        }

        /// <summary>
        /// Reverses the parameter split the same way. splitContainer2's splitter goes back to two
        /// thirds of its width, and splitContainer3 returns to propertiesWindowContainer. It needs
        /// mainControl.parameterWindow to be non-null.
        /// </summary>
        internal void GetParameterWindowBack()
        {
            mainControl.splitContainer2.SplitterDistance = mainControl.splitContainer2.Width * 2 / 3;
            mainControl.parameterWindow.mainView.Controls.Remove(mainControl.splitContainer3);
            mainControl.propertiesWindowContainer.Controls.Add(mainControl.splitContainer3);
        }

        private static void HelpMenuItem_OnClick(object sender, EventArgs e)
        {
            Help();
        }

        /// <summary>
        /// Yes saves and lets the form close; with no usable folder this opens the Save As dialog
        /// first. No closes without saving, after closing the aux window and calling
        /// WorkflowModel.Abort. Cancel keeps the form open.
        /// </summary>
        private void PerseusMainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            DialogResult dialogResult = MessageBox.Show(Loc.DoYouReallyWantToExitPerseus, Loc.PleaseConfirm,
                MessageBoxButtons.YesNoCancel);
            if (dialogResult == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
            else
            {
                if (dialogResult == DialogResult.Yes)
                {
                    SaveMenuItem_OnClick(sender, e);
                }
                if (dialogResult == DialogResult.No)
                {
                    e.Cancel = false;
                    mainControl.auxWindow?.Close();
                    mainControl.WorkflowModel.Abort();
                }
            }
        }

        /// <summary>
        /// Opens the help start page through NetworkingUtils.TryOpenUrl.
        /// </summary>
        private static void Help()
        {
            NetworkingUtils.TryOpenUrl("http://docs.example/doku.php?id=perseus:start");
        }

        private static void AnnotationMenuItem_OnClick(object sender, EventArgs e)
        {
            new DownloadAnnotationForm().ShowDialog();
        }

        /// <summary>
        /// Imports a workflow XML file, then takes its base name and folder as the session's name
        /// and location, as Open does for session files.
        /// </summary>
        private void WorkflowImportMenuItem_OnClick(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog { Filter = Properties.Resources.PerseusMainForm_WorkflowImportMenuItem_OnClick_Perseus_workflow_xml____xml____xml };
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                var f = openFileDialog.FileName;
                WorkflowImport(f);
                var nameWithoutExtension = Path.GetFileNameWithoutExtension(f);
                if (!nameWithoutExtension.Equals(FileName))
                {
                    FileName = nameWithoutExtension;
                    SetTitle();
                    mainControl.auxWindow?.SetTitle();
                }
                FolderPath = Path.GetDirectoryName(f);
            }
        }

        /// <summary>
        /// Deserializes WorkflowData with DTD processing prohibited and no XmlResolver, so no DTD
        /// or external reference in the file is processed. The imported graph replaces the model,
        /// each DataNode is disabled, and the graph is laid out again and the overview redrawn. A
        /// missing file or malformed XML throws out of this method to the caller.
        /// </summary>
        private void WorkflowImport(string path)
        {
            XmlSerializer serializer =
                new XmlSerializer(typeof(WorkflowData));
            WorkflowData data;
            using (FileStream stream = new FileStream(path, FileMode.Open))
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                data = (WorkflowData)serializer.Deserialize(reader);
            }
            // The graph replaces the data too, so no tab of the old data may stay.
            mainControl.resultsControl.Clear();
            mainControl.WorkflowModel.SetData(data);
            // The check matches the exact type, so nodes of classes derived from DataNode are not
            // disabled.
            var dataNodes = mainControl.WorkflowModel.nodes.Where(node => node.GetType() == typeof(DataNode)).Cast<DataNode>();
            foreach (var node in dataNodes)
            {
                node.Disable();
            }
            mainControl.WorkflowModel.Relayout();
            mainControl.workflowPanelControl.InvalidateOverview();
        }

        /// <summary>
        /// Writes the workflow as XML to the chosen file and adopts that file's name and folder, as
        /// Save As does.
        /// </summary>
        private void WorkflowExportMenuItem_OnClick(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = Properties.Resources.PerseusMainForm_WorkflowExportMenuItem_OnClick_XML_file____xml____xml,
                FileName = FileName
            };
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                var f = saveFileDialog.FileName;
                mainControl.WorkflowModel.WorkflowExport(f);
                var nameWithoutExtension = Path.GetFileNameWithoutExtension(f);
                if (!nameWithoutExtension.Equals(FileName))
                {
                    FileName = nameWithoutExtension;
                    SetTitle();
                    mainControl.auxWindow?.SetTitle();
                }
                FolderPath = Path.GetDirectoryName(f);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Minimal designer stub. InitializeComponent2 overwrites the client size set here shortly
        /// afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // PerseusMainForm
            // 
            ClientSize = new System.Drawing.Size(1129, 877);
            Name = "PerseusMainForm";
            ResumeLayout(false);
        }
    }
}
