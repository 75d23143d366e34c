using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using BaseLibS.Util;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Downloads an annotation file from an address into the annotation folder.
    /// </summary>
    public class DownloadAnnotationForm : Form
    {
        /// <summary>
        /// Where annotation files are kept: conf/annotations in the program's folder.
        /// </summary>
        public static string AnnotationFolder => Path.Combine(FileUtils.executablePath, "conf", "annotations");

        private readonly TextBox urlBox = new TextBox { Dock = DockStyle.Top };
        private readonly Label status = new Label { Dock = DockStyle.Fill };

        public DownloadAnnotationForm()
        {
            Text = "Annotation download";
            ClientSize = new Size(460, 120);
            StartPosition = FormStartPosition.CenterParent;
            Button download = new Button { Text = "Download", Dock = DockStyle.Bottom };
            download.Click += (sender, args) => Download();
            Controls.Add(status);
            Controls.Add(urlBox);
            Controls.Add(new Label { Text = "Address of the annotation file:", Dock = DockStyle.Top });
            Controls.Add(download);
        }

        private void Download()
        {
            try
            {
                Uri uri = new Uri(urlBox.Text.Trim());
                Directory.CreateDirectory(AnnotationFolder);
                string file = Path.Combine(AnnotationFolder, Path.GetFileName(uri.LocalPath));
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(uri, file);
                }
                status.Text = "Saved to " + file;
            }
            catch (Exception e)
            {
                status.Text = "Download failed: " + e.Message;
            }
        }
    }
}
