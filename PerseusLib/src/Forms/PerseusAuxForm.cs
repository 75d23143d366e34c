/*
 * Separate results window with a mainView panel, titled from the owning main form's file name.
 * Closing it hands the results back to the main form and clears the main control's reference to
 * it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PerseusLib.Forms {
    public class PerseusAuxForm : Form {
        private readonly PerseusMainForm mainWindow;
        private IContainer components = null;
        private StatusStrip statusStrip1;
        internal System.Windows.Forms.Panel mainView;

        public PerseusAuxForm(PerseusMainForm mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            Icon = Properties.Resources.Perseus1;
            SetTitle();
        }

        /// <summary>
        /// Restores the single-window title, takes the results view back, and then clears auxWindow
        /// so the main control no longer refers to this closed form.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            mainWindow.SetTitleSingleWindow();
            mainWindow.GetResultsWindowBack();
            mainWindow.mainControl.auxWindow = null;
        }

        internal void SetTitle()
        {
            // The title is rebuilt from mainWindow.FileName on each call.
            Text = mainWindow.FileName + "  -  Perseus results";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.mainView = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(0, 514);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(621, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // mainView
            // 
            this.mainView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainView.Location = new System.Drawing.Point(0, 0);
            this.mainView.Margin = new System.Windows.Forms.Padding(0);
            this.mainView.Name = "mainView";
            this.mainView.Size = new System.Drawing.Size(621, 514);
            this.mainView.TabIndex = 1;
            // 
            // PerseusAuxForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(621, 536);
            this.Controls.Add(this.mainView);
            this.Controls.Add(this.statusStrip1);
            this.Name = "PerseusAuxForm";
            this.Text = "Perseus results view";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
