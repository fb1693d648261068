/*
 * Finds a running process by part of its name or main window title, then acts on its main window
 * through user32 calls: bringing it forward, minimizing it, closing it, and reading or setting its
 * rectangle. Each lookup scans all processes afresh on every call. The position helpers match by
 * title only, while the Acrobat helpers also accept a process name containing "Acro".
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BxWinLib
{
    /// <summary>
    /// Window helpers of the test executors: showing, moving and finding the windows of the
    /// business application and of the PDF viewer through the Windows user32 API.
    /// </summary>
    public static class BxWinUtil
    {
        /// <summary>
        /// Matched as case-sensitive substrings of a main window title, so any window whose title
        /// contains them counts.
        /// </summary>
        private const string SBO_WINDOW_TITLE = "SAP Business One";
        private const string ADOBE_WINDOW_TITLE = "Adobe";
        private const int SW_MINIMIZE = 6;

        /// <summary>
        /// The sequential layout of four ints matches the Win32 RECT that GetWindowRect fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        public static bool Win_ShowWindow(IntPtr hWnd, int command)
        {
            return ShowWindow(hWnd, command);
        }

        public static bool Win_SetForegroundWindow(IntPtr hWnd)
        {
            return SetForegroundWindow(hWnd);
        }

        /// <summary>The first process whose name or main window title contains one of the given parts (null parts are skipped).</summary>
        public static Process FindProcessByNameOrWindowTitlePartMatch(string namePart, string titlePart)
        {
            // Processes are tried in the order GetProcesses returns them, so when several match,
            // which one wins is not fixed. A process without a main window has an empty title, so
            // only its name can match.
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if ((namePart != null && p.ProcessName.Contains(namePart)) ||
                        (titlePart != null && p.MainWindowTitle.Contains(titlePart)))
                        return p;
                }
                catch (InvalidOperationException) { } // the process ended meanwhile
            }
            return null;
        }

        public static Rectangle GetSBOWindowPosition() { return GetWindowPosition(SBO_WINDOW_TITLE); }
        public static void SetSBOWindowPosition(Rectangle rect) { SetWindowPosition(SBO_WINDOW_TITLE, rect); }
        public static Rectangle GetAdobeWindowPosition() { return GetWindowPosition(ADOBE_WINDOW_TITLE); }
        public static void SetAdobeWindowPosition(Rectangle rect) { SetWindowPosition(ADOBE_WINDOW_TITLE, rect); }

        public static void HideAcrobatWindow()
        {
            Process p = FindProcessByNameOrWindowTitlePartMatch("Acro", ADOBE_WINDOW_TITLE);
            if (p != null) ShowWindow(p.MainWindowHandle, SW_MINIMIZE);
        }

        public static void QuitAcrobat()
        {
            Process p = FindProcessByNameOrWindowTitlePartMatch("Acro", ADOBE_WINDOW_TITLE);
            // CloseMainWindow only asks the window to close and returns without waiting for the
            // process to end.
            if (p != null) p.CloseMainWindow();
        }

        /// <summary>The window's rectangle, or an empty one when no such window is open.</summary>
        private static Rectangle GetWindowPosition(string titlePart)
        {
            Process p = FindProcessByNameOrWindowTitlePartMatch(null, titlePart);
            RECT r;
            // Returns an empty rectangle when no window matches or GetWindowRect fails.
            if (p == null || !GetWindowRect(p.MainWindowHandle, out r)) return Rectangle.Empty;
            // Win32 gives edges while Rectangle wants a size: Left 100, Top 50, Right 900, Bottom
            // 650 gives X 100, Y 50, Width 800, Height 600.
            return Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom);
        }

        private static void SetWindowPosition(string titlePart, Rectangle rect)
        {
            Process p = FindProcessByNameOrWindowTitlePartMatch(null, titlePart);
            // Does nothing when no window matches; with repaint set to true the window is redrawn
            // at its new place.
            if (p != null) MoveWindow(p.MainWindowHandle, rect.X, rect.Y, rect.Width, rect.Height, true);
        }
    }
}
