using System.Windows;

namespace MelsaRa.FileBackup.LibUI.Windows
{
    public static class CenteredWindow
    {
        /// <summary>
        /// Centres the window on the main window while that is shown, else on the screen.
        /// </summary>
        public static void Set(Window window)
        {
            Window owner = Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }
}
