/*
 * Downloads one file from an editable address into the annotation folder, naming it after the last
 * segment of the address path. The saved path or the failure text is shown in the status label.
 * The address starts from the stored setting and is written back, and saved, only after a download
 * succeeds.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using PerseusApi.Utils;
using PerseusLib.Properties;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Downloads an annotation file into the annotation folder (<see cref="PerseusUtils.AnnotationFolder"/>),
    /// from the address of the setting <see cref="Settings.AnnotationUrl"/>. An address changed
    /// here is kept in the setting once its download has worked.
    /// </summary>
    public class DownloadAnnotationForm : Form
    {
        private readonly TextBox urlBox = new TextBox { Dock = DockStyle.Top };
        private readonly Label status = new Label { Dock = DockStyle.Fill };

        public DownloadAnnotationForm()
        {
            Text = "Annotation download";
            ClientSize = new Size(460, 120);
            StartPosition = FormStartPosition.CenterParent;
            urlBox.Text = Settings.Default.AnnotationUrl;
            Button download = new Button { Text = "Download", Dock = DockStyle.Bottom };
            download.Click += (sender, args) => Download();
            Controls.Add(status);
            Controls.Add(urlBox);
            Controls.Add(new Label { Text = "Address of the annotation file:", Dock = DockStyle.Top });
            Controls.Add(download);
            Button close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(close);
            AcceptButton = download;
            CancelButton = close;
        }

        private void Download()
        {
            try
            {
                string url = urlBox.Text.Trim();
                // An invalid or relative address makes the Uri constructor throw, and the catch
                // below turns that into the failure message.
                Uri uri = new Uri(url);
                Directory.CreateDirectory(PerseusUtils.AnnotationFolder);
                // The file name comes from the path part of the address only, so any query string
                // plays no part in it.
                string file = Path.Combine(PerseusUtils.AnnotationFolder, Path.GetFileName(uri.LocalPath));
                using (WebClient client = new WebClient())
                {
                    // DownloadFile is synchronous, so the window does not respond until the
                    // transfer ends.
                    client.DownloadFile(uri, file);
                }
                status.Text = "Saved to " + file;
                // Only a changed address is stored, so repeating a download does not rewrite the
                // settings.
                if (url != Settings.Default.AnnotationUrl)
                {
                    Settings.Default.AnnotationUrl = url;
                    Settings.Default.Save();
                }
            }
            catch (Exception e)
            {
                status.Text = "Download failed: " + e.Message;
            }
        }
    }
}
