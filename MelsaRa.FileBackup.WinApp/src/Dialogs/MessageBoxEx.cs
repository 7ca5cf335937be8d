using System.Windows;

namespace MelsaRa.FileBackup.WinApp.Dialogs
{
    public static class MessageBoxEx
    {
        /// <summary>
        /// A message box over the main window while that is shown, so it never hides behind it.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            Window owner = Application.Current?.MainWindow;
            if (owner != null && owner.IsVisible)
            {
                return MessageBox.Show(owner, text, caption, button, image);
            }
            return MessageBox.Show(text, caption, button, image);
        }
    }
}
