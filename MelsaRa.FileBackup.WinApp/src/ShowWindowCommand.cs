using System;
using System.Windows;
using System.Windows.Input;

namespace MelsaRa.FileBackup.WinApp
{
    /// <summary>
    /// Toggles the main window's visibility, for example from a tray icon. The command is always
    /// executable, and CanExecuteChanged is never raised.
    /// </summary>
    public class ShowWindowCommand : ICommand
    {
        public void Execute(object parameter)
        {
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.ToggleVisibility();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
