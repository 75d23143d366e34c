/*
 * Starts the desktop application: stops with an error box if the start-up checks return a message,
 * otherwise sets up the embedded Chromium engine, opens the main window on a new workflow model,
 * loads any command-line files and shuts the engine down when the window closes.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using BaseLibS.Util;
using CefSharp;
using PerseusLib.Forms;
using PerseusLibS.Workflow;

namespace PerseusGui {
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            Cef.EnableHighDPISupport();
            var errorMessage = FileUtils.BasicChecks();
            // A non-empty message ends start-up before Cef.Initialize runs, so no browser shutdown
            // is needed on this path.
            if (!String.IsNullOrEmpty(errorMessage)) {
                MessageBox.Show(errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            // Browser logging is verbose only when a debugger is attached; otherwise it is turned
            // off.
            var settings = new CefSettings {LogSeverity = Debugger.IsAttached ? LogSeverity.Verbose : LogSeverity.Disable};
            Cef.Initialize(settings);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            PerseusMainForm f = new PerseusMainForm(new PerseusWorkflowModel());
            if (args.Length > 0) {
                // The files are opened once the window shows, so that their dialogs appear over it.
                f.Shown += (sender, e) => f.LoadFiles(args);
            }
            f.FormClosed += delegate { Cef.Shutdown(); };
            Application.Run(f);
        }
    }
}
