/*
 * Saves and restores a window's position, size and state through the Win32 GetWindowPlacement and
 * SetWindowPlacement calls. The WINDOWPLACEMENT fields become ten comma-separated integers in
 * invariant culture. GetPlacementList writes them in the order flags, showCmd, minimised point,
 * maximised point, normal rectangle, and SetPlacementList reads them back by the same positions,
 * so the two methods must change together.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace MelsaRa.FileBackup.LibUI.Windows
{
    /// <summary>
    /// Keeps a window's position, size and state as a string of numbers.
    /// </summary>
    public static class WindowPlacement
    {
        /// <summary>
        /// Win32 show commands, used to turn a saved minimised state into a normal one.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT { public int X; public int Y; }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left; public int Top; public int Right; public int Bottom; }

        /// <summary>
        /// Sequential layout passes the struct to user32 as it stands, so field order and types
        /// must match the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// An empty or broken string leaves the window as it is; a window saved minimised opens
        /// normally unless minimizeWindow.
        /// </summary>
        public static void SetPlacementList(IntPtr handle, string placementList, bool minimizeWindow)
        {
            int[] v;
            try
            {
                // A null string becomes empty, and splitting "" gives one empty part that
                // int.Parse rejects, so empty input also ends up in the catch below.
                v = (placementList ?? "").Split(',').Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            }
            catch (FormatException)
            {
                return;
            }
            // A string that parses but has the wrong count, such as "1,2,3", is ignored too, so
            // the window keeps its current placement.
            if (v.Length != 10)
            {
                return;
            }
            // length must hold the struct size for SetWindowPlacement. Example: a saved "0,2,…"
            // with minimizeWindow false gives showCmd 1, so the window opens normally; with
            // minimizeWindow true it always gives 2.
            var placement = new WINDOWPLACEMENT
            {
                length = Marshal.SizeOf(typeof(WINDOWPLACEMENT)),
                flags = v[0],
                showCmd = minimizeWindow ? SW_SHOWMINIMIZED : (v[1] == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : v[1]),
                minPosition = new POINT { X = v[2], Y = v[3] },
                maxPosition = new POINT { X = v[4], Y = v[5] },
                normalPosition = new RECT { Left = v[6], Top = v[7], Right = v[8], Bottom = v[9] }
            };
            SetWindowPlacement(handle, ref placement);
        }

        public static string GetPlacementList(IntPtr handle)
        {
            WINDOWPLACEMENT p;
            if (!GetWindowPlacement(handle, out p))
            {
                // An empty string on failure is later rejected by SetPlacementList, so a failed
                // read never moves the window on the next start.
                return "";
            }
            return string.Join(",", new[] { p.flags, p.showCmd, p.minPosition.X, p.minPosition.Y, p.maxPosition.X, p.maxPosition.Y,
                p.normalPosition.Left, p.normalPosition.Top, p.normalPosition.Right, p.normalPosition.Bottom }.Select(i => i.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
