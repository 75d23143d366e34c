using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace PerseusLib.Utils
{
    public static class NetworkingUtils
    {
        /// <summary>
        /// Opens the address in the browser; where that fails, the address is shown instead.
        /// </summary>
        public static void TryOpenUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not open " + url + ": " + e.Message);
            }
        }
    }
}
