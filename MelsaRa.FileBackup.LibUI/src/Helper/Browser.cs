using System.Diagnostics;

namespace MelsaRa.FileBackup.LibUI.Helper
{
    public static class Browser
    {
        /// <summary>
        /// Opens the address in the default browser; false when it cannot be opened.
        /// </summary>
        public static bool OpenBrowser(string uri)
        {
            try
            {
                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
