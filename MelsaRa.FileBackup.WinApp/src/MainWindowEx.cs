/*
 * Adds extension methods that save and restore a window's placement as a string through the native
 * window handle. The handle is zero until the window's native window exists, so these calls belong
 * after it is created.
 */
using MelsaRa.FileBackup.LibUI.Windows;
using System.Windows;
using System.Windows.Interop;

namespace MelsaRa.FileBackup.WinApp
{
    public static class MainWindowEx
    {
        public static void SetPlacement(this Window window, string placementList, bool minimizeWindow)
        {
            WindowInteropHelper helper = new WindowInteropHelper(window);
            WindowPlacement.SetPlacementList(helper.Handle, placementList, minimizeWindow);
        }

        public static string GetPlacement(this Window window)
        {
            WindowInteropHelper helper = new WindowInteropHelper(window);
            return WindowPlacement.GetPlacementList(helper.Handle);
        }
    }
}
